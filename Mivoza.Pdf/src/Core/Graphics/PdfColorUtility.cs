using System;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Colour conversions shared by the colour spaces.
    /// </summary>
    public static class PdfColorUtility
    {
        /// <summary>
        /// Converts the CMYK components (0..1) at <paramref name="offset"/> to RGB (0..1).
        /// </summary>
        public static void ConvertCmykToRgb(double[] cmyk, int offset, ref double r, ref double g, ref double b)
        {
            double c = Clamp(cmyk[offset]);
            double m = Clamp(cmyk[offset + 1]);
            double y = Clamp(cmyk[offset + 2]);
            double k = Clamp(cmyk[offset + 3]);
            r = (1 - c) * (1 - k);
            g = (1 - m) * (1 - k);
            b = (1 - y) * (1 - k);
        }

        internal static double Clamp(double value)
        {
            if (value < 0)
            {
                return 0;
            }
            if (value > 1)
            {
                return 1;
            }
            return value;
        }

        internal static byte ToByte(double value)
        {
            return (byte)(Clamp(value) * 255 + 0.5);
        }

        // D65, the white point of sRGB.
        private static readonly double[] D65 = new double[] { 0.95047, 1.0, 1.08883 };

        /// <summary>
        /// Converts a CIE XYZ colour, relative to <paramref name="whitePoint"/>, to sRGB bytes. The
        /// colour is first adapted to D65 with the Bradford transform, so the source white becomes
        /// sRGB white.
        /// </summary>
        internal static void ConvertXyzToRgb(double x, double y, double z, double[] whitePoint, byte[] rgb, int offset)
        {
            if (whitePoint != null && whitePoint.Length >= 3 && whitePoint[1] > 0)
            {
                // Bradford cone responses of the colour and of both whites.
                double l = 0.8951 * x + 0.2664 * y - 0.1614 * z;
                double m = -0.7502 * x + 1.7135 * y + 0.0367 * z;
                double s = 0.0389 * x - 0.0685 * y + 1.0296 * z;
                double lw = 0.8951 * whitePoint[0] + 0.2664 * whitePoint[1] - 0.1614 * whitePoint[2];
                double mw = -0.7502 * whitePoint[0] + 1.7135 * whitePoint[1] + 0.0367 * whitePoint[2];
                double sw = 0.0389 * whitePoint[0] - 0.0685 * whitePoint[1] + 1.0296 * whitePoint[2];
                double ld = 0.8951 * D65[0] + 0.2664 * D65[1] - 0.1614 * D65[2];
                double md = -0.7502 * D65[0] + 1.7135 * D65[1] + 0.0367 * D65[2];
                double sd = 0.0389 * D65[0] - 0.0685 * D65[1] + 1.0296 * D65[2];
                l = lw != 0 ? l * ld / lw : l;
                m = mw != 0 ? m * md / mw : m;
                s = sw != 0 ? s * sd / sw : s;
                x = 0.9869929 * l - 0.1470543 * m + 0.1599627 * s;
                y = 0.4323053 * l + 0.5183603 * m + 0.0492912 * s;
                z = -0.0085287 * l + 0.0400428 * m + 0.9684867 * s;
            }
            double r = 3.2404542 * x - 1.5371385 * y - 0.4985314 * z;
            double g = -0.9692660 * x + 1.8760108 * y + 0.0415560 * z;
            double b = 0.0556434 * x - 0.2040259 * y + 1.0572252 * z;
            rgb[offset] = ToByte(Compand(r));
            rgb[offset + 1] = ToByte(Compand(g));
            rgb[offset + 2] = ToByte(Compand(b));
        }

        // Linear light to the sRGB transfer curve.
        private static double Compand(double value)
        {
            if (value <= 0)
            {
                return 0;
            }
            if (value <= 0.0031308)
            {
                return 12.92 * value;
            }
            return 1.055 * Math.Pow(value, 1 / 2.4) - 0.055;
        }
    }
}
