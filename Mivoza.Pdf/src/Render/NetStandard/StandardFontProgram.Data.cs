/*
 * Loads the static data for the fourteen standard fonts. The constructor fills the glyph-name
 * maps, then decompresses the embedded resource into one width array and one outline array per
 * font, then fills the alias groups. ReadFont and ReadCount read the stream strictly in sequence,
 * with no offsets or markers, so each call takes exactly one font's record and the next call
 * starts where it stopped. The lookup methods later pair each map with the arrays for the same
 * font, so an index from a map is only valid for that font's arrays.
 */
using System.IO;
using System.IO.Compression;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal partial class StandardFontProgram : FontProgram
    {
        /// <summary>
        /// Builds the 14 name maps once and reads the widths and outlines that go with them from the
        /// embedded Resources/std14.bin (deflate; made by tools/make-render-data.py from Debian's
        /// fonts-urw-base35). Per font, in the order read below, the data holds a big-endian glyph
        /// count, that many widths (1000 units per em) and that many outlines (a length, then the
        /// bytes StandardFontOutlineDecoder reads, 2048 units per em), all in the index order of the font's name map.
        /// </summary>
        static StandardFontProgram()
        {
            // ReadFont never uses these maps, so building them before the reads is not required.
            // They are built in the same font order as the alias groups.
            BuildCourierGlyphMap();
            BuildCourierBoldGlyphMap();
            BuildCourierBoldObliqueGlyphMap();
            BuildCourierObliqueGlyphMap();
            BuildHelveticaGlyphMap();
            BuildHelveticaBoldGlyphMap();
            BuildHelveticaBoldObliqueGlyphMap();
            BuildHelveticaObliqueGlyphMap();
            BuildTimesRomanGlyphMap();
            BuildTimesBoldGlyphMap();
            BuildTimesBoldItalicGlyphMap();
            BuildTimesItalicGlyphMap();
            BuildSymbolGlyphMap();
            BuildZapfDingbatsGlyphMap();

            // If no resource has this exact name, GetManifestResourceStream returns null and the
            // DeflateStream constructor throws, so the static constructor fails.
            using (Stream resource = typeof(StandardFontProgram).Assembly.GetManifestResourceStream("Mivoza.Pdf.Render.NetStandard.Resources.std14.bin"))
            using (BinaryReader reader = new BinaryReader(new DeflateStream(resource, CompressionMode.Decompress)))
            {
                // The records must be read in this order: the four Courier fonts, then the four
                // Helvetica fonts, the four Times fonts, Symbol and ZapfDingbats. This is the
                // order in which NavigateMenu and ShowDatabase pair these fields, so swapping two
                // lines would give one font another font's widths and outlines.
                ReadFont(reader, out uriCollection, out wrapper);
                ReadFont(reader, out pathLength, out queryInitialized);
                ReadFont(reader, out syncObjectHeader, out rootWrapper);
                ReadFont(reader, out valuesHeader, out activeOptions);
                ReadFont(reader, out pathInstance, out nextCaption);
                ReadFont(reader, out dataList, out outputCount);
                ReadFont(reader, out timerToken, out generatorHeader);
                ReadFont(reader, out wrapperMap, out wrapperCount);
                ReadFont(reader, out colorCollection, out syncObjectSet);
                ReadFont(reader, out containerInitialized, out lastOutput);
                ReadFont(reader, out namesInitialized, out childCaption);
                ReadFont(reader, out dataCount, out namesAvailable);
                ReadFont(reader, out nextNames, out nodeHandle);
                ReadFont(reader, out handlerLength, out windowHandle);
            }

            // Alias groups, canonical name first. EnableClient and ResolveDomain compare names with
            // the leading slash and the spaces removed.
            managerLength = new string[][]
            {
                new string[] { "Courier", "CourierNew", "CourierNewPSMT" },
                new string[] { "Courier-Bold", "Courier,Bold", "CourierNew,Bold", "CourierNew-Bold", "CourierNewPS-BoldMT" },
                new string[] { "Courier-BoldOblique", "Courier,BoldItalic", "CourierNew,BoldItalic", "CourierNew-BoldItalic", "CourierNewPS-BoldItalicMT" },
                new string[] { "Courier-Oblique", "Courier,Italic", "CourierNew,Italic", "CourierNew-Italic", "CourierNewPS-ItalicMT" },
                new string[] { "Helvetica", "Arial", "ArialMT" },
                new string[] { "Helvetica-Bold", "Helvetica,Bold", "Arial,Bold", "Arial-Bold", "Arial-BoldMT" },
                new string[] { "Helvetica-BoldOblique", "Helvetica,BoldItalic", "Arial,BoldItalic", "Arial-BoldItalic", "Arial-BoldItalicMT" },
                new string[] { "Helvetica-Oblique", "Helvetica,Italic", "Arial,Italic", "Arial-Italic", "Arial-ItalicMT" },
                new string[] { "Times-Roman", "Times", "TimesNewRoman", "TimesNewRomanPS", "TimesNewRomanPSMT" },
                new string[] { "Times-Bold", "Times,Bold", "TimesNewRoman,Bold", "TimesNewRoman-Bold", "TimesNewRomanPS-Bold", "TimesNewRomanPS-BoldMT" },
                new string[] { "Times-BoldItalic", "Times,BoldItalic", "TimesNewRoman,BoldItalic", "TimesNewRoman-BoldItalic", "TimesNewRomanPS-BoldItalic", "TimesNewRomanPS-BoldItalicMT" },
                new string[] { "Times-Italic", "Times,Italic", "TimesNewRoman,Italic", "TimesNewRoman-Italic", "TimesNewRomanPS-Italic", "TimesNewRomanPS-ItalicMT" },
                new string[] { "Symbol", "SymbolMT" },
                new string[] { "ZapfDingbats" }
            };
        }

        private static void ReadFont(BinaryReader reader, out ushort[] widths, out byte[][] outlines)
        {
            // One count is used for both arrays, so widths[i] and outlines[i] describe the same
            // glyph index.
            int count = ReadCount(reader);
            widths = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                widths[i] = (ushort)ReadCount(reader);
            }
            outlines = new byte[count][];
            for (int i = 0; i < count; i++)
            {
                // Each outline starts with its own 16-bit length. A length of 0 gives an empty
                // array, which FreeReference treats as having no path.
                outlines[i] = reader.ReadBytes(ReadCount(reader));
            }
        }

        private static int ReadCount(BinaryReader reader)
        {
            // C# evaluates the left operand first, so the first byte read is the high one: bytes
            // 0x01 and 0x2C give 256 + 44 = 300. The result lies between 0 and 65535, so the
            // ushort cast in ReadFont loses nothing.
            return (reader.ReadByte() << 8) | reader.ReadByte();
        }
    }
}
