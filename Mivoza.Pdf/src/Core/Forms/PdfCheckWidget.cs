using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// The widget of a check box or radio button: its state (/AS) and the two normal appearances of
    /// /AP /N (the "on" state under its own name, the "off" state under /Off).
    /// </summary>
    public class PdfCheckWidget : PdfFieldWidget
    {
        public PdfCheckWidget(PdfCosDictionary widgetDictionary)
            : base(widgetDictionary)
        {
        }

        /// <summary>
        /// True when the appearance state /AS names another state than /Off.
        /// </summary>
        public bool Checked
        {
            get
            {
                PdfCosName state = this.CosDictionary["/AS"] as PdfCosName;
                return state != null && state.Value != "/Off";
            }
        }

        public PdfAnnotationAppearance CheckedStateNormalAppearance
        {
            get
            {
                PdfCosDictionary states = GetNormalAppearanceEntry(this.CosDictionary) as PdfCosDictionary;
                if (states == null || states is PdfCosStream)
                {
                    return null;
                }
                foreach (string key in states.Keys)
                {
                    PdfCosStream stream = states[key] as PdfCosStream;
                    if (key != "/Off" && stream != null)
                    {
                        return new PdfAnnotationAppearance(stream);
                    }
                }
                return null;
            }
        }

        public PdfAnnotationAppearance UncheckedStateNormalAppearance
        {
            get
            {
                PdfCosDictionary states = GetNormalAppearanceEntry(this.CosDictionary) as PdfCosDictionary;
                PdfCosStream stream = states != null && !(states is PdfCosStream) ? states["/Off"] as PdfCosStream : null;
                return stream != null ? new PdfAnnotationAppearance(stream) : null;
            }
        }
    }
}
