/*
 * Holds an X and Y pair for patch control points; assignment copies both values.
 */
namespace Mivoza.Pdf.Rendering.Core
{
    internal struct PatchPoint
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
    }
}
