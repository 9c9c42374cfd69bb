namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
    /// <summary>
    /// The 'hmtx' table: advance widths and left side bearings, plus the per-glyph widths the
    /// reader derives from them.
    /// </summary>
    public class HmtxTable
    {
        public ushort[] AdvanceWidth { get; set; }

        public short[] LeftSideBearing { get; set; }

        public ushort[] Widths { get; set; }
    }
}
