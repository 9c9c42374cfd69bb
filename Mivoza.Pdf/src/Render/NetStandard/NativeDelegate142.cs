using Mivoza.Pdf.Rendering;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Shares its signature with SymbolLayout but remains a distinct, non-assignable delegate type.
    /// </summary>
    internal delegate void TextFile(PdfRenderingGraphicsState gs);
}
