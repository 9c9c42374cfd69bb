using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// A group attributes dictionary (/Group of a form XObject).
    /// </summary>
    public class PdfGroupXObject
    {
        private readonly PdfCosDictionary dictionary;

        internal PdfGroupXObject(PdfCosDictionary dictionary)
        {
            this.dictionary = dictionary;
        }

        internal PdfCosDictionary CosDictionary
        {
            get { return dictionary; }
        }
    }
}
