namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
    /// <summary>
    /// One component of a composite 'glyf' entry: flags, component glyph, the two arguments
    /// (offsets or point numbers) and the 2x2 transformation (XScale, Scale01, Scale10, YScale).
    /// </summary>
    public class CompositeGlyph
    {
        public ushort Flags { get; set; }

        public ushort GlyphIndex { get; set; }

        public short Argument1 { get; set; }

        public short Argument2 { get; set; }

        public double XScale { get; set; }

        public double Scale01 { get; set; }

        public double Scale10 { get; set; }

        public double YScale { get; set; }
    }
}
