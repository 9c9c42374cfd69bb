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

		/// <summary>
		/// Bounds come back as [minX, minY, maxX, maxY] in device space after the CTM.
		/// </summary>
		internal static double[] GetBounds(GraphicPathItem item, PdfGraphicsState state, bool includeStroke)
		{
			return GetBounds(item, state.CTM, state.LineWidth, state.MiterLimit, includeStroke, false);
		}

		internal static double[] GetBounds(GraphicPathItem item, PdfMatrix matrix, double lineWidth, double miterLimit, bool includeStroke, bool includeOrigin)
		{
			double[] bounds = new double[4];
			PdfPoint point = new PdfPoint();
			// A null item gives the box [0, 0, 0, 0].
			if (item != null)
			{
				// Seeds the box with the first point, so the box is never inverted.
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
					// Control points are included as well, so the box holds the whole curve but
					// may be larger than it.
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
					// Only the first two points are read for these commands.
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

			if (includeStroke)
			{
				// Margin is half the larger of sin(miterLimit/2) and the line width. Example:
				// width 2 and miter limit 10 gives max(sin 5, 2)·0.5 = 1.
				double margin = System.Math.Max(System.Math.Sin(miterLimit * 0.5), lineWidth) * 0.5;
				// Adjust BBox.
				bounds[0] -= margin;
				bounds[1] -= margin;
				bounds[2] += margin;
				bounds[3] += margin;
			}

			return bounds;
		}

		/// <summary>
		/// Widens the box in place and returns the same array.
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
