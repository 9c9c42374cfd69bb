namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Unlike FillPathHandler, it carries no fill mode and no text-path flag.
    /// </summary>
    internal delegate void StrokePathHandler(Mivoza.Pdf.Rendering.Core.GraphicPath path, Mivoza.Pdf.Rendering.PdfRenderingGraphicsState gs);
}
