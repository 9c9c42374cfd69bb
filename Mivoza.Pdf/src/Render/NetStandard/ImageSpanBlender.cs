/*
 * Callback over two surfaces, coordinates, integer parameters, a colour byte array with its
 * offset, and a flag.
 */
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal delegate void ImageSpanBlender(PdfRenderingSurface dst, int dstX, int dstY, PdfRenderingSurface src, int u, int v, int fa, int fb, int w, int alpha, byte[] color, int colorOffset, bool isHorizontal);
}
