/*
 * Loads a Type 1 font program from a seekable stream. LoadServer only checks the header for a font
 * marker. NavigateMenu reads the clear-text part up to "eexec" and decrypts the binary eexec
 * section that follows. It then pulls the font matrix, bounding box, encoding, lenIV, subroutines
 * and charstrings out with a small byte-level tokenizer that shares the tokenBuffer and skipTable
 * fields. Charstrings are kept by glyph name and subroutines by index, already decrypted with
 * their lead bytes removed. DisposeDevice and ConnectVector hand those bytes out, and EditGroup
 * builds outlines on demand through a Type1CharStringInterpreter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
	/// <summary>
	/// Holds the parsed state of one Type 1 font; every field below is filled by NavigateMenu, so
	/// the accessors return defaults until it has run.
	/// </summary>
	internal class Type1FontProgram : FontProgram
	{
		/// <summary>
		/// Set when /Encoding is followed by the StandardEncoding token; encodingNames then keeps
		/// the built-in table unchanged.
		/// </summary>
		private bool usesStandardEncoding;
		/// <summary>
		/// Replaced only when /FontMatrix yields at least six numbers; its M11 entry sets the
		/// units-per-em value in NavigateMenu.
		/// </summary>
		private PdfMatrix fontMatrix;
		/// <summary>
		/// Scratch space for every tokenizer call; tokens longer than 1024 bytes are truncated here
		/// but still skipped in full in the data.
		/// </summary>
		private byte[] tokenBuffer;
		/// <summary>
		/// Maps each of the 256 character codes to a glyph name; it starts as the standard table
		/// and a custom /Encoding overwrites single codes.
		/// </summary>
		private string[] encodingNames;
		/// <summary>
		/// Number of leading bytes dropped from each decrypted charstring and subroutine; 4 unless
		/// /lenIV says otherwise, and a negative value makes Decrypt copy the bytes unchanged.
		/// </summary>
		private int lenIV;
		/// <summary>
		/// Shift table for FindToken, one slot per byte value; it is rebuilt on every call, so
		/// contents left by an earlier search never matter.
		/// </summary>
		private int[] skipTable;
		/// <summary>
		/// Decrypted subroutine bytes keyed by the index written after "dup"; a repeated index
		/// overwrites the earlier entry.
		/// </summary>
		private Dictionary<int, byte[]> subroutines;
		/// <summary>
		/// Decrypted charstring bytes keyed by glyph name without its leading slash.
		/// </summary>
		private Dictionary<string, byte[]> charStrings;
		/// <summary>
		/// Holds the single record built at the end of NavigateMenu; it is null before that.
		/// </summary>
		private EncodingRecord[] encodingRecords;

		internal Type1FontProgram()
		{
			fontMatrix = new PdfMatrix();
			tokenBuffer = new byte[1024];
			skipTable = new int[256];
			lenIV = 4;
			subroutines = new Dictionary<int, byte[]>();
			charStrings = new Dictionary<string, byte[]>();
			versionLength = FontProgramFormat.previousManager;
			InitStandardEncoding();
		}

		internal bool ToggleToolbox
		{
			get
			{
				return usesStandardEncoding;
			}
		}

		internal string[] LoadOutline
		{
			get
			{
				return encodingNames;
			}
		}

		internal override EncodingRecord[] ReduceImage
		{
			get
			{
				return this.encodingRecords;
			}
		}

		/// <summary>
		/// Reads up to 24 bytes and looks for either font marker in them; the stream is left
		/// advanced, so a caller must reposition it before parsing. A segmented file starts with a
		/// 6-byte header, and 6 plus the 14 characters of "%!PS-AdobeFont" is 20, which still fits
		/// in the 24 bytes.
		/// </summary>
		internal static bool LoadServer(Stream stream)
		{
			byte[] header = new byte[24];
			int bytesRead = stream.Read(header, 0, header.Length);
			string headerText = Encoding.UTF8.GetString(header, 0, header.Length);
			if (headerText.IndexOf("%!FontType") == -1)
			{
				return headerText.IndexOf("%!PS-AdobeFont") != -1;
			}
			return true;
		}

		/// <summary>
		/// Codes not assigned below keep ".notdef", the name NavigatePciture's fallback index 0
		/// also refers to in this table.
		/// </summary>
		private void InitStandardEncoding()
		{
			this.encodingNames = new string[256];
			for (int i = 0; i < this.encodingNames.Length; i++)
			{
				this.encodingNames[i] = ".notdef";
			}
			this.encodingNames[32] = "space";
			this.encodingNames[33] = "exclam";
			this.encodingNames[34] = "quotedbl";
			this.encodingNames[35] = "numbersign";
			this.encodingNames[36] = "dollar";
			this.encodingNames[37] = "percent";
			this.encodingNames[38] = "ampersand";
			this.encodingNames[39] = "quoteright";
			this.encodingNames[40] = "parenleft";
			this.encodingNames[41] = "parenright";
			this.encodingNames[42] = "asterisk";
			this.encodingNames[43] = "plus";
			this.encodingNames[44] = "comma";
			this.encodingNames[45] = "hyphen";
			this.encodingNames[46] = "period";
			this.encodingNames[47] = "slash";
			this.encodingNames[48] = "zero";
			this.encodingNames[49] = "one";
			this.encodingNames[50] = "two";
			this.encodingNames[51] = "three";
			this.encodingNames[52] = "four";
			this.encodingNames[53] = "five";
			this.encodingNames[54] = "six";
			this.encodingNames[55] = "seven";
			this.encodingNames[56] = "eight";
			this.encodingNames[57] = "nine";
			this.encodingNames[58] = "colon";
			this.encodingNames[59] = "semicolon";
			this.encodingNames[60] = "less";
			this.encodingNames[61] = "equal";
			this.encodingNames[62] = "greater";
			this.encodingNames[63] = "question";
			this.encodingNames[64] = "at";
			this.encodingNames[65] = "A";
			this.encodingNames[66] = "B";
			this.encodingNames[67] = "C";
			this.encodingNames[68] = "D";
			this.encodingNames[69] = "E";
			this.encodingNames[70] = "F";
			this.encodingNames[71] = "G";
			this.encodingNames[72] = "H";
			this.encodingNames[73] = "I";
			this.encodingNames[74] = "J";
			this.encodingNames[75] = "K";
			this.encodingNames[76] = "L";
			this.encodingNames[77] = "M";
			this.encodingNames[78] = "N";
			this.encodingNames[79] = "O";
			this.encodingNames[80] = "P";
			this.encodingNames[81] = "Q";
			this.encodingNames[82] = "R";
			this.encodingNames[83] = "S";
			this.encodingNames[84] = "T";
			this.encodingNames[85] = "U";
			this.encodingNames[86] = "V";
			this.encodingNames[87] = "W";
			this.encodingNames[88] = "X";
			this.encodingNames[89] = "Y";
			this.encodingNames[90] = "Z";
			this.encodingNames[91] = "bracketleft";
			this.encodingNames[92] = "backslash";
			this.encodingNames[93] = "bracketright";
			this.encodingNames[94] = "asciicircum";
			this.encodingNames[95] = "underscore";
			this.encodingNames[96] = "quoteleft";
			this.encodingNames[97] = "a";
			this.encodingNames[98] = "b";
			this.encodingNames[99] = "c";
			this.encodingNames[100] = "d";
			this.encodingNames[101] = "e";
			this.encodingNames[102] = "f";
			this.encodingNames[103] = "g";
			this.encodingNames[104] = "h";
			this.encodingNames[105] = "i";
			this.encodingNames[106] = "j";
			this.encodingNames[107] = "k";
			this.encodingNames[108] = "l";
			this.encodingNames[109] = "m";
			this.encodingNames[110] = "n";
			this.encodingNames[111] = "o";
			this.encodingNames[112] = "p";
			this.encodingNames[113] = "q";
			this.encodingNames[114] = "r";
			this.encodingNames[115] = "s";
			this.encodingNames[116] = "t";
			this.encodingNames[117] = "u";
			this.encodingNames[118] = "v";
			this.encodingNames[119] = "w";
			this.encodingNames[120] = "x";
			this.encodingNames[121] = "y";
			this.encodingNames[122] = "z";
			this.encodingNames[123] = "braceleft";
			this.encodingNames[124] = "bar";
			this.encodingNames[125] = "braceright";
			this.encodingNames[126] = "asciitilde";
			this.encodingNames[161] = "exclamdown";
			this.encodingNames[162] = "cent";
			this.encodingNames[163] = "sterling";
			this.encodingNames[164] = "fraction";
			this.encodingNames[165] = "yen";
			this.encodingNames[166] = "florin";
			this.encodingNames[167] = "section";
			this.encodingNames[168] = "currency1";
			this.encodingNames[169] = "quotesingle";
			this.encodingNames[170] = "quotedblleft";
			this.encodingNames[171] = "guillemotleft";
			this.encodingNames[172] = "guilsinglleft";
			this.encodingNames[173] = "guilsinglright";
			this.encodingNames[174] = "fi";
			this.encodingNames[175] = "fl";
			this.encodingNames[177] = "endash";
			this.encodingNames[178] = "dagger";
			this.encodingNames[179] = "daggerdbl";
			this.encodingNames[180] = "periodcentered";
			this.encodingNames[182] = "paragraph";
			this.encodingNames[183] = "bullet";
			this.encodingNames[184] = "quotesinglbase";
			this.encodingNames[185] = "quotedblbase";
			this.encodingNames[186] = "quotedblright";
			this.encodingNames[187] = "guillemotright";
			this.encodingNames[188] = "ellipsis";
			this.encodingNames[189] = "perthousand";
			this.encodingNames[191] = "questiondown";
			this.encodingNames[193] = "grave";
			this.encodingNames[194] = "acute";
			this.encodingNames[195] = "circumflex";
			this.encodingNames[196] = "tilde";
			this.encodingNames[197] = "macron";
			this.encodingNames[198] = "breve";
			this.encodingNames[199] = "dotaccent";
			this.encodingNames[200] = "dieresis";
			this.encodingNames[202] = "ring";
			this.encodingNames[203] = "cedilla";
			this.encodingNames[205] = "hungarumlaut";
			this.encodingNames[206] = "ogonek";
			this.encodingNames[207] = "caron";
			this.encodingNames[208] = "emdash";
			this.encodingNames[225] = "AE";
			this.encodingNames[227] = "ordfeminine";
			this.encodingNames[232] = "Lslash";
			this.encodingNames[233] = "Oslash";
			this.encodingNames[234] = "OE";
			this.encodingNames[235] = "ordmasculine";
			this.encodingNames[241] = "ae";
			this.encodingNames[245] = "dotlessi";
			this.encodingNames[248] = "lslash";
			this.encodingNames[249] = "oslash";
			this.encodingNames[250] = "oe";
			this.encodingNames[251] = "germandbls";
		}

		/// <summary>
		/// Character codes are used directly as glyph indices, with no remapping.
		/// </summary>
		internal override int PrintStore(int code)
		{
			return code;
		}

		/// <summary>
		/// A fresh interpreter is created for each glyph, so no interpreter state is carried
		/// between calls.
		/// </summary>
		protected override GlyphDefinition EditGroup(int glyphIndex)
		{
			Type1CharStringInterpreter connectionConverter = new Type1CharStringInterpreter(this);
			return connectionConverter.SortOutline(glyphIndex);
		}

		/// <summary>
		/// Linear search for the first entry equal to glyphName; when nothing matches, the result
		/// stays 0.
		/// </summary>
		internal override int NavigatePciture(string glyphName)
		{
			int result = 0;
			for (int i = 0; i < this.childCategory.Length; i++)
			{
				if (this.childCategory[i] == glyphName)
				{
					result = i;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Turns a code into a glyph name and then into its decrypted charstring; null comes back
		/// for codes outside 0..255 or the array, for a null name, or for a name with no
		/// charstring.
		/// </summary>
		internal byte[] DisposeDevice(int code)
		{
			byte[] result = null;
			if (code >= 0 && code < 256 && code < childCategory.Length)
			{
				string glyphName = childCategory[code];
				if (glyphName != null)
				{
					charStrings.TryGetValue(glyphName, out result);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the decrypted subroutine for the index, or null when none was stored.
		/// </summary>
		internal byte[] ConnectVector(int index)
		{
			byte[] result = null;
			bool found = subroutines.TryGetValue(index, out result);
			return result;
		}

		/// <summary>
		/// The steps must run in this order: the clear text ends at "eexec", the encrypted part
		/// starts right after it, and lenIV has to be parsed before Subrs and CharStrings, because
		/// both decrypt with it.
		/// </summary>
		internal void NavigateMenu(Stream stream)
		{
			byte[] clearText = new byte[16384];
			int clearTextLength = ReadClearText(stream, clearText);
			byte[] encrypted = new byte[256000];
			int encryptedLength = ReadEncryptedPart(stream, encrypted);
			int offset = 0;
			// Bytes 128 then 1 or 2 open a 6-byte binary segment header (marker, type, four-byte
			// length), which is skipped before decrypting.
			if (encrypted[0] == 128)
			{
				if (encrypted[1] == 1 || encrypted[1] == 2)
				{
					offset = 6;
				}
			}
			// At least 4 bytes keeps Decrypt's result length non-negative, and the cap keeps the
			// read inside the buffer; with a 6-byte header at most 255994 bytes are decrypted.
			encryptedLength = Math.Min(Math.Max(encryptedLength, 4), encrypted.Length - offset);
			// eexec decryption uses seed 55665 and drops the first 4 plaintext bytes, which only
			// prime the key.
			encrypted = Decrypt(encrypted, offset, encryptedLength, 55665, 4);
			// Decrypt returned an array 4 bytes shorter than the input, so the usable length
			// shrinks to match.
			encryptedLength -= 4;
			ParseClearText(clearText, clearTextLength);
			ParseLenIV(encrypted, encryptedLength);
			ParseSubrs(encrypted, encryptedLength);
			ParseCharStrings(encrypted, encryptedLength);
			SaveTemplate = charStrings.Count;
			if (fontMatrix == null)
			{
				captionID = 1000;
			}
			else
			{
				// Units per em are rounded from the inverse of M11; for example, M11 = 0.001 gives
				// 1000 + 0.5, which truncates to 1000.
				captionID = (ushort)(1.0 / fontMatrix.M11 + 0.5);
			}
			this.encodingRecords = new EncodingRecord[1];
			EncodingRecord encodingRecord = new EncodingRecord();
			encodingRecord.PlatformID = 3;
			encodingRecord.EncodingID = 1;
			encodingRecord.Encoding = PdfFontEncoding.PinnedIndexing;
			this.encodingRecords[0] = encodingRecord;
			colorToken = encodingRecord;
		}

		/// <summary>
		/// Copies bytes until the buffer fills, the stream ends, or the byte just read completes
		/// "eexec". Each 'c' triggers a backward comparison against the keyword. The returned
		/// length stops before that final 'c', and the stream is left just past the keyword.
		/// </summary>
		private int ReadClearText(Stream stream, byte[] buffer)
		{
			int position = 0;
			while (position < buffer.Length)
			{
				int value = stream.ReadByte();
				if (value == -1)
				{
					break;
				}
				buffer[position] = (byte)value;
				if (buffer[position] == 99)
				{
					string keyword = "eexec";
					int keywordIndex = 4;
					int i = position;
					bool found = true;
					for (; i >= 0 && keywordIndex >= 0; i--, keywordIndex--)
					{
						if (buffer[i] != keyword[keywordIndex])
						{
							found = false;
							break;
						}
					}
					// A remaining index above 0 means the scan hit the start of the buffer before
					// all five letters were compared, so this is not a full match.
					if (keywordIndex > 0)
					{
						found = false;
					}
					if (found)
					{
						break;
					}
				}
				position++;
			}
			return position;
		}

		/// <summary>
		/// Skips spaces, CR and LF after "eexec", then steps back one byte so the first data byte
		/// is read again; this needs a seekable stream. At most buffer.Length bytes are read in a
		/// single Read call.
		/// </summary>
		private int ReadEncryptedPart(Stream stream, byte[] buffer)
		{
			int value;
			for (value = stream.ReadByte(); value == 32 || value == 10 || value == 13; value = stream.ReadByte())
			{
			}
			stream.Position = stream.Position - 1;
			int remaining = (int)(stream.Length - stream.Position);
			return stream.Read(buffer, 0, Math.Min(remaining, buffer.Length));
		}

		/// <summary>
		/// Standard Type 1 decryption: each plain byte is the cipher byte XOR the key's high byte,
		/// and the key then advances using the cipher byte. The first skip outputs are dropped
		/// while still advancing the key, and a negative skip copies the data unchanged.
		/// </summary>
		private byte[] Decrypt(byte[] data, int offset, int length, int seed, int skip)
		{
			byte[] result = null;
			if (skip >= 0)
			{
				result = new byte[length - skip];
				int c1 = 52845;
				int c2 = 22719;
				long key = seed;
				for (int i = offset; i < offset + length; i++)
				{
					if (i - offset >= skip)
					{
						result[i - offset - skip] = (byte)(((uint)data[i] ^ (key >> 8)) & 0xFF);
					}
					// The key is never masked to 16 bits, but only bits 8-15 are ever used.
					// Wrapping long arithmetic keeps the low 16 bits equal to those of the 16-bit
					// recurrence.
					key = ((long)(ulong)data[i] + key) * c1 + c2;
				}
			}
			else
			{
				result = new byte[length];
				Buffer.BlockCopy(data, offset, result, 0, length);
			}
			return result;
		}

		/// <summary>
		/// Horspool-style search that returns the index where the token starts, or -1. Callers add
		/// the token's length to step past it.
		/// </summary>
		private int FindToken(byte[] data, int start, int end, string token)
		{
			for (int i = 0; i < 256; i++)
			{
				skipTable[i] = token.Length;
			}
			// Each token character gets its distance from the token's end; for "/Subrs", '/' gets
			// 5 and 's' gets 0, while every other byte keeps the full length of 6.
			for (int j = 1; j <= token.Length; j++)
			{
				skipTable[(uint)token[j - 1]] = token.Length - j;
			}
			int tokenLength = token.Length;
			int dataLength = data.Length;
			if (tokenLength == 0 || tokenLength > dataLength)
			{
				return -1;
			}
			// position is a 1-based end index, and tokenIndex counts down as characters match from
			// the right.
			int position = tokenLength;
			int tokenIndex = position;
			do
			{
				if (data[position - 1] == token[tokenIndex - 1])
				{
					position--;
					tokenIndex--;
					continue;
				}
				// On a mismatch the window moves by the larger of the characters already matched
				// plus one and the table shift for the byte under it.
				if (tokenLength - tokenIndex + 1 > skipTable[data[position - 1]])
				{
					position += tokenLength - tokenIndex + 1;
				}
				else
				{
					position += skipTable[data[position - 1]];
				}
				tokenIndex = tokenLength;
			}
			while (tokenIndex >= 1 && position <= dataLength);
			// After a full match, position has walked back to the match's first byte. Only a
			// failed search leaves it past the end.
			if (position >= dataLength)
			{
				return -1;
			}
			return position;
		}

		/// <summary>
		/// Skips leading spaces, CR and LF, then copies bytes up to the next such separator. It
		/// returns the position just after the token, with the stored length capped at
		/// token.Length.
		/// </summary>
		private int ReadToken(byte[] data, int position, int end, byte[] token, out int tokenLength)
		{
			int length = 0;
			while (position < end && (data[position] == 32 || data[position] == 13 || data[position] == 10))
			{
				position++;
			}
			while (position < end && data[position] != 32 && data[position] != 13 && data[position] != 10)
			{
				if (length < token.Length)
				{
					token[length] = data[position];
					length++;
				}
				position++;
			}
			tokenLength = length;
			return position;
		}

		/// <summary>
		/// Reads one token like ReadToken, then builds a decimal value from its bytes, right to
		/// left. The token is assumed to hold only ASCII digits, and an empty token gives 0.
		/// </summary>
		private int ReadInteger(byte[] data, int position, int end, byte[] token, out int value)
		{
			int digitIndex = 0;
			while (position < end && (data[position] == 32 || data[position] == 13 || data[position] == 10))
			{
				position++;
			}
			while (position < end && data[position] != 32 && data[position] != 13 && data[position] != 10)
			{
				if (digitIndex < token.Length)
				{
					token[digitIndex] = data[position];
					digitIndex++;
				}
				position++;
			}
			// For example, "123" gives 3*1 + 2*10 + 1*100 = 123.
			value = 0;
			digitIndex--;
			int multiplier = 1;
			while (digitIndex >= 0)
			{
				value += (token[digitIndex] - 48) * multiplier;
				multiplier *= 10;
				digitIndex--;
			}
			return position;
		}

		/// <summary>
		/// Collects numbers from a bracketed list, skipping the open character if present. Reading
		/// stops at a token ending in the close character, an empty token, or the end of the data.
		/// </summary>
		private double[] ReadNumberArray(byte[] data, int position, int end, char open, char close)
		{
			List<double> values = new List<double>();
			int tokenLength = 0;
			double value = 0.0;
			bool closed = false;
			while (position < end && (data[position] == 32 || data[position] == 13 || data[position] == 10))
			{
				position++;
			}
			if (position < end)
			{
				if (data[position] == open)
				{
					position++;
				}
				do
				{
					position = ReadToken(data, position, end, this.tokenBuffer, out tokenLength);
					if (tokenLength == 0 || position >= end)
					{
						break;
					}
					// In "[0.001 0 0 0.001 0 0]" the last token "0]" loses its bracket and ends
					// the list, giving six values. A lone "]" token ends the list without adding a
					// value.
					if (this.tokenBuffer[tokenLength - 1] == close)
					{
						tokenLength--;
						if (tokenLength == 0)
						{
							break;
						}
						closed = true;
					}
					// A token that doesn't parse still adds a value, because TryParse sets it to
					// 0.
					double.TryParse(Encoding.UTF8.GetString(this.tokenBuffer, 0, tokenLength), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
					values.Add(value);
				}
				while (!closed);
			}
			return values.ToArray();
		}

		/// <summary>
		/// Compares raw bytes against the string's characters, so it only matches single-byte text.
		/// </summary>
		private bool TokenEquals(byte[] token, int length, string text)
		{
			if (length != text.Length)
			{
				return false;
			}
			for (int i = 0; i < length; i++)
			{
				if (token[i] != text[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Each key is searched for separately from the start of the clear text, so the order in
		/// which the keys appear in the font doesn't matter.
		/// </summary>
		private void ParseClearText(byte[] data, int length)
		{
			int tokenLength = 0;
			int position = 0;
			int found = FindToken(data, 0, length, "/FontMatrix");
			if (found != -1)
			{
				double[] matrix = ReadNumberArray(data, found + "/FontMatrix".Length, length, '[', ']');
				if (matrix.Length >= 6)
				{
					fontMatrix = new PdfMatrix(matrix[0], matrix[1], matrix[2], matrix[3], matrix[4], matrix[5]);
				}
			}
			found = FindToken(data, 0, length, "/FontBBox");
			if (found != -1)
			{
				double[] box = ReadNumberArray(data, found + "/FontBBox".Length, length, '[', ']');
				if (box.Length >= 4)
				{
					// The four numbers are passed in the order they appear after /FontBBox.
					sessionPosition = new BoundingBox(box[0], box[1], box[2], box[3]);
				}
			}
			found = FindToken(data, 0, length, "/Encoding");
			if (found != -1)
			{
				position = ReadToken(data, found + "/Encoding".Length, length, this.tokenBuffer, out tokenLength);
				int state = -1;
				int code = 0;
				usesStandardEncoding = TokenEquals(this.tokenBuffer, tokenLength, "StandardEncoding");
				if (usesStandardEncoding)
				{
					return;
				}
				// The count only has to be positive. The loop below runs until "readonly", an
				// empty token, or the end, not for count entries.
				int.TryParse(Encoding.UTF8.GetString(this.tokenBuffer, 0, tokenLength), NumberStyles.Float, CultureInfo.InvariantCulture, out int count);
				if (count <= 0)
				{
					return;
				}
				// Small state machine over entries such as "dup 65 /A put": "dup" sets state 1, a
				// parsed code sets state 2, and the next token is taken as the glyph name. Other
				// tokens, such as "put", are ignored.
				while (true)
				{
					position = ReadToken(data, position, length, this.tokenBuffer, out tokenLength);
					if (tokenLength == 0 || position >= length)
					{
						break;
					}
					if (TokenEquals(this.tokenBuffer, tokenLength, "dup"))
					{
						state = 1;
						continue;
					}
					if (state == 1)
					{
						if (int.TryParse(Encoding.UTF8.GetString(this.tokenBuffer, 0, tokenLength), NumberStyles.Float, CultureInfo.InvariantCulture, out code))
						{
							state = 2;
						}
						continue;
					}
					if (state == 2)
					{
						string glyphName = Encoding.UTF8.GetString(this.tokenBuffer, 0, tokenLength);
						// The leading slash is cut from the name. Codes outside 0..255 are
						// ignored, and codes that are never listed keep their standard names.
						if (code >= 0 && code < encodingNames.Length)
						{
							encodingNames[code] = glyphName.Substring(1);
						}
						state = -1;
						continue;
					}
					if (TokenEquals(this.tokenBuffer, tokenLength, "readonly"))
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Six is the length of "/lenIV". If the token after it fails to parse, lenIV becomes 0
		/// because TryParse writes its out argument.
		/// </summary>
		private void ParseLenIV(byte[] data, int length)
		{
			int position = FindToken(data, 0, length, "/lenIV");
			if (position != -1)
			{
				position += 6;
				int tokenLength = 0;
				ReadToken(data, position, length, this.tokenBuffer, out tokenLength);
				if (tokenLength > 0)
				{
					int.TryParse(Encoding.UTF8.GetString(this.tokenBuffer, 0, tokenLength), NumberStyles.Float, CultureInfo.InvariantCulture, out lenIV);
				}
			}
		}

		/// <summary>
		/// Reads the count after "/Subrs", skips tokens such as "array" up to the first "dup", then
		/// reads that many entries.
		/// </summary>
		private void ParseSubrs(byte[] data, int length)
		{
			int position = FindToken(data, 0, length, "/Subrs");
			if (position == -1)
			{
				return;
			}
			position += 6;
			int count = 0;
			position = ReadInteger(data, position, length, this.tokenBuffer, out count);
			int tokenLength = 0;
			bool found = false;
			do
			{
				position = ReadToken(data, position, length, this.tokenBuffer, out tokenLength);
				if (tokenLength == 0 || position >= length)
				{
					break;
				}
				found = TokenEquals(this.tokenBuffer, tokenLength, "dup");
			}
			while (!found);
			if (found)
			{
				// ReadToken left position just after "dup", so stepping back its three bytes lets
				// ReadSubr read it again.
				position -= 3;
				for (int i = 0; i < count && position < length; i++)
				{
					ReadSubr(data, length, ref position);
				}
			}
		}

		/// <summary>
		/// Parses one "dup index count RD &lt;bytes&gt; NP" entry. The token after the count is
		/// skipped along with one separator byte. When the count is shorter than lenIV or runs past
		/// the data, position is set to the end, which stops the caller's loop.
		/// </summary>
		private void ReadSubr(byte[] data, int length, ref int position)
		{
			int tokenLength = 0;
			position = ReadToken(data, position, length, this.tokenBuffer, out tokenLength);
			if (tokenLength != 0 && position < length && TokenEquals(this.tokenBuffer, tokenLength, "dup"))
			{
				int index = 0;
				position = ReadInteger(data, position, length, this.tokenBuffer, out index);
				if (index >= 0)
				{
					int byteCount = 0;
					position = ReadInteger(data, position, length, this.tokenBuffer, out byteCount);
					if (byteCount > 0)
					{
						position = ReadToken(data, position, length, this.tokenBuffer, out tokenLength);
						position++;
						if (byteCount < lenIV || position > length - byteCount)
						{
							position = length;
							return;
						}
						byte[] value = Decrypt(data, position, byteCount, 4330, lenIV);
						subroutines[index] = value;
						position += byteCount;
						// Skips the rest of the line after the binary bytes, such as the "NP"
						// token, so the next entry starts at "dup".
						while (position < length && data[position] != 10 && data[position] != 13)
						{
							position++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Twelve is the length of "/CharStrings". After the count, position moves to the first '/'
		/// (byte 47), past tokens such as "dict dup begin".
		/// </summary>
		private void ParseCharStrings(byte[] data, int length)
		{
			int position = FindToken(data, 0, length, "/CharStrings");
			if (position != -1)
			{
				position += 12;
				int count = 0;
				position = ReadInteger(data, position, length, this.tokenBuffer, out count);
				while (position < length && data[position] != 47)
				{
					position++;
				}
				for (int i = 0; i < count && position < length; i++)
				{
					ReadCharString(data, length, ref position);
				}
			}
		}

		/// <summary>
		/// Parses one "/name count RD &lt;bytes&gt; ND" entry. If position is not on a '/', it
		/// returns without moving, so the remaining iterations of the caller's loop do nothing.
		/// </summary>
		private void ReadCharString(byte[] data, int length, ref int position)
		{
			if (position >= data.Length || data[position] != 47)
			{
				return;
			}
			int tokenLength = 0;
			position = ReadToken(data, position, length, this.tokenBuffer, out tokenLength);
			string glyphName = Encoding.UTF8.GetString(this.tokenBuffer, 0, tokenLength);
			glyphName = glyphName.Substring(1);
			int byteCount = 0;
			position = ReadInteger(data, position, length, this.tokenBuffer, out byteCount);
			position = ReadToken(data, position, length, this.tokenBuffer, out tokenLength);
			position++;
			// An entry shorter than lenIV, or one that runs past the data, ends parsing by moving
			// position to the end.
			if (byteCount < 0 || byteCount < lenIV || position > length - byteCount)
			{
				position = length;
				return;
			}
			byte[] value = Decrypt(data, position, byteCount, 4330, lenIV);
			charStrings[glyphName] = value;
			position += byteCount;
			// Skips the closing token and the whitespace after it, so the next entry starts on its
			// '/'.
			position = ReadToken(data, position, length, this.tokenBuffer, out tokenLength);
			while (position < length && (data[position] == 32 || data[position] == 13 || data[position] == 10))
			{
				position++;
			}
		}
	}
}
