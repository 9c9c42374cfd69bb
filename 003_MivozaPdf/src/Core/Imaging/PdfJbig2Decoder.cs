using System;
using JBig2Decoder.NETStandard;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Imaging
{
    /// <summary>
    /// JBIG2Decode, handed to JBig2Decoder.NETStandard: the embedded stream (with the segments of
    /// /JBIG2Globals first) gives page 1 as packed rows with 1 for black; PDF wants 0 for black
    /// (like an image with /Decode [0 1] on DeviceGray), so the rows are inverted.
    /// </summary>
    internal static class PdfJbig2Decoder
    {
        internal static byte[] Decode(byte[] data, PdfCosDictionary parms, int width, int height)
        {
            JBIG2StreamDecoder decoder = new JBIG2StreamDecoder();
            PdfCosStream globals = parms != null ? parms[new PdfCosName("/JBIG2Globals")] as PdfCosStream : null;
            if (globals != null)
            {
                System.IO.MemoryStream globalData = new System.IO.MemoryStream();
                globals.DecodedStream.CopyTo(globalData);
                decoder.SetGlobalData(globalData.ToArray());
            }
            int decodedWidth;
            int decodedHeight;
            byte[] page = decoder.DecodeJBIG2(data, out decodedWidth, out decodedHeight);
            if (page == null)
            {
                return null;
            }

            int rowLength = (decodedWidth + 7) / 8;
            int outRowLength = (width + 7) / 8;
            byte[] samples = new byte[outRowLength * height];
            for (int y = 0; y < Math.Min(height, decodedHeight); y++)
            {
                int count = Math.Min(Math.Min(rowLength, outRowLength), page.Length - y * rowLength);
                if (count <= 0)
                {
                    break;
                }
                Buffer.BlockCopy(page, y * rowLength, samples, y * outRowLength, count);
            }
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = (byte)~samples[i];
            }
            return samples;
        }
    }
}
