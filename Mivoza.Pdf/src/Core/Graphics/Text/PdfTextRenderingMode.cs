namespace Mivoza.Pdf.Graphics.Text
{
    /// <summary>
    /// Text rendering mode, in the order of the PDF Tr operand (0-7).
    /// </summary>
    public enum PdfTextRenderingMode
    {
        FillText = 0,
        StrokeText = 1,
        FillStrokeText = 2,
        InvisibleText = 3,
        FillClipText = 4,
        StrokeClipText = 5,
        FillStrokeClipText = 6,
        ClipText = 7
    }
}
