/*
 * Helpers that pull typed values out of COS dictionaries, arrays, strings and streams. A null
 * dictionary or a missing or wrongly typed entry gives null or the caller's default instead of
 * throwing, so each colour space can fall back to its own defaults.
 */
using System.IO;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Reads numbers, number arrays and stream bytes out of COS objects for the colour spaces,
    /// forms and functions.
    /// </summary>
    internal static class PdfCosValues
    {
        internal static double[] GetNumbers(PdfCosDictionary dictionary, string key)
        {
            if (dictionary == null)
            {
                return null;
            }
            // A missing key, or a value that is not a `PdfCosArray`, gives null rather than an
            // empty array.
            return ToNumbers(dictionary[key] as PdfCosArray);
        }

        internal static double[] ToNumbers(PdfCosArray array)
        {
            if (array == null)
            {
                return null;
            }
            double[] values = new double[array.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Each element goes through the array's own number conversion, so the result has
                // exactly the array's length.
                values[i] = array.GetElementAsNumber(i);
            }
            return values;
        }

        internal static double GetNumber(PdfCosDictionary dictionary, string key, double defaultValue)
        {
            if (dictionary == null)
            {
                return defaultValue;
            }
            PdfCosNumber number = dictionary[key] as PdfCosNumber;
            // Only a `PdfCosNumber` counts; any other kind of value under the key yields the
            // default.
            return number != null ? number.Value : defaultValue;
        }

        internal static bool GetBool(PdfCosDictionary dictionary, string key, bool defaultValue)
        {
            if (dictionary == null)
            {
                return defaultValue;
            }
            PdfCosBoolean value = dictionary[key] as PdfCosBoolean;
            return value != null ? value.Value : defaultValue;
        }

        /// <summary>
        /// All bytes of a string or of a stream's decoded data; null for other objects.
        /// </summary>
        internal static byte[] GetBytes(PdfCosObject value)
        {
            PdfCosString text = value as PdfCosString;
            if (text != null)
            {
                return text.BinaryValue;
            }
            PdfCosStream stream = value as PdfCosStream;
            if (stream != null)
            {
                // A stream gives its decoded bytes, not the raw encoded data.
                return ReadAll(stream.DecodedStream);
            }
            return null;
        }

        internal static byte[] ReadAll(Stream stream)
        {
            if (stream == null)
            {
                // A missing stream gives an empty array, unlike `GetBytes`, which returns null for
                // non-string, non-stream objects.
                return new byte[0];
            }
            if (stream.CanSeek)
            {
                // Rewinding lets a seekable stream that was read before be read again in full.
                stream.Position = 0;
            }
            MemoryStream buffer = new MemoryStream();
            byte[] chunk = new byte[8192];
            int read;
            // Copies in 8 KB chunks until `Read` returns 0.
            while ((read = stream.Read(chunk, 0, chunk.Length)) > 0)
            {
                buffer.Write(chunk, 0, read);
            }
            return buffer.ToArray();
        }
    }
}
