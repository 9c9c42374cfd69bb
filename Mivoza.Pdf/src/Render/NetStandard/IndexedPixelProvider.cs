/*
 * Reads palette indexes from a packed image stream at 1, 2, 4 or 8 bits per component and writes
 * two bytes per pixel: the raw index, not scaled, and then an alpha byte. Alpha is 0 when the
 * index falls inside the image's chroma key range and 255 otherwise. Each read seeks to the byte
 * of row y that holds column x, using the row length the constructor fixes, and reads only the
 * bytes the span covers.
 */
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Rendering.Core.PixelProviders;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class IndexedPixelProvider : PixelProvider
    {
        /// <summary>
        /// Bytes per packed row, rounded up to a whole byte. Other depths leave it at 0, and
        /// EditEditor writes nothing for them.
        /// </summary>
        private int dataLength;

        private int dataIndex;

        internal IndexedPixelProvider(PdfVisualImage image)
            : base(image)
        {
            switch (image.BitsPerComponent)
            {
                case 1:
                    dataLength = (image.Width + 7) / 8;
                    break;
                case 2:
                    dataLength = (image.Width + 3) / 4;
                    break;
                case 4:
                    dataLength = (image.Width + 1) / 2;
                    break;
                case 8:
                    dataLength = image.Width;
                    break;
            }
        }

        internal override void ExitForm(int x, int y, byte[] buffer, int offset)
        {
            EditEditor(x, y, 1, buffer, offset);
        }

        internal override void EditEditor(int x, int y, int count, byte[] buffer, int offset)
        {
            // Only the first two entries are used, as an inclusive lower and upper index.
            int[] chromaKeyMask = base.image.ChromaKeyMask;
            if (chromaKeyMask == null)
            {
                // Without a key the range -1..-1 matches no byte value, so every pixel gets alpha
                // 255.
                chromaKeyMask = new int[2]
                {
                -1,
                -1
                };
            }
            if (base.image.BitsPerComponent == 1)
            {
                int byteCount = (x % 8 + count + 7) / 8;
                byte[] data = new byte[byteCount];
                dataIndex = y * dataLength + x / 8;
                base.image.ImageStream.Position = dataIndex;
                base.image.ImageStream.Read(data, 0, byteCount);
                for (int i = 0; i < count; i++)
                {
                    // Column x + i lies in byte (x % 8 + i) / 8 at bit 7 - (x + i) % 8, which
                    // gives an index of 0 or 1.
                    buffer[offset + 2 * i] = (byte)(data[(x % 8 + i) / 8] >> 7 - (x + i) % 8 & 1);
                    // The alpha test reads back the index just written. With a key of {2, 3},
                    // indexes 2 and 3 become transparent and every other index stays opaque.
                    buffer[offset + 2 * i + 1] = ((buffer[offset + 2 * i] >= chromaKeyMask[0] && buffer[offset + 2 * i] <= chromaKeyMask[1]) ? ((byte)0) : byte.MaxValue);
                }
            }
            else if (base.image.BitsPerComponent == 2)
            {
                int byteCount = (x % 4 + count + 3) / 4;
                byte[] data = new byte[byteCount];
                dataIndex = y * dataLength + x / 4;
                base.image.ImageStream.Position = dataIndex;
                base.image.ImageStream.Read(data, 0, byteCount);
                for (int i = 0; i < count; i++)
                {
                    // With x = 3 and count = 3, (3 + 3 + 3) / 4 = 2 bytes are read. Column 3 comes
                    // from byte 0 at shift 0, and column 4 from byte 1 at shift 6.
                    buffer[offset + 2 * i] = (byte)(data[(x % 4 + i) / 4] >> 2 * (3 - (i + x) % 4) & 3);
                    buffer[offset + 2 * i + 1] = ((buffer[offset + 2 * i] >= chromaKeyMask[0] && buffer[offset + 2 * i] <= chromaKeyMask[1]) ? ((byte)0) : byte.MaxValue);
                }
            }
            else if (base.image.BitsPerComponent == 4)
            {
                int byteCount = (x % 2 + count + 1) / 2;
                byte[] data = new byte[byteCount];
                dataIndex = y * dataLength + x / 2;
                base.image.ImageStream.Position = dataIndex;
                base.image.ImageStream.Read(data, 0, byteCount);
                for (int i = 0; i < count; i++)
                {
                    // Even columns take the high nibble and odd columns the low nibble, which
                    // gives indexes 0 to 15.
                    buffer[offset + 2 * i] = (byte)(data[(x % 2 + i) / 2] >> 4 * (1 - (x + i) % 2) & 0xF);
                    buffer[offset + 2 * i + 1] = ((buffer[offset + 2 * i] >= chromaKeyMask[0] && buffer[offset + 2 * i] <= chromaKeyMask[1]) ? ((byte)0) : byte.MaxValue);
                }
            }
            else if (base.image.BitsPerComponent == 8)
            {
                int byteCount = count;
                byte[] data = new byte[byteCount];
                dataIndex = y * dataLength + x;
                base.image.ImageStream.Position = dataIndex;
                base.image.ImageStream.Read(data, 0, byteCount);
                for (int i = 0; i < count; i++)
                {
                    buffer[offset + 2 * i] = data[i];
                    buffer[offset + 2 * i + 1] = ((buffer[offset + 2 * i] >= chromaKeyMask[0] && buffer[offset + 2 * i] <= chromaKeyMask[1]) ? ((byte)0) : byte.MaxValue);
                }
            }
        }
    }
}
