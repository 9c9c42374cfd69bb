/*
 * Holds the 'hhea' fields as plain settable properties. A font reader fills them, and no values
 * are checked here.
 */
namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
    /// <summary>
    /// The 'hhea' table (horizontal header).
    /// </summary>
    public class HheaTable
    {
        public uint Version { get; set; }

        public short Ascender { get; set; }

        public short Descender { get; set; }

        public short LineGap { get; set; }

        public ushort AdvanceWidthMax { get; set; }

        public short MinLeftSideBearing { get; set; }

        public short MinRightSideBearing { get; set; }

        public short XMaxExtent { get; set; }

        public short CaretSlopRise { get; set; }

        public short CaretSlopRun { get; set; }

        public short CaretOffset { get; set; }

        public short MetricDataFormat { get; set; }

        /// <summary>
        /// Counts the full entries in 'hmtx'; by the format, any glyph past this count reuses the
        /// last advance width.
        /// </summary>
        public ushort NumberOfHMetrics { get; set; }
    }
}
