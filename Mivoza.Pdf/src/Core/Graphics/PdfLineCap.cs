namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Line cap style, in the order of the PDF J operand.
    /// </summary>
    public enum PdfLineCap
    {
        Butt = 0,
        Round = 1,
        Square = 2
    }
}
