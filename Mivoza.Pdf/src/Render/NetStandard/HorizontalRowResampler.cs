/*
 * Callback taking an int destination array, a source surface, start indices and weights.
 */
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal delegate void HorizontalRowResampler(int[] dst, int dstIndex, PdfRenderingSurface src, int srcIndex, ResampleWeightTable weights);
}
