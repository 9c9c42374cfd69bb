using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.PdfFunctions
{
    /// <summary>
    /// PDF function: maps m inputs to n outputs. Inputs are clipped to /Domain and outputs to
    /// /Range when the function has one.
    /// </summary>
    public abstract class PdfFunction
    {
        private readonly double[] domain;

        private readonly double[] range;

        protected PdfFunction(PdfCosDictionary dictionary)
        {
            domain = PdfCosValues.GetNumbers(dictionary, "/Domain") ?? new double[] { 0, 1 };
            range = PdfCosValues.GetNumbers(dictionary, "/Range");
        }

        /// <summary>
        /// /Domain: 2 values (min, max) per input.
        /// </summary>
        protected double[] Domain
        {
            get { return domain; }
        }

        /// <summary>
        /// /Range: 2 values (min, max) per output, or null.
        /// </summary>
        protected double[] Range
        {
            get { return range; }
        }

        /// <summary>
        /// Number of inputs (from /Domain).
        /// </summary>
        protected int InputCount
        {
            get { return domain.Length / 2; }
        }

        /// <summary>
        /// Evaluates the function. Missing inputs read as 0; the result is a new array.
        /// </summary>
        public virtual double[] Calculate(double[] input)
        {
            int m = InputCount;
            double[] clipped = new double[m];
            for (int i = 0; i < m; i++)
            {
                double value = input != null && i < input.Length ? input[i] : 0;
                clipped[i] = Clip(value, domain[2 * i], domain[2 * i + 1]);
            }
            double[] output = Evaluate(clipped);
            if (range != null)
            {
                int n = range.Length / 2;
                for (int j = 0; j < output.Length && j < n; j++)
                {
                    output[j] = Clip(output[j], range[2 * j], range[2 * j + 1]);
                }
            }
            return output;
        }

        /// <summary>
        /// Computes the outputs for inputs already clipped to the domain.
        /// </summary>
        protected abstract double[] Evaluate(double[] input);

        /// <summary>
        /// Builds the function described by a /FunctionType 0, 2, 3 or 4 dictionary (types 0 and 4
        /// are streams). Returns null for null or for other types.
        /// </summary>
        public static PdfFunction CreateFromCosFunction(PdfCosDictionary function)
        {
            if (function == null)
            {
                return null;
            }
            int type = (int)PdfCosValues.GetNumber(function, "/FunctionType", -1);
            switch (type)
            {
                case 0:
                    return function is PdfCosStream ? new PdfSampledFunction((PdfCosStream)function) : null;
                case 2:
                    return new PdfExponentialFunction(function);
                case 3:
                    return new PdfStitchingFunction(function);
                case 4:
                    return function is PdfCosStream ? new PdfPostScriptFunction((PdfCosStream)function) : null;
                default:
                    return null;
            }
        }

        internal static double Clip(double value, double min, double max)
        {
            if (min > max)
            {
                double swap = min;
                min = max;
                max = swap;
            }
            return value < min ? min : (value > max ? max : value);
        }

        /// <summary>
        /// Maps <paramref name="x"/> from [xmin, xmax] linearly onto [ymin, ymax].
        /// </summary>
        internal static double Interpolate(double x, double xmin, double xmax, double ymin, double ymax)
        {
            if (xmax == xmin)
            {
                return ymin;
            }
            return ymin + (x - xmin) * (ymax - ymin) / (xmax - xmin);
        }
    }
}
