/*
 * Exposes a surface's bitmap as an int array through Bitmap.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal interface IIntBitmapSurface
    {
        int[] Bitmap { get; }
    }
}
