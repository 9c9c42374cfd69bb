using System.IO;

namespace Mivoza.Pdf.Core
{
    /// <summary>
    /// Reads values of 1 to 32 bits, most significant bit first, from a stream (shading meshes).
    /// </summary>
    public class BitStreamReader
    {
        private readonly Stream stream;
        private int current;
        private int bitsLeft;
        private int next;

        public BitStreamReader(Stream stream)
        {
            this.stream = stream;
            this.next = stream.ReadByte();
        }

        /// <summary>
        /// True while a byte that has not been started remains; the unused low bits of a byte already
        /// started are padding.
        /// </summary>
        public bool MoreData
        {
            get { return this.next >= 0; }
        }

        /// <summary>
        /// Reads <paramref name="count"/> bits as an unsigned value; bits past the end read as 0.
        /// </summary>
        public long ReadBits(int count)
        {
            long value = 0;
            while (count > 0)
            {
                if (this.bitsLeft == 0)
                {
                    if (this.next < 0)
                    {
                        value <<= count;
                        break;
                    }
                    this.current = this.next;
                    this.next = this.stream.ReadByte();
                    this.bitsLeft = 8;
                }

                int take = count < this.bitsLeft ? count : this.bitsLeft;
                int shift = this.bitsLeft - take;
                value = (value << take) | (long)((this.current >> shift) & ((1 << take) - 1));
                this.bitsLeft -= take;
                count -= take;
            }
            return value;
        }
    }
}
