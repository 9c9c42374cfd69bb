using Mivoza.Pdf.Rendering;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Has the same shape as RestoreGraphicsStateHandler, but is a separate delegate type that needs explicit
    /// wrapping to convert.
    /// </summary>
    internal delegate void SaveGraphicsStateHandler(PdfRenderingGraphicsState gs);
}
