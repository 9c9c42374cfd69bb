/*
 * Builds a PDF sampled function: the constructor reads the grid size, Encode, Decode and the
 * packed samples once, and Evaluate then reads these fields without changing them. For each call,
 * every input is moved onto the grid through Encode. The 2^m grid corners around that point are
 * blended by their fractional weights. Each blended raw sample is then mapped from 0..maxSample
 * through Decode.
 */
using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.PdfFunctions
{
    /// <summary>
    /// Type 0: a table of samples over an m-dimensional grid (/Size, /BitsPerSample, the first
    /// dimension varying fastest), read from the stream data. Inputs are mapped through /Encode,
    /// the table is interpolated multilinearly and the samples mapped through /Decode.
    /// </summary>
    internal class PdfSampledFunction : PdfFunction
    {
        /// <summary>
        /// Grid points per input dimension, each at least 1; a missing /Size entry counts as 1.
        /// </summary>
        private readonly int[] size;

        private readonly double[] encode;

        private readonly double[] decode;

        private readonly int outputCount;

        // Samples as raw integers, n per grid point.
        private readonly double[] samples;

        /// <summary>
        /// Largest raw sample, 2^bits - 1, so 8 bits give 255; Decode maps 0..maxSample onto its
        /// pair.
        /// </summary>
        private readonly double maxSample;

        internal PdfSampledFunction(PdfCosStream stream)
            : base(stream)
        {
            int m = InputCount;
            double[] sizeValues = PdfCosValues.GetNumbers(stream, "/Size") ?? new double[0];
            size = new int[m];
            for (int i = 0; i < m; i++)
            {
                size[i] = i < sizeValues.Length ? Math.Max(1, (int)sizeValues[i]) : 1;
            }
            // With no Range there are no outputs, so no samples are stored and Evaluate returns an
            // empty array.
            outputCount = Range != null ? Range.Length / 2 : 0;
            int bitsPerSample = (int)PdfCosValues.GetNumber(stream, "/BitsPerSample", 8);
            maxSample = Math.Pow(2, bitsPerSample) - 1;

            encode = PdfCosValues.GetNumbers(stream, "/Encode");
            if (encode == null || encode.Length < 2 * m)
            {
                // The default Encode spans the whole grid, so a dimension of size 5 gets [0, 4].
                encode = new double[2 * m];
                for (int i = 0; i < m; i++)
                {
                    encode[2 * i + 1] = size[i] - 1;
                }
            }
            decode = PdfCosValues.GetNumbers(stream, "/Decode");
            if (decode == null || decode.Length < 2 * outputCount)
            {
                decode = Range ?? new double[0];
            }

            long points = 1;
            for (int i = 0; i < m; i++)
            {
                points *= size[i];
            }
            // One block of outputCount values per grid point; size [2, 3] with 3 outputs gives 18
            // entries.
            samples = new double[points * outputCount];
            byte[] data = PdfCosValues.ReadAll(stream.DecodedStream);
            ReadSamples(data, bitsPerSample, samples);
        }

        // Unpacks big-endian samples of the given bit width; missing data reads as 0.
        private static void ReadSamples(byte[] data, int bits, double[] target)
        {
            long bitPosition = 0;
            long totalBits = (long)data.Length * 8;
            for (int i = 0; i < target.Length; i++)
            {
                // A sample that would run past the data is not read, so it and every later sample
                // stay 0.
                if (bitPosition + bits > totalBits)
                {
                    break;
                }
                if (bits == 8)
                {
                    target[i] = data[bitPosition >> 3];
                }
                else
                {
                    ulong value = 0;
                    for (int b = 0; b < bits; b++)
                    {
                        long p = bitPosition + b;
                        // Bits are taken most significant first; with 4 bits, byte 0xAB gives 10
                        // and then 11.
                        value = (value << 1) | (uint)((data[p >> 3] >> (7 - (int)(p & 7))) & 1);
                    }
                    target[i] = value;
                }
                bitPosition += bits;
            }
        }

        protected override double[] Evaluate(double[] input)
        {
            int m = size.Length;
            int n = outputCount;
            // Grid position of every input: the lower index and the fraction towards the next one.
            int[] index = new int[m];
            double[] fraction = new double[m];
            for (int i = 0; i < m; i++)
            {
                double e = Interpolate(input[i], Domain[2 * i], Domain[2 * i + 1], encode[2 * i], encode[2 * i + 1]);
                e = Clip(e, 0, size[i] - 1);
                int low = (int)Math.Floor(e);
                // At the top edge the cell moves down one step, so the upper neighbour stays in
                // range; size 4 and e = 3 give low 2 with fraction 1. With size 1, low is 0 and
                // the fraction is 0.
                if (low >= size[i] - 1)
                {
                    low = Math.Max(0, size[i] - 2);
                }
                index[i] = low;
                fraction[i] = size[i] > 1 ? e - low : 0;
            }

            double[] output = new double[n];
            // Sum over the 2^m corners of the cell, each weighted by its share of the fractions.
            int corners = 1 << m;
            // Bit i of corner picks the upper (1) or lower (0) neighbour in dimension i.
            for (int corner = 0; corner < corners; corner++)
            {
                double weight = 1;
                long offset = 0;
                long stride = 1;
                for (int i = 0; i < m; i++)
                {
                    bool upper = ((corner >> i) & 1) == 1;
                    int position = index[i];
                    if (upper)
                    {
                        weight *= fraction[i];
                        position = Math.Min(position + 1, size[i] - 1);
                    }
                    else
                    {
                        weight *= 1 - fraction[i];
                    }
                    // The first dimension varies fastest; size [3, 2], index [1, 0] and corner 3
                    // give positions (2, 1) and offset 2 + 1 * 3 = 5.
                    offset += position * stride;
                    stride *= size[i];
                }
                // Corners with weight 0 add nothing, and this includes every upper corner in a
                // dimension of size 1.
                if (weight == 0)
                {
                    continue;
                }
                for (int j = 0; j < n; j++)
                {
                    output[j] += weight * samples[offset * n + j];
                }
            }
            for (int j = 0; j < n; j++)
            {
                // The blended raw value is rescaled from 0..maxSample to the Decode pair of output
                // j.
                output[j] = Interpolate(output[j], 0, maxSample, decode[2 * j], decode[2 * j + 1]);
            }
            return output;
        }
    }
}
