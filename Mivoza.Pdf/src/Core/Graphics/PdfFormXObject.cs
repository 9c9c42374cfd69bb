using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// A form XObject over its stream. As a content stream container it finds the resources its
    /// content names in the stream's /Resources (and through /Parent links).
    /// </summary>
    public class PdfFormXObject : PdfContentStreamContainer
    {
        private readonly PdfCosStream stream;

        public PdfFormXObject(PdfCosStream stream)
            : base((PdfCosDictionary)stream)
        {
            this.stream = stream;
        }

        public PdfCosStream CosDictionary
        {
            get { return stream; }
        }

        /// <summary>
        /// The form matrix (/Matrix), identity when absent.
        /// </summary>
        public PdfMatrix Matrix
        {
            get
            {
                double[] values = PdfCosValues.GetNumbers(stream, "/Matrix");
                if (values == null || values.Length < 6)
                {
                    return new PdfMatrix();
                }
                return new PdfMatrix(values[0], values[1], values[2], values[3], values[4], values[5]);
            }
        }

        /// <summary>
        /// The group of the form (/Group): a <see cref="PdfTransparencyGroup"/> for /S /Transparency,
        /// null when there is none. Setting it writes /Group, null removes it.
        /// </summary>
        public PdfGroupXObject TransparencyGroup
        {
            get
            {
                PdfCosDictionary group = stream["/Group"] as PdfCosDictionary;
                if (group == null)
                {
                    return null;
                }
                PdfCosName subtype = group["/S"] as PdfCosName;
                if (subtype != null && subtype.Value == "/Transparency")
                {
                    return new PdfTransparencyGroup(group);
                }
                return new PdfGroupXObject(group);
            }
            set
            {
                stream["/Group"] = value != null ? value.CosDictionary : null;
            }
        }
    }
}
