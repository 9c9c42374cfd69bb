using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// ICCBased: colours are converted through the /Alternate space (or the device space with /N
    /// components when there is none); the ICC profile itself is not applied.
    /// </summary>
    public class PdfIccColorSpace : PdfColorSpace
    {
        private readonly PdfColorSpace alternateColorSpace;

        /// <summary>
        /// This is /N, or the alternate's count when /N is absent or not positive.
        /// </summary>
        private readonly int colorComponents;

        internal PdfIccColorSpace(int colorComponents, PdfColorSpace alternateColorSpace)
            : base(PdfColorSpaceType.Icc, colorComponents)
        {
            this.colorComponents = colorComponents;
            this.alternateColorSpace = alternateColorSpace;
        }

        /// <summary>
        /// Space used to convert colours.
        /// </summary>
        public PdfColorSpace AlternateColorSpace
        {
            get { return alternateColorSpace; }
        }

        /// <summary>
        /// The profile's component count (/N).
        /// </summary>
        public int ColorComponents
        {
            get { return colorComponents; }
        }

        public override void Init()
        {
            alternateColorSpace.Init();
        }

        public override void ConvertToRgb(double[] source, int sourceOffset, byte[] rgb, int rgbOffset)
        {
            // Components are passed through unchanged, so they must already be in the alternate
            // space's terms.
            alternateColorSpace.ConvertToRgb(source, sourceOffset, rgb, rgbOffset);
        }

        internal override void GetComponentRange(int index, out double min, out double max)
        {
            alternateColorSpace.GetComponentRange(index, out min, out max);
        }

        internal static PdfIccColorSpace FromCos(PdfCosDictionary profile)
        {
            if (profile == null)
            {
                return null;
            }
            // /N is truncated to an int; if it is missing, 0 means "take the alternate's count".
            int n = (int)PdfCosValues.GetNumber(profile, "/N", 0);
            PdfColorSpace alternate = null;
            PdfCosObject alternateObject = profile["/Alternate"];
            if (alternateObject != null)
            {
                alternate = CreateFromCosColorSpace(alternateObject);
            }
            // Example: /N 3 with /Alternate /DeviceCMYK does not match, so DeviceRGB replaces the
            // alternate.
            if (alternate == null || (n > 0 && alternate.ColorComponentCount != n))
            {
                alternate = ForComponentCount(n);
            }
            // This is reached when there is no usable alternate and /N is not 1, 3 or 4.
            if (alternate == null)
            {
                return null;
            }
            if (n <= 0)
            {
                n = alternate.ColorComponentCount;
            }
            return new PdfIccColorSpace(n, alternate);
        }

        /// <summary>
        /// Maps 1, 3 and 4 to DeviceGray, DeviceRGB and DeviceCMYK; any other count gives null.
        /// </summary>
        private static PdfColorSpace ForComponentCount(int n)
        {
            switch (n)
            {
                case 1:
                    return new PdfGrayColorSpace();
                case 3:
                    return new PdfRgbColorSpace();
                case 4:
                    return new PdfCmykColorSpace();
                default:
                    return null;
            }
        }
    }
}
