namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
    /// <summary>
    /// The 'post' table; <see cref="GlyphNames"/> is indexed by glyph index.
    /// </summary>
    public class PostTable
    {
        public double Version { get; set; }

        public uint ItalicAngle { get; set; }

        public short UnderlinePosition { get; set; }

        public short UnderlineThickness { get; set; }

        public uint IsFixedPitch { get; set; }

        public string[] GlyphNames { get; set; }
    }
}
