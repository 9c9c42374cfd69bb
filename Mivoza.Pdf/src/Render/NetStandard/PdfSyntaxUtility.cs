/*
 * Provides static helpers for PDF syntax bytes and names: a skip-table byte search, a byte-range
 * comparison, whitespace and delimiter tests, #XX escaping and unescaping of name text, buffer
 * filling, random bytes, and enum parsing. The two character tests feed the escaper, which
 * hex-encodes every character they flag.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class PdfSyntaxUtility
    {
        private PdfSyntaxUtility()
        {
        }

        /// <summary>
        /// Returns the first index at or after previousManager where activeNode occurs, or -1,
        /// comparing from the pattern's end backwards. Example: text 'xxab', pattern 'ab', start 0:
        /// the mismatch on 'x' and then the mismatch on 'a' each advance by one, and index 2
        /// matches.
        /// </summary>
        internal static int BatchBuildAddin(byte[] currentCancel, int previousManager, byte[] activeNode)
        {
            int i;
            var badCharShift = new byte[256];
            for (i = 0; i < activeNode.Length; i++)
            {
                // Holds, for each byte, its distance from the pattern's end at its last
                // occurrence; bytes absent from the pattern stay 0.
                badCharShift[activeNode[i]] = (byte)(activeNode.Length - i - 1);
            }

            for (i = previousManager; i <= currentCancel.Length - activeNode.Length;)
            {
                var j = activeNode.Length - 1;

                while (j >= 0 && activeNode[j] == currentCancel[i + j])
                {
                    j--;
                }

                if (j < 0)
                {
                    return i;
                }

                // Aligns the mismatched text byte with its last occurrence in the pattern;
                // Math.Max guarantees progress of at least one byte.
                i += Math.Max((badCharShift[currentCancel[i + j]] - activeNode.Length + 1 + j), 1);
            }

            return -1;
        }

        /// <summary>
        /// Comparing zero bytes returns true; ranges past either array's end throw
        /// IndexOutOfRangeException.
        /// </summary>
        internal static bool FreeReference(byte[] currentCancel, int previousManager, byte[] activeNode, int namesInstance, int outputInstance)
        {
            var result = true;
            for (var i = 0; i < outputInstance; i++)
            {
                if (currentCancel[previousManager + i] != activeNode[namesInstance + i])
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// These are the ASCII codes for NUL, tab, line feed, form feed, carriage return and space.
        /// </summary>
        internal static bool BatchBuildTextFile(int currentCancel)
        {
            switch (currentCancel)
            {
                case 0:
                case 9:
                case 10:
                case 12:
                case 13:
                case 32:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// These are the codes for ( ) &lt; &gt; [ ] { } and /.
        /// </summary>
        internal static bool DeletePage(int currentCancel)
        {
            switch (currentCancel)
            {
                case 40:
                case 41:
                case 60:
                case 62:
                case 91:
                case 93:
                case 123:
                case 125:
                case 47:
                    return true;

                default:
                    return false;
            }
        }

        internal static string ViewForm(string currentCancel)
        {
            return ViewForm(currentCancel, false);
        }

        /// <summary>
        /// With previousManager true, writes '/' and skips the input's first character. Delimiters,
        /// whitespace, '#', '%' and non-ASCII characters become '#' plus two hex digits of the low
        /// byte, so 'A B' gives 'A#20B'.
        /// </summary>
        internal static string ViewForm(string currentCancel, bool previousManager)
        {
            var result = new System.Text.StringBuilder(previousManager ? "/" : "");
            var i = previousManager ? 1 : 0;
            for (; i < currentCancel.Length; i++)
            {
                if (DeletePage(currentCancel[i]) || BatchBuildTextFile(currentCancel[i]) || currentCancel[i] > 0x7F || currentCancel[i] == '#' || currentCancel[i] == '%')
                {
                    result.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "#{0:X2}", (byte)currentCancel[i]);
                }
                else
                {
                    result.Append(currentCancel[i]);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Null yields an empty string, and 'A#20B' gives 'A B'. A '#' near the end throws
        /// ArgumentOutOfRangeException, and non-hex digits throw FormatException.
        /// </summary>
        internal static string SplitControl(string currentCancel)
        {
            if (currentCancel == null)
            {
                return "";
            }

            var result = new System.Text.StringBuilder();
            for (var i = 0; i < currentCancel.Length; i++)
            {
                if (currentCancel[i] == '#')
                {
                    var c = int.Parse(currentCancel.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber);
                    result.Append((char)c);
                    i += 2;
                }
                else
                {
                    result.Append(currentCancel[i]);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Writes previousManager into the first 32 bytes (fewer if the array is shorter), then
        /// doubles the filled prefix with BlockCopy. For 100 bytes, bytes 32-63 are copied first
        /// and then bytes 64-99.
        /// </summary>
        internal static void ExitForm(byte[] currentCancel, byte previousManager)
        {
            var length = 32;
            var source = 0;
            var captionReference = Math.Min(length, currentCancel.Length);
            while (source < captionReference)
            {
                currentCancel[source++] = previousManager;
            }

            captionReference = currentCancel.Length;
            while (source < captionReference)
            {
                System.Buffer.BlockCopy(currentCancel, 0, currentCancel, source, Math.Min(length, captionReference - source));
                source += length;
                length *= 2;
            }
        }

        /// <summary>
        /// A count of zero yields an empty array; a negative count throws OverflowException.
        /// </summary>
        internal static byte[] EditEditor(int currentCancel)
        {
            var result = new byte[currentCancel];
            using (var generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(result);
            }

            return result;
        }

        /// <summary>
        /// Drops the first character before parsing. For example, '/Normal' yields the member
        /// Normal if T defines it; otherwise previousManager is returned.
        /// </summary>
        internal static T HidePane<T>(string text, T previousManager)
        {
            var result = previousManager;
            if (text.Length > 1)
            {
                text = text.Substring(1);
                // IsDefined matches names case-sensitively, so the case-insensitive Parse only
                // ever sees exact names.
                if (Enum.IsDefined(typeof(T), text))
                {
                    result = (T)Enum.Parse(typeof(T), text, true);
                }
            }

            return result;
        }
    }
}
