namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Pattern: the paint comes from a pattern. For uncoloured tiling patterns the colour
    /// components are in the underlying space; without one the space has no components.
    /// </summary>
    public class PdfPatternColorSpace : PdfColorSpace
    {
        private readonly PdfColorSpace underlyingColorSpace;

        internal PdfPatternColorSpace(PdfColorSpace underlyingColorSpace)
            : base(PdfColorSpaceType.Pattern, underlyingColorSpace != null ? underlyingColorSpace.ColorComponentCount : 0)
        {
            this.underlyingColorSpace = underlyingColorSpace;
        }

        public override void Init()
        {
            if (underlyingColorSpace != null)
            {
                underlyingColorSpace.Init();
            }
        }

        /// <summary>
        /// Converts through the underlying space; a colour that cannot be converted is black.
        /// </summary>
        public override void ConvertToRgb(double[] source, int sourceOffset, byte[] rgb, int rgbOffset)
        {
            if (underlyingColorSpace != null && source != null && source.Length - sourceOffset >= underlyingColorSpace.ColorComponentCount)
            {
                underlyingColorSpace.ConvertToRgb(source, sourceOffset, rgb, rgbOffset);
                return;
            }
            rgb[rgbOffset] = 0;
            rgb[rgbOffset + 1] = 0;
            rgb[rgbOffset + 2] = 0;
        }
    }
}
