namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Tiling pattern: a cell of the given size whose content is the pattern stream, held as a
    /// form XObject.
    /// </summary>
    public abstract class PdfTilingPattern
    {
        protected PdfTilingPattern(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; private set; }

        public double Height { get; private set; }

        /// <summary>
        /// The pattern stream as a form (content and resources of one cell).
        /// </summary>
        public PdfFormXObject PatternContainer { get; set; }
    }

    /// <summary>
    /// Tiling pattern whose content sets its own colours (PaintType 1).
    /// </summary>
    public class PdfColoredTilingPattern : PdfTilingPattern
    {
        public PdfColoredTilingPattern(double width, double height)
            : base(width, height)
        {
        }
    }

    /// <summary>
    /// Tiling pattern whose content is a stencil painted in the colour given with it (PaintType 2).
    /// </summary>
    public class PdfUncoloredTilingPattern : PdfTilingPattern
    {
        public PdfUncoloredTilingPattern(double width, double height)
            : base(width, height)
        {
        }
    }
}
