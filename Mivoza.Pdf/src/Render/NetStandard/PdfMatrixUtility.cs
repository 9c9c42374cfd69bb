/*
 * Stateless matrix helpers for rendering. They read a six-number PDF array into a PdfMatrix,
 * measure how much a matrix scales, and map an axis-aligned rectangle through it in place. Each
 * near-zero test treats an entry below about 2.2e-16 as zero.
 */
using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class PdfMatrixUtility
    {
        public PdfMatrixUtility()
        {
        }

        /// <summary>
        /// Returns the square root of the absolute determinant, the uniform scale that keeps the
        /// area of the transform. Example: M11=2, M22=8 and the other terms 0 give sqrt(16)=4. Any
        /// pure rotation gives 1, and a mirror gives the same value as its unmirrored form because
        /// of the absolute value.
        /// </summary>
        internal static double BatchBuildAddin(PdfMatrix currentCancel)
        {
            return Math.Sqrt(Math.Abs(currentCancel.M11 * currentCancel.M22 - currentCancel.M12 * currentCancel.M21));
        }

        /// <summary>
        /// True when the matrix keeps rectangles axis-aligned. That holds when both off-diagonal
        /// terms are near zero (scale or flip) or when both diagonal terms are (a quarter turn or
        /// an axis swap). A 45-degree rotation fails both tests and returns false.
        /// </summary>
        internal static bool FreeReference(PdfMatrix currentCancel)
        {
            return Math.Abs(currentCancel.M12) < 2.220446049250313e-16 && Math.Abs(currentCancel.M21) < 2.220446049250313e-16
                                                       ? true
                                                       : Math.Abs(currentCancel.M11) < 2.220446049250313e-16 && Math.Abs(currentCancel.M22) < 2.220446049250313e-16;
        }

        /// <summary>
        /// Reads elements 0 through 5 in PDF order (a b c d e f) and passes them to the PdfMatrix
        /// constructor in that same order.
        /// </summary>
        internal static PdfMatrix BatchBuildTextFile(PdfCosArray currentCancel)
        {
            var m00 = currentCancel.GetElementAsNumber(0);
            var m10 = currentCancel.GetElementAsNumber(1);
            var m01 = currentCancel.GetElementAsNumber(2);
            var m11 = currentCancel.GetElementAsNumber(3);
            var m02 = currentCancel.GetElementAsNumber(4);
            var m12 = currentCancel.GetElementAsNumber(5);
            return new PdfMatrix(m00, m10, m01, m11, m02, m12);
        }

        /// <summary>
        /// Overwrites the rectangle x0, y0, x1, y1 held in previousManager with its image under the
        /// matrix, so the array needs at least four values. With no off-diagonal terms the two
        /// corners are mapped directly. Otherwise all four corners are mapped and their bounding
        /// box is kept.
        /// </summary>
        internal static void DeletePage(PdfMatrix currentCancel, double[] previousManager)
        {
            if (Math.Abs(currentCancel.M12) < 2.220446049250313e-16 && Math.Abs(currentCancel.M21) < 2.220446049250313e-16)
            {
                // A negative x scale would reverse the corners, so they are swapped first to keep
                // x0 <= x1 after mapping. Example: with M11=-1, [0,0,10,5] becomes [10,0,0,5],
                // whose x values map to -10 and 0. This ordering holds only if the input already
                // had x0 <= x1.
                if (currentCancel.M11 < 0)
                {
                    var temp = previousManager[0];
                    previousManager[0] = previousManager[2];
                    previousManager[2] = temp;
                }

                if (currentCancel.M22 < 0)
                {
                    var temp = previousManager[1];
                    previousManager[1] = previousManager[3];
                    previousManager[3] = temp;
                }

                var point1 = currentCancel.TransformPoint(previousManager[0], previousManager[1]);
                var point2 = currentCancel.TransformPoint(previousManager[2], previousManager[3]);
                previousManager[0] = point1.X;
                previousManager[1] = point1.Y;
                previousManager[2] = point2.X;
                previousManager[3] = point2.Y;
            }
            else
            {
                // For rotation or shear, the four corners are transformed in place and the min and
                // max of their coordinates form the enclosing box. That box can be larger than the
                // rotated rectangle itself.
                var points = new[] {new PdfPoint(previousManager[0], previousManager[1]), new PdfPoint(previousManager[0], previousManager[3]), new PdfPoint(previousManager[2], previousManager[3]), new PdfPoint(previousManager[2], previousManager[1])};
                currentCancel.TransformPoints(points);
                previousManager[0] = Math.Min(Math.Min(points[0].X, points[1].X), Math.Min(points[2].X, points[3].X));
                previousManager[1] = Math.Min(Math.Min(points[0].Y, points[1].Y), Math.Min(points[2].Y, points[3].Y));
                previousManager[2] = Math.Max(Math.Max(points[0].X, points[1].X), Math.Max(points[2].X, points[3].X));
                previousManager[3] = Math.Max(Math.Max(points[0].Y, points[1].Y), Math.Max(points[2].Y, points[3].Y));
            }
        }
    }
}
