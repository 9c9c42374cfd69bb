/*
 * Writes a PNG image: the signature, an IHDR chunk, one IDAT chunk and an IEND chunk. The IDAT
 * body is a zlib stream assembled by hand: a two-byte header, raw deflate output from
 * DeflateStream, and an Adler-32 trailer computed alongside it. Pixel rows are read in order from
 * the PdfStream, so a call to Encode consumes that stream. The CRC table is built once and shared
 * by every chunk.
 */
using System;
using System.IO;
using System.IO.Compression;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Imaging.Png
{
    /// <summary>
    /// Writes pixel data as a PNG image. With 8 bits per component the colour type follows the
    /// data length: 4 bytes per pixel RGBA, 3 RGB, 2 gray with alpha, 1 gray; with 1 bit per
    /// component the data holds packed gray rows, (width + 7) / 8 bytes each.
    /// </summary>
    public class PngEncoder
    {
        private static readonly uint[] CrcTable = MakeCrcTable();

        private readonly int width;
        private readonly int height;
        private readonly PdfStream data;

        public PngEncoder(int width, int height, PdfStream data)
        {
            this.width = width;
            this.height = height;
            this.data = data;
            BitsPerComponent = 8;
        }

        public int BitsPerComponent { get; set; }

        public void Encode(Stream stream)
        {
            int channels = 1;
            byte colorType = 0;
            // Packed 1-bit rows need one byte per 8 pixels, so 10 pixels need 2 bytes.
            int rowLength = (width + 7) / 8;
            if (BitsPerComponent != 1)
            {
                // The channel count comes from the data length; a 10x10 image with 300 bytes gives
                // 3, which is colour type 2. Any count other than 2, 3 or 4 is written as gray.
                channels = (int)(data.Length / ((long)width * height));
                colorType = channels == 4 ? (byte)6 : channels == 3 ? (byte)2 : channels == 2 ? (byte)4 : (byte)0;
                rowLength = width * channels;
            }

            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);

            byte[] header = new byte[13];
            WriteInt(header, 0, (uint)width);
            WriteInt(header, 4, (uint)height);
            // Bytes 10 to 12 (compression, filter, interlace) stay 0 from the new array.
            header[8] = (byte)BitsPerComponent;
            header[9] = colorType;
            WriteChunk(stream, "IHDR", header, header.Length);

            MemoryStream compressed = new MemoryStream();
            // zlib header: deflate, 32K window, default level; check bits make 0x789C divisible by 31.
            compressed.WriteByte(0x78);
            compressed.WriteByte(0x9C);
            // Adler-32 runs over the uncompressed bytes, including each filter byte, because the
            // zlib trailer checks the data before compression.
            uint adlerA = 1, adlerB = 0;
            byte[] row = new byte[rowLength + 1];
            // leaveOpen keeps compressed usable after disposal flushes the final deflate block, so
            // the trailer can follow it.
            using (DeflateStream deflate = new DeflateStream(compressed, CompressionLevel.Optimal, true))
            {
                for (int y = 0; y < height; y++)
                {
                    // Filter type 0 (none) in front of every row.
                    row[0] = 0;
                    int read = 0;
                    while (read < rowLength)
                    {
                        int n = data.Read(row, 1 + read, rowLength - read);
                        if (n <= 0)
                        {
                            // When the data runs short, the rest of the row is written as zeros.
                            Array.Clear(row, 1 + read, rowLength - read);
                            break;
                        }
                        read += n;
                    }
                    for (int i = 0; i < row.Length; i++)
                    {
                        adlerA = (adlerA + row[i]) % 65521;
                        adlerB = (adlerB + adlerA) % 65521;
                    }
                    deflate.Write(row, 0, row.Length);
                }
            }
            byte[] adler = new byte[4];
            WriteInt(adler, 0, (adlerB << 16) | adlerA);
            compressed.Write(adler, 0, 4);
            // GetBuffer can be longer than the written content, so only compressed.Length bytes
            // are written.
            WriteChunk(stream, "IDAT", compressed.GetBuffer(), (int)compressed.Length);
            WriteChunk(stream, "IEND", new byte[0], 0);
        }

        private static void WriteChunk(Stream stream, string type, byte[] body, int length)
        {
            byte[] field = new byte[4];
            WriteInt(field, 0, (uint)length);
            stream.Write(field, 0, 4);
            byte[] typeBytes = new byte[] { (byte)type[0], (byte)type[1], (byte)type[2], (byte)type[3] };
            stream.Write(typeBytes, 0, 4);
            stream.Write(body, 0, length);
            // The chunk CRC covers the type and the body but not the length, starting at
            // 0xFFFFFFFF and inverted at the end.
            uint crc = UpdateCrc(0xFFFFFFFF, typeBytes, 4);
            crc = UpdateCrc(crc, body, length) ^ 0xFFFFFFFF;
            WriteInt(field, 0, crc);
            stream.Write(field, 0, 4);
        }

        private static uint UpdateCrc(uint crc, byte[] buffer, int length)
        {
            for (int i = 0; i < length; i++)
            {
                crc = CrcTable[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        private static uint[] MakeCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    // This uses the reflected CRC-32 polynomial that PNG chunks use.
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        private static void WriteInt(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
