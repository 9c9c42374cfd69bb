/*
 * Reads spans of a one-channel image stream at 1, 2, 4, 8 or 16 bits per component and widens
 * every sample to one byte. The constructor fixes the packed row length. Each read then seeks the
 * image stream to row y and the byte holding column x, reads just the bytes the span touches, and
 * unpacks count samples into buffer at offset. An image gets two bytes per pixel, the gray value
 * and then an opaque 255 alpha. A mask gets the gray value only.
 */
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Rendering.Core.PixelProviders;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class GrayPixelProvider : PixelProvider
    {
        /// <summary>
        /// Bytes per packed row. Rows start on whole bytes, so a 10-pixel row at 1 bit takes (10 +
        /// 7) / 8 = 2 bytes and at 2 bits takes (10 + 3) / 4 = 3 bytes. Depths not listed leave it
        /// at 0.
        /// </summary>
        private int dataLength;

        /// <summary>
        /// Stream offset of the current read: y * dataLength plus the byte holding column x. Every
        /// read overwrites it.
        /// </summary>
        private int dataIndex;

        internal GrayPixelProvider(PdfVisualImage image, bool isMask)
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
                case 16:
                    dataLength = 2 * image.Width;
                    break;
            }
            // Decides the output layout: one byte per pixel for a mask, two bytes (gray, then
            // alpha) otherwise. buffer must hold count or 2 * count bytes from offset to match.
            base.isMask = isMask;
        }

        internal override void ExitForm(int x, int y, byte[] buffer, int offset)
        {
            // A single pixel is a span of one, so it writes one byte for a mask and two bytes for
            // an image.
            EditEditor(x, y, 1, buffer, offset);
        }

        internal override void EditEditor(int x, int y, int count, byte[] buffer, int offset)
        {
            if (base.image.BitsPerComponent == 1)
            {
                // One byte more than the rounded count is read because the span can start
                // mid-byte. With x = 5 and count = 6, columns 5 to 10 touch bytes 0 and 1, and (6
                // + 7) / 8 + 1 = 2 covers both.
                int byteCount = (count + 7) / 8 + 1;
                byte[] data = new byte[byteCount];
                dataIndex = y * dataLength + x / 8;
                base.image.ImageStream.Position = dataIndex;
                base.image.ImageStream.Read(data, 0, byteCount);
                if (!isMask)
                {
                    int byteIndex = 0;
                    for (int i = 0; i < count; i++)
                    {
                        // Bits are read most significant first, so column x sits at bit 7 - x % 8
                        // of its byte, and a set bit becomes 255. x itself is advanced per pixel,
                        // and byteIndex moves to the next byte each time x reaches a multiple of
                        // 8.
                        buffer[offset + 2 * i] = (byte)((((data[byteIndex] >> 7 - x % 8) & 1) != 0) ? 255 : 0);
                        buffer[offset + 2 * i + 1] = byte.MaxValue;
                        x++;
                        if (x % 8 == 0 && x != 0)
                        {
                            byteIndex++;
                        }
                    }
                }
                else
                {
                    int byteIndex = 0;
                    for (int i = 0; i < count; i++)
                    {
                        buffer[offset + i] = (byte)((((data[byteIndex] >> 7 - x % 8) & 1) != 0) ? 255 : 0);
                        x++;
                        if (x % 8 == 0 && x != 0)
                        {
                            byteIndex++;
                        }
                    }
                }
            }
            else if (base.image.BitsPerComponent == 2)
            {
                // Bytes are counted from the start of x's byte. With x = 3 and count = 3, columns
                // 3 to 5 need (3 + 3 + 3) / 4 = 2 bytes.
                int byteCount = (x % 4 + count + 3) / 4;
                byte[] data = new byte[byteCount];
                dataIndex = y * dataLength + x / 4;
                base.image.ImageStream.Position = dataIndex;
                base.image.ImageStream.Read(data, 0, byteCount);
                if (!isMask)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // Column x + i lies in byte (x % 4 + i) / 4 at shift 2 * (3 - (x + i) %
                        // 4). Multiplying by 85 spreads the values 0 to 3 over 0, 85, 170 and 255.
                        buffer[offset + 2 * i] = (byte)(((data[(x % 4 + i) / 4] >> 2 * (3 - (x + i) % 4)) & 3) * 85);
                        buffer[offset + 2 * i + 1] = byte.MaxValue;
                    }
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        buffer[offset + i] = (byte)(((data[(x % 4 + i) / 4] >> 2 * (3 - (x + i) % 4)) & 3) * 85);
                    }
                }
            }
            else if (base.image.BitsPerComponent == 4)
            {
                int byteCount = (x % 2 + count + 1) / 2;
                byte[] data = new byte[byteCount];
                dataIndex = y * dataLength + x / 2;
                base.image.ImageStream.Position = dataIndex;
                base.image.ImageStream.Read(data, 0, byteCount);
                if (!isMask)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // Even columns take the high nibble and odd columns the low nibble of
                        // their byte.
                        buffer[offset + 2 * i] = (byte)(data[(x % 2 + i) / 2] >> 4 * (1 - (x + i) % 2) & 0xF);
                        // Adding the value shifted left by 4 repeats the nibble, so 0xA becomes
                        // 0xAA (170) and 0xF becomes 255.
                        buffer[offset + 2 * i] = (byte)(buffer[offset + 2 * i] + (buffer[offset + 2 * i] << 4));
                        buffer[offset + 2 * i + 1] = byte.MaxValue;
                    }
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        buffer[offset + i] = (byte)(data[(x % 2 + i) / 2] >> 4 * (1 - (x + i) % 2) & 0xF);
                        buffer[offset + i] = (byte)(buffer[offset + i] + (buffer[offset + i] << 4));
                    }
                }
            }
            else if (base.image.BitsPerComponent == 8)
            {
                int byteCount = count;
                byte[] data = new byte[byteCount];
                dataIndex = y * dataLength + x;
                base.image.ImageStream.Position = dataIndex;
                base.image.ImageStream.Read(data, 0, byteCount);
                if (!isMask)
                {
                    for (int i = 0; i < count; i++)
                    {
                        buffer[offset + 2 * i] = data[i];
                        buffer[offset + 2 * i + 1] = byte.MaxValue;
                    }
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        buffer[offset + i] = data[i];
                    }
                }
            }
            else
            {
                // Depths other than 1, 2, 4, 8 and 16 return without writing to buffer.
                if (base.image.BitsPerComponent != 16)
                {
                    return;
                }
                int byteCount = 2 * count;
                byte[] data = new byte[byteCount];
                dataIndex = y * dataLength + x * 2;
                base.image.ImageStream.Position = dataIndex;
                base.image.ImageStream.Read(data, 0, byteCount);
                if (!isMask)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // Samples are big-endian. Dividing the 16-bit value by 256 keeps only its
                        // high byte, so 0x12AB gives 0x12.
                        buffer[offset + 2 * i] = (byte)(((int)data[2 * i] * 256 + data[2 * i + 1]) / 256);
                        buffer[offset + 2 * i + 1] = byte.MaxValue;
                    }
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        buffer[offset + i] = (byte)(((int)data[2 * i] * 256 + data[2 * i + 1]) / 256);
                    }
                }
            }
        }
    }
}
