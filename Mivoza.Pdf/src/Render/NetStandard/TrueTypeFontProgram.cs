/*
 * Parses a TrueType or OpenType font program, either alone or as one face of a collection, into
 * the table objects and metrics the renderer uses. NavigateMenu(Stream, int) reads the collection
 * header and seeks to the chosen face. It then reads the face's offset table and table directory
 * and copies a fixed set of tables out as byte arrays. Unless a CCF table is present, it parses
 * those tables in LoadTables and derives font-wide metrics in InitializeMetrics; the overload that
 * takes a dictionary starts from tables already extracted. All table readers share one readBuffer,
 * and each parsed table is kept in a field that later readers depend on, so head, maxp, cmap and
 * hhea must be parsed before the tables that read them. Glyph outlines stay as raw loca offsets
 * and glyf bytes, and glyph names and cmap records feed the name and code lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;
using Mivoza.Pdf.Services;
using System.IO;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class TrueTypeFontProgram : FontProgram
    {
        #region Private fields.
        /// <summary>
        /// Scratch buffer passed to every PdfNumberReader call below; every reader of one instance
        /// shares it.
        /// </summary>
        private byte[] readBuffer = new byte[1024];
        /// <summary>
        /// Filled by ReadCollectionHeader; ExitForm holds one absolute stream position per face.
        /// </summary>
        private TrueTypeCollectionHeader collectionHeader = new TrueTypeCollectionHeader();

        private OffsetTable offsetTable;
        private HeadTable headTable;
        private MaxpTable maxpTable;
        private CmapTable cmapTable;
        private PostTable postTable;
        private HheaTable hheaTable;
        private HmtxTable hmtxTable;
        private OS2Table os2Table;
        /// <summary>
        /// Keyed by each directory record's four-byte tag cast to PdfTrueTypeTags. A repeated tag
        /// keeps the last record, and records that run past the end of the stream are never added.
        /// </summary>
        private Dictionary<PdfTrueTypeTags, DirectoryEntry> tableDirectory;

        /// <summary>
        /// Start of each glyph's data inside the glyf table. There is one more entry than there are
        /// glyphs, so glyph i spans entry i up to entry i + 1. Stays null when no loca table was
        /// loaded.
        /// </summary>
        private int[] glyphOffsets;
        /// <summary>
        /// The glyf table bytes as a MemoryStream; null when the font has no glyf table.
        /// </summary>
        private MemoryStream glyphData;
        #endregion

        #region Internal constructor.
        internal TrueTypeFontProgram()
        {
            versionLength = FontProgramFormat.currentCancel;
        }
        #endregion

        #region Internal properties.
        /// <summary>
        /// Null until an hmtx table has been parsed.
        /// </summary>
        internal HmtxTable TestResource
        {
            get { return hmtxTable; }
        }

        internal int[] ConnectPartition
        {
            get { return glyphOffsets; }
        }

        internal MemoryStream DisconnectPlugin
        {
            get { return glyphData; }
        }

        /// <summary>
        /// Null when the font has no cmap table and the fallback in ReadPostTable built no record
        /// either.
        /// </summary>
        internal override EncodingRecord[] ReduceImage
        {
            get { return cmapTable == null ? null : cmapTable.EncodingRecords; }
        }
        #endregion

        /// <summary>
        /// Reads one four-byte unsigned value from the current position and accepts it only when it
        /// equals one of six header tags, among them the collection tag and the single-font tag
        /// that ReadCollectionHeader uses. The stream is not moved back afterwards, so a caller
        /// that parses next must seek first.
        /// </summary>
        internal static bool ProcessStub(Stream stream)
        {
            long tag = PdfNumberReader.ReadUInt(stream, new Byte[8]);
            switch (tag)
            {
                case 0x00010000:
                    return true;
                case 0x74746366:
                    return true;
                case 0x4F54544F:
                    return true;
                case 0x74727565:
                    return true;
                case 0x74797031:
                    return true;
                case 0x00020000:
                    return true;
                default:
                    return false;
            }
        }

        #region Internal methods.
        /// <summary>
        /// Parses face faceIndex of the font that starts at the stream's current position. Returns
        /// the CCF table bytes when that table is present; otherwise it returns null after loading
        /// the TrueType tables and metrics. ReadCollectionHeader must run first because the seek
        /// below uses the face offsets it records.
        /// </summary>
        internal byte[] NavigateMenu(Stream stream, int faceIndex)
        {
            // Validate font header firstly,
            // because Tag property can be
            // overridden in some cases.
            ReadCollectionHeader(stream);

            // A negative index selects the first face instead of failing.
            if (faceIndex < 0)
            {
                faceIndex = 0;
            }

            // A stream holding a single font gets a one-entry offset array, so any index above
            // zero throws here.
            if (faceIndex >= collectionHeader.ExitForm.Length)
            {
                throw new ArgumentOutOfRangeException("faceIndex");
            }

            // Seek before face offset.
            stream.Seek(collectionHeader.ExitForm[faceIndex], SeekOrigin.Begin);

            // Read an Offset Table.
            ReadOffsetTable(stream);

            // Read a Table Directory.
            ReadTableDirectory(stream);

            // Both values are set once the directory is read; faceIndex is already clamped, so
            // GeneratePartition is never negative.
            ViewResource = collectionHeader.ExitForm.Length;
            GeneratePartition = faceIndex;

            // ExtractTable seeks to each directory offset from the start of the stream, while the
            // face offsets were measured from the position at entry.
            Dictionary<PdfTrueTypeTags, byte[]> tables = ExtractTables(stream);

            // Check CCF file format and if it is, then return CFF font program.
            if (tables.ContainsKey(PdfTrueTypeTags.CCF))
            {
                // When a CCF table exists, no other table is parsed and no metric is set, so the
                // caller must handle the returned program itself.
                return tables[PdfTrueTypeTags.CCF];
            }

            // Throws InvalidOperationException when head or hhea is missing, before any metric is
            // touched.
            LoadTables(tables);

            InitializeMetrics();

            // This is not a CCF PDF font, return null.
            return null;
        }

        /// <summary>
        /// Loads TrueType font from data table.
        /// </summary>
        /// <param name="tables">A data table.</param>
        /// <returns>Returns CFF font program if CCF PDF font; otherwise - null reference.</returns>
        internal byte[] NavigateMenu(Dictionary<PdfTrueTypeTags, byte[]> tables)
        {
            // Check CCF file format and if it is, then return CFF font program.
            if (tables.ContainsKey(PdfTrueTypeTags.CCF))
            {
                // Same CCF short-cut as the stream overload. The collection header, the directory
                // and the face fields keep whatever they held before.
                return tables[PdfTrueTypeTags.CCF];
            }

            // Load TrueType font.
            LoadTables(tables);

            // InitializeMetrics also needs the maxp table, which LoadTables itself does not
            // demand.
            InitializeMetrics();

            // This is not a CCF PDF font, return null.
            return null;
        }

        /// <summary>
        /// Register a font from extracted data tables.
        /// </summary>
        private void InitializeMetrics()
        {
            // maxpTable is read without a null check, so a maxp table must have been loaded.
            this.SaveTemplate = (int)this.maxpTable.NumGlyphs;

            // The head bounds are stored as xMin, yMin, xMax, yMax in font units.
            sessionPosition = new BoundingBox(headTable.Bounds[0], headTable.Bounds[1], headTable.Bounds[2], headTable.Bounds[3]);

            // ReadHeadTable has already rejected a zero value here.
            captionID = this.headTable.UnitsPerEm;

            captionToken = (short)hheaTable.Ascender;
            firstUserData = (short)hheaTable.Descender;
            // The descender is normally negative, so subtracting it adds its size: ascender 800,
            // descender -200 and line gap 90 give 1090. The cast to short wraps any sum above
            // 32767.
            this.LoadFile = (short)(captionToken - firstUserData + hheaTable.LineGap);

            // The OS/2 fallback applies only when hhea gives zero for both ascender and descender
            // and an OS/2 table was read; otherwise the hhea values stay.
            if (captionToken == 0)
            {
                if (firstUserData == 0)
                {
                    if (this.os2Table != null)
                    {
                        // Typographic metrics are preferred when either of them is non-zero: 750
                        // and -250 with a line gap of 0 give dataHeader 1000.
                        if (os2Table.TypoAscender != 0 || os2Table.TypoDescender != 0)
                        {
                            captionToken = this.os2Table.TypoAscender;
                            firstUserData = this.os2Table.TypoDescender;
                            dataHeader = (short)(captionToken - firstUserData + this.os2Table.TypoLineGap);
                        }
                        else
                        {
                            // WinDescent is read as an unsigned distance, so it is negated to
                            // match the signed descender: WinAscent 900 and WinDescent 250 give
                            // 900, -250 and a height of 1150.
                            captionToken = (short)(os2Table.WinAscent);
                            firstUserData = (short)(-os2Table.WinDescent);
                            dataHeader = (short)(captionToken - firstUserData);
                        }
                    }
                }
            }

            lastLog = (short)(this.hheaTable.AdvanceWidthMax);
            addressCollection = dataHeader;

            if (postTable != null)
            {
                // The stored position is lowered by half the thickness, using integer division:
                // position -100 and thickness 51 give -100 - 25 = -125.
                currentSession = (short)(this.postTable.UnderlinePosition - this.postTable.UnderlineThickness / 2);
                optionsAvailable = (short)(postTable.UnderlineThickness);
            }

            colorMap = new PdfMatrix();

            NavigatePane();
        }

        /// <summary>
        /// Updates font header tag if necessary, because font's table directory can contain
        /// offsets to many fonts in some cases.
        /// </summary>
        /// <param name="stream">Font stream.</param>
        private void ReadCollectionHeader(Stream stream)
        {
            // Font collection tag.
            collectionHeader.ViewForm = 0x74746366;

            // In a collection, face offsets are added to this position, so a font that starts at a
            // non-zero stream position still yields absolute seek targets.
            long startPosition = stream.Position;

            // Read the tag of the font file. If it is not a font collection tag,
            // then the data holds a single font starting at the current position.
            if (PdfNumberReader.ReadUInt(stream, this.readBuffer) != (uint)collectionHeader.ViewForm)
            {
                collectionHeader.SplitControl = 0x00010000; // This is used always for single font file.
                // Without the collection tag the data is treated as one face starting where
                // reading began. The four bytes just read are read again later, because
                // NavigateMenu seeks back to this position.
                collectionHeader.ExitForm = new long[1];
                collectionHeader.ExitForm[0] = startPosition;
            }
            else
            {
                // Skip the collection version.
                PdfNumberReader.ReadUInt(stream, this.readBuffer);

                // numFonts comes straight from the file and sizes the array, and one offset is
                // read per face. With a start of 100 and offsets 32 and 5000, the faces sit at 132
                // and 5100.
                uint numFonts = PdfNumberReader.ReadUInt(stream, this.readBuffer);
                collectionHeader.ExitForm = new long[numFonts];
                for (int i = 0; i < numFonts; i++)
                {
                    collectionHeader.ExitForm[i] = startPosition + PdfNumberReader.ReadUInt(stream, this.readBuffer);
                }
            }
        }

        /// <summary>
        /// Reads an Offset Table. Must be called after seek to a font offset.
        /// </summary>
        /// <param name="stream">Font stream.</param>
        private void ReadOffsetTable(Stream stream)
        {
            // Create an Offset Table.
            offsetTable = new OffsetTable();

            // Read the tag, which defines the type of the font file.
            offsetTable.SfntVersion = PdfNumberReader.ReadUInt(stream, this.readBuffer);

            // NumTables bounds the directory loop in ReadTableDirectory. The five fields take 12
            // bytes in this fixed order, which leaves the stream at the first directory record.
            offsetTable.NumTables = PdfNumberReader.ReadUShort(stream, this.readBuffer);

            // The search fields are stored, but nothing else in this class reads them; table
            // lookups go through the dictionary.
            offsetTable.SearchRange = PdfNumberReader.ReadUShort(stream, this.readBuffer);
            offsetTable.EntryRange = PdfNumberReader.ReadUShort(stream, this.readBuffer);
            offsetTable.RangeShift = PdfNumberReader.ReadUShort(stream, this.readBuffer);
        }

        /// <summary>
        /// Reads Table Directory. Must be called after Offset Table was read.
        /// </summary>
        /// <param name="stream">Font stream.</param>
        private void ReadTableDirectory(Stream stream)
        {
            // A new dictionary is created on every call, so reading another face replaces the
            // previous face's directory.
            tableDirectory = new Dictionary<PdfTrueTypeTags, DirectoryEntry>();
            // Each record is 16 bytes: tag, checksum, offset and length, read in that order.
            for (int i = 0; i < offsetTable.NumTables; i++)
            {
                DirectoryEntry directory = new DirectoryEntry();

                // A tag is defined as a sequence of four bytes, usually ASCII characters.
                directory.Tag = PdfNumberReader.ReadUInt(stream, this.readBuffer);
                directory.CheckSum = PdfNumberReader.ReadUInt(stream, this.readBuffer);
                directory.Offset = PdfNumberReader.ReadUInt(stream, this.readBuffer);
                directory.Length = PdfNumberReader.ReadUInt(stream, this.readBuffer);

                // The length is widened to ulong, so a huge offset plus length cannot wrap below
                // the stream length. Offset 1000 and length 200 in an 1100-byte stream give 1200,
                // so that table is left out and is later treated as missing.
                if (directory.Offset + (ulong)directory.Length <= (ulong)stream.Length)
                {
                    // A tag value that PdfTrueTypeTags does not name still becomes a key, because
                    // the enum cast does no checking.
                    tableDirectory[(PdfTrueTypeTags)directory.Tag] = directory;
                }
            }
        }

        /// <summary>
        /// Extracts required data tables from the font data.
        /// </summary>
        /// <param name="stream">Font stream.</param>
        /// <returns>Data tables.</returns>
        private Dictionary<PdfTrueTypeTags, byte[]> ExtractTables(Stream stream)
        {
            // Only these ten tags are copied; any other table in the directory is ignored. A
            // missing table is simply absent from the result, and LoadTables then treats it as
            // optional or as an error.
            Dictionary<PdfTrueTypeTags, byte[]> data = new Dictionary<PdfTrueTypeTags, byte[]>();

            byte[] table = ExtractTable(stream, PdfTrueTypeTags.head);
            if (table != null)
            {
                data[PdfTrueTypeTags.head] = table;
            }

            table = ExtractTable(stream, PdfTrueTypeTags.maxp);
            if (table != null)
            {
                data[PdfTrueTypeTags.maxp] = table;
            }

            table = ExtractTable(stream, PdfTrueTypeTags.cmap);
            if (table != null)
            {
                data[PdfTrueTypeTags.cmap] = table;
            }

            table = ExtractTable(stream, PdfTrueTypeTags.post);
            if (table != null)
            {
                data[PdfTrueTypeTags.post] = table;
            }

            table = ExtractTable(stream, PdfTrueTypeTags.hhea);
            if (table != null)
            {
                data[PdfTrueTypeTags.hhea] = table;
            }

            table = ExtractTable(stream, PdfTrueTypeTags.hmtx);
            if (table != null)
            {
                data[PdfTrueTypeTags.hmtx] = table;
            }

            table = ExtractTable(stream, PdfTrueTypeTags.OS2);
            if (table != null)
            {
                data[PdfTrueTypeTags.OS2] = table;
            }

            table = ExtractTable(stream, PdfTrueTypeTags.loca);
            if (table != null)
            {
                data[PdfTrueTypeTags.loca] = table;
            }

            table = ExtractTable(stream, PdfTrueTypeTags.glyf);
            if (table != null)
            {
                data[PdfTrueTypeTags.glyf] = table;
            }

            table = ExtractTable(stream, PdfTrueTypeTags.CCF);
            if (table != null)
            {
                data[PdfTrueTypeTags.CCF] = table;
            }

            return data;
        }

        /// <summary>
        /// Extracts a data table.
        /// </summary>
        /// <param name="stream">Font stream.</param>
        /// <param name="tag">Data table tag.</param>
        /// <returns>Data table.</returns>
        private byte[] ExtractTable(Stream stream, PdfTrueTypeTags tag)
        {
            // Seeks with SeekOrigin.Begin to the directory offset, so each call does not depend on
            // where the previous read stopped.
            if (tableDirectory.ContainsKey(tag))
            {
                DirectoryEntry table = tableDirectory[tag];

                stream.Seek(table.Offset, SeekOrigin.Begin);

                // The array size comes from the directory length, which ReadTableDirectory has
                // already checked against the stream length.
                var tableData = new Byte[table.Length];
                stream.Read(tableData, 0, tableData.Length);
                return tableData;
            }

            return null;
        }

        /// <summary>
        /// Loads data tables for TrueType font.
        /// </summary>
        private void LoadTables(Dictionary<PdfTrueTypeTags, byte[]> tables)
        {
            // Check head table.
            if (tables.ContainsKey(PdfTrueTypeTags.head))
            {
                // Each table is parsed from its own MemoryStream, so offsets inside a table, such
                // as cmap subtable offsets, count from the table's first byte.
                ReadHeadTable(new MemoryStream(tables[PdfTrueTypeTags.head]));
            }
            else
            {
                // head is required because hmtx, OS/2 and loca parsing read UnitsPerEm and
                // IndexToLocFormat from it.
                throw new InvalidOperationException("Invalid TrueType font. head table is missing.");
            }

            // Check maxp table.
            if (tables.ContainsKey(PdfTrueTypeTags.maxp))
            {
                // maxp is read before post and loca, which size their arrays from NumGlyphs.
                ReadMaxpTable(new MemoryStream(tables[PdfTrueTypeTags.maxp]));
            }

            // Check cmap table.
            if (tables.ContainsKey(PdfTrueTypeTags.cmap))
            {
                // cmap is parsed before post so that ReadPostTable can see whether any encoding
                // record exists before it builds one from glyph names.
                ReadCmapTable(new MemoryStream(tables[PdfTrueTypeTags.cmap]));
            }

            // Check post table.
            if (tables.ContainsKey(PdfTrueTypeTags.post))
            {
                ReadPostTable(new MemoryStream(tables[PdfTrueTypeTags.post]));
            }

            // Check hhea table.
            if (tables.ContainsKey(PdfTrueTypeTags.hhea))
            {
                ReadHheaTable(new MemoryStream(tables[PdfTrueTypeTags.hhea]));
            }
            else
            {
                // hhea is required because ReadHmtxTable sizes its arrays from NumberOfHMetrics
                // and InitializeMetrics reads its ascender, descender and line gap.
                throw new InvalidOperationException("Invalid TrueType font. hhea table is missing.");
            }

            // Check hmtx table.
            if (tables.ContainsKey(PdfTrueTypeTags.hmtx))
            {
                ReadHmtxTable(new MemoryStream(tables[PdfTrueTypeTags.hmtx]));
            }

            // Check OS/2 table.
            if (tables.ContainsKey(PdfTrueTypeTags.OS2))
            {
                ReadOS2Table(new MemoryStream(tables[PdfTrueTypeTags.OS2]));
            }

            // Check loca table.
            if (tables.ContainsKey(PdfTrueTypeTags.loca))
            {
                // loca depends on head's IndexToLocFormat, which is read earlier in this method.
                ReadLocaTable(new MemoryStream(tables[PdfTrueTypeTags.loca]));
            }

            // Check glyph table.
            if (tables.ContainsKey(PdfTrueTypeTags.glyf))
            {
                ReadGlyfTable(new MemoryStream(tables[PdfTrueTypeTags.glyf]));
            }
        }

        /// <summary>
        /// Reads font header (head table) information.
        /// </summary>
        private void ReadHeadTable(Stream stream)
        {
            headTable = new HeadTable();
            // Fields are read strictly in file order; dropping any read would shift every later
            // field.
            headTable.Version = PdfNumberReader.ReadUInt(stream, this.readBuffer);
            headTable.FontRevision = PdfNumberReader.ReadUInt(stream, this.readBuffer);

            // checkSumAdjustment.
            PdfNumberReader.ReadUInt(stream, this.readBuffer);
            // magicNumber.
            PdfNumberReader.ReadUInt(stream, this.readBuffer);

            headTable.Flags = PdfNumberReader.ReadUShort(stream, this.readBuffer);

            headTable.UnitsPerEm = PdfNumberReader.ReadUShort(stream, this.readBuffer);

            // Zero is rejected here because ReadHmtxTable and the cap-height estimate divide by or
            // scale with UnitsPerEm.
            if (headTable.UnitsPerEm == 0)
            {
                throw new InvalidOperationException("Invalid UnitsPerEm entry in head table in TrueType font.");
            }

            // Each 64-bit date is kept as two 32-bit halves.
            headTable.Created1 = PdfNumberReader.ReadInt(stream, this.readBuffer);
            headTable.Created2 = PdfNumberReader.ReadInt(stream, this.readBuffer);
            headTable.Modified1 = PdfNumberReader.ReadInt(stream, this.readBuffer);
            headTable.Modified2 = PdfNumberReader.ReadInt(stream, this.readBuffer);

            headTable.Bounds = new double[4];
            headTable.Bounds[0] = PdfNumberReader.ReadShort(stream, this.readBuffer);
            headTable.Bounds[1] = PdfNumberReader.ReadShort(stream, this.readBuffer);
            headTable.Bounds[2] = PdfNumberReader.ReadShort(stream, this.readBuffer);
            headTable.Bounds[3] = PdfNumberReader.ReadShort(stream, this.readBuffer);

            headTable.MacStyle = PdfNumberReader.ReadUShort(stream, this.readBuffer);

            // Lowest Rec PPEM.
            PdfNumberReader.ReadUShort(stream, this.readBuffer);

            headTable.FontDirection = PdfNumberReader.ReadShort(stream, this.readBuffer);

            // ReadLocaTable treats 0 as short offsets and 1 as long ones.
            headTable.IndexToLocFormat = PdfNumberReader.ReadShort(stream, this.readBuffer);

            headTable.GlyphDataFormat = PdfNumberReader.ReadShort(stream, this.readBuffer);
        }

        /// <summary>
        /// Reads information from Maximum Profile (maxp) table.
        /// </summary>
        private void ReadMaxpTable(Stream stream)
        {
            maxpTable = new MaxpTable();
            maxpTable.Version = PdfNumberReader.ReadInt(stream, this.readBuffer);
            // Only the version and the glyph count are read. NumGlyphs sizes the post name array
            // and the loca array, and InitializeMetrics reports it.
            maxpTable.NumGlyphs = PdfNumberReader.ReadUShort(stream, this.readBuffer);
        }

        /// <summary>
        /// Reads information from Character to Glyph Mapping (cmap) table.
        /// </summary>
        private void ReadCmapTable(Stream stream)
        {
            cmapTable = new CmapTable();
            cmapTable.Version = PdfNumberReader.ReadUShort(stream, this.readBuffer);
            cmapTable.NumTables = PdfNumberReader.ReadUShort(stream, this.readBuffer);

            // A first pass reads every 8-byte encoding record (platform, encoding and offset),
            // because the subtables they point to follow the whole record list.
            cmapTable.EncodingRecords = new EncodingRecord[cmapTable.NumTables];
            for (int i = 0; i < cmapTable.NumTables; i++)
            {
                cmapTable.EncodingRecords[i] = new EncodingRecord();
                cmapTable.EncodingRecords[i].PlatformID = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                cmapTable.EncodingRecords[i].EncodingID = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                cmapTable.EncodingRecords[i].Offset = PdfNumberReader.ReadInt(stream, this.readBuffer);
                // InsertStore turns the platform and encoding pair into a PdfFontEncoding, which
                // is Unknown when no pair matches.
                cmapTable.EncodingRecords[i].Encoding = InsertStore(cmapTable.EncodingRecords[i].PlatformID, cmapTable.EncodingRecords[i].EncodingID);
            }

            for (int i = 0; i < cmapTable.NumTables; i++)
            {
                // A record with a negative or out-of-range offset keeps an unset Format and an
                // empty map; the parse does not stop.
                if (cmapTable.EncodingRecords[i].Offset < 0)
                {
                    continue;
                }

                if (cmapTable.EncodingRecords[i].Offset >= stream.Length)
                {
                    // Ignore invalid records, fonts happen to be broken.
                    continue;
                }

                // Read character mappings.
                stream.Seek(cmapTable.EncodingRecords[i].Offset, SeekOrigin.Begin);
                // Formats 0, 2, 4 and 6 start with a 16-bit format, length and language. Format 12
                // uses a 32-bit layout, which the case below rebuilds from these reads.
                cmapTable.EncodingRecords[i].Format = PdfNumberReader.ReadUShort(stream, this.readBuffer);

                int length = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                cmapTable.EncodingRecords[i].Language = PdfNumberReader.ReadUShort(stream, this.readBuffer);

                switch (cmapTable.EncodingRecords[i].Format)
                {
                    case 0: // Byte encoding table.
                        for (ushort j = 0; j < 256; j++)
                        {
                            // Code j maps to the glyph stored in byte j, so every one of the 256
                            // single-byte codes gets an entry, including glyph 0.
                            cmapTable.EncodingRecords[i].EncodingMap[j] = PdfNumberReader.ReadByte(stream);
                        }

                        break;

                    case 2: // High-byte mapping through table.
                        ushort[] subHeaderKeys = new ushort[256];
                        int maxSubHeader = 0;
                        for (int j = 0; j < subHeaderKeys.Length; j++)
                        {
                            subHeaderKeys[j] = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                            // Each key is a byte offset into 8-byte subheaders, so key / 8 is a
                            // subheader index, and the largest index fixes how many subheaders
                            // follow: keys up to 16 mean subheaders 0 to 2.
                            maxSubHeader = Math.Max(maxSubHeader, subHeaderKeys[j] / 8);
                        }

                        ushort[] firstCode = new ushort[maxSubHeader + 1];
                        ushort[] entryCount = new ushort[maxSubHeader + 1];
                        short[] idDelta = new short[maxSubHeader + 1];
                        ushort[] idRangeOffset = new ushort[maxSubHeader + 1];
                        long[] idRangeOffsetStart = new long[maxSubHeader + 1];
                        for (int j = 0; j <= maxSubHeader; j++)
                        {
                            firstCode[j] = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                            entryCount[j] = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                            idDelta[j] = PdfNumberReader.ReadShort(stream, this.readBuffer);
                            // idRangeOffset counts from the position of its own field, so that
                            // position is saved before the field is read.
                            idRangeOffsetStart[j] = stream.Position;
                            idRangeOffset[j] = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                        }

                        for (int h = 0; h < subHeaderKeys.Length; h++)
                        {
                            int j = subHeaderKeys[h] / 8;
                            // Subheader 0 serves single-byte codes. High bytes other than 0 that
                            // point to it are not lead bytes and are skipped, while h = 0 maps
                            // codes from firstCode upwards.
                            if (j == 0 && h != 0)
                            {
                                continue;
                            }

                            int firstCodeEntry = firstCode[j];
                            // Seeks to this subheader's glyph array, which sits at the field
                            // position plus idRangeOffset, and reads entryCount ids in a row.
                            stream.Seek(idRangeOffsetStart[j] + idRangeOffset[j], SeekOrigin.Begin);
                            for (int k = 0; k < entryCount[j]; k++)
                            {
                                // Builds the two-byte code from high byte h and low byte firstCode
                                // + k: h 0x81, firstCode 0x40 and k 2 give 0x8142.
                                int code = (h << 8) + (firstCodeEntry + k);
                                int glyph = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                                // Glyph 0 stays 0. Any other glyph gets idDelta added modulo
                                // 65536, so 10 with a delta of -3 gives 7.
                                if (glyph != 0)
                                {
                                    glyph = (ushort)((glyph + idDelta[j]) % 65536);
                                }
                                cmapTable.EncodingRecords[i].EncodingMap[(ushort)code] = glyph;
                            }
                        }

                        break;

                    case 4: // Segment mapping to delta values.
                        // The field holds twice the segment count.
                        ushort segCount = (ushort)(PdfNumberReader.ReadUShort(stream, this.readBuffer) / 2);

                        // Skip searchRange, entrySelector, rangeShift.
                        PdfNumberReader.ReadUShort(stream, this.readBuffer);
                        PdfNumberReader.ReadUShort(stream, this.readBuffer);
                        PdfNumberReader.ReadUShort(stream, this.readBuffer);

                        ushort[] startCount = new ushort[segCount];
                        ushort[] endCount = new ushort[segCount];
                        int[] idDelta4 = new int[segCount];
                        ushort[] rangeOffset = new ushort[segCount];

                        for (int j = 0; j < segCount; j++)
                        {
                            endCount[j] = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                        }

                        // Skip reserved pad.
                        PdfNumberReader.ReadUShort(stream, this.readBuffer);

                        ushort range = 0;
                        for (int j = 0; j < segCount; j++)
                        {
                            startCount[j] = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                            if (endCount[j] != 0xFFFF)
                            {
                                range += (ushort)(endCount[j] - startCount[j] + 1);
                            }
                        }

                        for (int j = 0; j < segCount; j++)
                        {
                            // Deltas are signed 16-bit values, kept in int so that negative ones
                            // take part in the sums below.
                            idDelta4[j] = PdfNumberReader.ReadShort(stream, this.readBuffer);
                        }

                        for (int j = 0; j < segCount; j++)
                        {
                            rangeOffset[j] = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                        }

                        // Read the glyph index array that follows the segments.
                        length -= segCount * 8 + 16;
                        // The glyph id array is what remains of the subtable length after 16 bytes
                        // of header and pad and 8 bytes per segment. Length 56 with 4 segments
                        // leaves 8 bytes, which is 4 ids. A negative remainder becomes an empty
                        // array.
                        if (length <= 0)
                        {
                            length = 0;
                        }

                        var glyphCode = new ushort[length / 2];
                        for (int j = 0; j < glyphCode.Length; j++)
                        {
                            glyphCode[j] = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                        }

                        int result = 0;
                        for (int j = 0; j < segCount; j++)
                        {
                            // Segments ending at 0xFFFF are skipped. A ushort loop up to 0xFFFF
                            // could never pass its end, because k would wrap to 0.
                            if (endCount[j] != 0xFFFF)
                            {
                                for (ushort k = startCount[j]; k <= endCount[j]; k++)
                                {
                                    ushort element = 0;
                                    if (rangeOffset[j] > 0)
                                    {
                                        // Turns idRangeOffset, a byte distance from its own field,
                                        // into an index into glyphCode, equal to rangeOffset / 2 +
                                        // j - segCount + (k - start). With 4 segments, j = 1,
                                        // rangeOffset 8 and k equal to start, this gives (8 + 4) /
                                        // 2 - 5 + 0 = 1.
                                        int index = ((rangeOffset[j] + (j + 1) * 2) / 2 - (segCount + 1) + (k - startCount[j])) % 65536;
                                        // An index outside the array leaves the code mapped to
                                        // glyph 0.
                                        if (index >= 0 && index < glyphCode.Length)
                                        {
                                            element = glyphCode[index];
                                            if (element != 0)
                                            {
                                                element = (ushort)((element + idDelta4[j]) % 65536);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no range offset, the glyph is the code plus the
                                        // delta: code 65 with delta -29 gives 36.
                                        element = (ushort)((k + idDelta4[j]) % 65536);
                                    }

                                    cmapTable.EncodingRecords[i].EncodingMap[k] = element;

                                    // Map codes from the private use area to their low byte as well.
                                    if (k >= 0xF001 && k < 0xF900)
                                    {
                                        // Codes from 0xF001 up to 0xF8FF are also entered under
                                        // their low byte, so 0xF041 is stored under 0x41 as well.
                                        // This happens only when that key has no mapping yet, so
                                        // an earlier direct mapping wins.
                                        ushort key = (ushort)(k & 0x00FF);
                                        if (!cmapTable.EncodingRecords[i].EncodingMap.ContainsKey(key))
                                        {
                                            cmapTable.EncodingRecords[i].EncodingMap[key] = element;
                                        }
                                    }

                                    result++;
                                }
                            }
                        }

                        break;

                    case 6: // Trimmed table mapping.

                        // Format 6 covers one contiguous run, with entries ids for codes first,
                        // first + 1 and so on. The ushort cast wraps codes past 0xFFFF.
                        ushort first = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                        ushort entries = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                        for (ushort j = 0; j < entries; j++)
                        {
                            var glyphIndex = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                            cmapTable.EncodingRecords[i].EncodingMap[(ushort)(j + first)] = glyphIndex;
                        }

                        break;

                    case 12: // Segmented coverage.

                        // Read the low half of the 32-bit length; its high half was read as the language.
                        long offset = ((long)cmapTable.EncodingRecords[i].Language << 16) | PdfNumberReader.ReadUShort(stream, this.readBuffer);
                        // The rebuilt 32-bit value is the subtable length; when it is zero, no
                        // groups are read.
                        if (offset > 0)
                        {
                            // Skip language field.
                            PdfNumberReader.ReadUInt(stream, this.readBuffer);

                            // numGroups is taken from the file and then capped below.
                            uint numGroups = PdfNumberReader.ReadUInt(stream, this.readBuffer);

                            // Each group takes 12 bytes, so no more groups than the table holds.
                            long availableGroups = Math.Max(0L, (stream.Length - stream.Position) / 12);
                            // Each group is 12 bytes, so with 100 bytes left after the count at
                            // most 8 groups are read.
                            if (numGroups > availableGroups)
                            {
                                numGroups = (uint)availableGroups;
                            }

                            for (int j = 0; j < numGroups; j++)
                            {
                                uint startCharCode = PdfNumberReader.ReadUInt(stream, this.readBuffer);
                                // A value above the int range turns negative on the cast, so its
                                // group maps nothing.
                                int endCharCode = (int)PdfNumberReader.ReadUInt(stream, this.readBuffer);
                                int startGlyphCode = (int)PdfNumberReader.ReadUInt(stream, this.readBuffer);

                                // Unicode code points end at U+10FFFF.
                                if (endCharCode > 0x10FFFF)
                                {
                                    endCharCode = 0x10FFFF;
                                }

                                // Groups starting past U+10FFFF are dropped; an end past that
                                // point was already clamped.
                                if (startCharCode > 0x10FFFF)
                                {
                                    continue;
                                }
                                for (int k = (int)startCharCode; k <= endCharCode; k++)
                                {
                                    // Consecutive codes get consecutive glyphs: start 0x41, end
                                    // 0x43 and start glyph 10 map to 10, 11 and 12.
                                    cmapTable.EncodingRecords[i].EncodingMap[k] = startGlyphCode;
                                    startGlyphCode++;
                                }
                            }
                        }

                        // Any other format leaves this record's map empty.
                        break;
                }
            }
        }

        /// <summary>
        /// Reads information from Post Script (post) table.
        /// </summary>
        private void ReadPostTable(Stream stream)
        {
            // Needs maxpTable, because the name array is sized from its glyph count.
            postTable = new PostTable();

            // Initialize glyph names array.
            postTable.GlyphNames = new string[maxpTable.NumGlyphs];

            // Version is a fixed-point number and is compared as a double below. A version that no
            // branch matches leaves every name null.
            postTable.Version = PdfNumberReader.ReadFixed(stream, this.readBuffer);
            postTable.ItalicAngle = PdfNumberReader.ReadUInt(stream, this.readBuffer);
            postTable.UnderlinePosition = PdfNumberReader.ReadShort(stream, this.readBuffer);
            postTable.UnderlineThickness = PdfNumberReader.ReadShort(stream, this.readBuffer);
            postTable.IsFixedPitch = PdfNumberReader.ReadUInt(stream, this.readBuffer);

            // Skip Mac Type 42 data (minMemType42, maxMemType42).
            PdfNumberReader.ReadUInt(stream, this.readBuffer);
            PdfNumberReader.ReadUInt(stream, this.readBuffer);

            // Skip minMemType1, maxMemType1.
            PdfNumberReader.ReadUInt(stream, this.readBuffer);
            PdfNumberReader.ReadUInt(stream, this.readBuffer);

            if (postTable.Version == 1.0)
            {
                // Read standard data for Version 1.0.
                uint standardCount = maxpTable.NumGlyphs > 258 ? (uint)258 : maxpTable.NumGlyphs;
                // At most 258 names are copied from GlyphNameTables.previousManager, and fewer
                // when the font has fewer glyphs.
                for (int i = 0; i < standardCount; i++)
                {
                    postTable.GlyphNames[i] = GlyphNameTables.previousManager[i];
                }
            }
            else if (postTable.Version == 2.0)
            {
                // Read specified data for the Version 2.0.
                uint numGlyphs = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                // The file's count is capped at NumGlyphs so the loop cannot write past the end of
                // GlyphNames.
                if (numGlyphs > maxpTable.NumGlyphs)
                {
                    numGlyphs = (ushort)maxpTable.NumGlyphs;
                }

                int numCustom = 0;

                for (int i = 0; i < numGlyphs; i++)
                {
                    int index = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                    // Indexes 0 to 257 pick a name from the standard table.
                    if (index >= 0 && index <= 257)
                    {
                        postTable.GlyphNames[i] = GlyphNameTables.previousManager[index];
                    }

                    if (index > 257)
                    {
                        // Higher indexes get a placeholder holding the custom-name number, and
                        // numCustom grows to the largest number plus one: index 260 gives new:2
                        // and numCustom 3.
                        postTable.GlyphNames[i] = "new:" + (index - 258).ToString();
                        if ((index - 257) > numCustom)
                        {
                            numCustom = (index - 257);
                        }
                    }
                }

                String[] customGl = new string[numCustom];
                for (int i = 0; i < numCustom; i++)
                {
                    // Custom names follow as length-prefixed strings, one length byte and then
                    // that many bytes, decoded as UTF-8. Only as many names are read as the
                    // highest placeholder needs.
                    int length = (int)stream.ReadByte();
                    var nameBytes = new Byte[length];
                    int result = stream.Read(nameBytes, 0, length);
                    customGl[i] = Encoding.UTF8.GetString(nameBytes);
                }

                for (int i = 0; i < postTable.GlyphNames.Length; i++)
                {
                    if (postTable.GlyphNames[i] != null)
                    {
                        if (postTable.GlyphNames[i].StartsWith("new:"))
                        {
                            try
                            {
                                // Each placeholder is replaced by its custom name; if that fails,
                                // the first custom name is used. At least one custom name exists
                                // whenever a placeholder does.
                                int index = Int32.Parse(postTable.GlyphNames[i].Substring(4));
                                postTable.GlyphNames[i] = customGl[index];
                            }
                            catch
                            {
                                postTable.GlyphNames[i] = customGl[0];
                            }
                        }
                    }
                }
            }
            else if (postTable.Version == 2.5)
            {
                uint numGlyphs = PdfNumberReader.ReadUShort(stream, this.readBuffer);
                if (numGlyphs > maxpTable.NumGlyphs)
                {
                    numGlyphs = (ushort)maxpTable.NumGlyphs;
                }

                for (int i = 0; i < numGlyphs; i++)
                {
                    // Version 2.5 stores one offset byte per glyph, which is added to the glyph
                    // index to pick a standard name. Only results from 1 to 257 are used, so glyph
                    // 3 with offset 2 gets standard name 5.
                    int offset = stream.ReadByte();
                    int index = i + offset;
                    if (index > 0 && index <= 257)
                    {
                        postTable.GlyphNames[i] = GlyphNameTables.previousManager[index];
                    }
                }
            }
            else if (postTable.Version == 3.0)
            {
                // Version 3.0 carries no names, so the array is emptied and name lookups fall
                // through to the glyph list.
                postTable.GlyphNames = new string[0];
            }

            // When the font gave no usable cmap, a single record is built from glyph names through
            // the Adobe glyph list. A later glyph with the same code overwrites an earlier one,
            // and names the list maps to 0 are skipped.
            if (cmapTable == null || cmapTable.EncodingRecords == null || cmapTable.EncodingRecords.Length == 0)
            {
                EncodingRecord record = new EncodingRecord();
                for (int i = 0; i < postTable.GlyphNames.Length; i++)
                {
                    if (postTable.GlyphNames[i] != null)
                    {
                        int code = PdfAdobeGlyphList.LookupGlyphCode(postTable.GlyphNames[i]);
                        if (code != 0)
                        {
                            record.EncodingMap[code] = i;
                        }
                    }
                }

                // The built record replaces cmapTable only when it maps at least one code;
                // otherwise ReduceImage stays null.
                if (record.EncodingMap.Count > 0)
                {
                    cmapTable = new CmapTable();
                    cmapTable.EncodingRecords = new EncodingRecord[1];
                    cmapTable.EncodingRecords[0] = record;
                }
            }
        }

        /// <summary>
        /// Reads information from Horizontal Header (hhea) table.
        /// </summary>
        private void ReadHheaTable(Stream stream)
        {
            hheaTable = new HheaTable();
            // Seventeen values, 36 bytes, are read in file order. The reserved ones must still be
            // consumed to reach MetricDataFormat and NumberOfHMetrics.
            hheaTable.Version = PdfNumberReader.ReadUInt(stream, this.readBuffer);
            hheaTable.Ascender = PdfNumberReader.ReadShort(stream, this.readBuffer);
            hheaTable.Descender = PdfNumberReader.ReadShort(stream, this.readBuffer);
            hheaTable.LineGap = PdfNumberReader.ReadShort(stream, this.readBuffer);
            hheaTable.AdvanceWidthMax = PdfNumberReader.ReadUShort(stream, this.readBuffer);
            hheaTable.MinLeftSideBearing = PdfNumberReader.ReadShort(stream, this.readBuffer);
            hheaTable.MinRightSideBearing = PdfNumberReader.ReadShort(stream, this.readBuffer);
            hheaTable.XMaxExtent = PdfNumberReader.ReadShort(stream, this.readBuffer);
            hheaTable.CaretSlopRise = PdfNumberReader.ReadShort(stream, this.readBuffer);
            hheaTable.CaretSlopRun = PdfNumberReader.ReadShort(stream, this.readBuffer);
            hheaTable.CaretOffset = PdfNumberReader.ReadShort(stream, this.readBuffer);

            // Skip reserved entries (reserved1, reserved2, reserved3, reserved4).
            short reserved1 = PdfNumberReader.ReadShort(stream, this.readBuffer);
            short reserved2 = PdfNumberReader.ReadShort(stream, this.readBuffer);
            short reserved3 = PdfNumberReader.ReadShort(stream, this.readBuffer);
            PdfNumberReader.ReadShort(stream, this.readBuffer);

            hheaTable.MetricDataFormat = PdfNumberReader.ReadShort(stream, this.readBuffer);
            // NumberOfHMetrics sizes the hmtx arrays in ReadHmtxTable.
            hheaTable.NumberOfHMetrics = PdfNumberReader.ReadUShort(stream, this.readBuffer);
        }

        /// <summary>
        /// Reads information from Horizontal Metrics (hmtx) table.
        /// </summary>
        private void ReadHmtxTable(Stream stream)
        {
            hmtxTable = new HmtxTable();

            // Initialize arrays of glyph metrics.
            hmtxTable.Widths = new ushort[hheaTable.NumberOfHMetrics];
            // Only the full advance and bearing pairs are read; any extra left side bearings that
            // follow them are not.
            hmtxTable.AdvanceWidth = new ushort[hheaTable.NumberOfHMetrics];
            hmtxTable.LeftSideBearing = new short[hheaTable.NumberOfHMetrics];

            for (int i = 0; i < hmtxTable.Widths.Length; i++)
            {
                ushort advance = PdfNumberReader.ReadUShort(stream, this.readBuffer);

                // Normalize to 1000.
                hmtxTable.Widths[i] = (ushort)((advance * 1000.0 / headTable.UnitsPerEm) + 0.5);
                // Widths is scaled to 1000 units per em and rounded: advance 1229 at 2048 units
                // gives 1229 * 1000 / 2048 = 600.09, plus 0.5, truncated to 600. AdvanceWidth
                // keeps the raw value.
                hmtxTable.AdvanceWidth[i] = advance;

                hmtxTable.LeftSideBearing[i] = PdfNumberReader.ReadShort(stream, this.readBuffer);
            }
        }

        /// <summary>
        /// Reads information from Windows Metrics (OS/2) table.
        /// </summary>
        private void ReadOS2Table(Stream stream)
        {
            os2Table = new OS2Table();

            // version decides which trailing fields are read further down.
            ushort version = PdfNumberReader.ReadUShort(stream, this.readBuffer);

            os2Table.AvgCharWidth = PdfNumberReader.ReadShort(stream, this.readBuffer);
            os2Table.WeightClass = PdfNumberReader.ReadUShort(stream, this.readBuffer);
            os2Table.WidthClass = PdfNumberReader.ReadUShort(stream, this.readBuffer);

            os2Table.Type = PdfNumberReader.ReadShort(stream, this.readBuffer);

            os2Table.SubscriptXSize = PdfNumberReader.ReadShort(stream, this.readBuffer);
            os2Table.SubscriptYSize = PdfNumberReader.ReadShort(stream, this.readBuffer);
            os2Table.SubscriptXOffset = PdfNumberReader.ReadShort(stream, this.readBuffer);
            os2Table.SubscriptYOffset = PdfNumberReader.ReadShort(stream, this.readBuffer);

            os2Table.SuperscriptXSize = PdfNumberReader.ReadShort(stream, this.readBuffer);
            os2Table.SuperscriptYSize = PdfNumberReader.ReadShort(stream, this.readBuffer);
            os2Table.SuperscriptXOffset = PdfNumberReader.ReadShort(stream, this.readBuffer);
            os2Table.SuperscriptYOffset = PdfNumberReader.ReadShort(stream, this.readBuffer);

            os2Table.StrikeoutSize = PdfNumberReader.ReadShort(stream, this.readBuffer);
            os2Table.StrikeoutPosition = PdfNumberReader.ReadShort(stream, this.readBuffer);

            os2Table.FamilyClass = PdfNumberReader.ReadShort(stream, this.readBuffer);

            os2Table.Panose = new byte[10];
            stream.Read(os2Table.Panose, 0, 10);

            // Skip Unicode block bits (UlUnicodeRange1-4).
            stream.Seek(16, SeekOrigin.Current);

            os2Table.VendorID = new byte[4];
            // The stream has already moved past 16 bytes of Unicode range bits, so VendorID lands
            // on its 4 bytes.
            stream.Read(os2Table.VendorID, 0, 4);

            os2Table.Selection = PdfNumberReader.ReadUShort(stream, this.readBuffer);
            os2Table.FirstCharIndex = PdfNumberReader.ReadUShort(stream, this.readBuffer);
            os2Table.LastCharIndex = PdfNumberReader.ReadUShort(stream, this.readBuffer);

            os2Table.TypoAscender = PdfNumberReader.ReadShort(stream, this.readBuffer);
            os2Table.TypoDescender = PdfNumberReader.ReadShort(stream, this.readBuffer);
            os2Table.TypoLineGap = PdfNumberReader.ReadShort(stream, this.readBuffer);
            // Derived, not read: a typographic ascender of 750, descender of -250 and gap of 100
            // give 1100.
            os2Table.TypoLeading = (short)(os2Table.TypoAscender - os2Table.TypoDescender + os2Table.TypoLineGap);

            os2Table.WinAscent = PdfNumberReader.ReadUShort(stream, this.readBuffer);
            // Both Win values are read as unsigned numbers.
            os2Table.WinDescent = PdfNumberReader.ReadUShort(stream, this.readBuffer);

            os2Table.CodePageRange1 = 0;
            os2Table.CodePageRange2 = 0;
            // Code page ranges exist only from version 1 on; older tables keep 0.
            if (version > 0)
            {
                os2Table.CodePageRange1 = (int)PdfNumberReader.ReadUInt(stream, this.readBuffer);
                os2Table.CodePageRange2 = (int)PdfNumberReader.ReadUInt(stream, this.readBuffer);
            }

            if (version > 1)
            {
                os2Table.XHeight = PdfNumberReader.ReadShort(stream, this.readBuffer);

                os2Table.CapHeight = PdfNumberReader.ReadShort(stream, this.readBuffer);
            }
            else
            {
                // Before version 2 there is no cap height, so it is estimated as 0.7 em and
                // truncated: 2048 units give 1433. XHeight keeps its default.
                os2Table.CapHeight = (int)(0.7 * headTable.UnitsPerEm);
            }
        }

        /// <summary>
        /// Reads information from Index to Loc (loca) table.
        /// </summary>
        private void ReadLocaTable(Stream stream)
        {
            // There is one entry more than glyphs, so the last glyph's length is the difference of
            // the last two entries.
            glyphOffsets = new int[maxpTable.NumGlyphs + 1];

            // Any other IndexToLocFormat value leaves every offset at zero.
            if (headTable.IndexToLocFormat == 0)
            {
                // Short format.
                for (int i = 0; i < glyphOffsets.Length; i++)
                {
                    // Short offsets are stored halved, so a stored 150 gives byte offset 300.
                    glyphOffsets[i] = PdfNumberReader.ReadUShort(stream, this.readBuffer) * 2;
                }
            }
            else if (headTable.IndexToLocFormat == 1 || headTable.IndexToLocFormat == 256)
            {
                // Long format.
                for (int i = 0; i < glyphOffsets.Length; i++)
                {
                    // Long offsets are used as read; values above the int range turn negative on
                    // the cast.
                    glyphOffsets[i] = (int)PdfNumberReader.ReadUInt(stream, this.readBuffer);
                }
            }
        }

        /// <summary>
        /// Saves glyph description of TrueType glyphs table.
        /// </summary>
        private void ReadGlyfTable(MemoryStream stream)
        {
            // The MemoryStream built in LoadTables is kept itself, at position 0 as created, and
            // exposed through DisconnectPlugin.
            glyphData = stream;
        }

        /// <summary>
        /// Returns the CFF font program.
        /// </summary>
        private byte[] GetCffData(Stream stream)
        {
            // Reads the CCF table straight from the font stream through the directory; returns
            // null when the directory has no such entry.
            byte[] cffData = null;

            if (tableDirectory.ContainsKey(PdfTrueTypeTags.CCF))
            {
                DirectoryEntry table = tableDirectory[PdfTrueTypeTags.CCF];

                cffData = new Byte[table.Length];

                stream.Seek(table.Offset, SeekOrigin.Begin);

                stream.Read(cffData, 0, cffData.Length);
            }

            return cffData;
        }
        #endregion

        /// <summary>
        /// Maps a cmap platform and encoding pair to a PdfFontEncoding by exact match. 3+1, 3+10
        /// and the two -1 cases share Control02FF, and any other pair returns Unknown.
        /// </summary>
        internal static PdfFontEncoding InsertStore(int platformId, int encodingId)
        {
            // Unicode and ISO platforms.
            if (platformId == 2 && encodingId == -1) // 2+FF.
            {
                // Control encoding.
                return PdfFontEncoding.Control02FF;
            }
            if (platformId == 0 && encodingId == -1) // 0+FF.
            {
                return PdfFontEncoding.Control02FF;
            }

            // Mac platform.
            if (platformId == 1 && encodingId == 0) // 1+0.
            {
                return PdfFontEncoding.MacRoman;
            }

            // Windows platform.
            if (platformId == 3 && encodingId == 0) // 3+0.
            {
                return PdfFontEncoding.Symbol;
            }
            if (platformId == 3 && encodingId == 10) // 3+10.
            {
                return PdfFontEncoding.Control02FF;
            }
            if (platformId == 3 && encodingId == 1) // 3+1.
            {
                return PdfFontEncoding.Control02FF;
            }

            if (platformId == 3 && encodingId == 2) // 3+2.
            {
                return PdfFontEncoding.ShiftJIS;
            }
            if (platformId == 3 && encodingId == 3) // 3+3.
            {
                return PdfFontEncoding.BigFive;
            }
            if (platformId == 3 && encodingId == 4) // 3+4.
            {
                return PdfFontEncoding.GBK;
            }
            if (platformId == 3 && encodingId == 5) // 3+5.
            {
                return PdfFontEncoding.Wansung;
            }
            if (platformId == 3 && encodingId == 6) // 3+6.
            {
                return PdfFontEncoding.JohabSubset;
            }

            return PdfFontEncoding.Unknown;
        }

        protected override GlyphDefinition EditGroup(int glyphIndex)
        {
            // A new TrueTypeGlyphReader is built for this program on every call, so nothing is
            // cached between glyphs here.
            TrueTypeGlyphReader glyphReader = new TrueTypeGlyphReader(this);
            return glyphReader.DeletePage(glyphIndex);
        }

        internal override int NavigatePciture(String glyphName)
        {
            // Without a post table the result is always 0.
            int glyph = 0;

            // If name glyph table exists, then try to lookup by name.
            if (postTable != null)
            {
                // Array.IndexOf returns the first glyph with that name, or -1 when there is none.
                glyph = Array.IndexOf(postTable.GlyphNames, glyphName);
                if (glyph == -1)
                {
                    // When the name is not found, the lookup falls back to the Adobe glyph list
                    // code, and the result stays 0 when the list has no code for it.
                    glyph = 0;
                    int code = PdfAdobeGlyphList.LookupGlyphCode(glyphName);
                    if (code != 0)
                    {
                        // The result is cast to ushort before it is returned as an int.
                        glyph = (ushort)EditAddin(code);
                    }
                }
            }

            return glyph;
        }
    }
}
