using Mivoza.Pdf.Rendering;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Takes only the graphics state, like GroupHelper, SymbolLayout and TextFile, yet none of them
    /// are interchangeable.
    /// </summary>
    internal delegate void ConnectionType(PdfRenderingGraphicsState gs);
}
