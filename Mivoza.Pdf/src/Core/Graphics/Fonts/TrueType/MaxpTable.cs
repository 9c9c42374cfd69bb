namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
    /// <summary>
    /// The 'maxp' table; only the version and the glyph count are kept.
    /// </summary>
    public class MaxpTable
    {
        public int Version { get; set; }

        public uint NumGlyphs { get; set; }
    }
}
