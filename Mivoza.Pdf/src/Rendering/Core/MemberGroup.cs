using System.Text;
using System.ComponentModel;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Rendering.Core
{
	/// <summary>
	/// Graphic path.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class GraphicPath
	{
		/// <summary>
		/// Pending offset added to the next relative move only; MoveToRelative clears it after use.
		/// </summary>
		private double offsetX = 0;
		private double offsetY = 0;
		/// <summary>
		/// Last end point set by MoveTo, LineTo or CurveTo; relative commands add their deltas to
		/// it. ClosePath and AppendPath leave it unchanged.
		/// </summary>
		private double currentX;
		private double currentY;
		private GraphicPathItem firstItem;
		/// <summary>
		/// Running count of coordinate values, two per point, kept in step by every method that
		/// adds or removes items.
		/// </summary>
		private int pointCount;
		private GraphicPathItem lastItem;

		/// <summary>
		/// Create new graphic path.
		/// </summary>
		internal GraphicPath()
		{
			// A new path always starts with a move to (0, 0), so firstItem and lastItem are never
			// null.
			ConnectDirectory();
		}

		/// <summary>
		/// Create new graphic path.
		/// </summary>
		internal GraphicPath(GraphicPathItem item)
		{
			firstItem = item;
			lastItem = item;
			pointCount = item.Points.Length;
		}

		/// <summary>
		/// Create new graphic path from existing graphic path.
		/// </summary>
		/// <param name="path">Graphic path.</param>
		internal GraphicPath(GraphicPath path)
		{
			// Deep copy: each item and its points array are cloned, so transforming the copy
			// leaves the source path unchanged.
			firstItem = new GraphicPathItem(path.firstItem);
			lastItem = firstItem;
			pointCount = firstItem.Points.Length;
			GraphicPathItem item = path.firstItem.Next;
			while (item != null)
			{
				ChangeVector(new GraphicPathItem(item));
				item = item.Next;
			}
		}

		/// <summary>
		/// Get start point of path.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public GraphicPathItem Start
		{
			get
			{
				return this.firstItem;
			}
		}

		/// <summary>
		/// Get number of points.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int PointCount
		{
			get
			{
				return this.pointCount;
			}
		}

		/// <summary>
		/// Get points array.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public double[] Points
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Get operators array.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public byte[] Operators
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Get current graphic path item.
		/// </summary>
		internal GraphicPathItem HidePane
		{
			get
			{
				return this.lastItem;
			}
		}

		/// <summary>
		/// Compute bounds of graphic path points.
		/// </summary>
		internal void SortOutline(ref double minX, ref double minY, ref double maxX, ref double maxY)
		{
			// Sentinels: a path with no coordinates gives min 999999 and max -999999, an inverted
			// box. Points beyond ±999999 are still taken, since every point is compared.
			minX = 999999F;
			minY = 999999F;
			maxX = -999999F;
			maxY = -999999F;
			double[] points = null;
			GraphicPathItem item = this.firstItem;
			while (item != null)
			{
				points = item.Points;
				// Assumes an even number of values per item; an odd count would read past the end
				// of the array.
				for (int i = 0; i < points.Length; i += 2)
				{
					if (points[i] < minX)
					{
						minX = points[i];
					}
					if (points[i] > maxX)
					{
						maxX = points[i];
					}
					if (points[i + 1] < minY)
					{
						minY = points[i + 1];
					}
					if (points[i + 1] > maxY)
					{
						maxY = points[i + 1];
					}
				}
				item = item.Next;
			}
		}

		/// <summary>
		/// Create new path item.
		/// </summary>
		internal void ConnectDirectory()
		{
			this.firstItem = new GraphicPathItem();
			this.lastItem = this.firstItem;
			this.offsetX = 0;
			this.offsetY = 0;
			this.currentX = 0;
			this.currentY = 0;
			this.firstItem.ItemCommand = GraphicPathItem.CmdMoveTo;
			this.firstItem.Points = new double[2];
			this.pointCount = 2;
		}

		/// <summary>
		/// Add graphic path items.
		/// </summary>
		internal void ResolveProcess(GraphicPath path)
		{
			// Links the other path's items rather than copying them, so both paths share them from
			// here on, and later changes to either show in the other.
			this.lastItem.Next = path.Start;
			this.lastItem = path.HidePane;
			this.pointCount += path.PointCount;
		}

		/// <summary>
		/// Add a graphic path item.
		/// </summary>
		internal void ChangeVector(GraphicPathItem item)
		{
			this.lastItem.Next = item;
			this.lastItem = item;
			this.pointCount += item.Points.Length;
		}

		/// <summary>
		/// Remove first path item.
		/// </summary>
		internal void GenerateBookmark()
		{
			// A single-item path is left unchanged, so the path never becomes empty.
			if (this.firstItem.Next != null)
			{
				this.firstItem = this.firstItem.Next;
				// Subtracts two on the assumption that the first item is a move to with one point.
				this.pointCount -= 2;
			}
		}

		/// <summary>
		/// Insert start point of path.
		/// </summary>
		internal void ReduceReference(double x, double y)
		{
			GraphicPathItem item = new GraphicPathItem();
			item.ItemCommand = GraphicPathItem.CmdMoveTo;
			item.Points = new double[]{x, y};
			item.Next = this.firstItem;
			this.firstItem = item;
			this.pointCount += 2;
		}

		/// <summary>
		/// Close path.
		/// </summary>
		internal void EnableOutline()
		{
			GraphicPathItem item = new GraphicPathItem();
			item.ItemCommand = GraphicPathItem.CmdClose;
			item.Points = new double[]{};
			this.ChangeVector(item);
		}

		/// <summary>
		/// Get current point.
		/// </summary>
		private void GetCurrentPoint(out double x, out double y)
		{
			x = this.currentX;
			y = this.currentY;
		}

		/// <summary>
		/// Set offset for the next relative move.
		/// </summary>
		internal void TestEditor(double x, double y)
		{
			this.offsetX = x;
			this.offsetY = y;
		}

		/// <summary>
		/// Add move item to path.
		/// </summary>
		internal void ChangeOutline(double x, double y)
		{
			GraphicPathItem item = new GraphicPathItem();
			item.ItemCommand = GraphicPathItem.CmdMoveTo;
			item.Points = new double[]{x, y};
			this.ChangeVector(item);
			this.currentX = x;
			this.currentY = y;
		}

		/// <summary>
		/// Add relative move item to path.
		/// </summary>
		internal void AllocateDomain(double x, double y)
		{
			double pointX;
			double pointY;
			this.GetCurrentPoint(out pointX, out pointY);
			// Offset and current point are both added. Example: current (10, 5), offset (2, 0),
			// delta (1, 1) gives a move to (13, 6).
			ChangeOutline(this.offsetX + pointX + x, this.offsetY + pointY + y);
			this.offsetX = this.offsetY = 0;
		}

		/// <summary>
		/// Add line to path.
		/// </summary>
		internal void AllocateConnection(double x, double y)
		{
			GraphicPathItem item = new GraphicPathItem();
			item.ItemCommand = GraphicPathItem.CmdLineTo;
			item.Points = new double[]{x, y};
			this.ChangeVector(item);
			this.currentX = x;
			this.currentY = y;
		}

		/// <summary>
		/// Add relative line to path.
		/// </summary>
		internal void BuildDomain(double x, double y)
		{
			double pointX;
			double pointY;
			this.GetCurrentPoint(out pointX, out pointY);
			// Unlike MoveToRelative, the pending offset is not applied here.
			this.AllocateConnection(pointX + x, pointY + y);
		}

		/// <summary>
		/// Add cubic curve to path.
		/// </summary>
		internal void DisconnectBookmark(double control1X, double control1Y, double control2X, double control2Y, double x, double y)
		{
			GraphicPathItem item = new GraphicPathItem();
			item.ItemCommand = GraphicPathItem.CmdCCurve;
			item.Points = new double[]{control1X, control1Y, control2X, control2Y, x, y};
			this.ChangeVector(item);
			this.currentX = x;
			this.currentY = y;
		}

		/// <summary>
		/// Add relative cubic curve to path.
		/// </summary>
		internal void OpenPath(double dx1, double dy1, double dx2, double dy2, double dx3, double dy3)
		{
			double pointX;
			double pointY;
			this.GetCurrentPoint(out pointX, out pointY);
			// Each delta is relative to the previous control point, not to the start. Example:
			// start (0, 0) with deltas (1, 0), (1, 0), (1, 0) gives (1, 0), (2, 0), (3, 0).
			this.DisconnectBookmark(pointX + dx1, pointY + dy1, pointX + dx1 + dx2, pointY + dy1 + dy2, pointX + dx1 + dx2 + dx3, pointY + dy1 + dy2 + dy3);
		}

		/// <summary>
		/// Add quadratic curve to path as a cubic curve.
		/// </summary>
		internal void UnregisterProcess(double controlX, double controlY, double x, double y)
		{
			double startX = 0;
			double startY = 0;
			// Start point is read from the last item; after a close or any other command it falls
			// back to (0, 0).
			if (this.lastItem.ItemCommand == GraphicPathItem.CmdMoveTo || this.lastItem.ItemCommand == GraphicPathItem.CmdLineTo)
			{
				startX = this.lastItem.Points[0];
				startY = this.lastItem.Points[1];
			}
			else if (this.lastItem.ItemCommand == GraphicPathItem.CmdCCurve)
			{
				startX = this.lastItem.Points[4];
				startY = this.lastItem.Points[5];
			}

			// Degree elevation: each cubic control lies two thirds of the way from an end point
			// toward the quadratic control. Example: start 0, control 3, end 6 gives controls 2
			// and 4.
			double control1X = (startX + controlX * 2) / 3;
			double control1Y = (startY + controlY * 2) / 3;
			double control2X = (x + controlX * 2) / 3;
			double control2Y = (y + controlY * 2) / 3;
			this.DisconnectBookmark(control1X, control1Y, control2X, control2Y, x, y);
		}

		/// <summary>
		/// Transform graphic path.
		/// </summary>
		internal void ToggleStore(PdfMatrix matrix)
		{
			GraphicPathItem item = this.firstItem;
			while (item != null)
			{
				item.Transform(matrix);
				item = item.Next;
			}
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			GraphicPathItem item = this.firstItem;
			while (item != null)
			{
				builder.Append(item.ToString() + " ");
				item = item.Next;
			}

			return builder.ToString();
		}
	}

	/// <summary>
	/// Path item.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class GraphicPathItem
	{
		/// <summary>
		/// Stop.
		/// </summary>
		public const int CmdStop = 0;

		/// <summary>
		/// Move to.
		/// </summary>
		public const int CmdMoveTo = 1;

		/// <summary>
		/// Line to.
		/// </summary>
		public const int CmdLineTo = 2;

		/// <summary>
		/// Cubic curve.
		/// </summary>
		public const int CmdCCurve = 3;

		/// <summary>
		/// V curve.
		/// </summary>
		public const int CmdVCurve = 4;

		/// <summary>
		/// Y curve.
		/// </summary>
		public const int CmdYCurve = 5;

		/// <summary>
		/// Close.
		/// </summary>
		public const int CmdClose = 6;

		/// <summary>
		/// EndPoly.
		/// </summary>
		public const int CmdEndPoly = 0x0f;

		/// <summary>
		/// Mask.
		/// </summary>
		public const int CmdMask = 0x0f;

		internal const int FlagNone = 0;

		/// <summary>
		/// Flag bits sit above CmdMask, so command and flags can share one byte.
		/// </summary>
		internal const int FlagBit4 = 1 << 4;

		internal const int FlagBit5 = 1 << 5;

		internal const int FlagBit6 = 1 << 6;

		internal const int FlagBit7 = 1 << 7;

		/// <summary>
		/// All flags.
		/// </summary>
		internal const int FlagAll = (1 << 4) | (1 << 5) | (1 << 6) | (1 << 7);

		/// <summary>
		/// Command.
		/// </summary>
		private byte command;

		/// <summary>
		/// Points coordinates.
		/// </summary>
		private double[] points;

		private GraphicPathItem next;

		internal GraphicPathItem()
		{
		}

		/// <summary>
		/// Next is not copied; the caller relinks the items.
		/// </summary>
		internal GraphicPathItem(GraphicPathItem item)
		{
			this.command = item.command;
			this.points = (double[])item.Points.Clone();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public byte ItemCommand
		{
			get
			{
				return this.command;
			}
			set
			{
				this.command = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public double[] Points
		{
			get
			{
				return this.points;
			}
			set
			{
				this.points = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public GraphicPathItem Next
		{
			get
			{
				return this.next;
			}
			set
			{
				this.next = value;
			}
		}

		internal void Transform(PdfMatrix matrix)
		{
			if (this.points != null)
			{
				double x;
				double y;
				// Length - 1 bound skips a trailing odd value instead of reading past the end.
				for (int i = 0; i < this.points.Length - 1; i += 2)
				{
					// Row-vector affine form: x' = M11·x + M21·y + TX and y' = M12·x + M22·y + TY.
					// Points are changed in place.
					x = matrix.M11 * this.points[i] + matrix.M21 * this.points[i + 1] + matrix.TX;
					y = matrix.M12 * this.points[i] + matrix.M22 * this.points[i + 1] + matrix.TY;
					this.points[i] = x;
					this.points[i + 1] = y;
				}
			}
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < this.points.Length; i++)
			{
				builder.AppendFormat("{0:0.######} ", this.points[i]);
			}

			// A command of 255 is left out of the text form.
			if (this.command != 255)
			{
				builder.Append(this.command);
			}

			return builder.ToString();
		}
	}
}
