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
    internal partial class CMap
    {
        // Character map name, base map and writing mode
        private string name;
        private CMap useCMap;
        private bool isHorizontal;

        // code space ranges and character code mappings
        private List<UNRange> codeSpaceRanges = new List<UNRange>();
        private List<UNMapping> mappings = new List<UNMapping>();

        // unicode map
        private List<ushort> unicodeMap = new List<ushort>();

        internal CMap()
        {
        }

        internal string Name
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
        internal List<UNRange> ranges1
        {
            get
            {
                return codeSpaceRanges;
            }
        }

        /// <summary>
        /// List of character code mappings
        /// </summary>
        internal List<UNMapping> ranges2
        {
            get
            {
                return mappings;
            }
        }

        /// <summary>
        /// Base character map used for codes not mapped here
        /// </summary>
        internal CMap UseCMap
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

        internal bool IsHorisontal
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
        internal List<ushort> UnicodeMap
        {
            get
            {
                return unicodeMap;
            }
        }

        private bool LoadUnicode(ushort value)
        {
            // unicode map capacity restriction
            if (unicodeMap.Count >= 0x10000)
                return false;

            unicodeMap.Add(value);
            return true;
        }

        internal void AddMapping(ushort start, ushort end, MappingType type, ushort value)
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

            var mapping = new UNMapping();

            mapping.Start = start;
            mapping.Length = (ushort)(end - start);
            mapping.Type = type;
            mapping.Value = value;

            this.mappings.Add(mapping);
        }

        internal void AddMapping(ushort start, ushort end, ushort value)
        {
            AddMapping(start, end, (end - start) == 0 ? MappingType.Char : MappingType.Range, value);
        }

        internal void Sort()
        {
            if (this.mappings.Count <= 1)
                return;

            this.mappings.Sort(UNMapping.Compare);

            int j = 0;
            UNMapping second = this.mappings[1];

            // sort and compact
            for (int i = 1; i < this.mappings.Count; i++)
            {
                if (second.Type == MappingType.Decomposition)
                {
                    this.mappings[++j] = this.mappings[i];
                    continue;
                }

                // Check if we are continuation of range
                else if (this.mappings[j].End + 1 == this.mappings[i].Start)
                {
                    // Check if unicode values continue the range
                    if (this.mappings[j].End - this.mappings[j].Start + this.mappings[j].Value + 1 == this.mappings[i].Value)
                    {
                        // Check if we are valid for current range
                        if (this.mappings[j].Type == MappingType.Char || this.mappings[j].Type == MappingType.Range)
                        {
                            // Check range max capacity restriction
                            if (this.mappings[i].End - this.mappings[j].Start <= 0x3FFF)
                            {
                                this.mappings[j].Type = MappingType.Range;
                                this.mappings[j].Length = (ushort)(this.mappings[i].End - this.mappings[j].Start);
                                continue;
                            }
                        }
                        // Check if we can continue without range reset
                        else if (this.mappings[j].Type == MappingType.Table && this.mappings[i].Type == MappingType.Char)
                        {
                            // Check range max capacity restriction
                            if (this.mappings[i].End - this.mappings[j].Start <= 0x3FFF)
                            {
                                if (LoadUnicode(this.mappings[i].Value))
                                {
                                    this.mappings[j].Length = (ushort)(this.mappings[i].End - this.mappings[j].Start);
                                    continue;
                                }
                                else
                                {
                                    this.mappings[++j] = this.mappings[i];
                                    continue;
                                }
                            }
                        }
                        else if (this.mappings[j].Type == MappingType.Table && this.mappings[i].Type == MappingType.Range)
                        {
                            this.mappings[++j] = this.mappings[i];
                            continue;
                        }

                        this.mappings[++j] = this.mappings[i];
                    }
                    else
                    {
                        if (this.mappings[j].Type == MappingType.Char && this.mappings[i].Type == MappingType.Char)
                        {
                            if (!(LoadUnicode(this.mappings[j].Value) | LoadUnicode(this.mappings[i].Value)))
                            {
                                this.mappings[j].Type = MappingType.Table;
                                this.mappings[j].Length = (ushort)(this.mappings[i].End - this.mappings[j].Start);
                                this.mappings[j].Value = (ushort)(unicodeMap.Count - 2);
                                continue;
                            }
                            else
                            {
                                this.mappings[++j] = this.mappings[i];
                                continue;
                            }
                        }
                        else if (this.mappings[j].Type == MappingType.Table && this.mappings[i].Type == MappingType.Char)
                        {
                            // Check range max capacity restriction
                            if (this.mappings[i].End - this.mappings[j].Start <= 0x3FFF)
                            {
                                // Add mapping to unicode map
                                if (!LoadUnicode(this.mappings[i].Value))
                                {
                                    this.mappings[j].Length = (ushort)(this.mappings[i].End - this.mappings[j].Start);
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

        internal int MapChar(byte[] data, int offset, out int length)
        {
            int index = 0;

            for (int j = 0, m = Math.Min(data.Length - offset, 4); j < m; j++)
            {
                index = (index << 8) + data[j + offset];

                // Determine matching code space range. Ranges could overlap.
                for (int i = 0; i < ranges1.Count; i++)
                {
                    if (ranges1[i].ByteCount == j + 1)
                    {
                        if (index >= ranges1[i].Low)
                        {
                            if (index <= ranges1[i].High)
                            {
                                // found
                                length = j + 1; // bytes count consumed
                                return index;
                            }
                        }
                    }
                }
            }
            length = 1;
            return 0; // not found
        }

        /// <summary>
        /// Converts character code to unicode code point. Function return -1 if unicode mapping not found.
        /// </summary>
        /// <param name="code">character code</param>
        /// <returns>unicode code point</returns>
        internal int MapCode(int code)
        {
            int ir = 0;
            int j = mappings.Count - 1;

            while (ir <= j)
            {
                int med = (ir + j) >> 1;

                if (code < mappings[med].Start)
                {
                    j = med - 1;
                }
                else if (code > mappings[med].End)
                {
                    ir = med + 1;
                }
                else
                {
                    int rp = code - mappings[med].Start + mappings[med].Value;

                    if (mappings[med].Type == MappingType.Table)
                    {
                        if (rp < 0 || rp >= unicodeMap.Count)
                            return -1;
                        return unicodeMap[rp];
                    }
                    else if (mappings[med].Type == MappingType.Decomposition)
                    {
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
                return useCMap.MapCode(code);
            }

            return -1;
        }

        internal int MapCode(int code, int[] result)
        {
            int ir = 0;
            int j = mappings.Count - 1;

            while (ir <= j)
            {
                int med = (ir + j) >> 1;

                if (code < mappings[med].Start)
                {
                    j = med - 1;
                }
                else if (code > mappings[med].End)
                {
                    ir = med + 1;
                }
                else
                {
                    int rp = code - mappings[med].Start + mappings[med].Value;

                    if (mappings[med].Type == MappingType.Table)
                    {
                        if (rp < 0 || rp >= unicodeMap.Count)
                            return 0;
                        result[0] = unicodeMap[rp];
                        return 1;
                    }
                    else if (mappings[med].Type == MappingType.Decomposition)
                    {
                        // decomposition required
                        int ri = mappings[med].Value;
                        if (ri >= unicodeMap.Count)
                            return 0;
                        int count = unicodeMap[ri];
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
                return useCMap.MapCode(code, result);
            }

            return 0;
        }

        internal static CMap CreateIdentity(bool horisontal, int dims)
        {
            var cMap = new CMap();

            cMap.name = "Identity-" + (horisontal ? "H" : "V");
            cMap.isHorizontal = horisontal;
            cMap.ranges1.Add(new UNRange((ushort)dims, 0, 0xFFFF));
            cMap.AddMapping(0, 0xFFFF, 0);

            cMap.Sort();

            return cMap;
        }

        internal static CMap LoadCMapFromStream(PdfCosStream stream)
        {
            var cMap = new CMap();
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
            CToken mt;

            var scanner = new CScanner(st);

            while (!eof)
            {
                cnt = scanner.Scan(buffer, out mt);

                if (cnt < 0 || mt == CToken.None)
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
                    ms[j++] = (ushort)cnt;
                    if (j == 4)
                    {
                        cMap.ranges1.Add(new UNRange(ms[1], ms[0], ms[2]));
                        j = 0;
                    }
                }
                else if (adc | bfrc)
                {
                    if (mt == CToken.HexString)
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
                        if (adc)
                        {
                            cMap.AddMapping(ms[0], ms[0], MappingType.Char, ms[2]);
                            j = 0;
                        }
                        if (!bfrc)
                        {
                            // now we wating for string. not need to do
                            j = 0;
                        }
                    }
                    if (j == 6)
                    {
                        if (bfrc)
                        {
                            cMap.AddMapping(ms[0], ms[2], MappingType.Range, ms[4]);
                        }
                        j = 0;
                    }
                }
            }

            cMap.Sort();

            return cMap;
        }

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

        internal static CMap GetPredefined(string name)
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
