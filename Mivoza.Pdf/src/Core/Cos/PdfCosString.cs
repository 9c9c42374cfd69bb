using System.Text;

namespace Mivoza.Pdf.Core.Cos
{
    /// <summary>
    /// A string object (literal or hexadecimal); the bytes are kept as they are.
    /// </summary>
    public class PdfCosString : PdfCosObject
    {
        public PdfCosString(byte[] value)
        {
            this.BinaryValue = value ?? new byte[0];
        }

        /// <summary>
        /// Creates a string from text: Latin-1 when every character fits, else UTF-16BE with a BOM.
        /// </summary>
        public PdfCosString(string text)
        {
            bool latin = true;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] > 255)
                {
                    latin = false;
                    break;
                }
            }

            if (latin)
            {
                this.BinaryValue = new byte[text.Length];
                for (int i = 0; i < text.Length; i++)
                {
                    this.BinaryValue[i] = (byte)text[i];
                }
            }
            else
            {
                byte[] body = Encoding.BigEndianUnicode.GetBytes(text);
                this.BinaryValue = new byte[body.Length + 2];
                this.BinaryValue[0] = 0xFE;
                this.BinaryValue[1] = 0xFF;
                System.Array.Copy(body, 0, this.BinaryValue, 2, body.Length);
            }
        }

        public byte[] BinaryValue { get; private set; }

        public override PdfCosObjectType Type
        {
            get { return PdfCosObjectType.String; }
        }

        /// <summary>
        /// The string as text: UTF-16BE when it starts with a BOM, otherwise one character per byte.
        /// </summary>
        public override string ToString()
        {
            byte[] b = this.BinaryValue;
            if (b.Length >= 2 && b[0] == 0xFE && b[1] == 0xFF)
            {
                return Encoding.BigEndianUnicode.GetString(b, 2, b.Length - 2);
            }

            StringBuilder sb = new StringBuilder(b.Length);
            for (int i = 0; i < b.Length; i++)
            {
                sb.Append((char)b[i]);
            }
            return sb.ToString();
        }
    }
}
