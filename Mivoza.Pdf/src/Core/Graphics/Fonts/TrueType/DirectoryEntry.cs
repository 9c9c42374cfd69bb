namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
    /// <summary>
    /// One entry of the sfnt table directory.
    /// </summary>
    public class DirectoryEntry
    {
        public uint Tag { get; set; }

        public uint CheckSum { get; set; }

        public uint Offset { get; set; }

        public uint Length { get; set; }
    }
}
