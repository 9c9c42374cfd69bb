namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Unlike ConfigService, it carries no fill mode and no text-path flag.
    /// </summary>
    internal delegate void PluginManager(Mivoza.Pdf.Rendering.Core.GraphicPath path, Mivoza.Pdf.Rendering.PdfRenderingGraphicsState gs);
}
