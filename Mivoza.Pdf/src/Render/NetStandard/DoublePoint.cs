/*
 * Holds a mutable pair of double coordinates, X and Y, with property access to both fields and no
 * further behaviour.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal class DoublePoint
    {
        private double x;

        private double y;

        /// <summary>
        /// Leaves both coordinates at zero, the default for double fields, until X and Y are set.
        /// </summary>
        internal DoublePoint()
        {
        }

        internal DoublePoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        internal double X
        {
            get
            {
                return this.x;
            }
            set
            {
                this.x = value;
            }
        }

        internal double Y
        {
            get
            {
                return this.y;
            }
            set
            {
                this.y = value;
            }
        }
    }
}
