/*
 * Evaluates a PDF stitching function. It compares the single input with Bounds to pick one
 * subfunction, then rescales the input from that subdomain into the matching Encode pair. It
 * passes the result to the subfunction's Calculate. The subfunctions are built once in the
 * constructor.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.PdfFunctions
{
    /// <summary>
    /// Type 3: splits the one-input domain at /Bounds into k subdomains, maps each through
    /// /Encode and evaluates the matching function of /Functions.
    /// </summary>
    internal class PdfStitchingFunction : PdfFunction
    {
        private readonly PdfFunction[] functions;

        private readonly double[] bounds;

        private readonly double[] encode;

        internal PdfStitchingFunction(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            List<PdfFunction> list = new List<PdfFunction>();
            PdfCosArray array = dictionary["/Functions"] as PdfCosArray;
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    list.Add(CreateFromCosFunction(array[i] as PdfCosDictionary));
                }
            }
            functions = list.ToArray();
            bounds = PdfCosValues.GetNumbers(dictionary, "/Bounds") ?? new double[0];
            encode = PdfCosValues.GetNumbers(dictionary, "/Encode");
            if (encode == null || encode.Length < 2 * functions.Length)
            {
                // The default Encode gives each subfunction [0, 1].
                encode = new double[2 * functions.Length];
                for (int i = 0; i < functions.Length; i++)
                {
                    encode[2 * i + 1] = 1;
                }
            }
        }

        protected override double[] Evaluate(double[] input)
        {
            int k = functions.Length;
            if (k == 0)
            {
                return new double[0];
            }
            double x = input.Length > 0 ? input[0] : 0;
            // Only k - 1 bounds are used, and fewer when /Bounds is shorter, so i always indexes
            // both functions and encode.
            int last = System.Math.Min(k - 1, bounds.Length);
            int i = 0;
            // An input equal to a bound goes to the later subfunction; with bounds [0.5], x = 0.5
            // selects function 1.
            while (i < last && x >= bounds[i])
            {
                i++;
            }
            double low = i == 0 ? Domain[0] : bounds[i - 1];
            // The first subdomain starts at Domain[0] and the last one ends at Domain[1].
            double high = i == last ? Domain[1] : bounds[i];
            double encoded = Interpolate(x, low, high, encode[2 * i], encode[2 * i + 1]);
            PdfFunction function = functions[i];
            if (function == null)
            {
                return new double[0];
            }
            return function.Calculate(new double[] { encoded });
        }
    }
}
