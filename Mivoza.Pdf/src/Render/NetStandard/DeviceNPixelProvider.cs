/*
 * Reads DeviceN image samples from the image stream, one byte per colour component per pixel.
 * ExitForm scales one pixel's bytes to the range 0 to 1, has the image's colour space convert them
 * into the output buffer, and then sets byte offset + 3 to 255. EditEditor does no conversion. It
 * copies each pixel's raw component bytes and appends a 255 byte, so its records are component
 * count + 1 bytes long.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Rendering.Core.PixelProviders;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class DeviceNPixelProvider : PixelProvider
    {
        private Dictionary<byte, int> decodeMap;

        /// <summary>
        /// Scratch array reused by ExitForm for every pixel and sized to the component count.
        /// </summary>
        private double[] colorComponents;

        private int colorComponentCount;

        internal DeviceNPixelProvider(PdfVisualImage image)
            : base(image)
        {
            decodeMap = new Dictionary<byte, int>();
            colorComponentCount = image.ColorSpace.ColorComponentCount;
            colorComponents = new double[colorComponentCount];
        }

        internal override void ExitForm(int x, int y, byte[] buffer, int offset)
        {
            byte[] array = new byte[colorComponentCount];
            int position = (y * base.image.Width + x) * colorComponentCount;
            base.image.ImageStream.Position = position;
            base.image.ImageStream.Read(array, 0, array.Length);
            for (int index = 0; index < array.Length; index++)
            {
                colorComponents[index] = (double)(int)array[index] / 255.0;
            }
            base.image.ColorSpace.ConvertToRgb(colorComponents, 0, buffer, offset);
            buffer[offset + 3] = byte.MaxValue;
        }

        internal override void EditEditor(int x, int y, int count, byte[] buffer, int offset)
        {
            byte[] array = new byte[count * colorComponentCount];
            base.image.ImageStream.Position = (y * base.image.Width + x) * colorComponentCount;
            base.image.ImageStream.Read(array, 0, array.Length);
            int num = 0;
            for (int i = 0; i < count; i++)
            {
                num = 0;
                for (; num < colorComponentCount; num++)
                {
                    // With four components, pixel 1 fills offset + 5 to offset + 8, and its 255
                    // lands at offset + 9.
                    buffer[offset + i * (colorComponentCount + 1) + num] = array[i * colorComponentCount + num];
                }
                buffer[offset + i * (colorComponentCount + 1) + num] = byte.MaxValue;
            }
        }
    }
}
