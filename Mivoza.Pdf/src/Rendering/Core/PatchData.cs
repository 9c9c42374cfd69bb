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
            Coordinate = RegistrySet.CreateRectangularArray<PatchPoint>(4, 4);
            Function = RegistrySet.CreateRectangularArray<double>(4, GraphicShading.StackDepth);
        }
    }
}
