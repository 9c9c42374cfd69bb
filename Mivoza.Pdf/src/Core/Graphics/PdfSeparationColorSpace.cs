using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.PdfFunctions;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Separation: one tint component (0..1) taken through the tint transform into the alternate
    /// space. The colorant /None paints nothing, which the RGB conversion shows as white.
    /// </summary>
    public class PdfSeparationColorSpace : PdfColorSpace
    {
        private readonly string colorant;

        private readonly PdfColorSpace alternateColorSpace;

        private readonly PdfFunction tintTransform;

        internal PdfSeparationColorSpace(string colorant, PdfColorSpace alternateColorSpace, PdfFunction tintTransform)
            : base(PdfColorSpaceType.Separation, 1)
        {
            this.colorant = colorant;
            this.alternateColorSpace = alternateColorSpace;
            this.tintTransform = tintTransform;
        }

        public override void Init()
        {
            alternateColorSpace.Init();
        }

        public override void ConvertToRgb(double[] source, int sourceOffset, byte[] rgb, int rgbOffset)
        {
            if (colorant == "/None")
            {
                rgb[rgbOffset] = 255;
                rgb[rgbOffset + 1] = 255;
                rgb[rgbOffset + 2] = 255;
                return;
            }
            double[] tint = tintTransform.Calculate(new double[] { source[sourceOffset] });
            PdfDeviceNColorSpace.ConvertAlternate(alternateColorSpace, tint, rgb, rgbOffset);
        }

        // [/Separation name alternateSpace tintTransform]
        internal static PdfSeparationColorSpace FromCos(PdfCosArray array)
        {
            PdfCosName name = array[1] as PdfCosName;
            PdfColorSpace alternate = CreateFromCosColorSpace(array[2]);
            PdfFunction function = PdfFunction.CreateFromCosFunction(array[3] as PdfCosDictionary);
            if (alternate == null || function == null)
            {
                return null;
            }
            return new PdfSeparationColorSpace(name != null ? name.Value : null, alternate, function);
        }
    }
}
