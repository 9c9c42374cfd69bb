using System;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Affine transformation in the PDF form [M11 M12 M21 M22 TX TY] (a b c d e f). Points are
    /// row vectors: x' = M11*x + M21*y + TX, y' = M12*x + M22*y + TY.
    /// </summary>
    public class PdfMatrix
    {
        private double m11;
        private double m12;
        private double m21;
        private double m22;
        private double tx;
        private double ty;

        /// <summary>
        /// Identity matrix.
        /// </summary>
        public PdfMatrix()
        {
            m11 = 1;
            m22 = 1;
        }

        public PdfMatrix(PdfMatrix matrix)
        {
            m11 = matrix.m11;
            m12 = matrix.m12;
            m21 = matrix.m21;
            m22 = matrix.m22;
            tx = matrix.tx;
            ty = matrix.ty;
        }

        public PdfMatrix(double m11, double m12, double m21, double m22, double tx, double ty)
        {
            this.m11 = m11;
            this.m12 = m12;
            this.m21 = m21;
            this.m22 = m22;
            this.tx = tx;
            this.ty = ty;
        }

        public double M11
        {
            get { return m11; }
            set { m11 = value; }
        }

        public double M12
        {
            get { return m12; }
            set { m12 = value; }
        }

        public double M21
        {
            get { return m21; }
            set { m21 = value; }
        }

        public double M22
        {
            get { return m22; }
            set { m22 = value; }
        }

        public double TX
        {
            get { return tx; }
            set { tx = value; }
        }

        public double TY
        {
            get { return ty; }
            set { ty = value; }
        }

        /// <summary>
        /// Rotation by <paramref name="angle"/> degrees (PDF /Rotate units); in a y-down device
        /// space this turns the page clockwise.
        /// </summary>
        public static PdfMatrix RotatedMatrix(double angle)
        {
            double cos;
            double sin;
            double quarter = angle / 90.0;
            if (quarter == Math.Floor(quarter))
            {
                // Exact values for right angles, so page boxes keep integral sizes.
                int q = (int)(((long)quarter % 4 + 4) % 4);
                cos = q == 0 ? 1 : (q == 2 ? -1 : 0);
                sin = q == 1 ? 1 : (q == 3 ? -1 : 0);
            }
            else
            {
                double radians = angle * Math.PI / 180.0;
                cos = Math.Cos(radians);
                sin = Math.Sin(radians);
            }
            return new PdfMatrix(cos, sin, -sin, cos, 0, 0);
        }

        public static PdfMatrix ScaledMatrix(double sx, double sy)
        {
            return new PdfMatrix(sx, 0, 0, sy, 0, 0);
        }

        public static PdfMatrix TranslatedMatrix(double tx, double ty)
        {
            return new PdfMatrix(1, 0, 0, 1, tx, ty);
        }

        /// <summary>
        /// Replaces this matrix with <paramref name="matrix"/> x this (the argument's transform is
        /// applied first), as the PDF cm operator does with the CTM.
        /// </summary>
        public void Multiply(PdfMatrix matrix)
        {
            Multiply(matrix, false);
        }

        /// <summary>
        /// With <paramref name="append"/> this becomes this x <paramref name="matrix"/> (the
        /// argument's transform is applied after this one); otherwise <paramref name="matrix"/> x
        /// this.
        /// </summary>
        public void Multiply(PdfMatrix matrix, bool append)
        {
            if (append)
            {
                Set(this, matrix);
            }
            else
            {
                Set(matrix, this);
            }
        }

        /// <summary>
        /// Prepends a translation: the translation is applied in this matrix's input space
        /// (as Td moves the text line matrix).
        /// </summary>
        public void Translate(double tx, double ty)
        {
            this.tx += tx * m11 + ty * m21;
            this.ty += tx * m12 + ty * m22;
        }

        /// <summary>
        /// Replaces this matrix with its inverse; a singular matrix is left unchanged.
        /// </summary>
        public void Invert()
        {
            double det = m11 * m22 - m12 * m21;
            if (det == 0)
            {
                return;
            }
            double a = m22 / det;
            double b = -m12 / det;
            double c = -m21 / det;
            double d = m11 / det;
            double e = -(tx * a + ty * c);
            double f = -(tx * b + ty * d);
            m11 = a;
            m12 = b;
            m21 = c;
            m22 = d;
            tx = e;
            ty = f;
        }

        public PdfPoint TransformPoint(PdfPoint point)
        {
            return TransformPoint(point.X, point.Y);
        }

        public PdfPoint TransformPoint(double x, double y)
        {
            return new PdfPoint(m11 * x + m21 * y + tx, m12 * x + m22 * y + ty);
        }

        /// <summary>
        /// Transforms the points in place.
        /// </summary>
        public void TransformPoints(PdfPoint[] points)
        {
            for (int i = 0; i < points.Length; i++)
            {
                double x = points[i].X;
                double y = points[i].Y;
                points[i].X = m11 * x + m21 * y + tx;
                points[i].Y = m12 * x + m22 * y + ty;
            }
        }

        /// <summary>
        /// Transforms in place the (x, y) pairs stored one after the other in the array.
        /// </summary>
        public void TransformPoints(double[] points)
        {
            for (int i = 0; i + 1 < points.Length; i += 2)
            {
                double x = points[i];
                double y = points[i + 1];
                points[i] = m11 * x + m21 * y + tx;
                points[i + 1] = m12 * x + m22 * y + ty;
            }
        }

        /// <summary>
        /// Transforms the vectors in place, without the translation.
        /// </summary>
        public void TransformVectors(PdfPoint[] vectors)
        {
            for (int i = 0; i < vectors.Length; i++)
            {
                double x = vectors[i].X;
                double y = vectors[i].Y;
                vectors[i].X = m11 * x + m21 * y;
                vectors[i].Y = m12 * x + m22 * y;
            }
        }

        /// <summary>
        /// Transforms the four corners of the rectangle and returns their bounding box as
        /// { minX, minY, maxX, maxY }.
        /// </summary>
        public double[] TransformRectangle(double x1, double y1, double x2, double y2)
        {
            double[] p = new double[] { x1, y1, x2, y1, x2, y2, x1, y2 };
            TransformPoints(p);
            double minX = Math.Min(Math.Min(p[0], p[2]), Math.Min(p[4], p[6]));
            double minY = Math.Min(Math.Min(p[1], p[3]), Math.Min(p[5], p[7]));
            double maxX = Math.Max(Math.Max(p[0], p[2]), Math.Max(p[4], p[6]));
            double maxY = Math.Max(Math.Max(p[1], p[3]), Math.Max(p[5], p[7]));
            return new double[] { minX, minY, maxX, maxY };
        }

        // this = first x second (first applied first).
        private void Set(PdfMatrix first, PdfMatrix second)
        {
            double a = first.m11 * second.m11 + first.m12 * second.m21;
            double b = first.m11 * second.m12 + first.m12 * second.m22;
            double c = first.m21 * second.m11 + first.m22 * second.m21;
            double d = first.m21 * second.m12 + first.m22 * second.m22;
            double e = first.tx * second.m11 + first.ty * second.m21 + second.tx;
            double f = first.tx * second.m12 + first.ty * second.m22 + second.ty;
            m11 = a;
            m12 = b;
            m21 = c;
            m22 = d;
            tx = e;
            ty = f;
        }
    }
}
