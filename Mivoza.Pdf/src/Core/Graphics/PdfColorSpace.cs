using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Base of the PDF colour spaces. Components are given as the content stream gives them:
    /// 0..1 for device and calibrated spaces and tints, L*/a*/b* values for Lab, palette indices for
    /// Indexed. <see cref="ConvertToRgb"/> writes 3 bytes (R, G, B, 0..255).
    /// </summary>
    public abstract class PdfColorSpace
    {
        private readonly PdfColorSpaceType type;

        private readonly int colorComponentCount;

        protected PdfColorSpace(PdfColorSpaceType type, int colorComponentCount)
        {
            this.type = type;
            this.colorComponentCount = colorComponentCount;
        }

        public PdfColorSpaceType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Number of components of a colour in this space.
        /// </summary>
        public int ColorComponentCount
        {
            get { return colorComponentCount; }
        }

        /// <summary>
        /// Prepares the space for many conversions (builds look-up tables); calling it is optional.
        /// </summary>
        public virtual void Init()
        {
        }

        /// <summary>
        /// Converts the colour whose components start at <paramref name="source"/>[<paramref name="sourceOffset"/>]
        /// to RGB bytes at <paramref name="rgb"/>[<paramref name="rgbOffset"/>..+2].
        /// </summary>
        public abstract void ConvertToRgb(double[] source, int sourceOffset, byte[] rgb, int rgbOffset);

        /// <summary>
        /// Range of component <paramref name="index"/>; palette bytes of an Indexed space map
        /// linearly onto it.
        /// </summary>
        internal virtual void GetComponentRange(int index, out double min, out double max)
        {
            min = 0;
            max = 1;
        }

        /// <summary>
        /// Builds a colour space from its COS form: a family name (/DeviceGray, /DeviceRGB,
        /// /DeviceCMYK, /Pattern and the inline-image abbreviations /G, /RGB, /CMYK) or an array
        /// (/CalGray, /CalRGB, /Lab, /ICCBased, /Indexed, /Separation, /DeviceN, /Pattern). Returns
        /// null for anything else (e.g. a resource name, which the caller has to look up first).
        /// </summary>
        public static PdfColorSpace CreateFromCosColorSpace(PdfCosObject colorSpace)
        {
            PdfCosName name = colorSpace as PdfCosName;
            if (name != null)
            {
                switch (name.Value)
                {
                    case "/DeviceGray":
                    case "/G":
                        return new PdfGrayColorSpace();
                    case "/DeviceRGB":
                    case "/RGB":
                        return new PdfRgbColorSpace();
                    case "/DeviceCMYK":
                    case "/CMYK":
                        return new PdfCmykColorSpace();
                    case "/Pattern":
                        return new PdfPatternColorSpace(null);
                    default:
                        return null;
                }
            }

            PdfCosArray array = colorSpace as PdfCosArray;
            if (array == null || array.Length == 0)
            {
                return null;
            }
            PdfCosName family = array[0] as PdfCosName;
            if (family == null)
            {
                return null;
            }
            switch (family.Value)
            {
                case "/DeviceGray":
                case "/G":
                case "/DeviceRGB":
                case "/RGB":
                case "/DeviceCMYK":
                case "/CMYK":
                    return CreateFromCosColorSpace(family);
                case "/CalGray":
                    return new PdfCalGrayColorSpace(array.Length > 1 ? array[1] as PdfCosDictionary : null);
                case "/CalRGB":
                    return new PdfCalRgbColorSpace(array.Length > 1 ? array[1] as PdfCosDictionary : null);
                case "/Lab":
                    return new PdfLabColorSpace(array.Length > 1 ? array[1] as PdfCosDictionary : null);
                case "/ICCBased":
                    return array.Length > 1 ? PdfIccColorSpace.FromCos(array[1] as PdfCosDictionary) : null;
                case "/Indexed":
                case "/I":
                    return array.Length > 3 ? PdfIndexedColorSpace.FromCos(array) : null;
                case "/Separation":
                    return array.Length > 3 ? PdfSeparationColorSpace.FromCos(array) : null;
                case "/DeviceN":
                    return array.Length > 3 ? PdfDeviceNColorSpace.FromCos(array) : null;
                case "/Pattern":
                    return new PdfPatternColorSpace(array.Length > 1 ? CreateFromCosColorSpace(array[1]) : null);
                default:
                    return null;
            }
        }
    }
}
