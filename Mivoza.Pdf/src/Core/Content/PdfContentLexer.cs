/*
 * Tokenises a decoded content stream held as a byte array. Each call to Next skips white space and
 * % comments, then returns either one operand (a number, boolean, null, name, string, array or
 * dictionary) or an operator keyword. Arrays and dictionaries are built by calling Next again for
 * each element, so nesting works to any depth and keywords found inside them are dropped. Position
 * is shared with the parser, which reads it and moves it directly to step over inline image data
 * that cannot be tokenised. Malformed input is tolerated: stray closing delimiters are skipped,
 * and unterminated strings, arrays and dictionaries end at the end of the data.
 */
using System.Globalization;
using System.IO;
using System.Text;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Splits content stream bytes into COS objects and operator keywords.
    /// </summary>
    internal class PdfContentLexer
    {
        /// <summary>
        /// The whole content; the lexer only reads it and never changes it.
        /// </summary>
        private readonly byte[] data;
        /// <summary>
        /// Index of the next unread byte. It may equal the data length, and every reader treats
        /// that as the end.
        /// </summary>
        private int position;

        internal PdfContentLexer(byte[] data)
        {
            this.data = data;
        }

        internal byte[] Data
        {
            get { return this.data; }
        }

        /// <summary>
        /// Settable so the inline image reader can jump past the raw image data that follows ID.
        /// </summary>
        internal int Position
        {
            get { return this.position; }
            set { this.position = value; }
        }

        /// <summary>
        /// The PDF white-space bytes: NUL, tab, line feed, form feed, carriage return and space.
        /// </summary>
        internal static bool IsWhitespace(int c)
        {
            return c == 0 || c == 9 || c == 10 || c == 12 || c == 13 || c == 32;
        }

        /// <summary>
        /// The PDF delimiters. A run read by ReadRegular or ReadName ends at any of these or at
        /// white space.
        /// </summary>
        internal static bool IsDelimiter(int c)
        {
            return c == '(' || c == ')' || c == '<' || c == '>' || c == '[' || c == ']' || c == '{' || c == '}' || c == '/' || c == '%';
        }

        /// <summary>
        /// Reads the next token. Returns an operand object, or null with <paramref name="keyword"/> set
        /// to an operator keyword; both null at the end of the data.
        /// </summary>
        internal PdfCosObject Next(out string keyword)
        {
            keyword = null;
            while (true)
            {
                // Comments are skipped here, so a % ends the token before it and the rest of that
                // line is ignored.
                this.SkipWhitespaceAndComments();
                if (this.position >= this.data.Length)
                {
                    return null;
                }

                int c = this.data[this.position];
                switch (c)
                {
                    case '/':
                        return this.ReadName();
                    case '(':
                        return this.ReadLiteralString();
                    case '<':
                        // "<<" opens a dictionary; a single '<' opens a hex string.
                        if (this.position + 1 < this.data.Length && this.data[this.position + 1] == '<')
                        {
                            return this.ReadDictionary();
                        }
                        return this.ReadHexString();
                    case '[':
                        return this.ReadArray();
                    case ']':
                    case '>':
                    case ')':
                    case '{':
                    case '}':
                        // Stray delimiters are skipped.
                        this.position++;
                        continue;
                }

                // Every delimiter has either returned above or been skipped, and
                // SkipWhitespaceAndComments has consumed any '%'. The current byte is therefore a
                // regular character, so the word has at least one character, which ToValue relies
                // on when it reads word[0].
                string word = this.ReadRegular();
                PdfCosObject value = ToValue(word);
                if (value != null)
                {
                    return value;
                }
                // A word that is not a number, boolean or null comes back as the keyword, e.g.
                // "Tj". So does a malformed number such as "1.2.3".
                keyword = word;
                return null;
            }
        }

        /// <summary>
        /// Turns a run of regular characters into a number, boolean or null; other words are keywords.
        /// </summary>
        private static PdfCosObject ToValue(string word)
        {
            switch (word)
            {
                case "true":
                    return new PdfCosBoolean(true);
                case "false":
                    return new PdfCosBoolean(false);
                case "null":
                    return PdfCosNull.Value;
            }

            // Only a word starting with a digit, sign or point is tried as a number. "-.5" parses
            // to -0.5, while "1e3" and "12px" fall through and become keywords.
            char c = word[0];
            if ((c >= '0' && c <= '9') || c == '+' || c == '-' || c == '.')
            {
                double number;
                if (TryParseNumber(word, out number))
                {
                    return new PdfCosNumber(number);
                }
            }
            return null;
        }

        /// <summary>
        /// Strips the leading signs itself, because AllowDecimalPoint alone accepts no sign. It
        /// then parses the rest with the invariant culture, so the decimal separator is always '.'.
        /// </summary>
        private static bool TryParseNumber(string word, out double number)
        {
            // Repeated signs ("--5") occur in the wild and read as one sign.
            int start = 0;
            bool negative = false;
            while (start < word.Length && (word[start] == '+' || word[start] == '-'))
            {
                // Any '-' among the signs makes the number negative, so "+-2.5" gives -2.5.
                negative |= word[start] == '-';
                start++;
            }
            string body = word.Substring(start);
            // A word made only of signs, such as "-", is not a number. Exponent forms are rejected
            // so that they stay keywords.
            if (body.Length == 0 || body.IndexOf('e') >= 0 || body.IndexOf('E') >= 0)
            {
                number = 0;
                return false;
            }
            if (!double.TryParse(body, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
            {
                return false;
            }
            if (negative)
            {
                number = -number;
            }
            return true;
        }

        /// <summary>
        /// Advances past any mix of white space and comments. A comment stops before its CR or LF,
        /// and the next pass consumes that byte as white space.
        /// </summary>
        internal void SkipWhitespaceAndComments()
        {
            while (this.position < this.data.Length)
            {
                int c = this.data[this.position];
                if (IsWhitespace(c))
                {
                    this.position++;
                }
                else if (c == '%')
                {
                    while (this.position < this.data.Length && this.data[this.position] != 10 && this.data[this.position] != 13)
                    {
                        this.position++;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Reads bytes up to the next white space or delimiter and decodes them as ASCII. Next
        /// makes sure at least one byte is consumed.
        /// </summary>
        private string ReadRegular()
        {
            int start = this.position;
            while (this.position < this.data.Length && !IsWhitespace(this.data[this.position]) && !IsDelimiter(this.data[this.position]))
            {
                this.position++;
            }
            return Encoding.ASCII.GetString(this.data, start, this.position - start);
        }

        /// <summary>
        /// The name's Value keeps its leading '/'. A '#' followed by two hex digits becomes one
        /// character, so /A#20B reads as "/A B". A '#' without two valid hex digits is kept
        /// literally.
        /// </summary>
        private PdfCosName ReadName()
        {
            this.position++;
            StringBuilder sb = new StringBuilder("/");
            while (this.position < this.data.Length)
            {
                int c = this.data[this.position];
                if (IsWhitespace(c) || IsDelimiter(c))
                {
                    break;
                }
                if (c == '#' && this.position + 2 < this.data.Length)
                {
                    int h = PdfStreamDecoder.HexValue(this.data[this.position + 1]);
                    int l = PdfStreamDecoder.HexValue(this.data[this.position + 2]);
                    if (h >= 0 && l >= 0)
                    {
                        // The decoded byte becomes the char with the same code, 0 to 255.
                        sb.Append((char)((h << 4) | l));
                        this.position += 3;
                        continue;
                    }
                }
                sb.Append((char)c);
                this.position++;
            }
            return new PdfCosName(sb.ToString());
        }

        /// <summary>
        /// Reads up to the matching ')' by counting parentheses, so "(a(b)c)" yields a(b)c. An
        /// escaped parenthesis goes through the escape branch and leaves the count alone. Without a
        /// closing ')' the string runs to the end of the data.
        /// </summary>
        private PdfCosString ReadLiteralString()
        {
            this.position++;
            MemoryStream output = new MemoryStream();
            int depth = 1;
            while (this.position < this.data.Length)
            {
                int c = this.data[this.position++];
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    if (--depth == 0)
                    {
                        break;
                    }
                }
                else if (c == '\\')
                {
                    // A backslash as the last byte of the data ends the string and is dropped.
                    if (this.position >= this.data.Length)
                    {
                        break;
                    }
                    c = this.data[this.position++];
                    switch (c)
                    {
                        case 'n':
                            c = 10;
                            break;
                        case 'r':
                            c = 13;
                            break;
                        case 't':
                            c = 9;
                            break;
                        case 'b':
                            c = 8;
                            break;
                        case 'f':
                            c = 12;
                            break;
                        case 13:
                            // Line continuation: backslash + end of line is dropped.
                            if (this.position < this.data.Length && this.data[this.position] == 10)
                            {
                                this.position++;
                            }
                            continue;
                        // A lone LF after the backslash is also a line continuation.
                        case 10:
                            continue;
                        // Up to three octal digits form one byte, e.g. \101 gives 65. \0053 reads
                        // 005 and then a literal '3', and \777 is masked to 255. Any other escaped
                        // character, such as \\ or \(, is written as itself without the backslash.
                        default:
                            if (c >= '0' && c <= '7')
                            {
                                int value = c - '0';
                                for (int i = 0; i < 2 && this.position < this.data.Length && this.data[this.position] >= '0' && this.data[this.position] <= '7'; i++)
                                {
                                    value = value * 8 + this.data[this.position++] - '0';
                                }
                                c = value & 0xFF;
                            }
                            break;
                    }
                }
                else if (c == 13)
                {
                    // An end of line inside a string reads as a single line feed.
                    if (this.position < this.data.Length && this.data[this.position] == 10)
                    {
                        this.position++;
                    }
                    c = 10;
                }
                output.WriteByte((byte)c);
            }
            return new PdfCosString(output.ToArray());
        }

        /// <summary>
        /// Takes the bytes between '&lt;' and the next '&gt;' and leaves their decoding to
        /// AsciiHexDecode. Without a '&gt;' the rest of the data is used.
        /// </summary>
        private PdfCosString ReadHexString()
        {
            int start = ++this.position;
            while (this.position < this.data.Length && this.data[this.position] != '>')
            {
                this.position++;
            }
            byte[] hex = new byte[this.position - start];
            System.Array.Copy(this.data, start, hex, 0, hex.Length);
            // Steps over the closing '>' only when one was found.
            if (this.position < this.data.Length)
            {
                this.position++;
            }
            return new PdfCosString(PdfStreamDecoder.AsciiHexDecode(hex));
        }

        /// <summary>
        /// Each element comes from Next, so nested arrays, dictionaries and strings are read whole.
        /// Keywords inside the array are dropped, and a missing ']' ends the array at the end of
        /// the data.
        /// </summary>
        private PdfCosArray ReadArray()
        {
            this.position++;
            PdfCosArray array = new PdfCosArray();
            while (true)
            {
                this.SkipWhitespaceAndComments();
                if (this.position >= this.data.Length)
                {
                    break;
                }
                // ']' is checked here before calling Next, because Next skips a stray ']' and
                // would read past the end of this array.
                if (this.data[this.position] == ']')
                {
                    this.position++;
                    break;
                }
                string keyword;
                PdfCosObject item = this.Next(out keyword);
                if (item != null)
                {
                    array.Add(item);
                }
                else if (keyword == null)
                {
                    break;
                }
            }
            return array;
        }

        /// <summary>
        /// Reads name/value pairs until '&gt;&gt;'. A repeated key replaces the earlier value.
        /// </summary>
        private PdfCosDictionary ReadDictionary()
        {
            this.position += 2;
            PdfCosDictionary dictionary = new PdfCosDictionary();
            while (true)
            {
                this.SkipWhitespaceAndComments();
                if (this.position >= this.data.Length)
                {
                    break;
                }
                if (this.data[this.position] == '>')
                {
                    // Consumes ">>", or a lone '>' when the second one is missing.
                    this.position += this.position + 1 < this.data.Length && this.data[this.position + 1] == '>' ? 2 : 1;
                    break;
                }
                string keyword;
                PdfCosName key = this.Next(out keyword) as PdfCosName;
                // A non-name where a key is expected is dropped and reading goes on. Null with no
                // keyword at the end of the data stops the loop.
                if (key == null)
                {
                    if (keyword == null && this.position >= this.data.Length)
                    {
                        break;
                    }
                    continue;
                }
                this.SkipWhitespaceAndComments();
                // A key followed directly by the closing '>' has no value and is dropped.
                if (this.position < this.data.Length && this.data[this.position] == '>')
                {
                    continue;
                }
                PdfCosObject value = this.Next(out keyword);
                // A keyword in value position yields null, so its key is dropped with it.
                if (value != null)
                {
                    dictionary[key] = value;
                }
            }
            return dictionary;
        }
    }
}
