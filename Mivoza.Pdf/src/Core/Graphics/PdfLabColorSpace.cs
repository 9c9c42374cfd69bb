/*
 * Converts CIE L*a*b* colours to RGB. L* is limited to 0..100 and a*, b* to /Range, then the
 * values are taken to XYZ relative to /WhitePoint with the inverse CIE f function.
 * `PdfColorUtility.ConvertXyzToRgb` then adapts that white to D65 and produces sRGB bytes. Missing
 * or short /WhitePoint and /Range entries are replaced by defaults in the constructor.
 */
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// CIE L*a*b*: L* 0..100, a* and b* limited to /Range (default -100..100), relative to the
    /// /WhitePoint.
    /// </summary>
    public class PdfLabColorSpace : PdfColorSpace
    {
        private readonly double[] whitePoint;

        private readonly double[] range;

        internal PdfLabColorSpace(PdfCosDictionary dictionary)
            : base(PdfColorSpaceType.Lab, 3)
        {
            whitePoint = PdfCosValues.GetNumbers(dictionary, "/WhitePoint");
            if (whitePoint == null || whitePoint.Length < 3)
            {
                // A missing /WhitePoint, or one with fewer than 3 numbers, gets this default.
                whitePoint = new double[] { 0.9505, 1.0, 1.089 };
            }
            range = PdfCosValues.GetNumbers(dictionary, "/Range");
            if (range == null || range.Length < 4)
            {
                range = new double[] { -100, 100, -100, 100 };
            }
        }

        internal override void GetComponentRange(int index, out double min, out double max)
        {
            if (index == 0)
            {
                min = 0;
                max = 100;
            }
            else
            {
                // Index 1 (a*) uses range[0..1]; index 2 (b*) uses range[2..3].
                min = range[2 * (index - 1)];
                max = range[2 * (index - 1) + 1];
            }
        }

        public override void ConvertToRgb(double[] source, int sourceOffset, byte[] rgb, int rgbOffset)
        {
            double l = Limit(source[sourceOffset], 0, 100);
            double a = Limit(source[sourceOffset + 1], range[0], range[1]);
            double b = Limit(source[sourceOffset + 2], range[2], range[3]);
            // Example: L*=100, a*=b*=0 give m=1, Inverse(1)=1, so XYZ equals the white point,
            // which converts to white.
            double m = (l + 16) / 116;
            double x = whitePoint[0] * Inverse(m + a / 500);
            double y = whitePoint[1] * Inverse(m);
            double z = whitePoint[2] * Inverse(m - b / 200);
            // The white point is passed along so the colour is adapted to D65 before conversion to
            // sRGB.
            PdfColorUtility.ConvertXyzToRgb(x, y, z, whitePoint, rgb, rgbOffset);
        }

        private static double Limit(double value, double min, double max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        // Inverse of the CIE f function.
        private static double Inverse(double t)
        {
            // At or below 6/29 the cube is replaced by a straight line; for example, t = 4/29
            // gives 0.
            const double delta = 6.0 / 29.0;
            if (t > delta)
            {
                return t * t * t;
            }
            return 3 * delta * delta * (t - 4.0 / 29.0);
        }
    }
}
