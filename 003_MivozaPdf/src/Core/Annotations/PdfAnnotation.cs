using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// An annotation of a page over its annotation dictionary. Only what <see cref="PdfPage.Annotations"/>
    /// needs to exist; the annotation model the renderer reads (type, appearances, widgets) is
    /// added with the renderer.
    /// </summary>
    public class PdfAnnotation
    {
        public PdfAnnotation(PdfCosDictionary annotationDictionary)
        {
            this.CosDictionary = annotationDictionary;
        }

        public PdfCosDictionary CosDictionary { get; private set; }
    }
}
