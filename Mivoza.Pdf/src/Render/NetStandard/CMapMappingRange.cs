/*
 * Plain holder whose properties read and write each stored field, plus a comparer that looks only
 * at the start and an end value computed from the start and length.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Span record with a 16-bit start and length, a CMapMappingKind kind and a tag.
    /// </summary>
    internal class CMapMappingRange
    {
        private ushort start;
        private ushort length;
        private CMapMappingKind kind;
        private ushort tag;

        internal CMapMappingRange() { }
        internal CMapMappingRange(ushort start, ushort length, CMapMappingKind kind, ushort tag)
        {
            this.start = start;
            this.length = length;
            this.kind = kind;
            this.tag = tag;
        }

        /// <summary>
        /// Orders spans by start alone. Both ushorts widen to int before the subtraction, so starts
        /// 10 and 300 give -290 with no overflow.
        /// </summary>
        internal static int ConnectDirectory(CMapMappingRange left, CMapMappingRange right)
        {
            return left.SplitControl - right.SplitControl;
        }

        internal ushort SplitControl { get => start; set => start = value; }

        internal ushort ExitForm { get => length; set => length = value; }

        internal ushort EditEditor
        {
            get
            {
                // The int sum is cast back to ushort, so start 0x20 with length 0x10 gives 0x30,
                // and sums above 65535 wrap.
                return (ushort)(start + length);
            }
        }

        internal CMapMappingKind HidePane { get => kind; set => kind = value; }

        internal ushort SortOutline { get => tag; set => tag = value; }
    }
}
