/*
 * Converts a DeviceCMYK colour (four components) to RGB bytes: `PdfColorUtility.ConvertCmykToRgb`
 * clamps each component and multiplies out the black, then each channel is rounded to a byte.
 */
namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// DeviceCMYK: cyan, magenta, yellow and black, each 0..1.
    /// </summary>
    public class PdfCmykColorSpace : PdfColorSpace
    {
        public PdfCmykColorSpace()
            : base(PdfColorSpaceType.DeviceCmyk, 4)
        {
        }

        public override void ConvertToRgb(double[] source, int sourceOffset, byte[] rgb, int rgbOffset)
        {
            double r = 0;
            double g = 0;
            double b = 0;
            // Each channel is (1 - ink) * (1 - k). For example, C=M=Y=0 and K=0.5 give 0.5 each,
            // which becomes byte 128.
            PdfColorUtility.ConvertCmykToRgb(source, sourceOffset, ref r, ref g, ref b);
            rgb[rgbOffset] = PdfColorUtility.ToByte(r);
            rgb[rgbOffset + 1] = PdfColorUtility.ToByte(g);
            rgb[rgbOffset + 2] = PdfColorUtility.ToByte(b);
        }
    }
}
