/*
 * A drawable point: X, Y and a color array of StackDepth slots, of which DrawPoint stores only the
 * first one or ColorComponentCount.
 */
namespace Mivoza.Pdf.Rendering.Core
{
    internal class ShadingVertex
    {
        internal double X
        {
            get;
            set;
        }

        internal double Y
        {
            get;
            set;
        }

        internal double[] Color
        {
            get;
            set;
        }

        internal ShadingVertex()
        {
            Color = new double[GraphicShading.StackDepth];
        }
    }
}
