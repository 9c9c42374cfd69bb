/*
 * Unpacks pixels from an image's sample stream into four bytes each, R, G, B then alpha. ExitForm
 * reads one pixel by calling EditEditor with a count of 1. EditEditor seeks to the pixel's byte,
 * reads just the bytes the run spans, and walks a bit cursor across them.
 */
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Rendering.Core.PixelProviders;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Pixel provider of DeviceRGB and CalRGB images: R, G, B and an alpha per pixel, from 1, 2, 4,
    /// 8 or 16 bits per component; a pixel whose samples all fall in the /Mask colour-key ranges is
    /// transparent.
    /// </summary>
    internal class RgbPixelProvider : PixelProvider
    {
        private int dataLength;

        internal RgbPixelProvider(PdfVisualImage image)
            : base(image)
        {
            // Bytes per row, rounded up to whole bytes: width 5 at 4 bpc gives (60+7)/8 = 8.
            dataLength = (image.Width * 3 * image.BitsPerComponent + 7) / 8;
        }

        internal override void ExitForm(int x, int y, byte[] buffer, int offset)
        {
            EditEditor(x, y, 1, buffer, offset);
        }

        internal override void EditEditor(int x, int y, int count, byte[] buffer, int offset)
        {
            int bpc = base.image.BitsPerComponent;
            int firstBit = x * 3 * bpc;
            // Covers the bits before the first pixel plus every sample: x 1, bpc 4, count 2 gives
            // (4+24+7)/8 = 4 bytes.
            byte[] data = new byte[(firstBit % 8 + count * 3 * bpc + 7) / 8];
            base.image.ImageStream.Position = (long)y * dataLength + firstBit / 8;
            base.image.ImageStream.Read(data, 0, data.Length);
            int bit = firstBit % 8;
            int max = (1 << bpc) - 1;
            int[] key = base.image.ChromaKeyMask;
            for (int i = 0; i < count; i++)
            {
                bool keyed = key != null && key.Length >= 6;
                for (int c = 0; c < 3; c++)
                {
                    int value;
                    int sample;
                    if (bpc >= 8)
                    {
                        // 16-bit samples keep their high byte.
                        value = data[bit >> 3];
                        sample = bpc == 16 ? (data[bit >> 3] << 8) | data[(bit >> 3) + 1] : value;
                    }
                    else
                    {
                        // At bpc 2 and bit offset 2, the shift is 4.
                        sample = (data[bit >> 3] >> (8 - bpc - (bit & 7))) & max;
                        // Scales to 0-255, so 4-bit 5 becomes 85.
                        value = sample * 255 / max;
                    }
                    // Keys come in min,max pairs per component, and a pixel stays keyed only if
                    // all three match.
                    keyed = keyed && sample >= key[2 * c] && sample <= key[2 * c + 1];
                    buffer[offset + 4 * i + c] = (byte)value;
                    bit += bpc;
                }
                buffer[offset + 4 * i + 3] = keyed ? (byte)0 : byte.MaxValue;
            }
        }
    }
}
