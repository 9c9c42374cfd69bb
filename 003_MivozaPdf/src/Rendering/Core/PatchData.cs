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
            Coordinate = RegistrySet.HidePane<PatchPoint>(4, 4);
            Function = RegistrySet.HidePane<double>(4, GraphicShading.StackDepth);
        }
    }
}
