/*
 * Copies CMYK samples, four bytes per pixel in row order, from the image stream into five-byte
 * records whose fifth byte is set to 255.
 */
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Rendering.Core.PixelProviders;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class CmykPixelProvider : PixelProvider
    {
        internal CmykPixelProvider(PdfVisualImage image)
            : base(image)
        {
        }

        internal override void ExitForm(int x, int y, byte[] buffer, int offset)
        {
            // With width 10, pixel (2, 1) begins at byte (1 * 10 + 2) * 4 = 48.
            int num = (y * base.image.Width + x) * 4;
            base.image.ImageStream.Position = num;
            base.image.ImageStream.Read(buffer, offset, 4);
            buffer[offset + 4] = byte.MaxValue;
        }

        internal override void EditEditor(int x, int y, int count, byte[] buffer, int offset)
        {
            int position = 0;
            int pixel = 0;
            while (count-- > 0)
            {
                position = (y * base.image.Width + x) * 4;
                base.image.ImageStream.Position = position;
                // The source advances four bytes per pixel and the output five, so each pixel gets
                // its own seek.
                base.image.ImageStream.Read(buffer, offset + 5 * pixel, 4);
                buffer[offset + 5 * pixel + 4] = byte.MaxValue;
                pixel++;
                x++;
            }
        }
    }
}
