namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Rectangle in PDF coordinates given by its lower-left and upper-right corners (as in /MediaBox).
    /// </summary>
    public class PdfStandardRectangle
    {
        public PdfStandardRectangle(double llx, double lly, double urx, double ury)
        {
            LLX = llx;
            LLY = lly;
            URX = urx;
            URY = ury;
        }

        public double LLX { get; set; }

        public double LLY { get; set; }

        public double URX { get; set; }

        public double URY { get; set; }
    }
}
