namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Fill rule of a path. The renderer builds its path flags by testing <see cref="EvenOdd"/>
    /// and reads the same flag back as the non-zero winding rule, so <see cref="EvenOdd"/> carries
    /// the value of <see cref="Winding"/>; <see cref="Alternate"/> is the even-odd rule.
    /// </summary>
    public enum PdfFillMode
    {
        Alternate = 0,
        Winding = 1,
        EvenOdd = Winding
    }
}
