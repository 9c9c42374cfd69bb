/*
 * Converts a three-component CalRGB colour to 8-bit RGB. Each component is clamped and raised to
 * its own gamma, then the 3x3 matrix mixes the results into CIE XYZ, which the shared routine maps
 * to bytes relative to the white point. Missing or short dictionary entries fall back to defaults
 * in the constructor, so conversion never meets a null array.
 */
using System;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// CalRGB: components A, B, C (0..1), each raised to its /Gamma and mixed by /Matrix into CIE
    /// XYZ relative to the /WhitePoint.
    /// </summary>
    public class PdfCalRgbColorSpace : PdfColorSpace
    {
        private readonly double[] whitePoint;

        private readonly double[] gamma;

        private readonly double[] matrix;

        internal PdfCalRgbColorSpace(PdfCosDictionary dictionary)
            : base(PdfColorSpaceType.CalRgb, 3)
        {
            whitePoint = PdfCosValues.GetNumbers(dictionary, "/WhitePoint");
            if (whitePoint == null || whitePoint.Length < 3)
            {
                whitePoint = new double[] { 0.9505, 1.0, 1.089 };
            }
            // A /Gamma or /Matrix entry that is missing or too short is replaced whole by the
            // identity default (gammas 1, identity matrix); it is never padded.
            gamma = PdfCosValues.GetNumbers(dictionary, "/Gamma");
            if (gamma == null || gamma.Length < 3)
            {
                gamma = new double[] { 1, 1, 1 };
            }
            matrix = PdfCosValues.GetNumbers(dictionary, "/Matrix");
            if (matrix == null || matrix.Length < 9)
            {
                matrix = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
            }
        }

        public override void ConvertToRgb(double[] source, int sourceOffset, byte[] rgb, int rgbOffset)
        {
            // The three inputs are read from sourceOffset to sourceOffset + 2, so the caller's
            // array must hold all three from that offset.
            double a = Math.Pow(PdfColorUtility.Clamp(source[sourceOffset]), gamma[0]);
            double b = Math.Pow(PdfColorUtility.Clamp(source[sourceOffset + 1]), gamma[1]);
            double c = Math.Pow(PdfColorUtility.Clamp(source[sourceOffset + 2]), gamma[2]);
            // Matrix is [XA YA ZA XB YB ZB XC YC ZC].
            double x = matrix[0] * a + matrix[3] * b + matrix[6] * c;
            // With the identity matrix, x = a, y = b and z = c; A = 1, B = C = 0 then gives XYZ
            // (1, 0, 0).
            double y = matrix[1] * a + matrix[4] * b + matrix[7] * c;
            double z = matrix[2] * a + matrix[5] * b + matrix[8] * c;
            // The white point goes with the XYZ values because the shared routine converts
            // relative to it.
            PdfColorUtility.ConvertXyzToRgb(x, y, z, whitePoint, rgb, rgbOffset);
        }
    }
}
