namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Line join style, in the order of the PDF j operand.
    /// </summary>
    public enum PdfLineJoin
    {
        Miter = 0,
        Round = 1,
        Bevel = 2
    }
}
