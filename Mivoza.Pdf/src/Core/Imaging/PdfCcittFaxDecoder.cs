using System;
using System.IO;
using BitMiracle.LibTiff.Classic;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Imaging
{
    /// <summary>
    /// CCITTFaxDecode, handed to LibTiff's fax codecs: the data is wrapped as the only strip of an
    /// in-memory TIFF (K &lt; 0 Group 4, K &gt; 0 Group 3 two-dimensional, K = 0 Group 3 one-dimensional,
    /// or modified Huffman when rows are byte aligned) and read back row by row. The codec gives
    /// 1 for black; without /BlackIs1 PDF wants 0 for black, so the rows are inverted then.
    /// </summary>
    internal static class PdfCcittFaxDecoder
    {
        internal static byte[] Decode(byte[] data, PdfCosDictionary parms, int width, int height)
        {
            int k = 0;
            int columns = 1728;
            int rows = height;
            bool blackIs1 = false;
            bool byteAlign = false;
            if (parms != null)
            {
                k = (int)parms.GetKeyValueAsNumber(new PdfCosName("/K"), 0);
                columns = (int)parms.GetKeyValueAsNumber(PdfNames.Columns, 1728);
                rows = (int)parms.GetKeyValueAsNumber(new PdfCosName("/Rows"), height);
                PdfCosBoolean b = parms[PdfNames.BlackIs1] as PdfCosBoolean;
                blackIs1 = b != null && b.Value;
                PdfCosBoolean a = parms[new PdfCosName("/EncodedByteAlign")] as PdfCosBoolean;
                byteAlign = a != null && a.Value;
            }
            if (rows <= 0)
            {
                rows = height;
            }

            byte[] decoded = DecodeStrip(data, columns, rows, k, byteAlign);
            int rowLength = (columns + 7) / 8;
            int outRowLength = (width + 7) / 8;
            byte[] samples = new byte[outRowLength * height];
            for (int y = 0; y < Math.Min(rows, height); y++)
            {
                Buffer.BlockCopy(decoded, y * rowLength, samples, y * outRowLength, Math.Min(rowLength, outRowLength));
            }
            if (!blackIs1)
            {
                for (int i = 0; i < samples.Length; i++)
                {
                    samples[i] = (byte)~samples[i];
                }
            }
            return samples;
        }

        /// <summary>
        /// Decodes one fax-coded strip of <paramref name="columns"/> × <paramref name="rows"/> pixels
        /// into packed rows (1 = black).
        /// </summary>
        internal static byte[] DecodeStrip(byte[] data, int columns, int rows, int k, bool byteAlign)
        {
            int rowLength = (columns + 7) / 8;
            byte[] result = new byte[rowLength * rows];
            MemoryStream file = new MemoryStream();
            using (BitMiracle.LibTiff.Classic.Tiff writer = BitMiracle.LibTiff.Classic.Tiff.ClientOpen("ccitt", "w", file, new TiffStream()))
            {
                writer.SetField(TiffTag.IMAGEWIDTH, columns);
                writer.SetField(TiffTag.IMAGELENGTH, rows);
                writer.SetField(TiffTag.BITSPERSAMPLE, 1);
                writer.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                writer.SetField(TiffTag.ROWSPERSTRIP, rows);
                writer.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
                writer.SetField(TiffTag.FILLORDER, FillOrder.MSB2LSB);
                if (k < 0)
                {
                    writer.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX4);
                }
                else if (k == 0 && byteAlign)
                {
                    writer.SetField(TiffTag.COMPRESSION, Compression.CCITTRLE);
                }
                else
                {
                    writer.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX3);
                    Group3Opt options = k > 0 ? Group3Opt.ENCODING2D : 0;
                    if (byteAlign)
                    {
                        options |= Group3Opt.FILLBITS;
                    }
                    writer.SetField(TiffTag.GROUP3OPTIONS, options);
                }
                writer.WriteRawStrip(0, data, data.Length);
                writer.WriteDirectory();
            }

            // Closing the writer closed the stream; its bytes are read again from a new one.
            file = new MemoryStream(file.ToArray());
            using (BitMiracle.LibTiff.Classic.Tiff reader = BitMiracle.LibTiff.Classic.Tiff.ClientOpen("ccitt", "r", file, new TiffStream()))
            {
                byte[] row = new byte[Math.Max(rowLength, reader.ScanlineSize())];
                for (int y = 0; y < rows; y++)
                {
                    if (!reader.ReadScanline(row, y))
                    {
                        break;
                    }
                    Buffer.BlockCopy(row, 0, result, y * rowLength, rowLength);
                }
            }
            return result;
        }
    }
}
