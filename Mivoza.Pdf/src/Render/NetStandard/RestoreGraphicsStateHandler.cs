using Mivoza.Pdf.Rendering;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Takes only the graphics state, like SaveGraphicsStateHandler, ShowTextHandler and SoftMaskSetHandler, yet none of them
    /// are interchangeable.
    /// </summary>
    internal delegate void RestoreGraphicsStateHandler(PdfRenderingGraphicsState gs);
}
