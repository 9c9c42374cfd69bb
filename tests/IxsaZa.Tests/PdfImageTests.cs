/*
 * Builds small PDF pages in memory from raw COS objects and content-stream strings, renders them,
 * and checks sampled pixels against the colours the drawing should produce. MakePage, Image,
 * Resources and LinearFunction assemble the dictionaries. RenderPng turns a page into a decoded
 * PNG bitmap, while other tests read TIFF streams, a tile buffer or a rendering surface's raw
 * Bitmap bytes. At 72 dpi one pixel is one point, and bitmap rows run top-down, so page y maps to
 * row (page height − y); the pixel coordinates below rely on that. No state is shared between
 * tests, since each builds its own page.
 */
using System;
using System.IO;
using System.Text;
using BitMiracle.LibTiff.Classic;
using Mivoza.Pdf;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Imaging;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using SkiaSharp;
using Xunit;

namespace IxsaZa.Tests
{
    /// <summary>
    /// Images, an embedded CFF font, annotations, multi-page TIFF output, tiles and dithering, on
    /// pages built in memory and rendered through the renderer's public API.
    /// </summary>
    public class PdfImageTests
    {
        /// <summary>
        /// Encodes the operator text as ASCII bytes and wraps them in a stream, so it can serve as
        /// page contents or as a form XObject body.
        /// </summary>
        private static PdfCosStream Content(string content)
        {
            return new PdfCosStream(Encoding.ASCII.GetBytes(content));
        }

        /// <summary>
        /// The page is 200 x 100 points by default, with the MediaBox starting at the origin. A
        /// null resources dictionary leaves /Resources out of the page, which the tests with no
        /// XObjects, fonts or shadings rely on.
        /// </summary>
        private static PdfPage MakePage(string content, PdfCosDictionary resources, double width = 200, double height = 100)
        {
            PdfCosDictionaryContainer dictionary = new PdfCosDictionaryContainer();
            dictionary[PdfNames.MediaBox] = new PdfCosArray(0, 0, width, height);
            if (resources != null)
            {
                dictionary[PdfNames.Resources] = resources;
            }
            dictionary[PdfNames.Contents] = Content(content);
            return new PdfPage(dictionary);
        }

        /// <summary>
        /// Builds an image XObject over raw sample bytes. A null colour space turns it into a
        /// stencil mask: only /ImageMask true is written, and bitsPerComponent is ignored.
        /// </summary>
        private static PdfCosStream Image(byte[] data, int width, int height, string colorSpace, int bitsPerComponent)
        {
            PdfCosStream image = new PdfCosStream(data);
            image[PdfNames.Type] = new PdfCosName("/XObject");
            image[PdfNames.Subtype] = new PdfCosName("/Image");
            image[PdfNames.Width] = new PdfCosNumber(width);
            image[PdfNames.Height] = new PdfCosNumber(height);
            if (colorSpace == null)
            {
                image[PdfNames.ImageMask] = new PdfCosBoolean(true);
            }
            else
            {
                image[PdfNames.ColorSpace] = new PdfCosName(colorSpace);
                image[PdfNames.BitsPerComponent] = new PdfCosNumber(bitsPerComponent);
            }
            return image;
        }

        /// <summary>
        /// The arguments alternate between a name and its object. An odd count throws
        /// IndexOutOfRangeException at i + 1, and a wrong type throws InvalidCastException. The
        /// entries are wrapped under one category key, for example { /XObject { /Im1 image } }.
        /// </summary>
        private static PdfCosDictionary Resources(string category, params object[] namesAndObjects)
        {
            PdfCosDictionary entries = new PdfCosDictionary();
            for (int i = 0; i < namesAndObjects.Length; i += 2)
            {
                entries[(string)namesAndObjects[i]] = (PdfCosObject)namesAndObjects[i + 1];
            }
            PdfCosDictionary resources = new PdfCosDictionary();
            resources[category] = entries;
            return resources;
        }

        /// <summary>A type 2 function over 0..1 going linearly from c0 to c1.</summary>
        private static PdfCosDictionary LinearFunction(PdfCosArray c0, PdfCosArray c1)
        {
            // With /N 1 the output is C0 + t(C1 − C0), so one-element arrays give a one-output
            // function. FunctionShadingTakesOneFunctionPerComponent relies on this.
            PdfCosDictionary function = new PdfCosDictionary();
            function["/FunctionType"] = new PdfCosNumber(2);
            function[PdfNames.Domain] = new PdfCosArray(0, 1);
            function["/C0"] = c0;
            function["/C1"] = c1;
            function["/N"] = new PdfCosNumber(1);
            return function;
        }

        /// <summary>
        /// At the default 72 dpi a 200 x 100 page gives a 200 x 100 bitmap. The stream is rewound
        /// before decoding because the renderer leaves its position at the end.
        /// </summary>
        private static SKBitmap RenderPng(PdfPage page, double dpi = 72)
        {
            MemoryStream png = new MemoryStream();
            new PdfPageRenderer(page).ConvertPageToImage(dpi, png, PdfPageImageFormat.Png);
            png.Position = 0;
            return SKBitmap.Decode(png);
        }

        private static bool Near(SKColor c, byte r, byte g, byte b)
        {
            // The per-channel difference must be strictly below 24, which absorbs antialiasing at
            // edges, JPEG loss and rounding such as 127.5 to 128.
            return Math.Abs(c.Red - r) < 24 && Math.Abs(c.Green - g) < 24 && Math.Abs(c.Blue - b) < 24;
        }

        /// <summary>
        /// Walks up from the test binary's directory through each parent in turn. At each level it
        /// tries the source-tree layout and then a Data folder directly under that level. If no
        /// level matches up to the root, it throws FileNotFoundException naming the file.
        /// </summary>
        private static string DataFile(string name)
        {
            // The test data sits beside this file in the source tree.
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, "tests", "IxsaZa.Tests", "Data", name);
                if (File.Exists(path))
                {
                    return path;
                }
                path = Path.Combine(dir.FullName, "Data", name);
                if (File.Exists(path))
                {
                    return path;
                }
            }
            throw new FileNotFoundException(name);
        }

        [Fact]
        public void TwoBitGrayImageKeepsEachSampleInItsPixel()
        {
            // One row of four 2-bit samples 0, 1, 2, 3 (0x1B), drawn 40 points wide.
            PdfPage page = MakePage("q 40 0 0 10 0 0 cm /Im1 Do Q", Resources("/XObject", "/Im1", Image(new byte[] { 0x1B }, 4, 1, "/DeviceGray", 2)), 40, 10);
            using (SKBitmap bitmap = RenderPng(page))
            {
                Assert.True(Near(bitmap.GetPixel(5, 5), 0, 0, 0));
                Assert.True(Near(bitmap.GetPixel(15, 5), 85, 85, 85));
                Assert.True(Near(bitmap.GetPixel(25, 5), 170, 170, 170));
                Assert.True(Near(bitmap.GetPixel(35, 5), 255, 255, 255));
            }
        }

        [Fact]
        public void ColourKeyMaskLeavesKeyedPixelsTransparent()
        {
            // Two RGB pixels, red and green; the /Mask ranges key out pure green.
            PdfCosStream image = Image(new byte[] { 255, 0, 0, 0, 255, 0 }, 2, 1, "/DeviceRGB", 8);
            // The colour-key ranges come in per-component min/max pairs: R 0..0, G 255..255, B
            // 0..0. Only the green pixel matches, so the blue rectangle filled first shows through
            // at x 30, while the red pixel stays at x 10.
            image[PdfNames.Mask] = new PdfCosArray(0, 0, 255, 255, 0, 0);
            PdfPage page = MakePage("0 0 1 rg 0 0 40 10 re f q 40 0 0 10 0 0 cm /Im1 Do Q", Resources("/XObject", "/Im1", image), 40, 10);
            using (SKBitmap bitmap = RenderPng(page))
            {
                Assert.True(Near(bitmap.GetPixel(10, 5), 255, 0, 0));
                Assert.True(Near(bitmap.GetPixel(30, 5), 0, 0, 255));
            }
        }

        [Fact]
        public void IndexedColourKeyMasksEveryIndexInItsRange()
        {
            // Indexes 0, 1, 2, 3 of a black, white, green, blue palette over a red page; /Mask [0 1]
            // keys out the first two.
            PdfCosStream image = Image(new byte[] { 0, 1, 2, 3 }, 4, 1, "/DeviceRGB", 8);
            // The /Indexed array is base space, highest index 3, and a lookup string of 4 × 3 RGB
            // bytes.
            image[PdfNames.ColorSpace] = new PdfCosArray(new PdfCosName("/Indexed"), new PdfCosName("/DeviceRGB"), new PdfCosNumber(3),
                new PdfCosString(new byte[] { 0, 0, 0, 255, 255, 255, 0, 255, 0, 0, 0, 255 }));
            // For an indexed image the key range applies to the index rather than the palette
            // colour. Indexes 0 and 1 are removed, and the red page shows at x 5 and x 15.
            image[PdfNames.Mask] = new PdfCosArray(0, 1);
            PdfPage page = MakePage("1 0 0 rg 0 0 40 10 re f q 40 0 0 10 0 0 cm /Im1 Do Q", Resources("/XObject", "/Im1", image), 40, 10);
            using (SKBitmap bitmap = RenderPng(page))
            {
                Assert.True(Near(bitmap.GetPixel(5, 5), 255, 0, 0));
                Assert.True(Near(bitmap.GetPixel(15, 5), 255, 0, 0));
                Assert.True(Near(bitmap.GetPixel(25, 5), 0, 255, 0));
                Assert.True(Near(bitmap.GetPixel(35, 5), 0, 0, 255));
            }
        }

        [Fact]
        public void RgbJpegAndStencilImagesAreDrawn()
        {
            // A 16 x 16 JPEG: blue left half, yellow right half.
            byte[] jpeg;
            // The 16 x 16 bitmap is drawn pixel by pixel and encoded at quality 95. The page then
            // decodes it through the /DCTDecode filter.
            using (SKBitmap bitmap = new SKBitmap(16, 16, SKColorType.Rgba8888, SKAlphaType.Opaque))
            {
                for (int y = 0; y < 16; y++)
                {
                    for (int x = 0; x < 16; x++)
                    {
                        bitmap.SetPixel(x, y, x < 8 ? new SKColor(0, 0, 255) : new SKColor(255, 255, 0));
                    }
                }
                using (SKImage image = SKImage.FromBitmap(bitmap))
                using (SKData data = image.Encode(SKEncodedImageFormat.Jpeg, 95))
                {
                    jpeg = data.ToArray();
                }
            }
            PdfCosStream dct = Image(jpeg, 16, 16, "/DeviceRGB", 8);
            dct[PdfNames.Filter] = new PdfCosName("/DCTDecode");
            // 2 x 1 RGB: red, green. Stencil 2 x 2 (0 paints): top-left and bottom-right painted.
            PdfCosStream rgb = Image(new byte[] { 255, 0, 0, 0, 255, 0 }, 2, 1, "/DeviceRGB", 8);
            // Each stencil row is padded to a whole byte. 0x40 (0100 0000) paints the top-left
            // sample, and 0x80 (1000 0000) paints the bottom-right one, because the first row is
            // the image's top.
            PdfCosStream stencil = Image(new byte[] { 0x40, 0x80 }, 2, 2, null, 1);

            // Three 80 x 80 placements at x 10, 110 and 210 on a 300 x 100 page cover page y
            // 10..90, which is also rows 10..90. The stencil paints with the current blue fill
            // colour.
            SKBitmap page = RenderPng(MakePage(
                "q 80 0 0 80 10 10 cm /Rgb Do Q q 80 0 0 80 110 10 cm /Jpg Do Q q 0 0 1 rg 80 0 0 80 210 10 cm /Mask Do Q",
                Resources("/XObject", "/Rgb", rgb, "/Jpg", dct, "/Mask", stencil), 300, 100));

            // The RGB image's two samples each span 40 pixels: red from 10 to 50 and green from 50
            // to 90, sampled at 30 and 70.
            Assert.True(Near(page.GetPixel(30, 50), 255, 0, 0) && Near(page.GetPixel(70, 50), 0, 255, 0));
            Assert.True(Near(page.GetPixel(130, 50), 0, 0, 255) && Near(page.GetPixel(170, 50), 255, 255, 0));
            // Stencil quadrants are 40 pixels each. (230, 30) is top-left and (270, 70) is
            // bottom-right, so both are painted blue. The other two diagonal quadrants stay white.
            Assert.True(Near(page.GetPixel(230, 30), 0, 0, 255) && Near(page.GetPixel(270, 70), 0, 0, 255));
            Assert.True(Near(page.GetPixel(270, 30), 255, 255, 255) && Near(page.GetPixel(230, 70), 255, 255, 255));
        }

        [Fact]
        public void EmbeddedCffFontDrawsItsGlyphs()
        {
            // TinyCff.cff (made by Data/make-tiny-cff.py): A is a 500-unit square, B a triangle.
            PdfCosStream program = new PdfCosStream(File.ReadAllBytes(DataFile("TinyCff.cff")));
            // /Type1C marks a bare CFF program under /FontFile3.
            program[PdfNames.Subtype] = new PdfCosName("/Type1C");
            PdfCosDictionary descriptor = new PdfCosDictionary();
            descriptor[PdfNames.Type] = new PdfCosName("/FontDescriptor");
            descriptor[PdfNames.FontName] = new PdfCosName("/TinyCff");
            descriptor[PdfNames.Flags] = new PdfCosNumber(32);
            descriptor[PdfNames.FontBBox] = new PdfCosArray(0, 0, 700, 700);
            descriptor[PdfNames.FontFile3] = program;
            PdfCosDictionary font = new PdfCosDictionary();
            font[PdfNames.Type] = new PdfCosName("/Font");
            font[PdfNames.Subtype] = new PdfCosName("/Type1");
            font[PdfNames.BaseFont] = new PdfCosName("/TinyCff");
            // Codes 65..69 are A..E, with five widths of 700 units each. At size 100 each glyph
            // advances 70 points, so the glyphs start at x 10, 80, 150, 220 and 290.
            font[PdfNames.FirstChar] = new PdfCosNumber(65);
            font[PdfNames.LastChar] = new PdfCosNumber(69);
            font[PdfNames.Widths] = new PdfCosArray(700, 700, 700, 700, 700);
            font[PdfNames.FontDescriptor] = descriptor;

            // A 400-point-wide page fits all five glyphs. The text starts at (10, 10), and glyph
            // units are scaled by 100/1000.
            SKBitmap page = RenderPng(MakePage("BT /F1 100 Tf 10 10 Td (ABCDE) Tj ET", Resources("/Font", "/F1", font), 400));

            // Square: x 20..70, y 10..60 in page space (image rows 40..90).
            Assert.True(Near(page.GetPixel(22, 42), 0, 0, 0) && Near(page.GetPixel(68, 88), 0, 0, 0) && Near(page.GetPixel(45, 65), 0, 0, 0));
            Assert.True(Near(page.GetPixel(18, 65), 255, 255, 255) && Near(page.GetPixel(72, 65), 255, 255, 255) && Near(page.GetPixel(45, 38), 255, 255, 255));
            // Triangle: base x 90..140 at y 10, apex (115, 60).
            Assert.True(Near(page.GetPixel(115, 85), 0, 0, 0) && Near(page.GetPixel(115, 45), 0, 0, 0));
            Assert.True(Near(page.GetPixel(95, 45), 255, 255, 255) && Near(page.GetPixel(135, 45), 255, 255, 255));
            // C, D, E (hflex, flex1, hflex1): the bump's second curve comes back down to y 40 at
            // x 20 of the glyph, so the glyph is filled at y 20 and empty at (21.5, 47).
            for (int x = 150; x < 360; x += 70)
            {
                Assert.True(Near(page.GetPixel(x + 35, 70), 0, 0, 0) && Near(page.GetPixel(x + 11, 43), 255, 255, 255), "glyph at " + x);
            }
        }

        [Fact]
        public void AnnotationAppearancesAreDrawn()
        {
            // A square annotation whose /AP /N fills its 10 x 10 box green, stretched over /Rect.
            PdfCosStream green = Content("0 1 0 rg 0 0 10 10 re f");
            // Each appearance stream is a form with a 10 x 10 BBox. Fitting that box to a 40 x 40
            // /Rect scales it by 4.
            green[PdfNames.Subtype] = new PdfCosName("/Form");
            green[PdfNames.BBox] = new PdfCosArray(0, 0, 10, 10);
            PdfCosDictionary appearance = new PdfCosDictionary();
            appearance["/N"] = green;
            PdfCosDictionary square = new PdfCosDictionary();
            square[PdfNames.Subtype] = new PdfCosName("/Square");
            square[PdfNames.Rect] = new PdfCosArray(20, 20, 60, 60);
            square["/AP"] = appearance;
            // A checked check box: the /Yes appearance (red) is drawn, not /Off (blue).
            PdfCosStream on = Content("1 0 0 rg 0 0 10 10 re f");
            on[PdfNames.Subtype] = new PdfCosName("/Form");
            on[PdfNames.BBox] = new PdfCosArray(0, 0, 10, 10);
            PdfCosStream off = Content("0 0 1 rg 0 0 10 10 re f");
            off[PdfNames.Subtype] = new PdfCosName("/Form");
            off[PdfNames.BBox] = new PdfCosArray(0, 0, 10, 10);
            PdfCosDictionary states = new PdfCosDictionary();
            states["/Yes"] = on;
            states["/Off"] = off;
            PdfCosDictionary checkAppearance = new PdfCosDictionary();
            checkAppearance["/N"] = states;
            PdfCosDictionary checkBox = new PdfCosDictionary();
            checkBox[PdfNames.Subtype] = new PdfCosName("/Widget");
            checkBox["/FT"] = new PdfCosName("/Btn");
            checkBox["/F"] = new PdfCosNumber(4);
            // /N holds a dictionary of states here, not a single stream, so /AS selects which one
            // is drawn.
            checkBox["/AS"] = new PdfCosName("/Yes");
            checkBox[PdfNames.Rect] = new PdfCosArray(100, 20, 140, 60);
            checkBox["/AP"] = checkAppearance;
            // The page has empty contents and no resources, so anything painted comes from the
            // /Annots attached to its COS dictionary afterwards.
            PdfPage page = MakePage("", null);
            page.CosDictionary["/Annots"] = new PdfCosArray(square, checkBox);

            SKBitmap image = RenderPng(page);

            // Row 60 is page y 40, inside both rects. x 40 lies in the square annotation and x 120
            // in the check box. x 15 and 80 lie outside both, so they remain white.
            Assert.True(Near(image.GetPixel(40, 60), 0, 255, 0));
            Assert.True(Near(image.GetPixel(120, 60), 255, 0, 0));
            Assert.True(Near(image.GetPixel(15, 60), 255, 255, 255) && Near(image.GetPixel(80, 60), 255, 255, 255));
        }

        [Fact]
        public void DocumentBecomesMultipageTiff()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            foreach (string color in new[] { "1 0 0", "0 1 0", "0 0 1" })
            {
                // Each page is 72 x 36 points, with only its left 36 x 36 square filled, in red,
                // green or blue.
                document.Pages.Add(MakePage(color + " rg 0 0 36 36 re f", null, 72, 36));
            }
            MemoryStream tiff = new MemoryStream();

            new PdfDocumentRenderer(document).ConvertToMultipageImage(new PdfRendererSettings(72, 72), tiff);

            tiff.Position = 0;
            using (Tiff reader = Tiff.ClientOpen("pages", "r", tiff, new TiffStream()))
            {
                Assert.Equal(3, reader.NumberOfDirectories());
                // ReadRGBAImage packs each pixel as ABGR, so opaque red is 0xFF0000FF and opaque
                // blue is 0xFFFF0000. White packs to 0xFFFFFFFF, which is -1.
                int[] expected = { unchecked((int)0xFF0000FF), unchecked((int)0xFF00FF00), unchecked((int)0xFFFF0000) };
                for (short frame = 0; frame < 3; frame++)
                {
                    // Each TIFF directory holds one page, in the document's page order.
                    reader.SetDirectory(frame);
                    Assert.Equal(72, reader.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
                    Assert.Equal(36, reader.GetField(TiffTag.IMAGELENGTH)[0].ToInt());
                    int[] abgr = new int[72 * 36];
                    reader.ReadRGBAImageOriented(72, 36, abgr, Orientation.TOPLEFT);
                    // Index 18 × 72 + 18 is row 18, column 18, inside the filled square. Column 54
                    // lies in the unfilled right half.
                    Assert.Equal(expected[frame], abgr[18 * 72 + 18]);
                    Assert.Equal(-1, abgr[18 * 72 + 54]);
                }
            }
        }

        [Fact]
        public void BlackAndWhiteSurfaceGivesCcittTiff()
        {
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add(MakePage("0 g 0 0 36 36 re f", null, 72, 36));
            MemoryStream tiff = new MemoryStream();

            // A black-and-white surface makes the TIFF writer emit 1-bit CCITT Group 4 data rather
            // than colour.
            new PdfDocumentRenderer(document).ConvertToMultipageImage(new PdfRendererSettings(72, 72, new PdfBlackWhiteByteRenderingSurface()), tiff);

            tiff.Position = 0;
            using (Tiff reader = Tiff.ClientOpen("bw", "r", tiff, new TiffStream()))
            {
                Assert.Equal((int)Compression.CCITTFAX4, reader.GetField(TiffTag.COMPRESSION)[0].ToInt());
                Assert.Equal(1, reader.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt());
                int[] abgr = new int[72 * 36];
                reader.ReadRGBAImageOriented(72, 36, abgr, Orientation.TOPLEFT);
                Assert.Equal(unchecked((int)0xFF000000), abgr[18 * 72 + 18]);
                Assert.Equal(-1, abgr[18 * 72 + 54]);
            }
        }

        [Fact]
        public void TileRendererDrawsOneTile()
        {
            PdfPage page = MakePage("1 0 0 rg 0 0 100 100 re f 0 0 1 rg 100 0 100 100 re f", null);
            PdfRenderList list = new PdfPageRenderer(page).ConvertPageToRenderList();
            int[] tile = new int[50 * 50];

            // The tile at x 120..170, y 25..75 of the 200 x 100 page image lies in the blue half.
            new PdfTileRenderer().RenderTile(1, tile, new BoundingBox(0, 0, 200, 100), page.MediaBox, page.MediaBox, 120, 25, 50, 50, 1.0, list);

            // The centre pixel is checked first, and then every pixel of the buffer, so no part of
            // the red half may leak in.
            Assert.Equal(unchecked((int)0xFF0000FF), tile[25 * 50 + 25]);
            Assert.All(tile, pixel => Assert.Equal(unchecked((int)0xFF0000FF), pixel));
        }

        [Fact]
        public void DitheringFiltersHalftoneGray()
        {
            // The threshold filter is set to 100.
            PdfBinarizationFilter[] filters = { new PdfFloydSteinbergDitheringFilter(), new PdfSierraLiteDitheringFilter(), new PdfOrderedDitheringFilter(), new PdfThresholdFilter(100) };
            foreach (PdfBinarizationFilter filter in filters)
            {
                // Left half 50 % gray, right half white.
                PdfBlackWhiteByteRenderingSurface surface = new PdfBlackWhiteByteRenderingSurface(64, 32);
                surface.BinarizationFilter = filter;

                // The PNG stream is discarded. The test reads the surface's Bitmap, which the
                // render fills.
                new PdfPageRenderer(MakePage("0.5 g 0 0 32 32 re f", null, 64, 32)).ConvertPageToImage(new MemoryStream(), PdfPageImageFormat.Png, new PdfRendererSettings(72, 72, surface));

                int black = 0;
                int blackRight = 0;
                for (int y = 0; y < 32; y++)
                {
                    for (int x = 0; x < 64; x++)
                    {
                        // Bits go most significant first within each byte, and a clear bit is
                        // black. For example, x 10 is bit 0x20 of byte y × 8 + 1.
                        bool isBlack = (surface.Bitmap[y * 8 + x / 8] & (0x80 >> (x % 8))) == 0;
                        if (isBlack && x < 32)
                        {
                            black++;
                        }
                        if (isBlack && x >= 32)
                        {
                            blackRight++;
                        }
                    }
                }
                // The right half is blank page, so no filter may put black dots there.
                Assert.Equal(0, blackRight);
                if (filter is PdfThresholdFilter)
                {
                    // Gray 128 is above the threshold: all white.
                    Assert.Equal(0, black);
                }
                else
                {
                    // The left half has 32 × 32 = 1024 pixels. A 50 % gray must dither to between
                    // 409 and 614 black pixels, which is 40 % to 60 % in integer division.
                    Assert.InRange(black, 1024 * 40 / 100, 1024 * 60 / 100);
                }
            }
        }

        [Fact]
        public void GrayImageOnCmykSurfaceBecomesBlackInk()
        {
            // Gray samples 0 (black) and 255 (white) drawn into a CMYK (5-channel) surface.
            PdfPage page = MakePage("q 40 0 0 10 0 0 cm /Im1 Do Q", Resources("/XObject", "/Im1", Image(new byte[] { 0, 255 }, 2, 1, "/DeviceGray", 8)), 40, 10);
            // Five channels per pixel: C, M, Y, K and alpha, one byte each, in a 40 x 10 surface.
            NChannelRenderingSurface surface = new NChannelRenderingSurface(40, 10, 5);

            new PdfPageRenderer(page).ConvertPageToImage(new PdfRendererSettings(72, 72, surface));

            // C, M, Y, K, alpha: black gives full K, white gives none.
            Assert.Equal(255, surface.Bitmap[(5 * 40 + 10) * 5 + 3]);
            Assert.Equal(0, surface.Bitmap[(5 * 40 + 30) * 5 + 3]);
        }

        [Fact]
        public void GrayImageDrawnSmallerKeepsItsShadesOnAGraySurface()
        {
            // 8 x 8 gray samples, black left half, white right half, drawn 4 x 4 on a 50 % gray page.
            byte[] samples = new byte[64];
            for (int i = 0; i < 64; i++)
            {
                samples[i] = (byte)(i % 8 < 4 ? 0 : 255);
            }
            PdfPage page = MakePage("0.5 g 0 0 40 40 re f q 4 0 0 4 10 10 cm /Im1 Do Q", Resources("/XObject", "/Im1", Image(samples, 8, 8, "/DeviceGray", 8)), 40, 40);
            PdfPageRenderer renderer = new PdfPageRenderer(page);
            // The surface is sized for the page at 72 dpi, 40 x 40 with one byte per pixel, so a
            // pixel's index is row × 40 + column.
            PdfGrayscaleByteRenderingSurface surface = renderer.CreateRenderingSurface<PdfGrayscaleByteRenderingSurface>(72, 72);

            renderer.ConvertPageToImage(new PdfRendererSettings(72, 72, surface));

            // Image row 27 crosses the image (x 10..13).
            Assert.InRange(surface.Bitmap[27 * 40 + 10], 0, 40);
            Assert.InRange(surface.Bitmap[27 * 40 + 12], 215, 255);
        }

        [Fact]
        public void RotatedPageWithAClipBecomesTiff()
        {
            // Red left half, blue right half, a green triangle clipped below the diagonal.
            PdfPage page = MakePage("1 0 0 rg 0 0 36 36 re f 0 0 1 rg 36 0 36 36 re f q 0 0 m 72 0 l 72 36 l h W n 0 1 0 rg 0 0 72 36 re f Q", null, 72, 36);
            // Setting the rotation to 180 turns the page half way. A 180° turn keeps the output
            // size at 72 x 36.
            page.Rotation = 180;
            PdfFixedDocument document = new PdfFixedDocument();
            document.Pages.Add(page);
            MemoryStream tiff = new MemoryStream();

            new PdfDocumentRenderer(document).ConvertToMultipageImage(new PdfRendererSettings(72, 72), tiff);

            tiff.Position = 0;
            using (Tiff reader = Tiff.ClientOpen("rotated", "r", tiff, new TiffStream()))
            {
                int[] abgr = new int[72 * 36];
                reader.ReadRGBAImageOriented(72, 36, abgr, Orientation.TOPLEFT);
                // Turned half way, page (x, y) lands at image (72 - x, y).
                Assert.Equal(unchecked((int)0xFF0000FF), abgr[30 * 72 + 62]);
                // Page (60, 10) lies below the diagonal (y 30 at x 60), so the green clipped fill
                // covers it. Page (50, 33) in the next check lies above it, in the blue half.
                Assert.Equal(unchecked((int)0xFF00FF00), abgr[10 * 72 + 12]);
                Assert.Equal(unchecked((int)0xFFFF0000), abgr[33 * 72 + 22]);
            }
        }

        [Fact]
        public void FunctionShadingTakesOneFunctionPerComponent()
        {
            PdfCosDictionary shading = new PdfCosDictionary();
            shading[PdfNames.ShadingType] = new PdfCosNumber(1);
            shading[PdfNames.ColorSpace] = new PdfCosName("/DeviceRGB");
            // The matrix maps the functions' default 0..1 domain onto the full 200 x 100 page, so
            // x runs across the page as x / 200.
            shading[PdfNames.Matrix] = new PdfCosArray(200, 0, 0, 100, 0, 0);
            // Red 1, green 0, blue from 0 to 1 across the page.
            shading[PdfNames.Function] = new PdfCosArray(LinearFunction(new PdfCosArray(1), new PdfCosArray(1)),
                LinearFunction(new PdfCosArray(0), new PdfCosArray(0)), LinearFunction(new PdfCosArray(0), new PdfCosArray(1)));

            SKBitmap image = RenderPng(MakePage("/Sh1 sh", Resources("/Shading", "/Sh1", shading)));

            Assert.True(Near(image.GetPixel(5, 50), 255, 0, 0));
            // At x 100 the input is 0.5, so blue is 127.5 and compares as 128. At x 195 blue is
            // about 249, within the tolerance of 255.
            Assert.True(Near(image.GetPixel(100, 50), 255, 0, 128));
            Assert.True(Near(image.GetPixel(195, 50), 255, 0, 255));
        }

        [Fact]
        public void HalfTransparentShadingLetsThePageShowThrough()
        {
            PdfCosDictionary shading = new PdfCosDictionary();
            shading[PdfNames.ShadingType] = new PdfCosNumber(2);
            shading[PdfNames.ColorSpace] = new PdfCosName("/DeviceRGB");
            // The axial shading runs along x from 0 to 200 with a constant red function, so only
            // the alpha decides the result.
            shading[PdfNames.Coords] = new PdfCosArray(0, 0, 200, 0);
            shading[PdfNames.Function] = LinearFunction(new PdfCosArray(1, 0, 0), new PdfCosArray(1, 0, 0));
            PdfCosDictionary resources = Resources("/Shading", "/Sh1", shading);
            // The ExtGState /GS1 sets the fill alpha to one half.
            resources[PdfNames.ExtGState] = Resources("/GS1", "/ca", new PdfCosNumber(0.5));
            using (SKBitmap bitmap = RenderPng(MakePage("/GS1 gs /Sh1 sh", resources)))
            {
                // Half red over the white page blends to 255, 127.5, 127.5, which compares as 255,
                // 128, 128.
                Assert.True(Near(bitmap.GetPixel(100, 50), 255, 128, 128));
            }
        }
    }
}
