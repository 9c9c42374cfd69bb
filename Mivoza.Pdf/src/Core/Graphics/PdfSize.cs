namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Width and height pair (points or pixels, as the caller uses it).
    /// </summary>
    public class PdfSize
    {
        public PdfSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
