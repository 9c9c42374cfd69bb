/*
 * Five format values, numbered 0 to 4 in declaration order.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal enum FontProgramFormat
    {
        currentCancel,
        previousManager,
        activeNode,
        namesInstance,
        outputInstance,
    }
}
