/*
 * Holds the options for one page render: output dpi, an optional target surface, which content
 * kinds to draw, caching, grid snapping, font substitution and error handling. The parameterless
 * constructor gives 96 by 96 dpi and no surface. Every constructor turns on all content kinds and
 * grid snapping, leaves the cache off, sets the background to -1 and chooses to ignore page
 * content errors.
 */
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering
{
    public class PdfRendererSettings
    {
        private int backgroundColor;

        private double dpiX;

        private double dpiY;

        /// <summary>
        /// When null, the page renderer creates its own surface. A black-white surface is filled
        /// only by binarization when PNG or TIFF is written.
        /// </summary>
        private PdfRenderingSurface renderingSurface;

        private bool snapRectanglesToGrid;

        /// <summary>
        /// Read only by the tile renderer in ConvertPageToImage; drawing a render list does not use
        /// it.
        /// </summary>
        private bool enableRenderingCache;

        /// <summary>
        /// No constructor sets it, so it keeps the default value of its type.
        /// </summary>
        private PdfFontSubstitution fontSubstitution;

        private bool renderText;

        private bool renderImages;

        private bool renderGraphics;

        private bool renderAnnotations;

        private bool renderFormFields;

        private PdfRenderingErrorHandling errorHandling;

        /// <summary>
        /// The renderer divides 96 dpi by 72 on each axis, giving a scale of about 1.33.
        /// </summary>
        public PdfRendererSettings() : this(96.0, 96.0)
        {
        }

        public PdfRendererSettings(double dpiX, double dpiY) : this(dpiX, dpiY, null)
        {
        }

        public PdfRendererSettings(double dpiX, double dpiY, PdfRenderingSurface renderingSurface)
        {
            this.dpiX             = dpiX;
            this.dpiY             = dpiY;
            this.renderingSurface = renderingSurface;
            backgroundColor       = -1;
            snapRectanglesToGrid  = true;
            enableRenderingCache  = false;
            renderText            = true;
            renderImages          = true;
            renderGraphics        = true;
            renderAnnotations     = true;
            renderFormFields      = true;
            errorHandling         = PdfRenderingErrorHandling.IgnorePageContentErrors;
        }

        public int BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }

        /// <summary>
        /// Pixels per inch horizontally. The renderer uses DpiX/72 as the X scale, and the TIFF
        /// writer stores it truncated to int.
        /// </summary>
        public double DpiX
        {
            get { return dpiX; }
            set { dpiX = value; }
        }

        public double DpiY
        {
            get { return dpiY; }
            set { dpiY = value; }
        }

        public PdfRenderingSurface RenderingSurface
        {
            get { return renderingSurface; }
            set { renderingSurface = value; }
        }

        public bool SnapRectanglesToGrid
        {
            get { return snapRectanglesToGrid; }
            set { snapRectanglesToGrid = value; }
        }

        public bool EnableRenderingCache
        {
            get { return enableRenderingCache; }
            set { enableRenderingCache = value; }
        }

        public PdfFontSubstitution FontSubstitution
        {
            get { return fontSubstitution; }
            set { fontSubstitution = value; }
        }

        public bool RenderText
        {
            get { return renderText; }
            set { renderText = value; }
        }

        public bool RenderImages
        {
            get { return renderImages; }
            set { renderImages = value; }
        }

        public bool RenderGraphics
        {
            get { return renderGraphics; }
            set { renderGraphics = value; }
        }

        public bool RenderAnnotations
        {
            get { return renderAnnotations; }
            set { renderAnnotations = value; }
        }

        public bool RenderFormFields
        {
            get { return renderFormFields; }
            set { renderFormFields = value; }
        }

        public PdfRenderingErrorHandling ErrorHandling
        {
            get { return errorHandling; }
            set { errorHandling = value; }
        }
    }
}
