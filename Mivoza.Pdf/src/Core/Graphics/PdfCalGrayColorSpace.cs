/*
 * Converts a one-component CalGray colour to 8-bit RGB. The component is clamped and raised to the
 * gamma, then scaled by each white point component into XYZ, which the shared XYZ-to-RGB routine
 * maps to bytes.
 */
using System;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// CalGray: one component A (0..1); the luminance is A^Gamma relative to the /WhitePoint.
    /// </summary>
    public class PdfCalGrayColorSpace : PdfColorSpace
    {
        private readonly double[] whitePoint;

        private readonly double gamma;

        internal PdfCalGrayColorSpace(PdfCosDictionary dictionary)
            : base(PdfColorSpaceType.CalGray, 1)
        {
            whitePoint = PdfCosValues.GetNumbers(dictionary, "/WhitePoint");
            // A missing white point, or one with fewer than three numbers, is replaced by a fixed
            // default.
            if (whitePoint == null || whitePoint.Length < 3)
            {
                whitePoint = new double[] { 0.9505, 1.0, 1.089 };
            }
            // A default gamma of 1 makes the luminance linear in A; with a gamma of 2.2, A = 0.5
            // gives a luminance of about 0.218.
            gamma = PdfCosValues.GetNumber(dictionary, "/Gamma", 1);
        }

        public override void ConvertToRgb(double[] source, int sourceOffset, byte[] rgb, int rgbOffset)
        {
            double a = PdfColorUtility.Clamp(source[sourceOffset]);
            // Clamping comes before Math.Pow, so the power only ever sees the clamped value.
            double luminance = Math.Pow(a, gamma);
            PdfColorUtility.ConvertXyzToRgb(whitePoint[0] * luminance, whitePoint[1] * luminance, whitePoint[2] * luminance, whitePoint, rgb, rgbOffset);
        }
    }
}
