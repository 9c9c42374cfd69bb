/*
 * Resolves a glyph name to a Unicode code point through the Adobe Glyph List. The first lookup
 * loads the table from an embedded resource under a lock and caches it in a static field for all
 * later calls. A lookup strips a leading '/' and tries the exact name, then the part before the
 * first '.', then the uniXXXX and uXXXX[XX] forms; 0 means no match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Mivoza.Pdf.Core.Encodings
{
    /// <summary>
    /// Glyph name to Unicode through the Adobe Glyph List (embedded resource glyphlist.txt, made by
    /// tools/make-glyphlist.py).
    /// </summary>
    public static class PdfAdobeGlyphList
    {
        private static Dictionary<string, int> glyphCodes;
        private static readonly object syncRoot = new object();

        /// <summary>
        /// The Unicode value of a glyph name, 0 when the name is unknown. A name of the list gives its
        /// (first) code point; otherwise a suffix after '.' is dropped and the forms uniXXXX and
        /// uXXXX[XX] are read as code points.
        /// </summary>
        public static int LookupGlyphCode(string glyphName)
        {
            if (string.IsNullOrEmpty(glyphName))
            {
                return 0;
            }
            // A leading '/', as in PDF name tokens, is dropped so that "/A" and "A" resolve alike.
            if (glyphName[0] == '/')
            {
                glyphName = glyphName.Substring(1);
            }

            Dictionary<string, int> codes = GetGlyphCodes();
            int code;
            if (codes.TryGetValue(glyphName, out code))
            {
                return code;
            }

            // The test is dot > 0, so a name that starts with '.' keeps its full form; "a.sc" is
            // retried as "a".
            int dot = glyphName.IndexOf('.');
            if (dot > 0)
            {
                glyphName = glyphName.Substring(0, dot);
                if (codes.TryGetValue(glyphName, out code))
                {
                    return code;
                }
            }

            // Only the four hex digits after "uni" are read, so "uni00410042" gives 0x41 and
            // "uni0041" also gives 0x41.
            if (glyphName.Length >= 7 && glyphName.StartsWith("uni", StringComparison.Ordinal) && TryParseHex(glyphName.Substring(3, 4), out code))
            {
                return code;
            }
            // 'u' plus four to six hex digits, capped at 0x10FFFF: "u1F600" gives 0x1F600 and
            // "u110000" gives 0.
            if (glyphName.Length >= 5 && glyphName.Length <= 7 && glyphName[0] == 'u' && TryParseHex(glyphName.Substring(1), out code) && code <= 0x10FFFF)
            {
                return code;
            }
            return 0;
        }

        /// <summary>
        /// Digits are checked first because AllowHexSpecifier also accepts lower case; "uni00e9"
        /// therefore yields 0.
        /// </summary>
        private static bool TryParseHex(string text, out int value)
        {
            value = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // The glyph list convention allows upper-case hexadecimal digits only.
                if (!((c >= '0' && c <= '9') || (c >= 'A' && c <= 'F')))
                {
                    return false;
                }
            }
            return int.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
        }

        private static Dictionary<string, int> GetGlyphCodes()
        {
            // The lock covers both the check and the load, so concurrent first calls parse the
            // resource once; later calls still take the lock.
            lock (syncRoot)
            {
                if (glyphCodes == null)
                {
                    // An ordinal comparer makes names case-sensitive, so "A" and "a" are separate
                    // entries.
                    Dictionary<string, int> codes = new Dictionary<string, int>(4400, StringComparer.Ordinal);
                    using (Stream resource = typeof(PdfAdobeGlyphList).Assembly.GetManifestResourceStream("Mivoza.Pdf.Core.Encodings.glyphlist.txt"))
                    using (StreamReader reader = new StreamReader(resource))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Data lines have the form name;hex[ hex...]; blank lines and '#'
                            // lines are skipped.
                            if (line.Length == 0 || line[0] == '#')
                            {
                                continue;
                            }
                            int semicolon = line.IndexOf(';');
                            // A line with no ';', or with nothing before it, has no name and is
                            // skipped.
                            if (semicolon <= 0)
                            {
                                continue;
                            }
                            string values = line.Substring(semicolon + 1);
                            // When a name maps to several code points, only the first hex value is
                            // kept.
                            int space = values.IndexOf(' ');
                            if (space > 0)
                            {
                                values = values.Substring(0, space);
                            }
                            // A duplicate name overwrites the earlier entry. A malformed value
                            // makes int.Parse throw, which leaves glyphCodes null, so the next
                            // call tries the load again.
                            codes[line.Substring(0, semicolon)] = int.Parse(values, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                        }
                    }
                    // The field is set only after the whole file is parsed, so no caller ever sees
                    // a partial table.
                    glyphCodes = codes;
                }
                return glyphCodes;
            }
        }
    }
}
