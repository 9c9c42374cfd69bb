/*
 * Carries the stream layout that ReadShadeData parses for free-form, lattice and patch shadings.
 * It holds the bits per flag, per coordinate and per component, and the vertices per row. It also
 * holds the X, Y and per-component ranges that ReadValue maps raw values onto. The component range
 * arrays are StackDepth long, so at most 32 components get their own range.
 */
namespace Mivoza.Pdf.Rendering.Core
{
    internal class ShadeData
    {
        internal int RowCount
        {
            get;
            set;
        }

        internal int BitsPerFlag
        {
            get;
            set;
        }

        internal int BitsPerCoordinate
        {
            get;
            set;
        }

        internal int BitsPerComponent
        {
            get;
            set;
        }

        internal double XMin
        {
            get;
            set;
        }

        internal double XMax
        {
            get;
            set;
        }

        internal double YMin
        {
            get;
            set;
        }

        internal double YMax
        {
            get;
            set;
        }

        internal double[] ComponentMin
        {
            get;
            set;
        }

        internal double[] ComponentMax
        {
            get;
            set;
        }

        internal ShadeData()
        {
            ComponentMin = new double[GraphicShading.StackDepth];

            ComponentMax = new double[GraphicShading.StackDepth];
        }
    }
}
