/*
 * Computes the axis-aligned box of a linked list of path items, as minimum x, minimum y, maximum x
 * and maximum y, after mapping each point through a matrix. The state overload passes the CTM,
 * line width and miter limit on, without the origin. The main overload seeds the box from the
 * first point and may add the mapped origin. It then folds in each move, line and curve point and
 * may widen the box for the stroke.
 */
using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class PathBounds
	{
		/// <summary>
        /// Initializes a new instance of the <see cref="PathBounds"/> class.
		/// </summary>
		public PathBounds ()
		{
		}

		internal static double[] GetBounds(GraphicPathItem item, PdfGraphicsState state, bool includeStroke)
		{
			return GetBounds(item, state.CTM, state.LineWidth, state.MiterLimit, includeStroke, false);
		}

		internal static double[] GetBounds(GraphicPathItem item, PdfMatrix matrix, double lineWidth, double miterLimit, bool includeStroke, bool includeOrigin)
		{
			// Stays all zeros when item is null, so an empty path yields a box at the origin,
			// widened only by any stroke margin.
			double[] bounds = new double[4];
			PdfPoint point = new PdfPoint();
			if (item != null)
			{
				// Seeding from the first mapped point lets IncludePoint compare against real
				// coordinates instead of sentinel extremes.
				point.X = item.Points[0];
				point.Y = item.Points[1];
				point = matrix.TransformPoint(point);
				bounds[0] = bounds[2] = point.X;
				bounds[1] = bounds[3] = point.Y;
			}

			if (includeOrigin)
			{
				point.X = 0;
				point.Y = 0;
				point = matrix.TransformPoint(point);
				bounds = IncludePoint(bounds, point);
			}

			while (item != null)
			{
				switch (item.ItemCommand)
				{
					case GraphicPathItem.CmdMoveTo:
					case GraphicPathItem.CmdLineTo:
						point.X = item.Points[0];
						point.Y = item.Points[1];
						point = matrix.TransformPoint(point);
						bounds = IncludePoint(bounds, point);
						break;
					case GraphicPathItem.CmdCCurve:
						point.X = item.Points[0];
						point.Y = item.Points[1];
						point = matrix.TransformPoint(point);
						bounds = IncludePoint(bounds, point);
						point.X = item.Points[2];
						point.Y = item.Points[3];
						point = matrix.TransformPoint(point);
						bounds = IncludePoint(bounds, point);
						point.X = item.Points[4];
						point.Y = item.Points[5];
						point = matrix.TransformPoint(point);
						bounds = IncludePoint(bounds, point);
						break;
					// These items carry two coordinate pairs, so only four numbers are read; item
					// kinds not listed here, such as close, add nothing.
					case GraphicPathItem.CmdVCurve:
					case GraphicPathItem.CmdYCurve:
						point.X = item.Points[0];
						point.Y = item.Points[1];
						point = matrix.TransformPoint(point);
						bounds = IncludePoint(bounds, point);
						point.X = item.Points[2];
						point.Y = item.Points[3];
						point = matrix.TransformPoint(point);
						bounds = IncludePoint(bounds, point);
						break;
				}

				item = item.Next;
			}

			// Example: line width 2, miter limit 10 and an identity matrix give a margin of 2 * 10
			// * 0.5 = 10 on each side; with miter limit 1, sqrt(2) wins and the margin is about
			// 1.41.
			if (includeStroke)
			{
				// Margin in user space is half the line width times the larger of the miter limit
				// and sqrt(2) (square caps), then mapped through the CTM into device space.
				double margin = lineWidth * System.Math.Max(miterLimit, System.Math.Sqrt(2.0)) * 0.5;
				// A circle of that radius maps to an ellipse whose half-extents in x and y are these.
				double marginX = margin * System.Math.Sqrt(matrix.M11 * matrix.M11 + matrix.M21 * matrix.M21);
				double marginY = margin * System.Math.Sqrt(matrix.M12 * matrix.M12 + matrix.M22 * matrix.M22);
				// Adjust BBox.
				bounds[0] -= marginX;
				bounds[1] -= marginY;
				bounds[2] += marginX;
				bounds[3] += marginY;
			}

			return bounds;
		}

		/// <summary>
		/// Widens bounds in place to cover the point and returns the same array.
		/// </summary>
		private static double[] IncludePoint(double[] bounds, PdfPoint point)
		{
			if (point.X < bounds[0])
			{
				bounds[0] = point.X;
			}

			if (point.Y < bounds[1])
			{
				bounds[1] = point.Y;
			}

			if (point.X > bounds[2])
			{
				bounds[2] = point.X;
			}

			if (point.Y > bounds[3])
			{
				bounds[3] = point.Y;
			}

			return bounds;
		}
	}
}
