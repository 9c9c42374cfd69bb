/*
 * Renders one PDF page to pixels, either straight from the page content or from a render list
 * built earlier, and can write the result to a stream as PNG, TIFF or raw surface data. Each image
 * path first calls ExitForm, which maps the crop box (or the media box when there is no crop box)
 * through a dpi scale and the page rotation to a pixel box. That box sizes the rendering surface
 * and is also the size returned. A PageRenderListBuilder kept in a field turns the page content
 * into render nodes, and StopPageToRenderListConversion reaches it through that field and a
 * volatile flag. The graphic renderer, when one is set, is handed to each tile renderer and
 * supplies the capability map given to the builder.
 */
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Graphics;
    using Rendering.Core;
    using Rendering.RenderingSurfaces;

    public class PdfPageRenderer
    {
        private readonly PdfPage page;

        /// <summary>
        /// Rebuilt by every ExitForm call, so it holds the page-to-pixel matrix of the most recent
        /// size computation.
        /// </summary>
        private PdfMatrix pageTransform;

        /// <summary>
        /// Replaced on each page render or render-list conversion and kept here so that a stop
        /// request can reach the builder in use.
        /// </summary>
        private PageRenderListBuilder renderListBuilder;

        /// <summary>
        /// Volatile, so a stop set on another thread is seen by the thread doing the conversion.
        /// This class only ever sets it to true, so after one stop every later
        /// ConvertPageToRenderList call on this renderer returns null.
        /// </summary>
        private volatile bool stopRequested;

        /// <summary>
        /// May stay null; the conversions then pass an empty capability map to the builder and a
        /// null renderer to the tile renderer.
        /// </summary>
        private IGraphicRenderer graphicRenderer;

        public PdfPageRenderer(PdfPage page)
        {
            this.page = page;
        }

        public IGraphicRenderer GraphicRenderer
        {
            get { return graphicRenderer; }
            set { graphicRenderer = value; }
        }

        /// <summary>
        /// Sizes a new surface to the page's pixel box at the given dpi, and the int casts drop any
        /// fraction the size carries.
        /// </summary>
        public T CreateRenderingSurface<T>(double dpiX, double dpiY)
            where T : PdfRenderingSurface, new()
        {
            PdfSize  pageImageSize = GetPageImageSize(dpiX, dpiY);
            T        instance      = new T();
            instance.SetSize((int)pageImageSize.Width, (int)pageImageSize.Height);
            return instance;
        }

        public PdfSize GetPageImageSize(double dpi)
        {
            return GetPageImageSize(dpi, dpi);
        }

        public PdfSize GetPageImageSize(double dpiX, double dpiY)
        {
            int[] pageImageBox = GetPageImageBox(dpiX, dpiY);
            // Width is X2 - X1 and height is Y2 - Y1 of the box, with any page rotation already
            // applied by ExitForm.
            return new PdfSize(pageImageBox[2] - pageImageBox[0], pageImageBox[3] - pageImageBox[1]);
        }

        public int[] GetPageImageBox(double dpiX, double dpiY)
        {
            // Returned as X1, Y1, X2, Y2. ExitForm also resets pageTransform as a side effect of
            // this call.
            BoundingBox boundingBox = ExitForm(dpiX, dpiY);
            return new[]
            {
                boundingBox.X1, boundingBox.Y1, boundingBox.X2,
                boundingBox.Y2
            };
        }

        /// <summary>
        /// Builds the page-to-pixel transform and returns the transformed crop rectangle as a
        /// BoundingBox. It translates by (-LLX, -URY), scales by dpi/72 with Y negated, then
        /// applies page.Rotation. PDF units are 1/72 inch, so 144 dpi gives a scale of 2, and a 612
        /// by 792 point box spans 1224 by 1584 pixels before rotation.
        /// </summary>
        internal BoundingBox ExitForm(double dpiX, double dpiY)
        {
            PdfStandardRectangle  pdfStandardRectangle;
            // The crop box wins, and the media box is used only when the page has no crop box.
            pdfStandardRectangle = page.CropBox;
            if (pdfStandardRectangle == null)
            {
                pdfStandardRectangle = page.MediaBox;
            }
            BoundingBox boundingBox = new BoundingBox(pdfStandardRectangle.LLX, pdfStandardRectangle.LLY, pdfStandardRectangle.URX, pdfStandardRectangle.URY);
            // The rectangle is rebuilt from the BoundingBox, so the coordinates transformed below
            // are the ones BoundingBox holds, not the raw page values.
            pdfStandardRectangle  = new PdfStandardRectangle(boundingBox.X1, boundingBox.Y1, boundingBox.X2, boundingBox.Y2);
            pageTransform         = new PdfMatrix();
            double  scaleX               = 1.0 * dpiX / 72.0;
            double  scaleY               = 1.0 * dpiY / 72.0;
            // The upper-left corner (LLX, URY) is the translation reference, and the negated Y
            // scale flips the PDF's upward Y axis.
            pageTransform.Translate(-pdfStandardRectangle.LLX, -pdfStandardRectangle.URY);
            pageTransform.Multiply(PdfMatrix.ScaledMatrix(scaleX, -scaleY), true);
            // Rotation is folded into the same matrix, so the returned box is the extent of the
            // rotated page image.
            pageTransform.Multiply(PdfMatrix.RotatedMatrix(page.Rotation), true);
            double[] array                        = pageTransform.TransformRectangle(pdfStandardRectangle.LLX, pdfStandardRectangle.LLY, pdfStandardRectangle.URX, pdfStandardRectangle.URY);
            return new BoundingBox(array[0], array[1], array[2], array[3]);
        }

        /// <summary>
        /// Renders into the caller's surface without writing to any stream. Both settings and its
        /// surface must be non-null, and the call then continues with a null stream and the Raw
        /// format.
        /// </summary>
        public PdfSize ConvertPageToImage(PdfRendererSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            if (settings.RenderingSurface == null)
            {
                throw new ArgumentNullException("settings.RenderingSurface");
            }
            return ConvertPageToImage(null, PdfPageImageFormat.Raw, settings);
        }

        /// <summary>
        /// Uses fresh default settings with both dpi values set to resolution, then runs the full
        /// render.
        /// </summary>
        public PdfSize ConvertPageToImage(double resolution, Stream stream, PdfPageImageFormat pageImageFormat)
        {
            PdfRendererSettings pdfRendererSettings;
            pdfRendererSettings = new PdfRendererSettings();
            pdfRendererSettings.DpiX = pdfRendererSettings.DpiY = resolution;
            return ConvertPageToImage(stream, pageImageFormat, pdfRendererSettings);
        }

        /// <summary>
        /// Renders the page content into a surface sized by ExitForm and, when stream is non-null,
        /// encodes the result to it. Null settings are replaced by defaults (96 dpi). The return
        /// value is the pixel width and height of the box.
        /// </summary>
        public PdfSize ConvertPageToImage(Stream stream, PdfPageImageFormat pageImageFormat, PdfRendererSettings settings)
        {
            // Passed twice to the tile renderer below, chosen the same way as in ExitForm.
            PdfStandardRectangle  pdfStandardRectangle  = page.CropBox;
            if (pdfStandardRectangle == null)
            {
                pdfStandardRectangle = page.MediaBox;
            }
            if (settings == null)
            {
                settings = new PdfRendererSettings();
            }
            BoundingBox     boundingBox     = ExitForm(settings.DpiX, settings.DpiY);
            PdfRenderingSurface  pdfRenderingSurface  = settings.RenderingSurface;
            // A black-white surface from the caller is not drawn on directly. The page goes onto a
            // new grayscale surface, and WritePng or WriteTiff binarize it into the caller's
            // surface. With no surface given, a new ARGB integer surface is made; any other
            // surface is used as it is.
            if (pdfRenderingSurface != null && pdfRenderingSurface.Type == PdfRenderingSurfaceType.BlackWhiteByte)
            {
                pdfRenderingSurface = new PdfGrayscaleByteRenderingSurface(boundingBox.X1, boundingBox.Y1, boundingBox.X2 - boundingBox.X1, boundingBox.Y2 - boundingBox.Y1);
            }
            else if (pdfRenderingSurface == null)
            {
                pdfRenderingSurface = new PdfArgbIntRenderingSurface(boundingBox.X1, boundingBox.Y1, boundingBox.X2 - boundingBox.X1, boundingBox.Y2 - boundingBox.Y1);
            }
            // GenerateBookmark is given the required pixel width and height. A false result ends
            // the call with ArgumentException before anything is drawn.
            if (!pdfRenderingSurface.GenerateBookmark(boundingBox.X2 - boundingBox.X1, boundingBox.Y2 - boundingBox.Y1))
            {
                throw new ArgumentException("Rendering surface is too small for the page.");
            }
            // The surface records the pixel box and its size; WritePng later reads pixelWidth and
            // pixelHeight from it.
            pdfRenderingSurface.Bounds        = new BoundingBox(boundingBox);
            pdfRenderingSurface.pixelWidth  = boundingBox.X2 - boundingBox.X1;
            pdfRenderingSurface.pixelHeight = boundingBox.Y2 - boundingBox.Y1;
            // The cache flag from settings reaches only this path; ConvertRenderListToImage builds
            // its tile renderer without it.
            PdfTileRenderer tileRenderer      = new PdfTileRenderer(settings.EnableRenderingCache);
            tileRenderer.GraphicRenderer = graphicRenderer;
            // The same page rectangle fills both rectangle parameters, together with the pixel box
            // and the page rotation.
            tileRenderer.EditEditor(pdfRenderingSurface, boundingBox, pdfStandardRectangle, pdfStandardRectangle, settings, page.Rotation);
            // A new builder for each call, stored in the field so a stop request reaches the one
            // running now.
            renderListBuilder = new PageRenderListBuilder(page);
            // Without a graphic renderer the builder gets an empty capability map.
            Dictionary<string, string>  capabilities  = ((graphicRenderer == null) ? new Dictionary<string, string>() : graphicRenderer.Capabilities);
            // The scale factors are dpi/72, so 36 dpi gives 0.5. This matches the scale ExitForm
            // used for the surface size.
            PdfRenderNode           pdfRenderNode      = renderListBuilder.EditEditor(tileRenderer, settings.DpiX / 72.0, settings.DpiY / 72.0, settings, capabilities);
            tileRenderer.HidePane();
            // With a null stream nothing is written, and the rendered pixels remain in the
            // surface.
            if (stream != null)
            {
                switch (pageImageFormat)
                {
                    case PdfPageImageFormat.Png:
                        WritePng(pdfRenderingSurface, settings, stream);
                        break;
                    case PdfPageImageFormat.Tiff:
                    case PdfPageImageFormat.TiffZipCompressed:
                        WriteTiff(pdfRenderingSurface, settings, stream, pageImageFormat == PdfPageImageFormat.TiffZipCompressed);
                        break;
                    default:
                        // Every other format, Raw included, hands the stream to the surface's
                        // ChangeVector.
                        pdfRenderingSurface.ChangeVector(stream);
                        break;
                }
            }
            // Same extents as GetPageImageSize returns for the same dpi.
            return new PdfSize(boundingBox.X2 - boundingBox.X1, boundingBox.Y2 - boundingBox.Y1);
        }

        public PdfRenderList ConvertPageToRenderList()
        {
            return ConvertPageToRenderList(null);
        }

        /// <summary>
        /// Builds a render list without drawing: the builder gets a null tile renderer and zero
        /// scale factors. The page rotation is stored with the result for later drawing.
        /// </summary>
        public PdfRenderList ConvertPageToRenderList(PdfRendererSettings settings)
        {
            if (settings == null)
            {
                settings = new PdfRendererSettings();
            }
            // Created before the stop check, so the field holds this call's builder for
            // StopPageToRenderListConversion.
            renderListBuilder = new PageRenderListBuilder(page);
            // A stop requested at any earlier time makes this return null instead of a list.
            if (stopRequested)
            {
                return null;
            }
            Dictionary<string, string>  capabilities   = ((graphicRenderer == null) ? new Dictionary<string, string>() : graphicRenderer.Capabilities);
            return new PdfRenderList(renderListBuilder.EditEditor(null, 0.0, 0.0, settings, capabilities))
            {
                ViewForm = page.Rotation
            };
        }

        /// <summary>
        /// Sets the flag first, then calls HidePane on the builder in use, if there is one. Before
        /// any conversion has started, only the flag is set, and that still makes the next
        /// ConvertPageToRenderList return null.
        /// </summary>
        public void StopPageToRenderListConversion()
        {
            stopRequested = true;
            if (renderListBuilder != null)
            {
                renderListBuilder.HidePane();
            }
        }

        /// <summary>
        /// Draws a previously built render list instead of reading the page content again. Surface
        /// selection and the size check follow ConvertPageToImage. The differences are that the
        /// default surface is an RGBA byte surface and that the tile renderer gets no cache flag.
        /// </summary>
        public PdfSize ConvertRenderListToImage(PdfRenderList renderList, Stream stream, PdfPageImageFormat pageImageFormat, PdfRendererSettings settings)
        {
            PdfStandardRectangle  pdfStandardRectangle  = page.CropBox;
            if (pdfStandardRectangle == null)
            {
                pdfStandardRectangle = page.MediaBox;
            }
            if (settings == null)
            {
                settings = new PdfRendererSettings();
            }
            BoundingBox     boundingBox     = ExitForm(settings.DpiX, settings.DpiY);
            PdfRenderingSurface  pdfRenderingSurface  = settings.RenderingSurface;
            if (pdfRenderingSurface != null && pdfRenderingSurface.Type == PdfRenderingSurfaceType.BlackWhiteByte)
            {
                pdfRenderingSurface = new PdfGrayscaleByteRenderingSurface(boundingBox.X1, boundingBox.Y1, boundingBox.X2 - boundingBox.X1, boundingBox.Y2 - boundingBox.Y1);
            }
            else if (pdfRenderingSurface == null)
            {
                pdfRenderingSurface = new PdfRgbaByteRenderingSurface(boundingBox.X1, boundingBox.Y1, boundingBox.X2 - boundingBox.X1, boundingBox.Y2 - boundingBox.Y1);
            }
            if (!pdfRenderingSurface.GenerateBookmark(boundingBox.X2 - boundingBox.X1, boundingBox.Y2 - boundingBox.Y1))
            {
                throw new ArgumentException("Rendering surface is too small for the page.");
            }
            pdfRenderingSurface.Bounds        = new BoundingBox(boundingBox);
            pdfRenderingSurface.pixelWidth  = boundingBox.X2 - boundingBox.X1;
            pdfRenderingSurface.pixelHeight = boundingBox.Y2 - boundingBox.Y1;
            PdfTileRenderer pdfTileRenderer = new PdfTileRenderer();
            pdfTileRenderer.GraphicRenderer = graphicRenderer;
            // The render list goes to the tile renderer together with the page's rotation as read
            // now.
            pdfTileRenderer.RenderSurface(pdfRenderingSurface, boundingBox, pdfStandardRectangle, pdfStandardRectangle, settings, renderList, page.Rotation);
            if (stream != null)
            {
                switch (pageImageFormat)
                {
                    case PdfPageImageFormat.Png:
                        WritePng(pdfRenderingSurface, settings, stream);
                        break;
                    case PdfPageImageFormat.Tiff:
                    case PdfPageImageFormat.TiffZipCompressed:
                        WriteTiff(pdfRenderingSurface, settings, stream, pageImageFormat == PdfPageImageFormat.TiffZipCompressed);
                        break;
                    default:
                        pdfRenderingSurface.ChangeVector(stream);
                        break;
                }
            }
            return new PdfSize(boundingBox.X2 - boundingBox.X1, boundingBox.Y2 - boundingBox.Y1);
        }

        /// <summary>
        /// Encodes at 8 bits per component, or at 1 bit when the settings hold a black-white
        /// surface. In that case the grayscale surface that was drawn is binarized into the
        /// settings' surface through its BinarizationFilter, and that surface is encoded instead.
        /// </summary>
        private void WritePng(PdfRenderingSurface surface, PdfRendererSettings settings, Stream stream)
        {
            int   bitsPerComponent = 8;
            if (settings.RenderingSurface != null)
            {
                if (settings.RenderingSurface.Type == PdfRenderingSurfaceType.BlackWhiteByte)
                {
                    bitsPerComponent = 1;
                    PdfBlackWhiteByteRenderingSurface blackWhitePdfRenderingSurface  = settings.RenderingSurface as PdfBlackWhiteByteRenderingSurface;
                    blackWhitePdfRenderingSurface.BinarizationFilter.ExitForm(surface as PdfGrayscaleByteRenderingSurface, blackWhitePdfRenderingSurface);
                    surface = blackWhitePdfRenderingSurface;
                }
            }
            // The size comes from pixelWidth and pixelHeight, and the pixel data from TestEditor.
            Mivoza.Pdf.Imaging.Png.PngEncoder pngEncoder = new Mivoza.Pdf.Imaging.Png.PngEncoder(surface.pixelWidth, surface.pixelHeight, surface.TestEditor());
            pngEncoder.BitsPerComponent                   = bitsPerComponent;
            pngEncoder.Encode(stream);
        }

        /// <summary>
        /// The dpi from settings is truncated to int, so 96.7 is stored as 96.
        /// </summary>
        private void WriteTiff(PdfRenderingSurface surface, PdfRendererSettings settings, Stream stream, bool compress)
        {
            // In TIFF, photometric interpretation 2 is RGB and 1 is BlackIsZero grayscale; a
            // grayscale surface switches the value to 1.
            short photometricInterpretation = 2;
            int   bitsPerComponent          = 8;
            Mivoza.Pdf.Core.PdfStream surfaceData   = surface.TestEditor();
            if (surface.Type == PdfRenderingSurfaceType.GrayscaleByte)
            {
                photometricInterpretation = 1;
            }
            if (settings.RenderingSurface != null)
            {
                if (settings.RenderingSurface.Type == PdfRenderingSurfaceType.BlackWhiteByte)
                {
                    bitsPerComponent = 1;
                    PdfBlackWhiteByteRenderingSurface blackWhitePdfRenderingSurface  = settings.RenderingSurface as PdfBlackWhiteByteRenderingSurface;
                    blackWhitePdfRenderingSurface.BinarizationFilter.ExitForm(surface as PdfGrayscaleByteRenderingSurface, blackWhitePdfRenderingSurface);
                    surface       = blackWhitePdfRenderingSurface;
                    // Black-white data is CCITT-encoded here, and the compress flag is forced off
                    // for it.
                    surfaceData   = new Mivoza.Pdf.Core.Filters.CcittEncoder(blackWhitePdfRenderingSurface.pixelWidth, blackWhitePdfRenderingSurface.pixelHeight, blackWhitePdfRenderingSurface.TestEditor()).Encode();
                    compress      = false;
                }
            }
            // Unlike WritePng, this takes the size from the surface's Width and Height.
            Mivoza.Pdf.Imaging.Tiff.TiffEncoder tiffEncoder = new Mivoza.Pdf.Imaging.Tiff.TiffEncoder(surface.Width, surface.Height, surfaceData);
            tiffEncoder.DpiX                                 = (int)settings.DpiX;
            tiffEncoder.DpiY                                 = (int)settings.DpiY;
            tiffEncoder.PhotometricInterpretation            = photometricInterpretation;
            // The alpha flag follows whichever surface is encoded, which is the binarized one in
            // the black-white case.
            tiffEncoder.IncludeAlphaChannel                  = surface.HasAlphaChannel;
            tiffEncoder.BitsPerComponent                     = bitsPerComponent;
            tiffEncoder.EncodeFrame(stream, 3, compress);
        }
    }
}
