using System.IO;

namespace Mivoza.Pdf.Services
{
    /// <summary>
    /// Reads big-endian numbers from font data. The byte array is a scratch buffer of at least 4
    /// bytes; bytes past the end of the stream read as 0.
    /// </summary>
    public static class PdfNumberReader
    {
        public static byte ReadByte(Stream stream)
        {
            int value = stream.ReadByte();
            return value < 0 ? (byte)0 : (byte)value;
        }

        public static short ReadShort(Stream stream, byte[] buffer)
        {
            Fill(stream, buffer, 2);
            return (short)((buffer[0] << 8) | buffer[1]);
        }

        public static ushort ReadUShort(Stream stream, byte[] buffer)
        {
            Fill(stream, buffer, 2);
            return (ushort)((buffer[0] << 8) | buffer[1]);
        }

        public static int ReadInt(Stream stream, byte[] buffer)
        {
            Fill(stream, buffer, 4);
            return (buffer[0] << 24) | (buffer[1] << 16) | (buffer[2] << 8) | buffer[3];
        }

        public static uint ReadUInt(Stream stream, byte[] buffer)
        {
            return (uint)ReadInt(stream, buffer);
        }

        /// <summary>
        /// A signed 16.16 fixed-point number.
        /// </summary>
        public static double ReadFixed(Stream stream, byte[] buffer)
        {
            return ReadInt(stream, buffer) / 65536.0;
        }

        /// <summary>
        /// A signed 2.14 fixed-point number.
        /// </summary>
        public static double ReadF2Dot14(Stream stream, byte[] buffer)
        {
            return ReadShort(stream, buffer) / 16384.0;
        }

        private static void Fill(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }
            for (int i = read; i < count; i++)
            {
                buffer[i] = 0;
            }
        }
    }
}
