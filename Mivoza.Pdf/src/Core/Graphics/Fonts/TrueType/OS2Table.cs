/*
 * Carries the 'OS/2' metric and classification fields as plain settable properties, with no
 * validation. Measures keep the font-unit values they had in the font.
 */
namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
    /// <summary>
    /// The 'OS/2' table fields the font reader fills.
    /// </summary>
    public class OS2Table
    {
        public short Type { get; set; }

        public short AvgCharWidth { get; set; }

        public ushort WeightClass { get; set; }

        public ushort WidthClass { get; set; }

        public short SubscriptXSize { get; set; }

        public short SubscriptYSize { get; set; }

        public short SubscriptXOffset { get; set; }

        public short SubscriptYOffset { get; set; }

        public short SuperscriptXSize { get; set; }

        public short SuperscriptYSize { get; set; }

        public short SuperscriptXOffset { get; set; }

        public short SuperscriptYOffset { get; set; }

        public short StrikeoutSize { get; set; }

        public short StrikeoutPosition { get; set; }

        public short FamilyClass { get; set; }

        /// <summary>
        /// The format defines ten classification bytes, but this property does not enforce the
        /// array length.
        /// </summary>
        public byte[] Panose { get; set; }

        /// <summary>
        /// Four bytes from the font, kept as raw bytes rather than as text.
        /// </summary>
        public byte[] VendorID { get; set; }

        public ushort Selection { get; set; }

        public ushort FirstCharIndex { get; set; }

        public ushort LastCharIndex { get; set; }

        public short TypoAscender { get; set; }

        public short TypoDescender { get; set; }

        public short TypoLineGap { get; set; }

        public short TypoLeading { get; set; }

        /// <summary>
        /// These are unsigned, and by the format the descent is stored as a positive distance below
        /// the baseline.
        /// </summary>
        public ushort WinAscent { get; set; }

        public ushort WinDescent { get; set; }

        /// <summary>
        /// These are the two 32-bit halves of the code page bitfield; because they are held as
        /// signed ints, a set top bit reads as a negative value.
        /// </summary>
        public int CodePageRange1 { get; set; }

        public int CodePageRange2 { get; set; }

        public short XHeight { get; set; }

        public int CapHeight { get; set; }
    }
}
