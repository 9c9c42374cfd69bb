namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Blend modes; the member names are the PDF /BM names (parsed by name).
    /// </summary>
    public enum PdfBlendMode
    {
        NotDefined = -1,
        Normal = 0,
        Multiply,
        Screen,
        Overlay,
        Darken,
        Lighten,
        ColorDodge,
        ColorBurn,
        HardLight,
        SoftLight,
        Difference,
        Exclusion,
        Hue,
        Saturation,
        Color,
        Luminosity
    }
}
