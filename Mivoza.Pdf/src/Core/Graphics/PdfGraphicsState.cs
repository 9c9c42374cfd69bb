using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.Text;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Graphics and text state of a content stream. A new state holds the PDF defaults: identity
    /// CTM, line width 1, miter limit 10, opaque, DeviceGray black for fill and stroke, horizontal
    /// scaling 1 (a factor, not a percentage).
    /// </summary>
    public class PdfGraphicsState
    {
        private double[] fillColor;

        private double[] strokeColor;

        public PdfGraphicsState()
        {
            CTM = new PdfMatrix();
            LineWidth = 1;
            MiterLimit = 10;
            LineCap = PdfLineCap.Butt;
            LineJoin = PdfLineJoin.Miter;
            DashPattern = new double[0];
            DashPhase = 0;
            BlendMode = PdfBlendMode.Normal;
            FillAlpha = 1;
            StrokeAlpha = 1;
            FillColorSpace = new PdfGrayColorSpace();
            StrokeColorSpace = FillColorSpace;
            FillColorSpaceID = "/DeviceGray";
            StrokeColorSpaceID = "/DeviceGray";
            fillColor = new double[] { 0 };
            strokeColor = new double[] { 0 };
            HorizontalScaling = 1;
            TextRenderingMode = PdfTextRenderingMode.FillText;
            Tm = new PdfMatrix();
            Tlm = new PdfMatrix();
        }

        /// <summary>
        /// Copy for q: matrices and arrays are copied, so changes to the copy do not reach the
        /// source; colour spaces and the font dictionary are shared.
        /// </summary>
        public PdfGraphicsState(PdfGraphicsState source)
        {
            CTM = new PdfMatrix(source.CTM);
            LineWidth = source.LineWidth;
            MiterLimit = source.MiterLimit;
            LineCap = source.LineCap;
            LineJoin = source.LineJoin;
            DashPattern = source.DashPattern == null ? null : (double[])source.DashPattern.Clone();
            DashPhase = source.DashPhase;
            BlendMode = source.BlendMode;
            FillAlpha = source.FillAlpha;
            StrokeAlpha = source.StrokeAlpha;
            FillColorSpace = source.FillColorSpace;
            StrokeColorSpace = source.StrokeColorSpace;
            FillColorSpaceID = source.FillColorSpaceID;
            StrokeColorSpaceID = source.StrokeColorSpaceID;
            fillColor = source.fillColor == null ? null : (double[])source.fillColor.Clone();
            strokeColor = source.strokeColor == null ? null : (double[])source.strokeColor.Clone();
            FontDictionary = source.FontDictionary;
            FontSize = source.FontSize;
            CharacterSpacing = source.CharacterSpacing;
            WordSpacing = source.WordSpacing;
            HorizontalScaling = source.HorizontalScaling;
            TextLeading = source.TextLeading;
            TextRise = source.TextRise;
            TextRenderingMode = source.TextRenderingMode;
            Tm = source.Tm == null ? null : new PdfMatrix(source.Tm);
            Tlm = source.Tlm == null ? null : new PdfMatrix(source.Tlm);
            ClipDepth = source.ClipDepth;
        }

        public PdfMatrix CTM { get; set; }

        public double LineWidth { get; set; }

        public double MiterLimit { get; set; }

        public PdfLineCap LineCap { get; set; }

        public PdfLineJoin LineJoin { get; set; }

        public double[] DashPattern { get; set; }

        public double DashPhase { get; set; }

        public PdfBlendMode BlendMode { get; set; }

        /// <summary>
        /// Non-stroking alpha (/ca), 0..1.
        /// </summary>
        public double FillAlpha { get; set; }

        /// <summary>
        /// Stroking alpha (/CA), 0..1.
        /// </summary>
        public double StrokeAlpha { get; set; }

        public PdfColorSpace FillColorSpace { get; set; }

        public PdfColorSpace StrokeColorSpace { get; set; }

        /// <summary>
        /// Name of the fill colour space, or of the pattern when the space is /Pattern.
        /// </summary>
        public string FillColorSpaceID { get; set; }

        public string StrokeColorSpaceID { get; set; }

        /// <summary>
        /// Components of the fill colour in <see cref="FillColorSpace"/>.
        /// </summary>
        public virtual double[] FillColor
        {
            get { return fillColor; }
            set { fillColor = value; }
        }

        public virtual double[] StrokeColor
        {
            get { return strokeColor; }
            set { strokeColor = value; }
        }

        public PdfCosDictionary FontDictionary { get; set; }

        public double FontSize { get; set; }

        public double CharacterSpacing { get; set; }

        public double WordSpacing { get; set; }

        /// <summary>
        /// Horizontal scaling as a factor (Tz 100 is 1.0).
        /// </summary>
        public double HorizontalScaling { get; set; }

        public double TextLeading { get; set; }

        public double TextRise { get; set; }

        public PdfTextRenderingMode TextRenderingMode { get; set; }

        /// <summary>
        /// Text matrix.
        /// </summary>
        public PdfMatrix Tm { get; set; }

        /// <summary>
        /// Text line matrix.
        /// </summary>
        public PdfMatrix Tlm { get; set; }

        /// <summary>
        /// Number of clip levels in effect.
        /// </summary>
        public int ClipDepth { get; set; }
    }
}
