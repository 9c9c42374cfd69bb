using System;
using System.IO;
using JBig2Decoder.NETStandard;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Imaging
{
    /// <summary>
    /// JBIG2Decode, handed to JBig2Decoder.NETStandard. The package reads JBIG2 files, so the
    /// embedded segments of the stream get a file header (sequential, one page) and an end-of-file
    /// segment; /JBIG2Globals are given as global data. The package returns 3 bytes per pixel with 0
    /// for black; PDF wants 1 bit per pixel with 0 for black.
    /// </summary>
    internal static class PdfJbig2Decoder
    {
        private static readonly byte[] FileHeader = { 0x97, 0x4A, 0x42, 0x32, 0x0D, 0x0A, 0x1A, 0x0A, 0x01, 0x00, 0x00, 0x00, 0x01 };

        // Segment 0xFFFFFFFF, type 51 (end of file), no referred-to segments, page 0, no data.
        private static readonly byte[] EndOfFile = { 0xFF, 0xFF, 0xFF, 0xFF, 51, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        internal static byte[] Decode(byte[] data, PdfCosDictionary parms, int width, int height)
        {
            JBIG2StreamDecoder decoder = new JBIG2StreamDecoder();
            PdfCosStream globals = parms != null ? parms[new PdfCosName("/JBIG2Globals")] as PdfCosStream : null;
            if (globals != null)
            {
                MemoryStream globalData = new MemoryStream();
                globals.DecodedStream.CopyTo(globalData);
                decoder.SetGlobalData(globalData.ToArray());
            }

            byte[] file = new byte[FileHeader.Length + data.Length + EndOfFile.Length];
            Buffer.BlockCopy(FileHeader, 0, file, 0, FileHeader.Length);
            Buffer.BlockCopy(data, 0, file, FileHeader.Length, data.Length);
            Buffer.BlockCopy(EndOfFile, 0, file, FileHeader.Length + data.Length, EndOfFile.Length);

            int decodedWidth;
            int decodedHeight;
            byte[] page = decoder.DecodeJBIG2(file, out decodedWidth, out decodedHeight);
            if (page == null)
            {
                return null;
            }

            int rowLength = (width + 7) / 8;
            byte[] samples = new byte[rowLength * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = (y * decodedWidth + x) * 3;
                    bool white = x >= decodedWidth || y >= decodedHeight || index >= page.Length || page[index] != 0;
                    if (white)
                    {
                        samples[y * rowLength + (x >> 3)] |= (byte)(0x80 >> (x & 7));
                    }
                }
            }
            return samples;
        }
    }
}
