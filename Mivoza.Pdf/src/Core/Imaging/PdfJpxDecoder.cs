// Stand-in for a JPEG 2000 (JPXDecode) codec. No JPEG 2000 decoder is served as a package, and
// writing one would outgrow what the renderer calls; images with this filter are not decoded (the
// renderer then skips them).
using System;

namespace Mivoza.Pdf.Imaging
{
    /// <summary>
    /// JPXDecode: not supported; always throws <see cref="NotSupportedException"/>.
    /// </summary>
    internal static class PdfJpxDecoder
    {
        internal static byte[] Decode(byte[] data, int width, int height, int components)
        {
            throw new NotSupportedException("JPXDecode (JPEG 2000) images are not supported.");
        }
    }
}
