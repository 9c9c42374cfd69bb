/*
 * Evaluates a type 2 function: the base class clips x to /Domain, this class raises x to N and
 * blends each pair of C0 and C1 entries by that power, and the base then clips the outputs to
 * /Range.
 */
using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.PdfFunctions
{
    /// <summary>
    /// Type 2: y = C0 + x^N * (C1 - C0) for one input x.
    /// </summary>
    internal class PdfExponentialFunction : PdfFunction
    {
        private readonly double[] c0;

        private readonly double[] c1;

        private readonly double exponent;

        internal PdfExponentialFunction(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            c0 = PdfCosValues.GetNumbers(dictionary, "/C0") ?? new double[] { 0 };
            c1 = PdfCosValues.GetNumbers(dictionary, "/C1") ?? new double[] { 1 };
            exponent = PdfCosValues.GetNumber(dictionary, "/N", 1);
        }

        protected override double[] Evaluate(double[] input)
        {
            double x = input.Length > 0 ? input[0] : 0;
            double power = exponent == 1 ? x : Math.Pow(x, exponent);
            // The output length is the shorter of the two arrays; with the defaults (C0 0, C1 1, N
            // 1), x 0.25 gives the single output 0.25.
            int n = Math.Min(c0.Length, c1.Length);
            double[] output = new double[n];
            for (int j = 0; j < n; j++)
            {
                output[j] = c0[j] + power * (c1[j] - c0[j]);
            }
            return output;
        }
    }
}
