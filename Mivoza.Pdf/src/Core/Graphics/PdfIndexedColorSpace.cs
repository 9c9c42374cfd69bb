/*
 * Maps palette indices to colours of a base space. The lookup bytes are scaled into each base
 * component's range, and every entry is converted once into a cached RGB table. `Init` builds the
 * table and `ConvertToRgb` builds it on first use, then rounds and clamps the index and copies
 * three bytes. `FromCos` reads `[/Indexed base hival lookup]`, clamping hival to 0..255.
 */
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Indexed: one component, a palette index 0../hival; each palette entry holds one byte per
    /// component of the base space, mapped linearly onto that component's range.
    /// </summary>
    public class PdfIndexedColorSpace : PdfColorSpace
    {
        private readonly PdfColorSpace baseColorSpace;

        private readonly int highValue;

        /// <summary>
        /// Entry `index` occupies bytes `index * n` to `index * n + n - 1`, where `n` is the base
        /// space's component count.
        /// </summary>
        private readonly byte[] lookup;

        // RGB of every palette entry, built on first use.
        private byte[] rgbTable;

        internal PdfIndexedColorSpace(PdfColorSpace baseColorSpace, int highValue, byte[] lookup)
            : base(PdfColorSpaceType.Indexed, 1)
        {
            this.baseColorSpace = baseColorSpace;
            this.highValue = highValue;
            this.lookup = lookup;
        }

        public override void Init()
        {
            // The table is built once; later calls return at once.
            if (rgbTable != null)
            {
                return;
            }
            int n = baseColorSpace.ColorComponentCount;
            // Three bytes per entry; for example, hival 255 gives 768 bytes.
            byte[] table = new byte[3 * (highValue + 1)];
            double[] components = new double[n];
            double[] min = new double[n];
            double[] max = new double[n];
            for (int i = 0; i < n; i++)
            {
                baseColorSpace.GetComponentRange(i, out min[i], out max[i]);
            }
            // The base space is prepared before it converts every entry.
            baseColorSpace.Init();
            for (int index = 0; index <= highValue; index++)
            {
                for (int i = 0; i < n; i++)
                {
                    int position = index * n + i;
                    // A lookup shorter than `(hival + 1) * n` bytes reads 0 for the missing
                    // entries.
                    int value = position < lookup.Length ? lookup[position] : 0;
                    // Example: with a base Lab a* range of -100..100, byte 128 gives -100 + 128 *
                    // 200 / 255, about 0.39. With DeviceRGB, byte 255 gives 1.
                    components[i] = min[i] + value * (max[i] - min[i]) / 255.0;
                }
                baseColorSpace.ConvertToRgb(components, 0, table, 3 * index);
            }
            rgbTable = table;
        }

        public override void ConvertToRgb(double[] source, int sourceOffset, byte[] rgb, int rgbOffset)
        {
            if (rgbTable == null)
            {
                Init();
            }
            // The index is rounded by adding 0.5 and truncating (2.6 becomes 3), then clamped to
            // 0..hival, so it stays inside the table.
            int index = (int)(source[sourceOffset] + 0.5);
            if (index < 0)
            {
                index = 0;
            }
            else if (index > highValue)
            {
                index = highValue;
            }
            rgb[rgbOffset] = rgbTable[3 * index];
            rgb[rgbOffset + 1] = rgbTable[3 * index + 1];
            rgb[rgbOffset + 2] = rgbTable[3 * index + 2];
        }

        internal override void GetComponentRange(int index, out double min, out double max)
        {
            min = 0;
            // The component's range is 0..hival; an outer Indexed space whose base is this one
            // scales its bytes onto it.
            max = highValue;
        }

        // [/Indexed base hival lookup]
        internal static PdfIndexedColorSpace FromCos(PdfCosArray array)
        {
            PdfColorSpace baseSpace = CreateFromCosColorSpace(array[1]);
            if (baseSpace == null)
            {
                return null;
            }
            // hival is truncated, then clamped to 0..255.
            int highValue = (int)array.GetElementAsNumber(2);
            if (highValue < 0)
            {
                highValue = 0;
            }
            else if (highValue > 255)
            {
                highValue = 255;
            }
            // A lookup that is neither a string nor a stream becomes empty, so every entry is
            // built from zeros.
            byte[] lookup = PdfCosValues.GetBytes(array[3]) ?? new byte[0];
            return new PdfIndexedColorSpace(baseSpace, highValue, lookup);
        }
    }
}
