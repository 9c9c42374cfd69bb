/*
 * Declares three named values with implicit underlying ints 0, 1 and 2.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal enum SurfaceStorageFamily
    {
        currentCancel,
        previousManager,
        activeNode,
    }
}
