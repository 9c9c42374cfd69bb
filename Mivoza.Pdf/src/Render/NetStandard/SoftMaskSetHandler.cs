using Mivoza.Pdf.Rendering;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Shares its signature with ShowTextHandler but remains a distinct, non-assignable delegate type.
    /// </summary>
    internal delegate void SoftMaskSetHandler(PdfRenderingGraphicsState gs);
}
