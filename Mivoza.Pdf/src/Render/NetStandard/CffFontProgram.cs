using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// CFF font program (FontFile3 /Type1C and /CIDFontType0C, the 'CFF ' table of OpenType fonts):
    /// reads the header, the Name, Top DICT, String and Global Subr INDEXes of the first font, its
    /// CharStrings, charset, encoding, Private DICT and local Subrs, and for CID-keyed fonts the
    /// FDArray and FDSelect. The Type 2 charstrings are run by <see cref="CffCharStringInterpreter"/>.
    /// </summary>
    internal partial class CffFontProgram : FontProgram
    {
        /// <summary>
        /// The whole CFF program is kept because the offsets in the Top DICT and Private DICT
        /// (CharStrings, charset, encoding, FDArray, FDSelect, Private, Subrs) are absolute
        /// positions in these bytes.
        /// </summary>
        private byte[] data;
        private byte[][] charStrings = new byte[0][];
        private byte[][] globalSubrs = new byte[0][];
        private byte[][] strings = new byte[0][];
        /// <summary>
        /// Glyph index to FDArray index; it stays null unless the font is CID-keyed and its Top
        /// DICT has an FDSelect offset, and JoinDomain then answers 0.
        /// </summary>
        private int[] fdSelect;
        /// <summary>
        /// Filled only for name-keyed fonts; for CID-keyed fonts it stays empty, so NavigatePciture
        /// and FindStore return 0 there.
        /// </summary>
        private readonly Dictionary<string, int> glyphsByName = new Dictionary<string, int>();
        private EncodingRecord[] encodingRecords;
        private CffFontDict topDict;
        private List<CffFontDict> fontDicts;
        private CffCharset charset;

        internal CffFontProgram()
        {
            // Code → glyph comes from the program's own encoding record; names are resolved by
            // NavigatePciture.
            versionLength = FontProgramFormat.activeNode;
            // Default value; NavigateMenu replaces it with a value derived from the FontMatrix.
            captionID = 1000;
        }

        /// <summary>
        /// The Top DICT: its FontMatrix, and in <see cref="CffFontDict.currentUserData"/> the
        /// registry SID of a CID-keyed font (65535 for a name-keyed font).
        /// </summary>
        internal CffFontDict AttachGroup
        {
            // Null until NavigateMenu has run.
            get { return this.topDict; }
        }

        /// <summary>
        /// The font DICTs of the FDArray of a CID-keyed font (null for name-keyed fonts).
        /// </summary>
        internal List<CffFontDict> InsertStub
        {
            get { return this.fontDicts; }
        }

        /// <summary>
        /// The charset: for CID-keyed fonts it maps CIDs to glyph indexes.
        /// </summary>
        internal CffCharset ExtractFile
        {
            get { return this.charset; }
        }

        internal override EncodingRecord[] ReduceImage
        {
            // After NavigateMenu this is a one-element array; before it, null.
            get { return this.encodingRecords; }
        }

        /// <summary>
        /// Reads the font program from <paramref name="stream"/> (from its current position).
        /// </summary>
        /// <param name="stream">The CFF data.</param>
        /// <param name="embedded">The program comes from the document (not a substitute).</param>
        internal void NavigateMenu(Stream stream, bool embedded)
        {
            // Copies everything from the stream's current position to its end, so the CFF header
            // must start at that position.
            MemoryStream buffer = new MemoryStream();
            stream.CopyTo(buffer);
            this.data = buffer.ToArray();
            byte[] d = this.data;
            // The header has at least four bytes, and the third one is read next.
            if (d.Length < 4)
            {
                throw new InvalidDataException("CFF data is too short.");
            }

            // The third header byte is the header size, so the Name INDEX begins right after the
            // header; each ReadIndex call moves pos past its INDEX, which is why the four INDEXes
            // must be read in this order.
            int pos = d[2];
            List<byte[]> names = ReadIndex(d, ref pos);
            List<byte[]> topDicts = ReadIndex(d, ref pos);
            this.strings = ReadIndex(d, ref pos).ToArray();
            this.globalSubrs = ReadIndex(d, ref pos).ToArray();
            if (topDicts.Count == 0)
            {
                throw new InvalidDataException("CFF data has no Top DICT.");
            }
            if (names.Count > 0)
            {
                LoadView = System.Text.Encoding.ASCII.GetString(names[0]);
            }

            Dictionary<int, double[]> top = ReadDict(topDicts[0]);
            this.topDict = new CffFontDict();
            // Without a FontMatrix the glyph space is 1/1000 of text space.
            this.topDict.nextOptions = GetMatrix(top) ?? new PdfMatrix(0.001, 0, 0, 0.001, 0, 0);
            // The presence of the escaped ROS operator (12 30) alone decides whether the font is
            // CID-keyed; its first operand is the registry SID.
            bool cidKeyed = top.ContainsKey(Escape(30));
            this.topDict.currentUserData = cidKeyed ? (uint)top[Escape(30)][0] : 65535u;
            // The units per em are the reciprocal of the matrix's x scale, rounded and clamped to
            // 1..65535; M11 = 0.001 gives 1000.5, which becomes 1000, and M11 = 0 gives infinity,
            // which is clamped to 65535.
            captionID = (ushort)Math.Max(1, Math.Min(65535, 1.0 / Math.Abs(this.topDict.nextOptions.M11) + 0.5));

            double[] bbox;
            if (top.TryGetValue(5, out bbox) && bbox.Length >= 4)
            {
                // FontBBox operands are truncated to integers.
                sessionPosition = new Mivoza.Pdf.Rendering.Core.BoundingBox((int)bbox[0], (int)bbox[1], (int)bbox[2], (int)bbox[3]);
            }

            double[] offset;
            if (top.TryGetValue(17, out offset))
            {
                int p = (int)offset[0];
                // Operator 17 is the CharStrings offset; when it is absent the font has no glyphs
                // and glyphCount is 0.
                this.charStrings = ReadIndex(d, ref p).ToArray();
            }
            int glyphCount = this.charStrings.Length;
            SaveTemplate = glyphCount;

            // Needs this.data to be set, because the Private DICT and its Subrs are read from
            // absolute offsets.
            ReadPrivate(top, this.topDict);

            // charset: glyph index → SID (name-keyed) or CID (CID-keyed); glyph 0 is .notdef / CID 0.
            int[] glyphIds = ReadCharset(top.TryGetValue(15, out offset) ? (int)offset[0] : 0, glyphCount, cidKeyed);
            this.charset = new CffCharset();
            // Charset offset 0 (or any offset up to 2) makes ReadCharset return identity ids, so
            // here CID n maps to glyph n.
            if (cidKeyed)
            {
                Dictionary<int, int> cidToGlyph = new Dictionary<int, int>();
                for (int gid = 0; gid < glyphIds.Length; gid++)
                {
                    // When a CID appears twice, the later glyph index wins.
                    cidToGlyph[glyphIds[gid]] = gid;
                }
                this.charset.activeNode = cidToGlyph;

                this.fontDicts = new List<CffFontDict>();
                // FDArray is the escaped operator 36; each of its font DICTs gets its own
                // FontMatrix (null if absent) and its own local Subrs.
                if (top.TryGetValue(Escape(36), out offset))
                {
                    int p = (int)offset[0];
                    foreach (byte[] fd in ReadIndex(d, ref p))
                    {
                        Dictionary<int, double[]> fontDict = ReadDict(fd);
                        CffFontDict resolver = new CffFontDict();
                        resolver.nextOptions = GetMatrix(fontDict);
                        ReadPrivate(fontDict, resolver);
                        this.fontDicts.Add(resolver);
                    }
                }
                if (top.TryGetValue(Escape(37), out offset))
                {
                    // FDSelect is the escaped operator 37.
                    this.fdSelect = ReadFdSelect((int)offset[0], glyphCount);
                }
            }
            else
            {
                // This must run before ReadEncoding, which resolves StandardEncoding names through
                // glyphsByName.
                for (int gid = 0; gid < glyphIds.Length; gid++)
                {
                    string name = GetString(glyphIds[gid]);
                    // Unknown SIDs give null and are skipped; for a duplicate name, the first
                    // glyph keeps it.
                    if (name != null && !this.glyphsByName.ContainsKey(name))
                    {
                        this.glyphsByName[name] = gid;
                    }
                }
            }

            // The built-in encoding (code → glyph index) becomes the program's only encoding record.
            EncodingRecord record = new EncodingRecord();
            record.PlatformID = 7;
            record.EncodingID = 0;
            record.Encoding = PdfFontEncoding.Unknown;
            if (!cidKeyed)
            {
                // CID-keyed fonts get no code map, so their record's EncodingMap is left as
                // created.
                ReadEncoding(top.TryGetValue(16, out offset) ? (int)offset[0] : 0, glyphIds, record);
            }
            this.encodingRecords = new EncodingRecord[] { record };
            // The same record object is also stored in colorToken.
            colorToken = record;

            string[] glyphNames = new string[glyphCount];
            foreach (KeyValuePair<string, int> entry in this.glyphsByName)
            {
                // Glyphs that have no name in glyphsByName stay null in glyphNames.
                glyphNames[entry.Value] = entry.Key;
            }
            childCategory = glyphNames;
        }

        /// <summary>
        /// The charstring of a glyph, or null.
        /// </summary>
        internal byte[] DisposeDevice(int glyph)
        {
            // Out-of-range indexes, including negative ones, give null rather than an exception.
            return glyph >= 0 && glyph < this.charStrings.Length ? this.charStrings[glyph] : null;
        }

        /// <summary>
        /// The font DICT (FDSelect) of a glyph: it selects the local subroutines. 0 for name-keyed fonts.
        /// </summary>
        internal int JoinDomain(int glyph)
        {
            // Name-keyed fonts, fonts without FDSelect, and glyphs out of range all fall back to
            // font DICT 0.
            if (this.fdSelect == null || glyph < 0 || glyph >= this.fdSelect.Length)
            {
                return 0;
            }
            return this.fdSelect[glyph];
        }

        /// <summary>
        /// The glyph of a StandardEncoding code (the accent and base codes of seac).
        /// </summary>
        internal int FindStore(int code)
        {
            string[] standard = GlyphNameTables.HidePane("/StandardEncoding");
            // Codes outside the table or without a name give glyph 0; for CID-keyed fonts every
            // code gives 0, because glyphsByName is empty.
            if (code < 0 || code >= standard.Length || standard[code] == null)
            {
                return 0;
            }
            return NavigatePciture(standard[code]);
        }

        /// <summary>
        /// A local subroutine of font DICT <paramref name="fontDict"/>.
        /// </summary>
        /// <param name="fontDict">The font DICT index from <see cref="JoinDomain"/>.</param>
        /// <param name="number">The subroutine number as the charstring gives it.</param>
        /// <param name="biased">Add the subroutine bias to the number.</param>
        internal byte[] AllocateMenu(int fontDict, int number, bool biased)
        {
            CffFontDict resolver = this.topDict;
            // With no FDArray, or an index outside it, the Top DICT's local Subrs are used.
            if (this.fontDicts != null && fontDict >= 0 && fontDict < this.fontDicts.Count)
            {
                resolver = this.fontDicts[fontDict];
            }
            // When the chosen dict has no Subrs, GetSubr returns null.
            return resolver != null ? GetSubr(resolver.localSubrs, number, biased) : null;
        }

        /// <summary>
        /// A global subroutine.
        /// </summary>
        internal byte[] UnregisterCommand(int number, bool biased)
        {
            return GetSubr(this.globalSubrs, number, biased);
        }

        internal override int NavigatePciture(string glyphName)
        {
            int glyph;
            return glyphName != null && this.glyphsByName.TryGetValue(glyphName, out glyph) ? glyph : 0;
        }

        protected override GlyphDefinition EditGroup(int code)
        {
            // A new interpreter is created for every glyph request.
            return new CffCharStringInterpreter(this).ViewForm(code);
        }

        private static byte[] GetSubr(byte[][] subrs, int number, bool biased)
        {
            if (subrs == null)
            {
                return null;
            }
            if (biased)
            {
                // The Type 2 bias depends on the number of subroutines: 107 below 1240, 1131 below
                // 33900, otherwise 32768; with 10 subrs, the charstring number -107 selects subr
                // 0.
                number += subrs.Length < 1240 ? 107 : subrs.Length < 33900 ? 1131 : 32768;
            }
            // Numbers that fall outside the array after biasing give null.
            return number >= 0 && number < subrs.Length ? subrs[number] : null;
        }

        private void ReadPrivate(Dictionary<int, double[]> dict, CffFontDict resolver)
        {
            double[] priv;
            // Operator 18 carries two operands, size then offset; a dict without it has no local
            // Subrs.
            if (!dict.TryGetValue(18, out priv) || priv.Length < 2)
            {
                return;
            }
            int size = (int)priv[0];
            int offset = (int)priv[1];
            // A Private DICT that would run past the data is ignored.
            if (offset < 0 || size < 0 || offset + size > this.data.Length)
            {
                return;
            }
            byte[] privateData = new byte[size];
            Buffer.BlockCopy(this.data, offset, privateData, 0, size);
            Dictionary<int, double[]> privateDict = ReadDict(privateData);
            double[] subrs;
            if (privateDict.TryGetValue(19, out subrs))
            {
                // The Subrs offset (operator 19) is relative to the start of the Private DICT, not
                // to the CFF data.
                int p = offset + (int)subrs[0];
                resolver.localSubrs = ReadIndex(this.data, ref p).ToArray();
            }
        }

        private int[] ReadCharset(int offset, int glyphCount, bool cidKeyed)
        {
            int[] ids = new int[glyphCount];
            // Offsets 0, 1 and 2 name predefined charsets, so every glyph's id is its own index.
            if (offset <= 2)
            {
                // Predefined charsets: ISOAdobe is SIDs 1..228 in glyph order. The Expert charsets
                // are not carried; their glyphs keep their index as SID.
                for (int i = 0; i < glyphCount; i++)
                {
                    ids[i] = i;
                }
                return ids;
            }
            byte[] d = this.data;
            int pos = offset;
            int format = d[pos++];
            // Glyph 0 (.notdef) is not stored in the charset data, so ids[0] stays 0 and filling
            // starts at glyph 1.
            int gid = 1;
            while (gid < glyphCount && pos < d.Length)
            {
                if (format == 0)
                {
                    // Format 0 lists one 2-byte SID or CID per glyph.
                    ids[gid++] = (d[pos] << 8) | d[pos + 1];
                    pos += 2;
                }
                else
                {
                    int first = (d[pos] << 8) | d[pos + 1];
                    // Format 1 has a 1-byte count of further ids, and format 2 a 2-byte count;
                    // with first = 5 and left = 2, glyphs 1..3 get 5, 6 and 7.
                    int left = format == 1 ? d[pos + 2] : (d[pos + 2] << 8) | d[pos + 3];
                    pos += format == 1 ? 3 : 4;
                    // A range that claims more glyphs than the font has is cut off at glyphCount.
                    for (int i = 0; i <= left && gid < glyphCount; i++)
                    {
                        ids[gid++] = first + i;
                    }
                }
            }
            return ids;
        }

        private void ReadEncoding(int offset, int[] sids, EncodingRecord record)
        {
            Dictionary<int, int> map = record.EncodingMap;
            // Offsets 0 and 1 name predefined encodings; each StandardEncoding name found among
            // the font's glyph names maps its code to that glyph, and .notdef (glyph 0) is
            // skipped.
            if (offset == 0 || offset == 1)
            {
                // Predefined Standard encoding (the Expert encoding is treated the same way).
                string[] standard = GlyphNameTables.HidePane("/StandardEncoding");
                for (int code = 0; code < standard.Length; code++)
                {
                    int glyph;
                    if (standard[code] != null && this.glyphsByName.TryGetValue(standard[code], out glyph) && glyph != 0)
                    {
                        map[code] = glyph;
                    }
                }
                return;
            }
            byte[] d = this.data;
            int pos = offset;
            int format = d[pos++];
            // The low seven bits give the format, and the high bit signals supplements.
            if ((format & 0x7F) == 0)
            {
                int count = d[pos++];
                for (int i = 1; i <= count; i++)
                {
                    // Format 0 lists one code per glyph, starting at glyph 1; a repeated code
                    // keeps the later glyph.
                    map[d[pos++]] = i;
                }
            }
            else
            {
                int ranges = d[pos++];
                int gid = 1;
                for (int r = 0; r < ranges; r++)
                {
                    int first = d[pos++];
                    int left = d[pos++];
                    for (int i = 0; i <= left; i++)
                    {
                        // Format 1 ranges give consecutive codes to consecutive glyphs; first = 65
                        // with left = 2 maps codes 65, 66 and 67 to the next three glyphs.
                        map[first + i] = gid++;
                    }
                }
            }
            if ((format & 0x80) != 0)
            {
                // Supplements: more codes for glyphs named by SID.
                int count = d[pos++];
                for (int i = 0; i < count; i++)
                {
                    int code = d[pos++];
                    int sid = (d[pos] << 8) | d[pos + 1];
                    pos += 2;
                    // The supplement's SID is looked up in the charset ids; a result of -1 (not
                    // found) or 0 (.notdef) adds no code.
                    int glyph = Array.IndexOf(sids, sid);
                    if (glyph > 0)
                    {
                        map[code] = glyph;
                    }
                }
            }
        }

        private int[] ReadFdSelect(int offset, int glyphCount)
        {
            int[] result = new int[glyphCount];
            byte[] d = this.data;
            int pos = offset;
            int format = d[pos++];
            if (format == 0)
            {
                for (int i = 0; i < glyphCount; i++)
                {
                    // Format 0 stores one FD index byte per glyph.
                    result[i] = d[pos++];
                }
            }
            else if (format == 3)
            {
                int ranges = (d[pos] << 8) | d[pos + 1];
                pos += 2;
                for (int r = 0; r < ranges; r++)
                {
                    int first = (d[pos] << 8) | d[pos + 1];
                    int fd = d[pos + 2];
                    // In format 3 each range is first (2 bytes) and fd (1 byte), and the next
                    // range's first, or the final sentinel, ends it; advancing by only 3 lets the
                    // next iteration reread that first.
                    int next = (d[pos + 3] << 8) | d[pos + 4];
                    pos += 3;
                    // With ranges (0, fd 0) and (5, fd 1) and sentinel 8, glyphs 0..4 get 0 and
                    // glyphs 5..7 get 1; any format other than 0 or 3 leaves every glyph at 0.
                    for (int g = first; g < next && g < glyphCount; g++)
                    {
                        result[g] = fd;
                    }
                }
            }
            return result;
        }

        private string GetString(int sid)
        {
            // SIDs below the standard table size name standard strings.
            if (sid < StandardStrings.Length)
            {
                return StandardStrings[sid];
            }
            // Higher SIDs index the font's String INDEX: SID StandardStrings.Length + k reads item
            // k, and SIDs past its end give null.
            sid -= StandardStrings.Length;
            return sid < this.strings.Length ? System.Text.Encoding.ASCII.GetString(this.strings[sid]) : null;
        }

        private static PdfMatrix GetMatrix(Dictionary<int, double[]> dict)
        {
            double[] m;
            // FontMatrix is the escaped operator 7 and needs six operands; with fewer, null is
            // returned.
            if (dict.TryGetValue(Escape(7), out m) && m.Length >= 6)
            {
                return new PdfMatrix(m[0], m[1], m[2], m[3], m[4], m[5]);
            }
            return null;
        }

        private static int Escape(int op)
        {
            // Escaped operators are stored as 1200 plus their second byte, so 12 30 becomes 1230
            // and cannot clash with the one-byte operators 0..21.
            return 1200 + op;
        }

        /// <summary>
        /// Reads an INDEX at <paramref name="pos"/> and moves past it.
        /// </summary>
        private static List<byte[]> ReadIndex(byte[] d, ref int pos)
        {
            List<byte[]> items = new List<byte[]>();
            // A missing or truncated count yields an empty list without moving pos.
            if (pos < 0 || pos + 2 > d.Length)
            {
                return items;
            }
            int count = (d[pos] << 8) | d[pos + 1];
            pos += 2;
            // An empty INDEX is only its 2-byte count; pos now points past it.
            if (count == 0)
            {
                return items;
            }
            int offSize = d[pos++];
            int[] offsets = new int[count + 1];
            for (int i = 0; i <= count; i++)
            {
                int value = 0;
                for (int b = 0; b < offSize; b++)
                {
                    // Each offset is offSize bytes, big-endian.
                    value = (value << 8) | d[pos++];
                }
                offsets[i] = value;
            }
            // Offsets are 1-based from the byte before the data, so the first item, at offset 1,
            // starts at pos; with count 2 and offsets 1, 4, 6, the items are 3 and 2 bytes long.
            int dataStart = pos - 1;
            for (int i = 0; i < count; i++)
            {
                int start = dataStart + offsets[i];
                // Item lengths are clamped to the bytes that are present.
                int length = Math.Max(0, Math.Min(offsets[i + 1] - offsets[i], d.Length - start));
                byte[] item = new byte[length];
                Buffer.BlockCopy(d, start, item, 0, length);
                items.Add(item);
            }
            // The last offset marks the end of the data, so pos moves to the first byte after the
            // INDEX.
            pos = dataStart + offsets[count];
            return items;
        }

        /// <summary>
        /// Reads a DICT: operator (escaped operators as 1200 + second byte) → operands.
        /// </summary>
        private static Dictionary<int, double[]> ReadDict(byte[] d)
        {
            Dictionary<int, double[]> dict = new Dictionary<int, double[]>();
            List<double> operands = new List<double>();
            int pos = 0;
            while (pos < d.Length)
            {
                int b0 = d[pos++];
                // Bytes 0..21 are operators, and 12 introduces an escaped one; operands collected
                // so far belong to this operator, and a repeated operator keeps its last operands.
                if (b0 <= 21)
                {
                    int op = b0;
                    if (b0 == 12 && pos < d.Length)
                    {
                        op = Escape(d[pos++]);
                    }
                    dict[op] = operands.ToArray();
                    operands.Clear();
                }
                else if (b0 == 28 && pos + 1 < d.Length)
                {
                    // The 16-bit operand is cast to short so that it keeps its sign.
                    operands.Add((short)((d[pos] << 8) | d[pos + 1]));
                    pos += 2;
                }
                else if (b0 == 29 && pos + 3 < d.Length)
                {
                    operands.Add((d[pos] << 24) | (d[pos + 1] << 16) | (d[pos + 2] << 8) | d[pos + 3]);
                    pos += 4;
                }
                else if (b0 == 30)
                {
                    operands.Add(ReadReal(d, ref pos));
                }
                else if (b0 >= 32 && b0 <= 246)
                {
                    // A single byte encodes values -107..107; byte 139 is 0.
                    operands.Add(b0 - 139);
                }
                else if (b0 >= 247 && b0 <= 250 && pos < d.Length)
                {
                    // For example, 247 0 gives 108, and 250 255 gives 3*256 + 255 + 108 = 1131.
                    operands.Add((b0 - 247) * 256 + d[pos++] + 108);
                }
                else if (b0 >= 251 && b0 <= 254 && pos < d.Length)
                {
                    // These mirror the positive case: 251 0 gives -108, and 254 255 gives -1131.
                    operands.Add(-(b0 - 251) * 256 - d[pos++] - 108);
                }
            }
            return dict;
        }

        private static double ReadReal(byte[] d, ref int pos)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            while (pos < d.Length)
            {
                int b = d[pos++];
                // Each byte holds two nibbles, high nibble first; -2.25 is encoded as E2 A2 5F.
                for (int shift = 4; shift >= 0; shift -= 4)
                {
                    int nibble = (b >> shift) & 0x0F;
                    switch (nibble)
                    {
                        case 0xA:
                            text.Append('.');
                            break;
                        case 0xB:
                            text.Append('E');
                            break;
                        case 0xC:
                            text.Append("E-");
                            break;
                        case 0xE:
                            text.Append('-');
                            break;
                        case 0xF:
                            double value;
                            // Text that does not parse yields 0, because TryParse sets the out
                            // value to 0.
                            double.TryParse(text.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
                            return value;
                        case 0xD:
                            // Nibble D is skipped.
                            break;
                        default:
                            text.Append((char)('0' + nibble));
                            break;
                    }
                }
            }
            // Data that ends before the terminating F nibble gives 0.
            return 0;
        }
    }

    /// <summary>
    /// A Top DICT or an FDArray font DICT of a CFF font: its FontMatrix (null when the font DICT has
    /// none), the registry SID of a CID-keyed font (65535 when name-keyed), and the local subroutines
    /// of its Private DICT.
    /// </summary>
    internal class CffFontDict
    {
        /// <summary>
        /// 65535 marks a name-keyed font; NavigateMenu sets the registry SID for CID-keyed Top
        /// DICTs only.
        /// </summary>
        internal uint currentUserData = 65535u;
        internal PdfMatrix nextOptions;
        internal byte[][] localSubrs;
    }

    /// <summary>
    /// Charset of a CFF font: for CID-keyed fonts <see cref="activeNode"/> holds the CID → glyph index
    /// map (null for name-keyed fonts).
    /// </summary>
    internal class CffCharset
    {
        /// <summary>
        /// For CID-keyed fonts NavigateMenu stores a Dictionary&lt;int, int&gt; from CID to glyph
        /// index here.
        /// </summary>
        internal object activeNode;

        /// <summary>
        /// The glyph index of a CID, or 0 when the font has no glyph for it.
        /// </summary>
        internal int SplitControl(ushort cid)
        {
            // When no map is stored, or the CID is missing from it, the result is glyph 0
            // (.notdef).
            Dictionary<int, int> map = this.activeNode as Dictionary<int, int>;
            int glyph;
            return map != null && map.TryGetValue(cid, out glyph) ? glyph : 0;
        }
    }
}
