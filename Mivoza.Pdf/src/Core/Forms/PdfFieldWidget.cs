using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// The widget annotation of a form field.
    /// </summary>
    public class PdfFieldWidget : PdfAnnotation
    {
        public PdfFieldWidget(PdfCosDictionary widgetDictionary)
            : base(widgetDictionary)
        {
        }

        /// <summary>
        /// Visibility from the annotation flags /F: Hidden (2), NoView (32) with Print (4), Print.
        /// </summary>
        public PdfFieldWidgetVisibility Visibility
        {
            get
            {
                int flags = (int)this.CosDictionary.GetKeyValueAsNumber(new PdfCosName("/F"), 0);
                if ((flags & 2) != 0)
                {
                    return PdfFieldWidgetVisibility.Hidden;
                }
                bool print = (flags & 4) != 0;
                if ((flags & 32) != 0)
                {
                    return print ? PdfFieldWidgetVisibility.HiddenButPrintable : PdfFieldWidgetVisibility.Hidden;
                }
                return print ? PdfFieldWidgetVisibility.Visible : PdfFieldWidgetVisibility.VisibleButDoesNotPrint;
            }
        }
    }
}
