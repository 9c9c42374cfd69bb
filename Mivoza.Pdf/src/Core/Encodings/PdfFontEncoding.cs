namespace Mivoza.Pdf.Core.Encodings
{
    /// <summary>
    /// Encodings of font character maps (TrueType cmap subtables and font programs).
    /// </summary>
    public enum PdfFontEncoding
    {
        Unknown,
        Symbol,
        Unicode,
        Control02FF,
        MacRoman,
        ShiftJIS,
        GBK,
        BigFive,
        Wansung,
        JohabSubset,
        PinnedIndexing
    }
}
