/*
 * Converts a DeviceN colour by passing this colour's tints through the tint transform and then
 * converting the function's output in the alternate space. `FromCos` builds the space from
 * `[/DeviceN names alternate function]`, with one component per colorant name, and returns null
 * when any part is unusable. `ConvertAlternate` is the internal helper that fits the function
 * output to the alternate space.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.PdfFunctions;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// DeviceN: one tint (0..1) per colorant, taken through the tint transform into the alternate
    /// space.
    /// </summary>
    public class PdfDeviceNColorSpace : PdfColorSpace
    {
        private readonly PdfColorSpace alternateColorSpace;

        private readonly PdfFunction tintTransform;

        internal PdfDeviceNColorSpace(int colorantCount, PdfColorSpace alternateColorSpace, PdfFunction tintTransform)
            : base(PdfColorSpaceType.DeviceN, colorantCount)
        {
            this.alternateColorSpace = alternateColorSpace;
            this.tintTransform = tintTransform;
        }

        public override void Init()
        {
            alternateColorSpace.Init();
        }

        public override void ConvertToRgb(double[] source, int sourceOffset, byte[] rgb, int rgbOffset)
        {
            // Copies just this colour's tints, starting at `sourceOffset`, so the function sees
            // exactly `ColorComponentCount` inputs.
            double[] tints = new double[ColorComponentCount];
            System.Array.Copy(source, sourceOffset, tints, 0, tints.Length);
            ConvertAlternate(alternateColorSpace, tintTransform.Calculate(tints), rgb, rgbOffset);
        }

        // Converts tint-transform output, padding it with zeros if the function gives fewer values
        // than the alternate space needs.
        internal static void ConvertAlternate(PdfColorSpace alternate, double[] components, byte[] rgb, int rgbOffset)
        {
            // Example: a function returning 3 values into a DeviceCMYK alternate gets a fourth
            // value, K, of 0.
            if (components.Length < alternate.ColorComponentCount)
            {
                double[] padded = new double[alternate.ColorComponentCount];
                System.Array.Copy(components, padded, components.Length);
                components = padded;
            }
            // The alternate reads the components from index 0 of the array, whether it was padded
            // or not.
            alternate.ConvertToRgb(components, 0, rgb, rgbOffset);
        }

        // [/DeviceN names alternateSpace tintTransform attributes?]
        internal static PdfDeviceNColorSpace FromCos(PdfCosArray array)
        {
            // Indexing up to `array[3]` relies on the caller having checked that the array has
            // more than 3 elements.
            PdfCosArray names = array[1] as PdfCosArray;
            PdfColorSpace alternate = CreateFromCosColorSpace(array[2]);
            PdfFunction function = PdfFunction.CreateFromCosFunction(array[3] as PdfCosDictionary);
            if (names == null || names.Length == 0 || alternate == null || function == null)
            {
                return null;
            }
            // The component count is the number of colorant names; for example, two names give a
            // 2-component space.
            return new PdfDeviceNColorSpace(names.Length, alternate, function);
        }
    }
}
