/*
 * Converts a rendered surface into another colour space one row at a time, with a new surface for
 * the result. Pixels are interleaved bytes with alpha last: gray is 2 bytes, RGB 4 and CMYK 5.
 * Conversions among DeviceGray, DeviceRgb and DeviceCmyk use direct per-pixel formulas. Any other
 * pair, and same-space requests, first expand to RGB through the source colour space's own
 * converter and then reach the target with the same RGB helpers. SortOutline and ConnectDirectory
 * apply the same rules to single colours and single pixels.
 */
using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard {
    internal class SurfaceColorConverter {
        /// <summary>
        /// The source type is checked first and the target type second. Any combination without a
        /// direct helper falls back to ConvertThroughRgb. That includes gray to gray, RGB to RGB,
        /// CMYK to CMYK and any source outside the three device spaces.
        /// </summary>
        internal static PdfRenderingSurface BatchBuildAddin(PdfRenderingSurface surface, int width,
            int height, PdfColorSpace targetColorSpace) {
            PdfRenderingSurface result = null;
            if (surface.ColorSpace.Type == PdfColorSpaceType.DeviceGray) {
                if (targetColorSpace.Type == PdfColorSpaceType.DeviceRgb) {
                    result = GrayToRgb(surface, width, height);
                }
                else if (targetColorSpace.Type == PdfColorSpaceType.DeviceCmyk) {
                    result = GrayToCmyk(surface, width, height);
                }
                else {
                    result = ConvertThroughRgb(surface, width, height, targetColorSpace);
                }
            }
            else if (surface.ColorSpace.Type == PdfColorSpaceType.DeviceRgb) {
                if (targetColorSpace.Type == PdfColorSpaceType.DeviceGray) {
                    result = RgbToGray(surface, width, height);
                }
                else if (targetColorSpace.Type == PdfColorSpaceType.DeviceCmyk) {
                    result = RgbToCmyk(surface, width, height);
                }
                else {
                    result = ConvertThroughRgb(surface, width, height, targetColorSpace);
                }
            }
            else if (surface.ColorSpace.Type == PdfColorSpaceType.DeviceCmyk) {
                if (targetColorSpace.Type == PdfColorSpaceType.DeviceGray) {
                    result = CmykToGray(surface, width, height);
                }
                else if (targetColorSpace.Type == PdfColorSpaceType.DeviceRgb) {
                    result = CmykToRgb(surface, width, height);
                }
                else {
                    result = ConvertThroughRgb(surface, width, height, targetColorSpace);
                }
            }
            else {
                result = ConvertThroughRgb(surface, width, height, targetColorSpace);
            }
            return result;
        }

        /// <summary>
        /// Pass one writes an RGB surface, using the source colour space to turn each pixel's
        /// components into RGB. Pass two converts that surface to gray or CMYK when the target asks
        /// for it. Any other target gets the RGB surface itself.
        /// </summary>
        private static PdfRenderingSurface ConvertThroughRgb(PdfRenderingSurface surface, int width, int height,
            PdfColorSpace targetColorSpace) {
            PdfArgbIntRenderingSurface rgbSurface = new PdfArgbIntRenderingSurface(width, height);
            PdfRenderingSurface result = rgbSurface;
            var rgbRow = new byte[width * 4];
            var components = new double[surface.ColorSpace.ColorComponentCount];
            // Each source pixel holds the colour components followed by one alpha byte, hence the
            // extra byte. The alpha is copied unchanged into byte 3 of each RGB pixel.
            int pixelSize = surface.ColorSpace.ColorComponentCount + 1;
            var sourceRow = new byte[pixelSize * width];
            surface.ColorSpace.Init();
            for (int y = 0; y < height; y++) {
                surface.GetSpan(0, y, width, sourceRow, 0);
                for (int x = 0; x < width; x++) {
                    ReadComponents(surface.ColorSpace, sourceRow, pixelSize * x, surface.ColorSpace.ColorComponentCount,
                        components, 0);
                    surface.ColorSpace.ConvertToRgb(components, 0, rgbRow, 4 * x);
                    rgbRow[4 * x + 3] = sourceRow[pixelSize * x + pixelSize - 1];
                }
                rgbSurface.SetSpan(0, y, width, rgbRow, 0);
            }
            // The second pass reuses the direct helpers. For example, an Indexed source with a
            // gray target goes Indexed to RGB to gray.
            if (targetColorSpace.Type == PdfColorSpaceType.DeviceGray) {
                result = RgbToGray(rgbSurface, width, height);
            }
            else if (targetColorSpace.Type == PdfColorSpaceType.DeviceCmyk) {
                result = RgbToCmyk(rgbSurface, width, height);
            }
            return result;
        }

        /// <summary>
        /// Lab sources are rejected with NotSupportedException. Indexed components stay raw palette
        /// indices, so byte 7 becomes 7.0. Every other space is scaled into 0 to 1, so byte 128
        /// becomes about 0.502.
        /// </summary>
        private static void ReadComponents(PdfColorSpace colorSpace, byte[] source, int sourceOffset,
            int componentCount, double[] destination, int destinationOffset) {
            if (colorSpace.Type == PdfColorSpaceType.Lab) {
                throw new NotSupportedException();
            }
            if (colorSpace.Type == PdfColorSpaceType.Indexed) {
                for (int i = 0; i < componentCount; i++) {
                    destination[destinationOffset + i] = source[sourceOffset + i];
                }
            }
            else {
                for (int i = 0; i < componentCount; i++) {
                    destination[destinationOffset + i] = source[sourceOffset + i] / 255d;
                }
            }
        }

        internal static PdfRenderingSurface GrayToRgb(PdfRenderingSurface surface, int width, int height) {
            PdfArgbIntRenderingSurface result = new PdfArgbIntRenderingSurface(width, height);
            var sourceRow = new byte[width * 2];
            var targetRow = new byte[width * 4];
            for (int y = 0; y < height; y++) {
                surface.GetSpan(0, y, width, sourceRow, 0);
                for (int x = 0; x < width; x++) {
                    // The gray value is written to all three colour channels, and the gray pixel's
                    // second byte becomes the alpha.
                    targetRow[4 * x] = targetRow[4 * x + 1] = targetRow[4 * x + 2] = sourceRow[2 * x];
                    targetRow[4 * x + 3] = sourceRow[2 * x + 1];
                }
                result.SetSpan(0, y, width, targetRow, 0);
            }
            return result;
        }

        internal static PdfRenderingSurface GrayToCmyk(PdfRenderingSurface surface, int width, int height) {
            NChannelRenderingSurface result = new NChannelRenderingSurface(width, height, 5);
            var sourceRow = new byte[width * 2];
            var targetRow = new byte[width * 5];
            for (int y = 0; y < height; y++) {
                surface.GetSpan(0, y, width, sourceRow, 0);
                for (int x = 0; x < width; x++) {
                    targetRow[5 * x] = targetRow[5 * x + 1] = targetRow[5 * x + 2] = 0;
                    // The gray byte is inverted into black, so white gives no ink and black gives
                    // full ink.
                    targetRow[5 * x + 3] = (byte) (255 - sourceRow[2 * x]);
                    targetRow[5 * x + 4] = sourceRow[2 * x + 1];
                }
                result.SetSpan(0, y, width, targetRow, 0);
            }
            return result;
        }

        internal static PdfRenderingSurface RgbToGray(PdfRenderingSurface surface, int width, int height) {
            PdfGrayscaleByteRenderingSurface result = new PdfGrayscaleByteRenderingSurface(width, height);
            var sourceRow = new byte[width * 4];
            var targetRow = new byte[width * 2];
            for (int y = 0; y < height; y++) {
                surface.GetSpan(0, y, width, sourceRow, 0);
                for (int x = 0; x < width; x++) {
                    // Gray comes from the weighted sum in ConnectDirectory. Alpha moves from byte
                    // 3 of the RGB pixel to byte 1 of the gray pixel.
                    targetRow[2 * x] = ConnectDirectory(sourceRow, 4 * x);
                    targetRow[2 * x + 1] = sourceRow[4 * x + 3];
                }
                result.SetSpan(0, y, width, targetRow, 0);
            }
            return result;
        }

        internal static PdfRenderingSurface RgbToCmyk(PdfRenderingSurface surface, int width, int height) {
            NChannelRenderingSurface result = new NChannelRenderingSurface(width, height, 5);
            var sourceRow = new byte[width * 4];
            var targetRow = new byte[width * 5];
            int cyan, magenta, yellow, black;
            for (int y = 0; y < height; y++) {
                surface.GetSpan(0, y, width, sourceRow, 0);
                for (int x = 0; x < width; x++) {
                    // Each channel is inverted, and the shared minimum moves into black. For
                    // example, RGB (64,64,64) gives c=m=y=191, so black is 191 and cyan, magenta
                    // and yellow are 0. RGB (255,128,0) gives c=0, m=127, y=255, so black is 0 and
                    // the channels stay as they are.
                    cyan = 255 - sourceRow[4 * x];
                    magenta = 255 - sourceRow[4 * x + 1];
                    yellow = 255 - sourceRow[4 * x + 2];
                    black = Math.Min(cyan, Math.Min(magenta, yellow));
                    targetRow[5 * x] = (byte) (cyan - black);
                    targetRow[5 * x + 1] = (byte) (magenta - black);
                    targetRow[5 * x + 2] = (byte) (yellow - black);
                    targetRow[5 * x + 3] = (byte) black;
                    targetRow[5 * x + 4] = sourceRow[4 * x + 3];
                }
                result.SetSpan(0, y, width, targetRow, 0);
            }
            return result;
        }

        internal static PdfRenderingSurface CmykToGray(PdfRenderingSurface surface, int width, int height) {
            PdfGrayscaleByteRenderingSurface result = new PdfGrayscaleByteRenderingSurface(width, height);
            var sourceRow= new byte[width * 5];
            var targetRow= new byte[width * 2];
            int cyan, magenta, yellow;
            for (int y = 0; y < height; y++) {
                surface.GetSpan(0, y, width, sourceRow, 0);
                for (int x = 0; x < width; x++) {
                    // The three ink bytes are weighted 77, 150 and 28, the same weights
                    // ConnectDirectory uses, and added to the black byte. The total is capped at
                    // 255 and inverted, so any total of 255 or more gives gray 0.
                    cyan = BlendModeArithmetic.ExitForm(sourceRow[5 * x], 77);
                    magenta = BlendModeArithmetic.ExitForm(sourceRow[5 * x + 1], 150);
                    yellow = BlendModeArithmetic.ExitForm(sourceRow[5 * x + 2], 28);
                    targetRow[2 * x] = (byte) (255 - Math.Min(cyan + magenta + yellow + sourceRow[5 * x + 3], 255));
                    targetRow[2 * x + 1] = sourceRow[5 * x + 4];
                }
                result.SetSpan(0, y, width, targetRow, 0);
            }
            return result;
        }

        internal static PdfRenderingSurface CmykToRgb(PdfRenderingSurface surface, int width, int height) {
            PdfArgbIntRenderingSurface result = new PdfArgbIntRenderingSurface(width, height);
            var sourceRow = new byte[width * 5];
            var components = new double[width * 5];
            var targetRow = new byte[width * 4];
            double red = 0, green = 0, blue = 0;
            for (int y = 0; y < height; y++) {
                surface.GetSpan(0, y, width, sourceRow, 0);
                // The whole row, alpha bytes included, is scaled to 0 to 1 once. ConvertCmykToRgb
                // then reads each pixel from offset 5*x.
                for (int i = 0; i < components.Length; i++) {
                    components[i] = sourceRow[i] / 255d;
                }
                for (int x = 0; x < width; x++) {
                    PdfColorUtility.ConvertCmykToRgb(components, 5 * x, ref red, ref green, ref blue);
                    // Adding 0.5 before the byte cast rounds to the nearest value instead of
                    // truncating. For example, 0.5 becomes 127.5 + 0.5 = 128.
                    targetRow[4 * x] = (byte) (red * 255 + 0.5);
                    targetRow[4 * x + 1] = (byte) (green * 255 + 0.5);
                    targetRow[4 * x + 2] = (byte) (blue * 255 + 0.5);
                    targetRow[4 * x + 3] = sourceRow[5 * x + 4];
                }
                result.SetSpan(0, y, width, targetRow, 0);
            }
            return result;
        }

        /// <summary>
        /// Converts one colour given as 0-to-1 doubles rather than a surface. RGB to RGB copies
        /// three values. Other sources pass through the colour space's byte RGB conversion and are
        /// scaled back by 1/255. Gray targets also use ConnectDirectory. Every other target throws
        /// NotSupportedException.
        /// </summary>
        internal static void SortOutline(PdfColorSpace sourceColorSpace, double[] source, int sourceOffset,
            PdfColorSpace targetColorSpace, double[] destination, int destinationOffset) {
            if (targetColorSpace.Type == PdfColorSpaceType.DeviceRgb) {
                if (sourceColorSpace.Type == PdfColorSpaceType.DeviceRgb) {
                    Array.Copy(source, sourceOffset, destination, destinationOffset, 3);
                }
                else {
                    var rgb = new byte[3];
                    sourceColorSpace.ConvertToRgb(source, sourceOffset, rgb,0);
                    destination[destinationOffset] = rgb[0] / 255d;
                    destination[destinationOffset + 1] = rgb[1] / 255d;
                    destination[destinationOffset + 2] = rgb[2] / 255d;
                }
            }
            else if (targetColorSpace.Type == PdfColorSpaceType.DeviceGray) {
                var rgb = new byte[3];
                sourceColorSpace.ConvertToRgb(source, sourceOffset, rgb,0);
                byte gray = ConnectDirectory(rgb, 0);
                destination[destinationOffset] = gray / 255d;
            }
            else {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The weights 77, 150 and 28 add up to 255. Adding 1 to each channel and shifting right by
        /// 8 divides by 256, which keeps the endpoints exact. White gives 256*255 &gt;&gt; 8 = 255,
        /// black gives 255 &gt;&gt; 8 = 0, and pure red (255,0,0) gives 19890 &gt;&gt; 8 = 77.
        /// </summary>
        internal static byte ConnectDirectory(byte[] rgb, int offset) {
            return (byte)
                (((rgb[offset] + 1) * 77 + 
                  (rgb[offset + 1] + 1) * 150 + 
                  (rgb[offset + 2] + 1) * 28) >> 8);
        }
    }
}
