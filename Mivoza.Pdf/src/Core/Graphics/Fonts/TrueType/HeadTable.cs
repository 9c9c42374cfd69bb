namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
    /// <summary>
    /// The 'head' table. <see cref="Bounds"/> holds xMin, yMin, xMax, yMax in font units.
    /// </summary>
    public class HeadTable
    {
        public uint Version { get; set; }

        public uint FontRevision { get; set; }

        public ushort Flags { get; set; }

        public ushort UnitsPerEm { get; set; }

        public int Created1 { get; set; }

        public int Created2 { get; set; }

        public int Modified1 { get; set; }

        public int Modified2 { get; set; }

        public double[] Bounds { get; set; }

        public ushort MacStyle { get; set; }

        public short FontDirection { get; set; }

        public short IndexToLocFormat { get; set; }

        public short GlyphDataFormat { get; set; }
    }
}
