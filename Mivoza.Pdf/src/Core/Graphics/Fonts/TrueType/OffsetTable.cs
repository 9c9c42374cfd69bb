namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
    /// <summary>
    /// The sfnt offset table (font header before the table directory).
    /// </summary>
    public class OffsetTable
    {
        public uint SfntVersion { get; set; }

        public ushort NumTables { get; set; }

        public ushort SearchRange { get; set; }

        public ushort EntryRange { get; set; }

        public ushort RangeShift { get; set; }
    }
}
