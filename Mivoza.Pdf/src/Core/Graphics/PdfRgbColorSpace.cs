namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// DeviceRGB: red, green and blue, each 0..1.
    /// </summary>
    public class PdfRgbColorSpace : PdfColorSpace
    {
        public PdfRgbColorSpace()
            : base(PdfColorSpaceType.DeviceRgb, 3)
        {
        }

        public override void ConvertToRgb(double[] source, int sourceOffset, byte[] rgb, int rgbOffset)
        {
            rgb[rgbOffset] = PdfColorUtility.ToByte(source[sourceOffset]);
            rgb[rgbOffset + 1] = PdfColorUtility.ToByte(source[sourceOffset + 1]);
            rgb[rgbOffset + 2] = PdfColorUtility.ToByte(source[sourceOffset + 2]);
        }
    }
}
