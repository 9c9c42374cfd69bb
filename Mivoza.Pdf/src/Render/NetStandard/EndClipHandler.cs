/*
 * Callback type that takes no arguments and returns nothing.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal delegate void EndClipHandler();
}
