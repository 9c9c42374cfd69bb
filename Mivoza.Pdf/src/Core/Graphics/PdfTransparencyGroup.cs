using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Transparency group attributes: blending colour space (/CS), isolated (/I) and knockout (/K).
    /// </summary>
    public class PdfTransparencyGroup : PdfGroupXObject
    {
        private readonly PdfColorSpace colorSpace;

        internal PdfTransparencyGroup(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            PdfCosObject space = dictionary["/CS"];
            colorSpace = space != null ? PdfColorSpace.CreateFromCosColorSpace(space) : null;
        }

        /// <summary>
        /// The group colour space, null when the group names none.
        /// </summary>
        public PdfColorSpace ColorSpace
        {
            get { return colorSpace; }
        }

        public bool Isolated
        {
            get { return PdfCosValues.GetBool(CosDictionary, "/I", false); }
        }

        public bool Knockout
        {
            get { return PdfCosValues.GetBool(CosDictionary, "/K", false); }
        }
    }
}
