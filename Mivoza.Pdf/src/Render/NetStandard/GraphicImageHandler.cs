/*
 * Callback taking a GraphicImage together with a rendering graphics state.
 */
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal delegate void GraphicImageHandler(GraphicImage img, PdfRenderingGraphicsState gs);
}
