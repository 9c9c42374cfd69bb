namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
    /// <summary>
    /// sfnt table tags; each value is the 4-byte tag read big-endian as an unsigned integer.
    /// </summary>
    public enum PdfTrueTypeTags : uint
    {
        /// <summary>'CFF '</summary>
        CCF = 0x43464620,
        /// <summary>'OS/2'</summary>
        OS2 = 0x4F532F32,
        cmap = 0x636D6170,
        glyf = 0x676C7966,
        head = 0x68656164,
        hhea = 0x68686561,
        hmtx = 0x686D7478,
        loca = 0x6C6F6361,
        maxp = 0x6D617870,
        post = 0x706F7374
    }
}
