namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Encoding tables: code → glyph name for the base encodings of simple fonts, the Mac Roman code
    /// table of platform-1 cmaps and the 258 Macintosh standard glyph names of 'post' tables.
    /// </summary>
    internal static partial class GlyphNameTables
    {
        /// <summary>
        /// Mac Roman code → glyph name.
        /// </summary>
        internal static readonly string[] activeNode = Split(MacCodeNames);

        /// <summary>
        /// Default names of codes that map to a glyph but have no name (StandardEncoding).
        /// </summary>
        internal static readonly string[] outputInstance = Split(StandardNames);

        /// <summary>
        /// The 258 Macintosh standard glyph names, in 'post' table order.
        /// </summary>
        internal static readonly string[] previousManager = Split(MacGlyphNames);

        /// <summary>
        /// Returns a new 256-entry code → name table for a base encoding name such as
        /// "/WinAnsiEncoding" (unknown names give a table with no names).
        /// </summary>
        internal static string[] HidePane(string name)
        {
            switch (name)
            {
                case "/StandardEncoding":
                    return Split(StandardNames);
                case "/MacRomanEncoding":
                    return Split(MacRomanNames);
                case "/WinAnsiEncoding":
                    return Split(WinAnsiNames);
                case "/Symbol":
                    return Split(SymbolNames);
                case "/ZapfDingbats":
                    return Split(ZapfDingbatsNames);
            }
            return new string[256];
        }

        private static string[] Split(string table)
        {
            string[] names = table.Split(' ');
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == "-")
                {
                    names[i] = null;
                }
            }
            return names;
        }
    }
}
