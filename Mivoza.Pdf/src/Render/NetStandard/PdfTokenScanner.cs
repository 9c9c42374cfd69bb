/*
 * Splits a PDF byte stream into syntax tokens, one token per call. ConnectDirectory reads from the
 * shared stream, skips white space and comments through the two skip helpers, and passes control
 * to a reader for names, literal strings, hex strings or numbers; each reader fills the caller's
 * buffer with decoded bytes and returns the count. Bare words go through the name reader and are
 * then mapped to keyword kinds by the static lookup. Readers that read one byte too far step back
 * with Seek, so the next call starts on that byte. The buffer's length caps how many bytes a
 * reader writes, and bytes past the cap stay unread in the stream.
 */
using System.IO;
using Mivoza.Pdf.Core;
namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Keeps no state besides the stream, so the stream position is the only thing carried from one
    /// call to the next.
    /// </summary>
    internal class PdfTokenScanner
    {
        /// <summary>
        /// Every reader below shares this stream; they treat a ReadByte result of -1 as end of
        /// stream and use Seek(-1, Current) to return one byte.
        /// </summary>
        private PdfStream currentCancel;

        internal PdfTokenScanner(PdfStream currentCancel)
        {
            // The stream is used from wherever it is positioned now; nothing is reset here.
            this.currentCancel = currentCancel;
        }

        /// <summary>
        /// True for an ASCII hex digit in either case.
        /// </summary>
        internal static bool FreeReference(int currentCancel)
        {
            // End of stream (-1) lies outside all three ranges and gives false.
            return (currentCancel >= '0' && currentCancel <= '9') || (currentCancel >= 'A' && currentCancel <= 'F') || (currentCancel >= 'a' && currentCancel <= 'f');
        }

        /// <summary>
        /// Returns the value of a hex digit, or 0 for any other byte, so callers must check with
        /// the method above first.
        /// </summary>
        internal static int BatchBuildTextFile(int currentCancel)
        {
            if (currentCancel >= '0' && currentCancel <= '9')
            {
                return currentCancel - '0';
            }

            if (currentCancel >= 'A' && currentCancel <= 'F')
            {
                // 'C' gives 'C' - 'A' + 10 = 12, and lower case 'c' maps the same way in the next
                // branch.
                return currentCancel - 'A' + 10;
            }

            if (currentCancel >= 'a' && currentCancel <= 'f')
            {
                return currentCancel - 'a' + 10;
            }

            // SortOutline calls this only for bytes its switch has already matched as hex digits,
            // so it never gets this fallback.
            return 0;
        }

        /// <summary>
        /// Maps a keyword held in the first length bytes of the buffer to its token kind; anything
        /// unmatched or an empty length gives the fallback kind.
        /// </summary>
        internal static PdfSyntaxTokenKind DeletePage(byte[] currentCancel, int previousManager)
        {
            // A zero length, such as when the name reader stopped at once, skips all byte checks
            // and gives the fallback kind.
            if (previousManager > 0)
            {
                // Branching on the first byte limits each word to at most two checks, and each
                // check tests the length before any byte, so stale bytes past the word are never
                // compared.
                var firstChar = currentCancel[0];
                if (firstChar == 'R')
                {
                    // Only a one-byte 'R' matches; 'Rx' with length 2 falls through to the
                    // fallback.
                    if (previousManager == 1 && currentCancel[0] == 'R')
                    {
                        return PdfSyntaxTokenKind.activeNode;
                    }
                }
                else if (firstChar == 't')
                {
                    // Exact lengths stop prefix matches: 'trues' with length 5 fails both checks
                    // here.
                    if (previousManager == 4 && currentCancel[0] == 't' && currentCancel[1] == 'r' && currentCancel[2] == 'u' && currentCancel[3] == 'e')
                    {
                        return PdfSyntaxTokenKind.namesInstance;
                    }

                    if (previousManager == 7 && currentCancel[0] == 't' && currentCancel[1] == 'r' && currentCancel[2] == 'a' && currentCancel[3] == 'i' && currentCancel[4] == 'l' && currentCancel[5] == 'e' && currentCancel[6] == 'r')
                    {
                        return PdfSyntaxTokenKind.containerMap;
                    }
                }
                else if (firstChar == 'f')
                {
                    if (previousManager == 5 && currentCancel[0] == 'f' && currentCancel[1] == 'a' && currentCancel[2] == 'l' && currentCancel[3] == 's' && currentCancel[4] == 'e')
                    {
                        return PdfSyntaxTokenKind.outputInstance;
                    }
                }
                else if (firstChar == 'n')
                {
                    if (previousManager == 4 && currentCancel[0] == 'n' && currentCancel[1] == 'u' && currentCancel[2] == 'l' && currentCancel[3] == 'l')
                    {
                        return PdfSyntaxTokenKind.nodeCount;
                    }
                }
                else if (firstChar == 'o')
                {
                    if (previousManager == 3 && currentCancel[0] == 'o' && currentCancel[1] == 'b' && currentCancel[2] == 'j')
                    {
                        return PdfSyntaxTokenKind.keywordsToken;
                    }
                }
                else if (firstChar == 'e')
                {
                    // 'endobj' and 'endstream' share their first byte, so the lengths 6 and 9 tell
                    // them apart before any byte is compared.
                    if (previousManager == 6 && currentCancel[0] == 'e' && currentCancel[1] == 'n' && currentCancel[2] == 'd' && currentCancel[3] == 'o' && currentCancel[4] == 'b' && currentCancel[5] == 'j')
                    {
                        return PdfSyntaxTokenKind.childHandler;
                    }

                    if (previousManager == 9 && currentCancel[0] == 'e' && currentCancel[1] == 'n' && currentCancel[2] == 'd' && currentCancel[3] == 's' && currentCancel[4] == 't' && currentCancel[5] == 'r' && currentCancel[6] == 'e' && currentCancel[7] == 'a' && currentCancel[8] == 'm')
                    {
                        return PdfSyntaxTokenKind.nextId;
                    }
                }
                else if (firstChar == 's')
                {
                    // 'stream' and 'startxref' are likewise split by length 6 or 9.
                    if (previousManager == 6 && currentCancel[0] == 's' && currentCancel[1] == 't' && currentCancel[2] == 'r' && currentCancel[3] == 'e' && currentCancel[4] == 'a' && currentCancel[5] == 'm')
                    {
                        return PdfSyntaxTokenKind.captionInitialized;
                    }

                    if (previousManager == 9 && currentCancel[0] == 's' && currentCancel[1] == 't' && currentCancel[2] == 'a' && currentCancel[3] == 'r' && currentCancel[4] == 't' && currentCancel[5] == 'x' && currentCancel[6] == 'r' && currentCancel[7] == 'e' && currentCancel[8] == 'f')
                    {
                        return PdfSyntaxTokenKind.messageList;
                    }
                }
                else if (firstChar == 'x')
                {
                    if (previousManager == 4 && currentCancel[0] == 'x' && currentCancel[1] == 'r' && currentCancel[2] == 'e' && currentCancel[3] == 'f')
                    {
                        return PdfSyntaxTokenKind.nextOptions;
                    }
                }
            }

            // Any unlisted word, for example 'BT' with length 2, lands here, and its bytes stay in
            // the buffer.
            return PdfSyntaxTokenKind.propStoreEnabled;
        }

        /// <summary>
        /// Skips white space and then steps back so the next read returns the first other byte; at
        /// end of stream nothing is stepped back.
        /// </summary>
        internal void ViewForm()
        {
            int c;
            bool whitespace;
            do
            {
                c = currentCancel.ReadByte();
                // -1 is not in the white-space set, so end of stream also ends the loop.
                whitespace = PdfSyntaxUtility.BatchBuildTextFile(c);
            } while (whitespace);

            if (c != -1)
            {
                // ConnectDirectory relies on this so that its next ReadByte sees the first byte of
                // the token.
                var position = currentCancel.Seek(-1, SeekOrigin.Current);
            }
        }

        /// <summary>
        /// Skips to the end of the line: stops after LF, after CR, or at end of stream, so a CR LF
        /// pair leaves the LF unread.
        /// </summary>
        internal void SplitControl()
        {
            int c;
            do
            {
                c = currentCancel.ReadByte();
                // When CR ends the skip, a following LF is left in the stream and ConnectDirectory
                // later skips it as white space.
                if (c == '\x0A')
                {
                    break;
                }
            } while (c != '\x0D' && c != -1);
        }

        /// <summary>
        /// Reads a number into the buffer and returns its length. A leading dot or a dot in the
        /// digits marks the kind as real; reading stops at the first byte that fits nowhere and
        /// pushes it back. The kind stays the initial value when the first byte is not a number
        /// start.
        /// </summary>
        internal int ExitForm(byte[] currentCancel, out PdfSyntaxTokenKind previousManager)
        {
            var position = 0;
            // The starting kind doubles as the integer kind: a number with no dot keeps it, so
            // '42' returns 2 with this kind, and so does a lone '-' with length 1.
            previousManager = PdfSyntaxTokenKind.currentCancel;
            var done = false;
            var realNumber = false;
            var c = this.currentCancel.ReadByte();
            if (c != -1)
            {
                // The first byte is stored without a room check, so the buffer must hold at least
                // one byte; a leading dot skips the integer loop, so '.5' gives 2 bytes.
                if (c == '.')
                {
                    currentCancel[position++] = (byte)c;
                    previousManager = PdfSyntaxTokenKind.previousManager;
                    done = true;
                }
                else if (c == '-' || c == '+' || (c >= '0' && c <= '9'))
                {
                    // Signs are stored as typed, and a sign may be followed by digits or a dot.
                    currentCancel[position++] = (byte)c;
                    // This flag only selects the integer loop below; the kind changes only when a
                    // dot is seen.
                    realNumber = true;
                }
                else
                {
                    // Not a number start: the byte goes back to the stream and the result is 0.
                    var pos = this.currentCancel.Seek(-1, SeekOrigin.Current);
                }
            }

            if (realNumber)
            {
                // Set by whatever ends the integer part: a dot, any other non-digit, or end of
                // stream.
                var metadataLinkId = false;
                // A full buffer ends the loop without a pushback, so any remaining digits stay in
                // the stream and begin the next token.
                while (position < currentCancel.Length)
                {
                    // Integer part: digits after the sign or first digit; a dot switches to the
                    // fraction loop below.
                    c = this.currentCancel.ReadByte();
                    if (c != -1)
                    {
                        if (c == '.')
                        {
                            currentCancel[position++] = (byte)c;
                            previousManager = PdfSyntaxTokenKind.previousManager;
                            // Setting done passes control to the fraction loop, with the dot
                            // already stored.
                            done = true;
                            metadataLinkId = true;
                        }
                        else if (c >= '0' && c <= '9')
                        {
                            currentCancel[position++] = (byte)c;
                        }
                        else
                        {
                            // The ending byte, for example the space in '12 0 R', goes back so the
                            // next token starts on it.
                            var pos = this.currentCancel.Seek(-1, SeekOrigin.Current);
                            metadataLinkId = true;
                        }
                    }
                    else
                    {
                        metadataLinkId = true;
                    }

                    if (metadataLinkId)
                    {
                        break;
                    }
                }
            }

            // Fraction part: only digits follow the dot, so a second dot ends the number.
            if (done)
            {
                // Ends the fraction loop, as the flag above ends the integer loop.
                var exponent = false;
                while (position < currentCancel.Length)
                {
                    c = this.currentCancel.ReadByte();
                    if (c != -1)
                    {
                        // Trace of '-3.25x': '-' and '3' go through the integer loop, '.' switches
                        // here, '2' and '5' are stored, and 'x' is pushed back, so the result is 5
                        // with the real kind.
                        if (c >= '0' && c <= '9')
                        {
                            currentCancel[position++] = (byte)c;
                        }
                        else
                        {
                            // A second dot pushed back here is read by the next call as the start
                            // of a leading-dot number.
                            var pos = this.currentCancel.Seek(-1, SeekOrigin.Current);
                            exponent = true;
                        }
                    }
                    else
                    {
                        exponent = true;
                    }

                    if (exponent)
                    {
                        break;
                    }
                }
            }

            // Only the byte count is returned; the out kind tells an integer from a real.
            return position;
        }

        /// <summary>
        /// Reads a name after its '/', decoding #XX escapes, until a delimiter, white space, '%' or
        /// end of stream, which is pushed back when it is a real byte. The buffer size caps the
        /// length.
        /// </summary>
        internal int EditEditor(byte[] currentCancel)
        {
            var position = 0;
            var eof = false;
            // The cap is checked before each read, so a full buffer ends the name with its
            // remaining bytes still in the stream.
            while (position < currentCancel.Length)
            {
                var c = this.currentCancel.ReadByte();
                switch (c)
                {
                    case -1:
                        {
                            // Nothing is pushed back at end of stream; the name ends with what has
                            // been read.
                            eof = true;
                            break;
                        }

                    // This stop set equals the white-space and delimiter sets in PdfSyntaxUtility,
                    // plus '%', which opens a comment.
                    case 0:
                    case 9:
                    case 10:
                    case 12:
                    case 13:
                    case 32:
                    case 40:
                    case 41:
                    case 47:
                    case 60:
                    case 62:
                    case 91:
                    case 93:
                    case 123:
                    case 125:
                    case '%':
                        {
                            // The stop byte goes back, so '/Type/Page' yields 'Type', and the
                            // second '/' is read next as the start of its own name.
                            var pos = this.currentCancel.Seek(-1, SeekOrigin.Current);
                            eof = true;
                            break;
                        }

                    // A '#' followed by a non-hex byte ends the name with that byte pushed back
                    // and the '#' dropped.
                    case '#':
                        {
                            // Holds the high nibble already shifted, so '4' gives 0x40.
                            var x = 0;
                            c = this.currentCancel.ReadByte();
                            if (c >= 'a' && c <= 'f')
                            {
                                // 'b' gives 11 << 4, which is 0xB0.
                                x = ((c - 'a') + 10) << 4;
                            }
                            else if (c >= 'A' && c <= 'F')
                            {
                                x = ((c - 'A') + 10) << 4;
                            }
                            else if (c >= '0' && c <= '9')
                            {
                                x = (c - '0') << 4;
                            }
                            else if (c != -1)
                            {
                                var pos = this.currentCancel.Seek(-1, SeekOrigin.Current);
                                eof = true;
                            }
                            else
                            {
                                // A '#' as the last byte of the stream adds nothing to the name.
                                eof = true;
                            }

                            if (!eof)
                            {
                                c = this.currentCancel.ReadByte();
                                if (c >= 'a' && c <= 'f')
                                {
                                    // Subtracting 'a' - 10 gives the digit value, so 'c' yields
                                    // 12.
                                    c -= 'a' - 10;
                                }
                                else if (c >= 'A' && c <= 'F')
                                {
                                    c -= 'A' - 10;
                                }
                                else if (c >= '0' && c <= '9')
                                {
                                    c -= '0';
                                }
                                else if (c != -1)
                                {
                                    // A non-hex second byte is pushed back and ends the name, so
                                    // '#4' before a space adds nothing to the buffer; both the '#'
                                    // and the '4' are lost.
                                    var pos = this.currentCancel.Seek(-1, SeekOrigin.Current);
                                    eof = true;
                                }
                                else
                                {
                                    // End of stream after one hex digit keeps that digit as the
                                    // high nibble with a low nibble of 0.
                                    currentCancel[position++] = (byte)x;
                                    eof = true;
                                }

                                if (!eof)
                                {
                                    // Trace of '#41': x is 0x40, c becomes 1, and 'A' (65) is
                                    // stored as one byte.
                                    currentCancel[position++] = (byte)(x + c);
                                }
                            }

                            break;
                        }

                    default:
                        // Bytes outside the stop set, non-ASCII ones included, are copied
                        // unchanged.
                        currentCancel[position++] = (byte)c;
                        break;
                }

                // eof here marks any stop, not only end of stream.
                if (eof)
                {
                    break;
                }
            }

            // A zero-length name, such as '/' followed by a space, returns 0.
            return position;
        }

        /// <summary>
        /// Reads a literal string after its '(' and returns its length. Nested parentheses are
        /// counted so only the closing one at depth zero ends the string; end of stream ends it
        /// too.
        /// </summary>
        internal int HidePane(byte[] currentCancel)
        {
            var position = 0;
            // -1 means no end has been found yet; it is set by ')' at depth zero or by end of
            // stream.
            var length = -1;
            // Starts at 1 for the '(' that ConnectDirectory has already read.
            var parenthesesLevel = 1;
            var d = 0;
            var c = 0;
            while (position < currentCancel.Length)
            {
                c = this.currentCancel.ReadByte();
                switch (c)
                {
                    case -1:
                        {
                            length = position;
                            // Setting position to the cap ends the while loop, while length keeps
                            // the real count.
                            position = currentCancel.Length;
                            break;
                        }

                    case '(':
                        // An unescaped '(' nests and is kept, so '(a(b)c)' yields 'a(b)c' with
                        // length 5.
                        parenthesesLevel++;
                        currentCancel[position++] = (byte)c;
                        break;

                    case ')':
                        parenthesesLevel--;
                        // Only the matching close ends the string; that outer ')' is consumed and
                        // not stored.
                        if (parenthesesLevel == 0)
                        {
                            length = position;
                            position = currentCancel.Length;
                        }
                        else
                        {
                            currentCancel[position++] = (byte)c;
                        }

                        break;

                    case '\x5C':
                        // The byte after a backslash is read at once, so escaped parentheses never
                        // change the depth.
                        c = this.currentCancel.ReadByte();
                        switch (c)
                        {
                            case -1:
                                {
                                    // A backslash as the last byte of the stream is dropped.
                                    length = position;
                                    position = currentCancel.Length;
                                    break;
                                }

                            case 'n':
                                currentCancel[position++] = (byte)'\x0A';
                                break;

                            case 'r':
                                currentCancel[position++] = (byte)'\x0D';
                                break;

                            case 't':
                                currentCancel[position++] = (byte)'\x09';
                                break;

                            case 'b':
                                currentCancel[position++] = (byte)'\x08';
                                break;

                            case 'f':
                                currentCancel[position++] = (byte)'\x0C';
                                break;

                            case '(':
                                currentCancel[position++] = (byte)'(';
                                break;

                            case ')':
                                currentCancel[position++] = (byte)')';
                                break;

                            case '\x5C':
                                currentCancel[position++] = (byte)'\x5C';
                                break;

                            // Octal escape of up to three digits; a non-digit is pushed back.
                            // Digits 8 and 9 are also taken, and the value is cut to a byte, so
                            // \101 gives 65.
                            case '0':
                            case '1':
                            case '2':
                            case '3':
                            case '4':
                            case '5':
                            case '6':
                            case '7':
                            case '8':
                            case '9':
                                {
                                    // Three digits at most: '\1012' stores 65 and leaves '2' to be
                                    // read as a plain byte.
                                    d = c - '0';
                                    c = this.currentCancel.ReadByte();
                                    if (c >= '0' && c <= '9')
                                    {
                                        d = d * 8 + (c - '0');
                                        c = this.currentCancel.ReadByte();
                                        if (c >= '0' && c <= '9')
                                        {
                                            d = d * 8 + (c - '0');
                                        }
                                        else if (c != -1)
                                        {
                                            var pos = this.currentCancel.Seek(-1, SeekOrigin.Current);
                                        }
                                    }
                                    else if (c != -1)
                                    {
                                        // A non-digit ends the escape early, so '\7x' stores 7 and
                                        // 'x' is read next as plain text.
                                        var pos = this.currentCancel.Seek(-1, SeekOrigin.Current);
                                    }

                                    // The cast keeps the low 8 bits, so '\777' (511) stores 255.
                                    currentCancel[position++] = (byte)d;
                                    break;
                                }

                            // A backslash before a line end continues the line: CR, LF or CR LF
                            // are dropped from the string.
                            case '\x0D':
                                c = this.currentCancel.ReadByte();
                                // An LF after the CR is taken as part of the same line break; any
                                // other byte goes back.
                                if (c != '\x0A' && c != -1)
                                {
                                    var pos = this.currentCancel.Seek(-1, SeekOrigin.Current);
                                }

                                break;

                            case '\x0A':
                                break;

                            // An unknown escape keeps only the character after the backslash.
                            default:
                                currentCancel[position++] = (byte)c;
                                break;
                        }

                        break;

                    default:
                        // A bare CR or LF is stored unchanged; only line ends escaped with a
                        // backslash are removed.
                        currentCancel[position++] = (byte)c;
                        break;
                }
            }

            // A full buffer without a closing ')' returns the cap, and the rest of the string
            // stays in the stream.
            return length < 0 ? position : length;
        }

        /// <summary>
        /// Reads a hex string after its '&lt;' and returns its length; pairs of digits form bytes,
        /// blanks are skipped, and it ends at '&gt;' or end of stream. Other bytes are ignored, and
        /// a lone last digit is dropped.
        /// </summary>
        internal int SortOutline(byte[] currentCancel)
        {
            var position = 0;
            var length = -1;
            var c = 0;
            // False while waiting for the high digit of a pair, true while cx holds it.
            var upper = false;
            var cx = 0;
            while (position < currentCancel.Length)
            {
                c = this.currentCancel.ReadByte();
                switch (c)
                {
                    case -1:
                        {
                            length = position;
                            position = currentCancel.Length;
                            break;
                        }

                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                    case 'a':
                    case 'b':
                    case 'c':
                    case 'd':
                    case 'e':
                    case 'f':
                    case 'A':
                    case 'B':
                    case 'C':
                    case 'D':
                    case 'E':
                    case 'F':
                        // Trace of '<4 16>': '4' sets cx to 4, the space is skipped, '1' stores
                        // 0x41, and '6' waits; '>' then ends with length 1.
                        if (upper)
                        {
                            // assume that this is blasted valid hex digit
                            currentCancel[position] = (byte)(cx * 16 + BatchBuildTextFile(c));
                            position++;
                        }
                        else
                        {
                            cx = BatchBuildTextFile(c);
                        }

                        upper = !upper;
                        break;

                    // LF is not listed here, yet it still reaches no case and is ignored like any
                    // other stray byte.
                    case '\x0C':
                    case '\x0D':
                    case '\x09':
                    case ' ':
                        break;

                    case '>':
                        length = position;
                        // The closing '>' is consumed and not pushed back.
                        position = currentCancel.Length;
                        break;
                }
            }

            // If the buffer fills first, the loop stops before reading '>', which stays in the
            // stream.
            return length < 0 ? position : length;
        }

        /// <summary>
        /// Reads the next token into the buffer, sets its kind and returns its length. White space
        /// and comments are skipped; '&lt;&lt;' and '&gt;&gt;' are told apart from hex strings by a
        /// second read.
        /// </summary>
        internal int ConnectDirectory(byte[] currentCancel, out PdfSyntaxTokenKind previousManager)
        {
            // Stays 0 for delimiter tokens, whose bytes are never written to the buffer; the kind
            // alone identifies them.
            var length = 0;
            var c = 0;
            var mountPoint = true;
            while (mountPoint)
            {
                c = this.currentCancel.ReadByte();
                switch (c)
                {
                    case -1:
                        // End of stream before any token gives the previousFilter kind with length
                        // 0.
                        previousManager = PdfSyntaxTokenKind.previousFilter;
                        return length;

                    case 0:
                    case '\x09':
                    case '\x0A':
                    case '\x0C':
                    case '\x0D':
                    case ' ':
                        // Skips the rest of the run and loops back for the next byte.
                        ViewForm();
                        break;

                    case '%':
                        // Comment text is skipped to the line end and the loop goes on, so a
                        // comment never becomes a token.
                        SplitControl();
                        break;

                    case '/':
                        // The '/' is consumed here and not stored, so '/Type' yields 4 bytes.
                        length = EditEditor(currentCancel);
                        previousManager = PdfSyntaxTokenKind.parentName;
                        return length;

                    case '(':
                        // Literal and hex strings share the childOutput kind, and in both the
                        // buffer holds decoded bytes.
                        length = HidePane(currentCancel);
                        previousManager = PdfSyntaxTokenKind.childOutput;
                        return length;

                    case ')':
                        // A ')' outside a string ends the loop with the error kind and a result of
                        // -1.
                        previousManager = PdfSyntaxTokenKind.variableCollection;
                        mountPoint = false;
                        break;

                    case '<':
                        c = this.currentCancel.ReadByte();
                        if (c == '<')
                        {
                            // '<<' returns length 0 with the rootHandler kind.
                            previousManager = PdfSyntaxTokenKind.rootHandler;
                        }
                        else
                        {
                            // No second '<': the byte goes back and the hex reader starts on it.
                            var pos = this.currentCancel.Seek(-1, SeekOrigin.Current);
                            length = SortOutline(currentCancel);
                            previousManager = PdfSyntaxTokenKind.childOutput;
                        }

                        return length;

                    // A single '>' is not a valid token and ends the loop with the error kind and
                    // -1.
                    case '>':
                        c = this.currentCancel.ReadByte();
                        if (c == '>')
                        {
                            previousManager = PdfSyntaxTokenKind.previousOutput;
                            return length;
                        }

                        previousManager = PdfSyntaxTokenKind.variableCollection;
                        mountPoint = false;
                        break;

                    case '[':
                        // Array and procedure brackets are returned as kinds alone, with nothing
                        // written to the buffer.
                        previousManager = PdfSyntaxTokenKind.versionLength;
                        return length;

                    case ']':
                        previousManager = PdfSyntaxTokenKind.pathPosition;
                        return length;

                    case '{':
                        previousManager = PdfSyntaxTokenKind.windowID;
                        return length;

                    case '}':
                        previousManager = PdfSyntaxTokenKind.captionInstance;
                        return length;

                    case '-':
                    case '+':
                    case '.':
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        {
                            // The first byte is pushed back because the number reader needs to see
                            // the sign, dot or digit itself.
                            var pos = this.currentCancel.Seek(-1, SeekOrigin.Current);
                            // The reader sets the kind itself: the integer kind without a dot, the
                            // real kind with one.
                            length = ExitForm(currentCancel, out previousManager);
                            return length;
                        }

                    default:
                        // Anything else is read as a bare word and then mapped to a keyword kind.
                        var d = this.currentCancel.Seek(-1, SeekOrigin.Current);
                        // Every byte that reaches this case is outside the name reader's stop set,
                        // so the word has at least one byte unless the buffer is empty or the word
                        // opens with a failed '#' escape.
                        length = EditEditor(currentCancel);
                        // The lookup reads the same buffer and length, so 'obj' gives
                        // keywordsToken and an unknown word the fallback kind.
                        previousManager = DeletePage(currentCancel, length);
                        return length;
                }
            }

            // Reached only from a stray ')' or a single '>', and both give -1.
            previousManager = PdfSyntaxTokenKind.variableCollection;
            return -1;
        }
    }
}
