namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Mutable point in PDF space; the default constructor leaves both coordinates at 0.
    /// </summary>
    public class PdfPoint
    {
        public PdfPoint()
        {
        }

        public PdfPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
