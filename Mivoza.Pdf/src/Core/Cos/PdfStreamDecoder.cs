using System;
using System.IO;
using System.IO.Compression;

namespace Mivoza.Pdf.Core.Cos
{
    /// <summary>
    /// The generic stream filters: FlateDecode and LZWDecode (with PNG and TIFF predictors),
    /// ASCIIHexDecode, ASCII85Decode and RunLengthDecode. Full names and the inline-image
    /// abbreviations are accepted.
    /// </summary>
    internal static class PdfStreamDecoder
    {
        /// <summary>
        /// Applies the filter chain to <paramref name="data"/>. When <paramref name="stopAtImageFilter"/>
        /// is set, decoding stops before an image-only filter (DCT, CCITT, JBIG2, JPX), which is
        /// returned in <paramref name="imageFilter"/> with its parameters; otherwise such a filter
        /// throws <see cref="NotSupportedException"/>.
        /// </summary>
        internal static byte[] Decode(byte[] data, PdfCosObject filter, PdfCosObject decodeParms, bool stopAtImageFilter, out PdfCosName imageFilter, out PdfCosDictionary imageParms)
        {
            imageFilter = null;
            imageParms = null;

            PdfCosArray filters = filter as PdfCosArray;
            if (filters == null)
            {
                filters = new PdfCosArray();
                if (filter is PdfCosName)
                {
                    filters.Add(filter);
                }
            }
            PdfCosArray parms = decodeParms as PdfCosArray;

            for (int i = 0; i < filters.Length; i++)
            {
                PdfCosName name = filters[i] as PdfCosName;
                if (name == null)
                {
                    continue;
                }
                PdfCosDictionary p = parms != null ? parms[i] as PdfCosDictionary : (i == 0 ? decodeParms as PdfCosDictionary : null);

                switch (name.Value)
                {
                    case "/FlateDecode":
                    case "/Fl":
                        data = ApplyPredictor(Inflate(data), p);
                        break;
                    case "/LZWDecode":
                    case "/LZW":
                        data = ApplyPredictor(LzwDecode(data, p == null ? 1 : (int)p.GetKeyValueAsNumber(PdfNames.EarlyChange, 1)), p);
                        break;
                    case "/ASCIIHexDecode":
                    case "/AHx":
                        data = AsciiHexDecode(data);
                        break;
                    case "/ASCII85Decode":
                    case "/A85":
                        data = Ascii85Decode(data);
                        break;
                    case "/RunLengthDecode":
                    case "/RL":
                        data = RunLengthDecode(data);
                        break;
                    case "/Crypt":
                        // Identity crypt filter: nothing is encrypted in an in-memory document.
                        break;
                    case "/DCTDecode":
                    case "/DCT":
                    case "/CCITTFaxDecode":
                    case "/CCF":
                    case "/JBIG2Decode":
                    case "/JPXDecode":
                        if (stopAtImageFilter)
                        {
                            imageFilter = name;
                            imageParms = p;
                            return data;
                        }
                        throw new NotSupportedException("The " + name.Value.Substring(1) + " filter is an image codec and is not supported by the stream decoder.");
                    default:
                        throw new NotSupportedException("Unknown stream filter " + name.Value + ".");
                }
            }
            return data;
        }

        /// <summary>
        /// zlib data: the 2-byte header is skipped and the rest inflated (the Adler-32 trailer is not
        /// needed). Data without a zlib header is inflated as raw deflate. A damaged tail ends the
        /// output with what was decoded so far.
        /// </summary>
        internal static byte[] Inflate(byte[] data)
        {
            int start = 0;
            if (data.Length >= 2 && (data[0] & 0x0F) == 8 && ((data[0] << 8) | data[1]) % 31 == 0)
            {
                start = (data[1] & 0x20) != 0 ? 6 : 2;
            }

            MemoryStream output = new MemoryStream();
            using (DeflateStream inflater = new DeflateStream(new MemoryStream(data, start, Math.Max(0, data.Length - start)), CompressionMode.Decompress))
            {
                byte[] buffer = new byte[16384];
                try
                {
                    int read;
                    while ((read = inflater.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                    }
                }
                catch (InvalidDataException)
                {
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Undoes the /Predictor of /DecodeParms: 2 = TIFF horizontal differencing, 10-15 = PNG row
        /// filters (the filter type byte at the start of each row decides).
        /// </summary>
        internal static byte[] ApplyPredictor(byte[] data, PdfCosDictionary parms)
        {
            if (parms == null)
            {
                return data;
            }
            int predictor = (int)parms.GetKeyValueAsNumber(PdfNames.Predictor, 1);
            if (predictor < 2)
            {
                return data;
            }
            int colors = Math.Max(1, (int)parms.GetKeyValueAsNumber(PdfNames.Colors, 1));
            int bpc = Math.Max(1, (int)parms.GetKeyValueAsNumber(PdfNames.BitsPerComponent, 8));
            int columns = Math.Max(1, (int)parms.GetKeyValueAsNumber(PdfNames.Columns, 1));
            int bytesPerPixel = Math.Max(1, (colors * bpc + 7) / 8);
            int rowLength = (colors * bpc * columns + 7) / 8;

            if (predictor == 2)
            {
                return TiffPredictor(data, colors, bpc, columns, rowLength);
            }
            return PngPredictor(data, bytesPerPixel, rowLength);
        }

        private static byte[] PngPredictor(byte[] data, int bpp, int rowLength)
        {
            int rows = (data.Length + rowLength) / (rowLength + 1);
            byte[] output = new byte[rows * rowLength];
            byte[] previous = new byte[rowLength];
            int src = 0;
            int outRows = 0;
            for (int row = 0; row < rows && src < data.Length; row++)
            {
                int type = data[src++];
                int dst = row * rowLength;
                int count = Math.Min(rowLength, data.Length - src);
                Buffer.BlockCopy(data, src, output, dst, count);
                src += count;

                for (int i = 0; i < rowLength; i++)
                {
                    int left = i >= bpp ? output[dst + i - bpp] : 0;
                    int up = previous[i];
                    int upLeft = i >= bpp ? previous[i - bpp] : 0;
                    int raw = output[dst + i];
                    switch (type)
                    {
                        case 1:
                            raw += left;
                            break;
                        case 2:
                            raw += up;
                            break;
                        case 3:
                            raw += (left + up) >> 1;
                            break;
                        case 4:
                            int pa = Math.Abs(up - upLeft);
                            int pb = Math.Abs(left - upLeft);
                            int pc = Math.Abs(left + up - 2 * upLeft);
                            raw += pa <= pb && pa <= pc ? left : pb <= pc ? up : upLeft;
                            break;
                    }
                    output[dst + i] = (byte)raw;
                }
                Buffer.BlockCopy(output, dst, previous, 0, rowLength);
                outRows++;
            }
            if (outRows * rowLength != output.Length)
            {
                Array.Resize(ref output, outRows * rowLength);
            }
            return output;
        }

        private static byte[] TiffPredictor(byte[] data, int colors, int bpc, int columns, int rowLength)
        {
            byte[] output = (byte[])data.Clone();
            int rows = output.Length / rowLength;
            for (int row = 0; row < rows; row++)
            {
                int start = row * rowLength;
                if (bpc == 8)
                {
                    for (int i = colors; i < rowLength; i++)
                    {
                        output[start + i] = (byte)(output[start + i] + output[start + i - colors]);
                    }
                }
                else if (bpc == 16)
                {
                    for (int i = 2 * colors; i + 1 < rowLength; i += 2)
                    {
                        int value = ((output[start + i] << 8) | output[start + i + 1]) + ((output[start + i - 2 * colors] << 8) | output[start + i + 1 - 2 * colors]);
                        output[start + i] = (byte)(value >> 8);
                        output[start + i + 1] = (byte)value;
                    }
                }
                else
                {
                    // 1, 2 and 4 bits per component: add the same component of the previous pixel.
                    int mask = (1 << bpc) - 1;
                    int[] previous = new int[colors];
                    for (int x = 0; x < columns; x++)
                    {
                        for (int c = 0; c < colors; c++)
                        {
                            int bit = (x * colors + c) * bpc;
                            int index = start + (bit >> 3);
                            int shift = 8 - bpc - (bit & 7);
                            int value = ((output[index] >> shift) + previous[c]) & mask;
                            output[index] = (byte)((output[index] & ~(mask << shift)) | (value << shift));
                            previous[c] = value;
                        }
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// LZW with 9 to 12 bit codes, 256 = clear table, 257 = end of data. With EarlyChange 1 the
        /// code width grows one code early.
        /// </summary>
        internal static byte[] LzwDecode(byte[] data, int earlyChange)
        {
            MemoryStream output = new MemoryStream();
            byte[][] table = new byte[4096][];
            for (int i = 0; i < 256; i++)
            {
                table[i] = new byte[] { (byte)i };
            }
            int next = 258;
            int codeLength = 9;
            byte[] previous = null;

            int bitBuffer = 0;
            int bitCount = 0;
            int pos = 0;
            while (true)
            {
                while (bitCount < codeLength && pos < data.Length)
                {
                    bitBuffer = (bitBuffer << 8) | data[pos++];
                    bitCount += 8;
                }
                if (bitCount < codeLength)
                {
                    break;
                }
                int code = (bitBuffer >> (bitCount - codeLength)) & ((1 << codeLength) - 1);
                bitCount -= codeLength;

                if (code == 256)
                {
                    next = 258;
                    codeLength = 9;
                    previous = null;
                    continue;
                }
                if (code == 257)
                {
                    break;
                }

                byte[] entry;
                if (code < next && table[code] != null)
                {
                    entry = table[code];
                }
                else if (code == next && previous != null)
                {
                    entry = new byte[previous.Length + 1];
                    Buffer.BlockCopy(previous, 0, entry, 0, previous.Length);
                    entry[previous.Length] = previous[0];
                }
                else
                {
                    break;
                }

                output.Write(entry, 0, entry.Length);

                if (previous != null && next < 4096)
                {
                    byte[] added = new byte[previous.Length + 1];
                    Buffer.BlockCopy(previous, 0, added, 0, previous.Length);
                    added[previous.Length] = entry[0];
                    table[next++] = added;
                }
                previous = entry;

                if (next + earlyChange >= (1 << codeLength) && codeLength < 12)
                {
                    codeLength++;
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Pairs of hexadecimal digits; white space is skipped, '>' ends the data and a lone last
        /// digit is followed by 0.
        /// </summary>
        internal static byte[] AsciiHexDecode(byte[] data)
        {
            MemoryStream output = new MemoryStream(data.Length / 2);
            int high = -1;
            for (int i = 0; i < data.Length; i++)
            {
                int c = data[i];
                if (c == '>')
                {
                    break;
                }
                int v = HexValue(c);
                if (v < 0)
                {
                    continue;
                }
                if (high < 0)
                {
                    high = v;
                }
                else
                {
                    output.WriteByte((byte)((high << 4) | v));
                    high = -1;
                }
            }
            if (high >= 0)
            {
                output.WriteByte((byte)(high << 4));
            }
            return output.ToArray();
        }

        internal static int HexValue(int c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            return -1;
        }

        /// <summary>
        /// Base-85 groups of five characters '!'..'u' for four bytes, 'z' for four zero bytes, '~>'
        /// ends the data; a final partial group of n characters gives n-1 bytes.
        /// </summary>
        internal static byte[] Ascii85Decode(byte[] data)
        {
            MemoryStream output = new MemoryStream(data.Length);
            long group = 0;
            int count = 0;
            int start = 0;
            if (data.Length >= 2 && data[0] == '<' && data[1] == '~')
            {
                start = 2;
            }
            for (int i = start; i < data.Length; i++)
            {
                int c = data[i];
                if (c == '~')
                {
                    break;
                }
                if (c == 'z' && count == 0)
                {
                    output.Write(new byte[4], 0, 4);
                    continue;
                }
                if (c < '!' || c > 'u')
                {
                    continue;
                }
                group = group * 85 + (c - '!');
                count++;
                if (count == 5)
                {
                    output.WriteByte((byte)(group >> 24));
                    output.WriteByte((byte)(group >> 16));
                    output.WriteByte((byte)(group >> 8));
                    output.WriteByte((byte)group);
                    group = 0;
                    count = 0;
                }
            }
            if (count > 1)
            {
                for (int i = count; i < 5; i++)
                {
                    group = group * 85 + 84;
                }
                for (int i = 0; i < count - 1; i++)
                {
                    output.WriteByte((byte)(group >> (24 - 8 * i)));
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Length byte 0-127: copy the next length+1 bytes; 129-255: repeat the next byte 257-length
        /// times; 128: end of data.
        /// </summary>
        internal static byte[] RunLengthDecode(byte[] data)
        {
            MemoryStream output = new MemoryStream(data.Length * 2);
            int i = 0;
            while (i < data.Length)
            {
                int length = data[i++];
                if (length == 128)
                {
                    break;
                }
                if (length < 128)
                {
                    int count = Math.Min(length + 1, data.Length - i);
                    output.Write(data, i, count);
                    i += count;
                }
                else if (i < data.Length)
                {
                    byte value = data[i++];
                    for (int k = 0; k < 257 - length; k++)
                    {
                        output.WriteByte(value);
                    }
                }
            }
            return output.ToArray();
        }
    }
}
