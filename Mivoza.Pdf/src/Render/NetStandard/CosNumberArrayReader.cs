/*
 * Copies a PdfCosArray of numbers into an int or double array. FreeReference returns an empty
 * array for null. An element that is not a PdfCosNumber makes the as-cast null, so reading .Value
 * throws.
 */
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class CosNumberArrayReader
    {
        internal static int[] BatchBuildAddin(PdfCosArray cosArray)
        {
            int[] array = new int[cosArray.Length];
            for (int i = 0; i < array.Length; i++)
            {
                PdfCosNumber pdfCosNumber = cosArray[i] as PdfCosNumber;
                // The cast drops the fraction toward zero: 2.9 gives 2 and -2.9 gives -2.
                array[i] = (int)pdfCosNumber.Value;
            }

            return array;
        }

        internal static double[] FreeReference(PdfCosArray cosArray)
        {
            if (cosArray != null)
            {
                double[] array = new double[cosArray.Length];
                for (int i = 0; i < array.Length; i++)
                {
                    PdfCosNumber pdfCosNumber = cosArray[i] as PdfCosNumber;
                    array[i] = pdfCosNumber.Value;
                }

                return array;
            }

            return new double[0];
        }
    }
}
