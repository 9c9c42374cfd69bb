/*
 * Integer axis-aligned rectangle stored as two corner points, with helpers that build it from
 * doubles, put its corners in order, intersect, unite, compare and export it as a four-number
 * array. Intersect and Union treat a box whose X1 exceeds X2 as a pass-through value and a box
 * with X1 equal to X2 as empty. Fields are public and mutable, and the static helpers can return
 * one of their arguments itself rather than a copy.
 */
using System;
using System.ComponentModel;

namespace Mivoza.Pdf.Rendering.Core
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class BoundingBox
	{
		#region Fields

		/// <summary>
		/// Corners, normally with (X1,Y1) the lower values and (X2,Y2) the upper; only the double
		/// constructor and Normalize enforce that order.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int X1, Y1, X2, Y2;

		#endregion
		#region Constructors and Destructors

		/// <summary>
		/// Create an empty BBox
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public BoundingBox()
		{
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public BoundingBox(int x1, int y1, int x2, int y2)
		{
			// Stored as given without reordering; call Normalize if the corners may be swapped.
			X1 = x1;
			X2 = x2;
			Y1 = y1;
			Y2 = y2;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public BoundingBox(BoundingBox src)
		{
			X1 = src.X1;
			Y1 = src.Y1;
			X2 = src.X2;
			Y2 = src.Y2;
		}

		/// <summary>
		/// Create a BBox based on the given coordinates
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public BoundingBox(double x1, double y1, double x2, double y2)
		{
			// Swapping first ensures the rounding below widens the true low and high edges.
			if (x1 > x2)
			{
				double t = x2;
				x2 = x1;
				x1 = t;
			}

			if (y1 > y2)
			{
				double t = y2;
				y2 = y1;
				y1 = t;
			}

			// Low edges round down and high edges round up so the box covers the input, while the
			// 0.001 tolerance stops near-integers from growing it, e.g. x1 = 1.9995 floors to 2
			// rather than 1 and x2 = 5.0004 ceils to 5 rather than 6.
			X1 = (int)Math.Floor(x1 + 0.001);
			Y1 = (int)Math.Floor(y1 + 0.001);
			X2 = (int)Math.Ceiling(x2 - 0.001);
			Y2 = (int)Math.Ceiling(y2 - 0.001);
		}

		#endregion
		#region Properties

		/// <summary>
		/// Width
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int Width
		{
			get
			{
				// Negative when X1 > X2, since nothing here normalizes first.
				return X2 - X1;
			}
		}

		/// <summary>
		/// Height
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int Height
		{
			get
			{
				return Y2 - Y1;
			}
		}

		#endregion
		#region Methods

		/// <summary>
		/// Normalizes the box (exchange the coords if required)
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Normalize()
		{
			if (X1 > X2)
			{
				int t = X2;
				X2 = X1;
				X1 = t;
			}

			if (Y1 > Y2)
			{
				int t = Y2;
				Y2 = Y1;
				Y1 = t;
			}
		}

		/// <summary>
		/// Convert to PDF Array
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public double[] ToArray()
		{
			// Same X1, Y1, X2, Y2 order as ToString.
			return new[]
				   {
					   (double)X1,
					   (double)Y1,
					   (double)X2,
					   (double)Y2
				   };
		}

		/// <summary>
		/// Intersect two boxes
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static BoundingBox Intersect(BoundingBox a, BoundingBox b)
		{
			// An inverted x-range in either box makes the other box the result, returned as the
			// same object. Only the x-range is checked here and below.
			if (a.X1 > a.X2)
			{
				return b;
			}
			else if (b.X1 > b.X2)
			{
				return a;
			}

			var r = new BoundingBox(0, 0, 0, 0);

			// Zero width gives an all-zero box; a zero-height box goes through the general path
			// instead.
			if (a.X1 == a.X2 || b.X1 == b.X2)
			{
				return r;
			}

			// Largest low edges and smallest high edges, e.g. [0 0 10 10] with [5 5 20 20] gives
			// [5 5 10 10].
			r.X1 = a.X1 < b.X1 ? b.X1 : a.X1;
			r.Y1 = a.Y1 < b.Y1 ? b.Y1 : a.Y1;
			r.X2 = a.X2 > b.X2 ? b.X2 : a.X2;
			r.Y2 = a.Y2 > b.Y2 ? b.Y2 : a.Y2;

			// They don't intersect, NULL them
			if (r.X2 < r.X1 || r.Y2 < r.Y1)
			{
				r.X1 = r.Y1 = r.X2 = r.Y2 = 0;
			}

			return r;
		}

		/// <summary>
		/// Intersect two boxes
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void Intersect(BoundingBox a, BoundingBox b, ref BoundingBox r)
		{
			// Follows the returning overload, but in the pass-through cases r becomes a reference
			// to a or b, and otherwise the object r already holds is overwritten, so r must be
			// non-null then.
			if (a.X1 > a.X2)
			{
				r = b;
				return;
			}
			else if (b.X1 > b.X2)
			{
				r = a;
				return;
			}

			if (a.X1 == a.X2 || b.X1 == b.X2)
			{
				r.X1 = r.Y1 = r.X2 = r.Y2 = 0;
				return;
			}

			r.X1 = a.X1 < b.X1 ? b.X1 : a.X1;
			r.Y1 = a.Y1 < b.Y1 ? b.Y1 : a.Y1;
			r.X2 = a.X2 > b.X2 ? b.X2 : a.X2;
			r.Y2 = a.Y2 > b.Y2 ? b.Y2 : a.Y2;

			// They don't intersect, NULL them
			if (r.X2 < r.X1 || r.Y2 < r.Y1)
			{
				r.X1 = r.Y1 = r.X2 = r.Y2 = 0;
			}
		}

		/// <summary>
		/// Unite two boxes
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static BoundingBox Union(BoundingBox a, BoundingBox b)
		{
			var r = new BoundingBox(0, 0, 0, 0);

			// Unlike Intersect, the inverted box itself is returned here, not the other one.
			if (a.X1 > a.X2)
			{
				return a;
			}
			else if (b.X1 > b.X2)
			{
				return b;
			}

			if (a.X1 == a.X2)
			//If a is empty, just return b
			{
				return b;
			}

			if (b.X1 == b.X2)
			//If b is empty, just return a
			{
				return a;
			}

			// Smallest low edges and largest high edges, e.g. [0 0 10 10] with [5 5 20 20] gives
			// [0 0 20 20].
			r.X1 = a.X1 < b.X1 ? a.X1 : b.X1;
			r.Y1 = a.Y1 < b.Y1 ? a.Y1 : b.Y1;
			r.X2 = a.X2 > b.X2 ? a.X2 : b.X2;
			r.Y2 = a.Y2 > b.Y2 ? a.Y2 : b.Y2;

			return r;
		}

		/// <summary>
		/// Compares two Bboxes
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static bool AreEqual(BoundingBox a, BoundingBox b)
		{
			// Field-by-field, so the same area with swapped corners compares unequal.
			if (a.X1 == b.X1 && a.Y1 == b.Y1 && a.X2 == b.X2 && a.Y2 == b.Y2)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Formats as "[X1 Y1 X2 Y2]", e.g. "[0 0 10 10]".
		/// </summary>
		public override string ToString()
		{
			return $"[{X1} {Y1} {X2} {Y2}]";
		}

		#endregion
	}
}
