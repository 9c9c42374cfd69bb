/*
 * Holds a CMap as codespace ranges, which say how many bytes make one code, and as mapping ranges
 * from codes to values, with unicodeMap as a side table for values that do not run in sequence.
 * BuildDomain tokenizes a CMap stream, fills both lists through AddMapping and then calls Sort.
 * Sort must run before lookups, because both ChangeOutline overloads binary-search the mappings by
 * start code. TestEditor splits bytes into codes, ChangeOutline maps a code and falls back to
 * useCMap, and ToggleStore picks a predefined map by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Base character map (CMap) class
    /// </summary>
    internal partial class PdfCMap
    {
        // Character map name, base map and writing mode
        private string name;
        /// <summary>
        /// Consulted by both ChangeOutline overloads only when no local range holds the code, so
        /// chains of maps are searched recursively.
        /// </summary>
        private PdfCMap useCMap;
        /// <summary>
        /// BuildDomain always sets this to true, and only AllocateConnection sets it from its
        /// argument.
        /// </summary>
        private bool isHorizontal;

        // code space ranges and character code mappings
        private List<CMapCodespaceRange> codeSpaceRanges = new List<CMapCodespaceRange>();
        /// <summary>
        /// Must be ordered by start code before any lookup, which Sort does after the ranges are
        /// added.
        /// </summary>
        private List<CMapMappingRange> mappings = new List<CMapMappingRange>();

        // unicode map
        private List<ushort> unicodeMap = new List<ushort>();

        internal PdfCMap()
        {
        }

        internal string EditEditor
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// List of code space ranges
        /// </summary>
        internal List<CMapCodespaceRange> ConnectDirectory
        {
            get
            {
                return codeSpaceRanges;
            }
        }

        /// <summary>
        /// List of character code mappings
        /// </summary>
        internal List<CMapMappingRange> ResolveProcess
        {
            get
            {
                return mappings;
            }
        }

        /// <summary>
        /// Base character map used for codes not mapped here
        /// </summary>
        internal PdfCMap HidePane
        {
            get
            {
                return useCMap;
            }
            set
            {
                useCMap = value;
            }
        }

        internal bool SortOutline
        {
            get
            {
                return isHorizontal;
            }
            set
            {
                isHorizontal = value;
            }
        }

        /// <summary>
        /// Unicode mapping table
        /// </summary>
        internal List<ushort> ChangeVector
        {
            get
            {
                return unicodeMap;
            }
        }

        /// <summary>
        /// The cap keeps every index below 0x10000, so an index can be stored in a ushort
        /// SortOutline. A false return tells Sort to keep the entry separate instead of moving its
        /// value into the table.
        /// </summary>
        private bool LoadUnicode(ushort value)
        {
            // unicode map capacity restriction
            if (unicodeMap.Count >= 0x10000)
                return false;

            unicodeMap.Add(value);
            return true;
        }

        /// <summary>
        /// Start after end is dropped silently. Larger spans are split recursively: start 0, end
        /// 0x5000, value 0x100 becomes (0, 0x3FFF, 0x100) and then (0x3FFF, 0x5000, 0x40FF).
        /// </summary>
        internal void AddMapping(ushort start, ushort end, CMapMappingKind type, ushort value)
        {
            if (start > end)
                return;

            // max capacity restriction
            if ((end - start) > 0x3FFF)
            {
                AddMapping(start, (ushort)(start + 0x3FFF), type, value);
                AddMapping((ushort)(start + 0x3FFF), end, type, (ushort)(value + 0x3FFF));
                return;
            }

            var mapping = new CMapMappingRange();

            mapping.SplitControl = start;
            // ExitForm holds end minus start, so a single code is stored as 0.
            mapping.ExitForm = (ushort)(end - start);
            mapping.HidePane = type;
            mapping.SortOutline = value;

            this.mappings.Add(mapping);
        }

        internal void AddMapping(ushort start, ushort end, ushort value)
        {
            // A single code becomes a currentCancel entry and a longer span becomes a
            // previousManager entry.
            AddMapping(start, end, (end - start) == 0 ? CMapMappingKind.currentCancel : CMapMappingKind.previousManager, value);
        }

        /// <summary>
        /// Orders the mappings with the ConnectDirectory comparer and then merges neighbours in
        /// place, with j as the last kept slot and i as the entry being read.
        /// </summary>
        internal void Sort()
        {
            if (this.mappings.Count <= 1)
                return;

            this.mappings.Sort(CMapMappingRange.ConnectDirectory);

            int j = 0;

            // sort and compact
            for (int i = 1; i < this.mappings.Count; i++)
            {
                // namesInstance entries hold an index into unicodeMap, not a value, so they are
                // never merged.
                if (this.mappings[i].HidePane == CMapMappingKind.namesInstance)
                {
                    this.mappings[++j] = this.mappings[i];
                    continue;
                }

                // Check if we are continuation of range
                else if (this.mappings[j].EditEditor + 1 == this.mappings[i].SplitControl)
                {
                    // Check if unicode values continue the range
                    if (this.mappings[j].EditEditor - this.mappings[j].SplitControl + this.mappings[j].SortOutline + 1 == this.mappings[i].SortOutline)
                    {
                        // Check if we are valid for current range
                        if (this.mappings[j].HidePane == CMapMappingKind.currentCancel || this.mappings[j].HidePane == CMapMappingKind.previousManager)
                        {
                            // Check range max capacity restriction
                            if (this.mappings[i].EditEditor - this.mappings[j].SplitControl <= 0x3FFF)
                            {
                                // The merged entry becomes a previousManager range, so the example
                                // above ends up as 0x41..0x42 with value 0x61.
                                this.mappings[j].HidePane = CMapMappingKind.previousManager;
                                this.mappings[j].ExitForm = (ushort)(this.mappings[i].EditEditor - this.mappings[j].SplitControl);
                                continue;
                            }
                        }
                        // Check if we can continue without range reset
                        else if (this.mappings[j].HidePane == CMapMappingKind.activeNode && this.mappings[i].HidePane == CMapMappingKind.currentCancel)
                        {
                            // Check range max capacity restriction
                            if (this.mappings[i].EditEditor - this.mappings[j].SplitControl <= 0x3FFF)
                            {
                                // For an activeNode run, i's value is appended to unicodeMap, and
                                // the run is extended only if the table still has room.
                                if (LoadUnicode(this.mappings[i].SortOutline))
                                {
                                    this.mappings[j].ExitForm = (ushort)(this.mappings[i].EditEditor - this.mappings[j].SplitControl);
                                    continue;
                                }
                                else
                                {
                                    this.mappings[++j] = this.mappings[i];
                                    continue;
                                }
                            }
                        }
                        else if (this.mappings[j].HidePane == CMapMappingKind.activeNode && this.mappings[i].HidePane == CMapMappingKind.previousManager)
                        {
                            this.mappings[++j] = this.mappings[i];
                            continue;
                        }

                        this.mappings[++j] = this.mappings[i];
                    }
                    else
                    {
                        // The values do not continue, so two single codes are turned into a
                        // two-entry run stored in unicodeMap.
                        if (this.mappings[j].HidePane == CMapMappingKind.currentCancel && this.mappings[i].HidePane == CMapMappingKind.currentCancel)
                        {
                            // The & operator runs both LoadUnicode calls, so both values are
                            // appended whenever there is room.
                            if (LoadUnicode(this.mappings[j].SortOutline) & LoadUnicode(this.mappings[i].SortOutline))
                            {
                                this.mappings[j].HidePane = CMapMappingKind.activeNode;
                                this.mappings[j].ExitForm = (ushort)(this.mappings[i].EditEditor - this.mappings[j].SplitControl);
                                // SortOutline becomes the table index of j's value. For example,
                                // 0x41→0x3042 and 0x42→0x30A2 store both values, and a later
                                // lookup of 0x42 reads index Count-2+1.
                                this.mappings[j].SortOutline = (ushort)(unicodeMap.Count - 2);
                                continue;
                            }
                            else
                            {
                                this.mappings[++j] = this.mappings[i];
                                continue;
                            }
                        }
                        else if (this.mappings[j].HidePane == CMapMappingKind.activeNode && this.mappings[i].HidePane == CMapMappingKind.currentCancel)
                        {
                            // Check range max capacity restriction
                            if (this.mappings[i].EditEditor - this.mappings[j].SplitControl <= 0x3FFF)
                            {
                                // Add mapping to unicode map
                                if (LoadUnicode(this.mappings[i].SortOutline))
                                {
                                    // An activeNode run keeps growing one code at a time while the
                                    // span stays within 0x3FFF and the table has room.
                                    this.mappings[j].ExitForm = (ushort)(this.mappings[i].EditEditor - this.mappings[j].SplitControl);
                                    continue;
                                }
                                else
                                {
                                    this.mappings[++j] = this.mappings[i];
                                    continue;
                                }
                            }
                        }
                        this.mappings[++j] = this.mappings[i];
                    }

                }
                else
                {
                    // Start new range
                    this.mappings[++j] = this.mappings[i];
                }
            }
        }

        /// <summary>
        /// Builds the code big-endian from up to four bytes. After each byte it checks the
        /// codespace ranges whose byte count equals the bytes read so far. For bytes 0x81 0x40 and
        /// a two-byte range 0x8140..0x9FFC, the first pass tries 0x81 against one-byte ranges and
        /// the second pass matches 0x8140 with length 2.
        /// </summary>
        internal int TestEditor(byte[] data, int offset, out int length)
        {
            int index = 0;

            for (int j = 0, m = Math.Min(data.Length - offset, 4); j < m; j++)
            {
                index = (index << 8) + data[j + offset];

                // Determine matching code space range. Ranges could overlap.
                for (int i = 0; i < ConnectDirectory.Count; i++)
                {
                    // Ranges can overlap, so the first range in list order that matches the byte
                    // count and holds the code wins.
                    if (ConnectDirectory[i].ViewForm == j + 1)
                    {
                        if (index >= ConnectDirectory[i].SplitControl)
                        {
                            if (index <= ConnectDirectory[i].ExitForm)
                            {
                                // found
                                length = j + 1; // bytes count consumed
                                return index;
                            }
                        }
                    }
                }
            }
            // If nothing matches, or the offset is already at the end of the data, one byte is
            // consumed and 0 is returned.
            length = 1;
            return 0; // not found
        }

        /// <summary>
        /// Converts character code to unicode code point. Function return -1 if unicode mapping not found.
        /// </summary>
        /// <param name="code">character code</param>
        /// <returns>unicode code point</returns>
        internal int ChangeOutline(int code)
        {
            // Binary search over the sorted mappings, where EditEditor is compared as the last
            // code of each range.
            int ir = 0;
            int j = mappings.Count - 1;

            while (ir <= j)
            {
                int med = (ir + j) >> 1;

                if (code < mappings[med].SplitControl)
                {
                    j = med - 1;
                }
                else if (code > mappings[med].EditEditor)
                {
                    ir = med + 1;
                }
                else
                {
                    // For previousManager and currentCancel, rp is the mapped value itself: a
                    // range 0x20..0x7E with value 0x20 maps 0x41 to 0x41. For activeNode, rp is an
                    // index into unicodeMap.
                    int rp = code - mappings[med].SplitControl + mappings[med].SortOutline;

                    if (mappings[med].HidePane == CMapMappingKind.activeNode)
                    {
                        if (rp < 0 || rp >= unicodeMap.Count)
                            return -1;
                        return unicodeMap[rp];
                    }
                    else if (mappings[med].HidePane == CMapMappingKind.namesInstance)
                    {
                        // A namesInstance entry maps to several values, which this overload cannot
                        // return, so only the array overload reports them.
                        return -1;
                    }
                    else
                    {
                        return rp;
                    }
                }
            }

            if (useCMap != null)
            {
                return useCMap.ChangeOutline(code);
            }

            return -1;
        }

        /// <summary>
        /// Writes the mapped values into result and returns how many were written, or 0 when the
        /// code is not found. result needs room for at least one element.
        /// </summary>
        internal int ChangeOutline(int code, int[] result)
        {
            int ir = 0;
            int j = mappings.Count - 1;

            while (ir <= j)
            {
                int med = (ir + j) >> 1;

                if (code < mappings[med].SplitControl)
                {
                    j = med - 1;
                }
                else if (code > mappings[med].EditEditor)
                {
                    ir = med + 1;
                }
                else
                {
                    int rp = code - mappings[med].SplitControl + mappings[med].SortOutline;

                    if (mappings[med].HidePane == CMapMappingKind.activeNode)
                    {
                        if (rp < 0 || rp >= unicodeMap.Count)
                            return 0;
                        result[0] = unicodeMap[rp];
                        return 1;
                    }
                    else if (mappings[med].HidePane == CMapMappingKind.namesInstance)
                    {
                        // decomposition required
                        int ri = mappings[med].SortOutline;
                        if (ri >= unicodeMap.Count)
                            return 0;
                        int count = unicodeMap[ri];
                        // The count must fit in result, and ri + count, the last index read, must
                        // lie inside the table. Otherwise nothing is written.
                        if (count > result.Length || ri + count >= unicodeMap.Count)
                            return 0;
                        for (int i = 0; i < count; i++)
                        {
                            result[i] = unicodeMap[ri + i + 1];
                        }
                        return unicodeMap[ri]; // count
                    }
                    else
                    {
                        result[0] = rp;
                        return 1;
                    }
                }
            }

            if (useCMap != null)
            {
                return useCMap.ChangeOutline(code, result);
            }

            return 0;
        }

        /// <summary>
        /// dims is the number of bytes per code in the single codespace 0..0xFFFF. AddMapping
        /// splits the identity span into chunks of at most 0x3FFF, each with value equal to its
        /// start, so every code maps to itself.
        /// </summary>
        internal static PdfCMap AllocateConnection(bool horisontal, int dims)
        {
            var cMap = new PdfCMap();

            cMap.name = "Identity-" + (horisontal ? "H" : "V");
            cMap.isHorizontal = horisontal;
            cMap.ConnectDirectory.Add(new CMapCodespaceRange((ushort)dims, 0, 0xFFFF));
            cMap.AddMapping(0, 0xFFFF, 0);

            cMap.Sort();

            return cMap;
        }

        /// <summary>
        /// Reads tokens and tracks three block states. Each value token pushes two slots into ms,
        /// the code and the token's byte count, so j counts twice the tokens read. Tokens outside
        /// codespacerange, cidchar and cidrange blocks are skipped, and the name is left unset.
        /// </summary>
        internal static PdfCMap BuildDomain(PdfCosStream stream)
        {
            var cMap = new PdfCMap();
            cMap.isHorizontal = true;

            byte[] buffer = new byte[16 * 1024];

            bool adc = false;
            bool bfrc = false;
            bool cidblock = false;

            PdfBlockStream st = stream.DecodedStream as PdfBlockStream;

            bool eof = false;
            int cnt = 0;
            int j = 0;
            ushort[] ms = new ushort[128];
            PdfSyntaxTokenKind mt;

            var scanner = new PdfTokenScanner(st);

            while (!eof)
            {
                cnt = scanner.ConnectDirectory(buffer, out mt);

                // Parsing stops when the scanner returns a negative count or a previousFilter
                // token.
                if (cnt < 0 || mt == PdfSyntaxTokenKind.previousFilter)
                {
                    eof = true;
                    break;
                }

                string word = Encoding.UTF8.GetString(buffer, 0, cnt).Trim();

                if (word == "begincodespacerange")
                {
                    cidblock = true;
                    j = 0;
                }
                else if (word == "endcodespacerange")
                {
                    cidblock = false;
                }
                else if (word == "begincidchar")
                {
                    adc = true;
                    j = 0;
                }
                else if (word == "begincidrange")
                {
                    bfrc = true;
                    j = 0;
                }
                else if (word == "endcidchar")
                {
                    adc = false;
                }
                else if (word == "endcidrange")
                {
                    bfrc = false;
                }
                else if (cidblock)
                {
                    // codespacerange
                    ms[j++] = BytesToCode(buffer, cnt);
                    // Two tokens, low and high, make one codespace range. The byte count of the
                    // low token becomes the range's code length.
                    ms[j++] = (ushort)cnt;
                    if (j == 4)
                    {
                        cMap.ConnectDirectory.Add(new CMapCodespaceRange(ms[1], ms[0], ms[2]));
                        j = 0;
                    }
                }
                else if (adc | bfrc)
                {
                    // childOutput tokens are taken as raw bytes of a one- or two-byte code. Any
                    // other token is read as a decimal number.
                    if (mt == PdfSyntaxTokenKind.childOutput)
                    {
                        // bracket approach
                        ms[j++] = BytesToCode(buffer, cnt);
                    }
                    else
                    {
                        ms[j++] = (ushort)ParseDecimal(buffer, cnt);
                    }
                    ms[j++] = (ushort)cnt;
                    if (j == 4)
                    {
                        // In a cidchar block, a code and a decimal value complete a single-code
                        // mapping.
                        if (adc)
                        {
                            cMap.AddMapping(ms[0], ms[0], CMapMappingKind.currentCancel, ms[2]);
                            j = 0;
                        }
                        if (!bfrc)
                        {
                            // now we wating for string. not need to do
                            j = 0;
                        }
                    }
                    // In a cidrange block, three tokens (low, high, value) complete a range
                    // mapping.
                    if (j == 6)
                    {
                        if (bfrc)
                        {
                            cMap.AddMapping(ms[0], ms[2], CMapMappingKind.previousManager, ms[4]);
                        }
                        j = 0;
                    }
                }
            }

            // Sorting here makes the parsed map ready for ChangeOutline without any further call.
            cMap.Sort();

            return cMap;
        }

        /// <summary>
        /// Skips leading space, LF, CR and tab, then reads bytes until the next such byte, the end
        /// of the stream, or a full buffer. It returns the number of bytes read, which is 0 at the
        /// end of the stream.
        /// </summary>
        private static int ReadToken(Stream stream, byte[] buffer)
        {
            int w = 0, ch = 0;
            bool found = false;
            while (w < buffer.Length)
            {
                ch = stream.ReadByte();
                if (ch == -1)
                    break;
                if (ch == 32 || ch == 10 || ch == 13 || ch == 9)
                {
                    if (!found) continue;
                    break;
                }
                buffer[w++] = (byte)ch;
                found = true;
            }
            return w;
        }

        /// <summary>
        /// Reads one or two bytes big-endian, so {0x81, 0x40} gives 0x8140. Any other count gives
        /// 0.
        /// </summary>
        private static ushort BytesToCode(byte[] buf, int count)
        {
            // only one or two bytes case is supported
            // do not see something else
            ushort ret = 0;
            if (count == 1)
            {
                ret = (ushort)buf[0];
            }
            else if (count == 2)
            {
                ret = (ushort)(0x100 * buf[0] + buf[1]);
            }
            return ret;
        }

        /// <summary>
        /// Accumulates digits from the right: for "123" the sum is 3·1 + 2·10 + 1·100. Signs and
        /// other characters are not handled.
        /// </summary>
        private static int ParseDecimal(byte[] buf, int count)
        {
            int val = 0;
            int pw = 1;
            for (int i = count - 1; i >= 0; i--)
            {
                val += (((int)buf[i]) - 0x30) * pw;
                pw *= 10;
            }
            return val;
        }

        /// <summary>
        /// The name must include the leading slash of a PDF name. Some aliases share one map, and a
        /// null or unlisted name throws NotSupportedException.
        /// </summary>
        internal static PdfCMap ToggleStore(string name)
        {
            if (name != null)
            {
                switch (name)
                {
                    case "/Adobe-CNS1-UCS2":
                        return TestAddin();

                    case "/Adobe-GB1-UCS2":
                        return OrderStub();

                    case "/Adobe-Japan1-UCS2":
                    case "/Adobe-Japan2-UCS2":
                        return ClearBitmap();

                    case "/Adobe-Korea1-UCS2":
                        return ResolveMethod();

                    case "/83pv-RKSJ-H":
                        return EditOptions();

                    case "/90ms-RKSJ-H":
                    case "/90ms-RKSJ-V":
                        return AttachMenu();

                    case "/UniCNS-UCS2-H":
                        return SelectToolbar();

                    case "/UniGB-UCS2-H":
                        return DisposeActivity();

                    case "/UniGB-UTF16-H":
                        return CheckPlugin();

                    case "/GBK-EUC-H":
                        return DisableSolution();

                    case "/UniJIS-UCS2-H":
                    case "/UniJIS-UTF16-H":
                        return Uncheck();

                    case "/KSCpc-EUC-H":
                        return RemoveIcon();

                    case "/KSCms-UHC-H":
                        return BatchBuildDialog();

                    case "/UniKS-UTF16-H":
                        return OrderImage();
                }
            }

            throw new NotSupportedException();
        }

    }
}
