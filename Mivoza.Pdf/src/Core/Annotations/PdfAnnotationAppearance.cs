using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// One appearance of an annotation: a form XObject stream.
    /// </summary>
    public class PdfAnnotationAppearance
    {
        public PdfAnnotationAppearance(PdfCosStream appearanceStream)
        {
            this.CosDictionary = appearanceStream;
        }

        /// <summary>
        /// The appearance stream.
        /// </summary>
        public PdfCosDictionary CosDictionary { get; private set; }
    }
}
