/*
 * Keeps the content in a byte array that may be longer than the content itself. length marks where
 * the content ends, and position can be any value from zero up, even past length. Reads stop at
 * length. Writes grow the array as needed and move length forward. When a write starts past
 * length, or SetLength grows the content, the gap is zeroed first. This matters because an array
 * handed to a constructor is used as it is, so bytes past length can still hold old data.
 */
using System;
using System.IO;

namespace Mivoza.Pdf.Core
{
    /// <summary>
    /// A growable in-memory stream that can be read, written and sought.
    /// </summary>
    public class PdfBlockStream : PdfStream
    {
        private byte[] buffer;
        private int length;
        private int position;

        public PdfBlockStream()
        {
            this.buffer = new byte[256];
        }

        /// <summary>
        /// Wraps <paramref name="data"/> (not copied) as the whole content.
        /// </summary>
        public PdfBlockStream(byte[] data)
            : this(data, data.Length)
        {
        }

        internal PdfBlockStream(byte[] data, int length)
        {
            this.buffer = data;
            this.length = length;
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { return this.length; }
        }

        public override long Position
        {
            get { return this.position; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                this.position = (int)value;
            }
        }

        /// <summary>
        /// Copies at most length minus position bytes. At or past the end it returns 0, which is
        /// how a stream signals no more data.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int available = this.length - this.position;
            if (available <= 0)
            {
                return 0;
            }
            if (count > available)
            {
                count = available;
            }
            Buffer.BlockCopy(this.buffer, this.position, buffer, offset, count);
            this.position += count;
            return count;
        }

        public override int ReadByte()
        {
            return this.position < this.length ? this.buffer[this.position++] : -1;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // An offset from End counts from length, not from the array size. The Position setter
            // rejects a negative target. For example, with length 10, Seek(-4, End) gives 6.
            long target = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? this.position + offset : this.length + offset;
            this.Position = target;
            return this.position;
        }

        public override void SetLength(long value)
        {
            this.EnsureCapacity((int)value);
            if (value > this.length)
            {
                // The new range is cleared because an array that was shrunk earlier, or wrapped
                // with a shorter length, still holds its old bytes there.
                Array.Clear(this.buffer, this.length, (int)value - this.length);
            }
            this.length = (int)value;
            if (this.position > this.length)
            {
                this.position = this.length;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            int end = this.position + count;
            this.EnsureCapacity(end);
            // If position is past length, the skipped bytes are zeroed so that they read as 0
            // rather than as leftover data.
            if (this.position > this.length)
            {
                Array.Clear(this.buffer, this.length, this.position - this.length);
            }
            Buffer.BlockCopy(buffer, offset, this.buffer, this.position, count);
            this.position = end;
            if (end > this.length)
            {
                this.length = end;
            }
        }

        public override void WriteByte(byte value)
        {
            this.EnsureCapacity(this.position + 1);
            if (this.position > this.length)
            {
                Array.Clear(this.buffer, this.length, this.position - this.length);
            }
            this.buffer[this.position++] = value;
            if (this.position > this.length)
            {
                this.length = this.position;
            }
        }

        public override void WriteTo(Stream stream)
        {
            stream.Write(this.buffer, 0, this.length);
        }

        public override PdfStream Clone()
        {
            byte[] copy = new byte[this.length];
            Buffer.BlockCopy(this.buffer, 0, copy, 0, this.length);
            PdfBlockStream clone = new PdfBlockStream(copy);
            // Only the content is copied, so the clone's array is exactly length bytes long.
            // Position is kept as it is and may lie beyond that.
            clone.position = this.position;
            return clone;
        }

        /// <summary>
        /// A copy of the content.
        /// </summary>
        public byte[] ToArray()
        {
            byte[] copy = new byte[this.length];
            Buffer.BlockCopy(this.buffer, 0, copy, 0, this.length);
            return copy;
        }

        private void EnsureCapacity(int size)
        {
            if (size > this.buffer.Length)
            {
                // The array at least doubles, never dropping below 256 bytes. A 256-byte array
                // asked for 300 grows to 512, and a 512-byte array asked for 1200 grows to 1200.
                int newSize = Math.Max(size, Math.Max(256, this.buffer.Length * 2));
                byte[] grown = new byte[newSize];
                // Only content bytes are copied, and the rest of the new array starts as zeros.
                Buffer.BlockCopy(this.buffer, 0, grown, 0, this.length);
                this.buffer = grown;
            }
        }
    }
}
