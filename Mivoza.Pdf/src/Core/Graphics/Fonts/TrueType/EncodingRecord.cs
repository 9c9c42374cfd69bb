using System.Collections.Generic;
using Mivoza.Pdf.Core.Encodings;

namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
    /// <summary>
    /// One subtable of the 'cmap' table: platform/encoding IDs, the subtable's offset and format,
    /// and the character code to glyph index map read from it.
    /// </summary>
    public class EncodingRecord
    {
        private readonly Dictionary<int, int> encodingMap = new Dictionary<int, int>();

        public int PlatformID { get; set; }

        public int EncodingID { get; set; }

        public int Offset { get; set; }

        public int Format { get; set; }

        public int Language { get; set; }

        public PdfFontEncoding Encoding { get; set; }

        /// <summary>
        /// Character code to glyph index.
        /// </summary>
        public Dictionary<int, int> EncodingMap
        {
            get { return encodingMap; }
        }
    }
}
