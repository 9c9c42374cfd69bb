/*
 * Maps one gray component onto RGB by writing the same byte to all three channels, so grays stay
 * neutral.
 */
namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// DeviceGray: one component, 0 black to 1 white.
    /// </summary>
    public class PdfGrayColorSpace : PdfColorSpace
    {
        public PdfGrayColorSpace()
            : base(PdfColorSpaceType.DeviceGray, 1)
        {
        }

        public override void ConvertToRgb(double[] source, int sourceOffset, byte[] rgb, int rgbOffset)
        {
            // ToByte clamps to 0..1, scales to 255 and rounds; 0.5 gives 0.5*255+0.5 = 128.
            byte gray = PdfColorUtility.ToByte(source[sourceOffset]);
            rgb[rgbOffset] = gray;
            rgb[rgbOffset + 1] = gray;
            rgb[rgbOffset + 2] = gray;
        }
    }
}
