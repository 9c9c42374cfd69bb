namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
    /// <summary>
    /// The 'cmap' table header and its encoding records.
    /// </summary>
    public class CmapTable
    {
        public int Version { get; set; }

        public int NumTables { get; set; }

        public EncodingRecord[] EncodingRecords { get; set; }
    }
}
