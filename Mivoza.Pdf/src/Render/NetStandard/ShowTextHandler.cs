/*
 * Declares a delegate that takes a PdfRenderingGraphicsState and returns nothing.
 */
using Mivoza.Pdf.Rendering;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal delegate void ShowTextHandler(PdfRenderingGraphicsState gs);
}
