/*
 * Declares the callback signature for painting a shading under a given rendering graphics state.
 */
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal delegate void PaintShadingHandler(GraphicShading sh, PdfRenderingGraphicsState gs);
}
