/*
 * Reads single-component samples packed row by row in the image stream and expands them into
 * two-byte pixels. Each pixel gets the tint scaled to 0..255, followed by an alpha of 255.
 * ExitForm reads one pixel through EditEditor.
 */
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Rendering.Core.PixelProviders;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Pixel provider of Separation images: the tint and an opaque alpha per pixel, from
    /// 1, 2, 4, 8 or 16 bits per component.
    /// </summary>
    internal class SeparationPixelProvider : PixelProvider
    {
        private int dataLength;

        internal SeparationPixelProvider(PdfVisualImage image)
            : base(image)
        {
            // Bytes per row, with each row padded to a whole byte. For example, width 3 at 4 bits
            // gives (12 + 7) / 8 = 2.
            dataLength = (image.Width * image.BitsPerComponent + 7) / 8;
        }

        internal override void ExitForm(int x, int y, byte[] buffer, int offset)
        {
            EditEditor(x, y, 1, buffer, offset);
        }

        internal override void EditEditor(int x, int y, int count, byte[] buffer, int offset)
        {
            int bpc = base.image.BitsPerComponent;
            int firstBit = x * bpc;
            // Covers the bits from the first sample's offset within its byte. For example, x = 3,
            // bpc 4, count 2 gives (4 + 8 + 7) / 8 = 2 bytes.
            byte[] data = new byte[(firstBit % 8 + count * bpc + 7) / 8];
            base.image.ImageStream.Position = (long)y * dataLength + firstBit / 8;
            base.image.ImageStream.Read(data, 0, data.Length);
            int bit = firstBit % 8;
            int max = (1 << bpc) - 1;
            for (int i = 0; i < count; i++)
            {
                for (int c = 0; c < 1; c++)
                {
                    int value;
                    if (bpc >= 8)
                    {
                        // 16-bit samples keep their high byte.
                        value = data[bit >> 3];
                    }
                    else
                    {
                        // Samples are read most significant bit first and scaled up to 0..255. For
                        // example, 2 bits with sample 2 gives 2 * 255 / 3 = 170.
                        value = ((data[bit >> 3] >> (8 - bpc - (bit & 7))) & max) * 255 / max;
                    }
                    // Pixels are two bytes apart, so tint and alpha interleave.
                    buffer[offset + 2 * i + c] = (byte)value;
                    bit += bpc;
                }
                buffer[offset + 2 * i + 1] = byte.MaxValue;
            }
        }
    }
}
