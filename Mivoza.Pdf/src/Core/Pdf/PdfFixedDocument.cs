using System.Collections.Generic;

namespace Mivoza.Pdf
{
    /// <summary>
    /// A document as a list of pages, built in memory by its caller.
    /// </summary>
    public class PdfFixedDocument
    {
        private readonly List<PdfPage> pages = new List<PdfPage>();

        public PdfFixedDocument()
        {
        }

        public List<PdfPage> Pages
        {
            get { return this.pages; }
        }
    }
}
