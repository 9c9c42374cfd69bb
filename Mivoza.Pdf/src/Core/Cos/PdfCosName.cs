namespace Mivoza.Pdf.Core.Cos
{
    /// <summary>
    /// A name object. <see cref="Value"/> holds the name with its leading slash ("/Type").
    /// </summary>
    public class PdfCosName : PdfCosObject
    {
        private readonly string value;

        /// <summary>
        /// Creates a name; a missing leading slash is added.
        /// </summary>
        public PdfCosName(string value)
        {
            if (string.IsNullOrEmpty(value) || value[0] != '/')
            {
                value = "/" + value;
            }
            this.value = value;
        }

        public string Value
        {
            get { return this.value; }
        }

        public override PdfCosObjectType Type
        {
            get { return PdfCosObjectType.Name; }
        }

        public override bool Equals(object obj)
        {
            PdfCosName other = obj as PdfCosName;
            return other != null && other.value == this.value;
        }

        public override int GetHashCode()
        {
            return this.value.GetHashCode();
        }

        public override string ToString()
        {
            return this.value;
        }
    }
}
