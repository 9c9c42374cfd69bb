/*
 * Holds one patch's data: a 4×4 grid of PatchPoint values and four rows of
 * GraphicShading.StackDepth doubles, both allocated by the constructor.
 */
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.Core
{
    internal class PatchData
    {
        internal PatchPoint[][] Coordinate
        {
            get;
            set;
        }

        internal double[][] Function
        {
            get;
            set;
        }

        internal PatchData()
        {
            Coordinate = ShadingTriangleRasterizer.CreateRectangularArray<PatchPoint>(4, 4);
            Function = ShadingTriangleRasterizer.CreateRectangularArray<double>(4, GraphicShading.StackDepth);
        }
    }
}
