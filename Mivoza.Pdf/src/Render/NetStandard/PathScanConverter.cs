/*
 * Converts PDF paths into a list of non-horizontal edges in sub-pixel device coordinates, for
 * filling directly or after outlining a stroke. SortOutline resets all state for a new clip box,
 * then ReduceReference or one of the four stroke methods flatten curves into polylines and add one
 * edge per polygon side. ConnectDirectory then sorts the edges by first sub-scanline and derives
 * the horizontal crossing range and pixel bounds. After that the caller moves down the
 * sub-scanlines in turn, calling ResolveProcess for each and GenerateBookmark after it, which
 * activate, sample and retire edges through the shared walking list.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Scan converter shared by the fill and stroke calls: flattens paths, outlines strokes (joins,
    /// caps and dashes) and keeps the edge list that ScanlineCoverageFiller walks. Coordinates are kept in
    /// sub-pixels, 17 per pixel across and 15 per pixel down (RasterizerConstants.Count17 / Count15).
    /// </summary>
    internal class PathScanConverter
    {
        /// <summary>
        /// Every edge, sorted by its first sub-scanline once ConnectDirectory has run.
        /// </summary>
        internal List<ScanConverterEdge> activeLine = new List<ScanConverterEdge>();

        /// <summary>
        /// Crossings of the current sub-scanline, sorted by X.
        /// </summary>
        internal List<ScanlineCrossing> scans = new List<ScanlineCrossing>();

        /// <summary>
        /// Edges that cross the current sub-scanline. ResolveProcess adds to it and
        /// GenerateBookmark steps and prunes it, always in the same relative order.
        /// </summary>
        private List<ScanConverterEdge> walking = new List<ScanConverterEdge>();

        /// <summary>
        /// The clip in device pixels. The four ints below are the same box scaled to sub-pixels,
        /// used to cut edges in AddEdge and crossings in ConnectDirectory.
        /// </summary>
        private BoundingBox clip = new BoundingBox(0, 0, 0, 0);
        private int clipLeft, clipRight, clipTop, clipBottom;
        /// <summary>
        /// Smallest and largest sub-pixel X of any edge at its first and last sampled rows. Edges
        /// are straight, so these endpoints hold each edge's extremes.
        /// </summary>
        private double minX, maxX;
        /// <summary>
        /// First and last sub-scanline (inclusive) that any edge samples. ConnectDirectory turns
        /// them into pixel rows.
        /// </summary>
        private int firstScan, lastScan;

        // Axis-aligned rectangle seen by the last fill (device pixels), for grid snapping.
        private double[] rectangle;
        /// <summary>
        /// Counts only the fill subpaths that reached AddPolygon. A rectangle counts for snapping
        /// only while this is exactly 1.
        /// </summary>
        private int subpathCount;
        /// <summary>
        /// Set by any stroke call, even one that adds nothing, and it turns grid snapping off for
        /// the whole outline.
        /// </summary>
        private bool stroked;

        /// <summary>
        /// Leftmost and rightmost crossing, in sub-pixels.
        /// </summary>
        internal int Left;
        /// <summary>
        /// Both are set by ConnectDirectory and clamp every crossing that ResolveProcess produces,
        /// so crossings beyond the clip collect at its edge and keep their winding.
        /// </summary>
        internal int Right;

        /// <summary>
        /// Device pixel box of the outline, cut to the clip.
        /// </summary>
        internal BoundingBox EditEditor = new BoundingBox(0, 0, 0, 0);

        /// <summary>
        /// True when the outline is one axis-aligned rectangle; EditEditor is then snapped to whole pixels.
        /// </summary>
        internal bool HidePane;

        /// <summary>
        /// Holds no state beyond the field initialisers, so SortOutline must run before any edges
        /// are added.
        /// </summary>
        internal PathScanConverter()
        {
        }

        /// <summary>
        /// Starts a new outline cut to the given device box.
        /// </summary>
        internal void SortOutline(BoundingBox box)
        {
            // Copies the box so later changes to the caller's instance do not move the clip.
            clip = new BoundingBox(box);
            clipLeft = box.X1 * RasterizerConstants.Count17;
            clipRight = box.X2 * RasterizerConstants.Count17;
            clipTop = box.Y1 * RasterizerConstants.Count15;
            clipBottom = box.Y2 * RasterizerConstants.Count15;
            activeLine.Clear();
            scans.Clear();
            walking.Clear();
            // Sentinels chosen so the first edge added replaces them in AddEdge. If no edge is
            // ever added, ConnectDirectory returns before it reads them.
            minX = double.MaxValue;
            maxX = double.MinValue;
            firstScan = int.MaxValue;
            lastScan = int.MinValue;
            rectangle = null;
            subpathCount = 0;
            stroked = false;
            HidePane = false;
            Left = Right = 0;
            EditEditor = new BoundingBox(0, 0, 0, 0);
        }

        /// <summary>
        /// Adds a path to fill; every subpath is closed.
        /// </summary>
        internal void ReduceReference(GraphicPathItem item, PdfMatrix matrix, double flatness)
        {
            // Each subpath is transformed and added as a closed polygon. AddPolygon joins the last
            // point back to the first, so an open subpath is filled as if it were closed.
            foreach (Subpath subpath in Flatten(item, flatness))
            {
                List<double> points = subpath.Points;
                // Fewer than two points (four doubles) cannot enclose area, so the subpath is
                // skipped and not counted.
                if (points.Count < 4)
                {
                    continue;
                }
                // Copies the user-space points so the transform does not change the flattened
                // list.
                double[] device = points.ToArray();
                matrix.TransformPoints(device);
                subpathCount++;
                // Only the first kept subpath is tested as a rectangle. A second one clears the
                // result, because snapping applies to one rectangle alone.
                if (subpathCount == 1)
                {
                    rectangle = AsRectangle(device);
                }
                else
                {
                    rectangle = null;
                }
                AddPolygon(device);
            }
        }

        /// <summary>
        /// Adds the outline of a solid stroke, with the pen of a graphics state.
        /// </summary>
        internal void EnableOutline(GraphicPathItem item, PdfGraphicsState state, PdfMatrix matrix, double flatness, double lineWidth)
        {
            // A null dash with phase 0 makes AddStroke outline the path without dashing. The
            // dashed variant below passes the state's pattern instead.
            AddStroke(item, matrix, flatness, lineWidth, state.LineJoin, state.LineCap, state.MiterLimit, null, 0);
        }

        /// <summary>
        /// Adds the outline of a dashed stroke, with the pen of a graphics state.
        /// </summary>
        internal void UnregisterServer(GraphicPathItem item, PdfGraphicsState state, PdfMatrix matrix, double flatness, double lineWidth)
        {
            AddStroke(item, matrix, flatness, lineWidth, state.LineJoin, state.LineCap, state.MiterLimit, state.DashPattern, state.DashPhase);
        }

        /// <summary>
        /// Adds the outline of a solid stroke, with the pen of a stroke context.
        /// </summary>
        internal void TestEditor(GraphicPathItem item, StrokeContext context, PdfMatrix matrix, double flatness, double lineWidth)
        {
            // Same as EnableOutline, but the join, cap and miter limit come from a StrokeContext
            // instead of a graphics state.
            AddStroke(item, matrix, flatness, lineWidth, context.LineJoin, context.LineCap, context.MiterLimit, null, 0);
        }

        /// <summary>
        /// Adds the outline of a dashed stroke, with the pen of a stroke context.
        /// </summary>
        internal void ChangeOutline(GraphicPathItem item, StrokeContext context, PdfMatrix matrix, double flatness, double lineWidth)
        {
            AddStroke(item, matrix, flatness, lineWidth, context.LineJoin, context.LineCap, context.MiterLimit, context.DashPattern, context.DashPhase);
        }

        /// <summary>
        /// Ends the outline: sorts the edges and works out Left, Right, EditEditor and HidePane.
        /// </summary>
        internal void ConnectDirectory()
        {
            // A stable sort keeps edges of one start line in insertion order.
            List<ScanConverterEdge> sorted = new List<ScanConverterEdge>(activeLine);
            // Replaces the list in place so callers that hold the activeLine reference see the
            // sorted order.
            activeLine.Clear();
            activeLine.AddRange(MergeSortByY(sorted));
            scans.Clear();
            walking.Clear();
            // With no edges, minX and the other extents still hold their sentinels, so bounds are
            // zeroed here instead of derived.
            if (activeLine.Count == 0)
            {
                HidePane = false;
                EditEditor = new BoundingBox(0, 0, 0, 0);
                Left = Right = 0;
                return;
            }
            // Crossing range in sub-pixels: edge extents rounded outward and clamped to the clip.
            // When the outline lies wholly left or right of the clip, Right would fall below Left,
            // so it is pulled up to make an empty span.
            Left = Math.Max(clipLeft, (int)Math.Floor(minX));
            Right = Math.Min(clipRight, (int)Math.Ceiling(maxX));
            if (Right < Left)
            {
                Right = Left;
            }
            // FloorDiv keeps negative sub-pixel values in the pixel to their left. x2 is one past
            // the column that holds Right, e.g. Left 0 and Right 40 give x1 0 and x2 3.
            int x1 = FloorDiv(Left, RasterizerConstants.Count17);
            int x2 = FloorDiv(Right, RasterizerConstants.Count17) + 1;
            // When Right sits exactly on a pixel boundary, that column has no coverage, so it is
            // dropped unless it is the only one. E.g. Right 34 gives x2 3, cut to 2.
            if (Right % RasterizerConstants.Count17 == 0 && x2 - 1 > x1)
            {
                x2--;
            }
            // Rows follow the same rule as columns: y2 is one past the row of the last sampled
            // sub-scanline.
            int y1 = FloorDiv(firstScan, RasterizerConstants.Count15);
            int y2 = FloorDiv(lastScan, RasterizerConstants.Count15) + 1;
            // Snapping needs a fill-only outline with a single subpath that AsRectangle found
            // axis-aligned in device space.
            HidePane = !stroked && subpathCount == 1 && rectangle != null;
            if (HidePane)
            {
                // Grid snapping: the rectangle's sides go to the nearest pixel boundary, keeping at
                // least one pixel and staying inside the rows and columns that hold crossings.
                int hi = FloorDiv(Right, RasterizerConstants.Count17) + 1;
                // Example: a rectangle from (10.3, 5.6) to (20.7, 8.2) snaps to columns 10 to 21
                // and rows 6 to 8. Each clamp's lower bound is the opposite side plus one, which
                // keeps the box at least one pixel wide and high.
                int sx1 = Clamp((int)Math.Floor(rectangle[0] + 0.5), x1, hi - 1);
                int sx2 = Clamp((int)Math.Floor(rectangle[2] + 0.5), sx1 + 1, hi);
                int sy1 = Clamp((int)Math.Floor(rectangle[1] + 0.5), y1, y2 - 1);
                int sy2 = Clamp((int)Math.Floor(rectangle[3] + 0.5), sy1 + 1, y2);
                x1 = sx1;
                x2 = sx2;
                y1 = sy1;
                y2 = sy2;
            }
            // The result never leaves the clip, snapped or not.
            EditEditor = BoundingBox.Intersect(new BoundingBox(x1, y1, x2, y2), clip);
        }

        /// <summary>
        /// Makes the edges that start at or above sub-scanline y active and lists the crossings of
        /// that sub-scanline.
        /// </summary>
        internal void ResolveProcess(int y, ref int index)
        {
            // index is the caller's cursor into the sorted activeLine, so each edge is taken at
            // most once per outline. An edge whose range already ended before y, which happens
            // only when rows are skipped, is consumed without becoming active.
            while (index < activeLine.Count && activeLine[index].Y <= y)
            {
                ScanConverterEdge edge = activeLine[index++];
                // New edges are placed directly on row y. Edges already walking carry the X
                // reached by the last GenerateBookmark, so y must be the row right after that step
                // or the two kinds disagree.
                edge.CurrentX = edge.X + (y - edge.Y) * edge.DxDy;
                edge.CurrentY = y;
                if (y < edge.YEnd)
                {
                    walking.Add(edge);
                }
            }
            scans.Clear();
            for (int i = 0; i < walking.Count; i++)
            {
                ScanConverterEdge edge = walking[i];
                // Rounds to the nearest sub-pixel, e.g. 33.5 gives 34 and 33.4 gives 33, then
                // clamps to the span set in ConnectDirectory.
                int x = (int)Math.Floor(edge.CurrentX + 0.5);
                if (x < Left)
                {
                    x = Left;
                }
                else if (x > Right)
                {
                    x = Right;
                }
                // The crossing weight is the edge's direction: +1 for edges that ran downward in
                // device space and -1 for those flipped in AddEdge.
                scans.Add(new ScanlineCrossing(x, edge.Dir));
            }
            // Insertion sort: the order changes little from one sub-scanline to the next.
            for (int i = 1; i < scans.Count; i++)
            {
                ScanlineCrossing s = scans[i];
                int j = i - 1;
                while (j >= 0 && scans[j].X > s.X)
                {
                    scans[j + 1] = scans[j];
                    j--;
                }
                scans[j + 1] = s;
            }
        }

        /// <summary>
        /// Steps the active edges to the next sub-scanline and drops the finished ones; the crossing
        /// list is emptied once no edge is left.
        /// </summary>
        internal void GenerateBookmark()
        {
            // Compacts the list in place, keeping the order of surviving edges, so the next
            // insertion sort starts from nearly sorted crossings.
            int n = 0;
            for (int i = 0; i < walking.Count; i++)
            {
                ScanConverterEdge edge = walking[i];
                // One step down moves X by the slope, because DxDy is X change per sub-scanline.
                edge.CurrentY++;
                edge.CurrentX += edge.DxDy;
                // YEnd is exclusive, so an edge is kept only while its new row is still inside its
                // range.
                if (edge.CurrentY < edge.YEnd)
                {
                    walking[n++] = edge;
                }
            }
            walking.RemoveRange(n, walking.Count - n);
            if (walking.Count == 0)
            {
                // Clearing here keeps stale crossings from a finished outline from being read
                // again when no edge remains.
                scans.Clear();
            }
        }

        #region Edges

        /// <summary>
        /// device holds x,y pairs. The modulo links the last point back to the first, so every
        /// polygon is closed.
        /// </summary>
        private void AddPolygon(double[] device)
        {
            int count = device.Length / 2;
            for (int i = 0; i < count; i++)
            {
                int j = (i + 1) % count;
                AddEdge(device[2 * i], device[2 * i + 1], device[2 * j], device[2 * j + 1]);
            }
        }

        /// <summary>
        /// Coordinates come in device pixels and leave in sub-pixels, X scaled by Count17 and Y by
        /// Count15.
        /// </summary>
        private void AddEdge(double x0, double y0, double x1, double y1)
        {
            // Coordinates beyond the rasteriser's range are pulled back to it.
            x0 = Math.Max(RasterizerConstants.MinLimit, Math.Min(RasterizerConstants.MaxLimit, x0)) * RasterizerConstants.Count17;
            x1 = Math.Max(RasterizerConstants.MinLimit, Math.Min(RasterizerConstants.MaxLimit, x1)) * RasterizerConstants.Count17;
            y0 = Math.Max(RasterizerConstants.MinLimit, Math.Min(RasterizerConstants.MaxLimit, y0)) * RasterizerConstants.Count15;
            y1 = Math.Max(RasterizerConstants.MinLimit, Math.Min(RasterizerConstants.MaxLimit, y1)) * RasterizerConstants.Count15;
            // Math.Max and Math.Min pass a NaN through, so a NaN input is still caught after
            // clamping. Horizontal edges never cross a sample centre and add no winding, so they
            // are dropped.
            if (double.IsNaN(x0) || double.IsNaN(x1) || double.IsNaN(y0) || double.IsNaN(y1) || y0 == y1)
            {
                return;
            }
            int dir = 1;
            // Edges are stored top to bottom. Dir records whether the original ran downward (+1)
            // or upward (-1), which is what the nonzero and even-odd counts need.
            if (y0 > y1)
            {
                double t = x0; x0 = x1; x1 = t;
                t = y0; y0 = y1; y1 = t;
                dir = -1;
            }
            // Sub-scanline iy is sampled at its centre, iy + 0.5.
            double top = Math.Max(Math.Ceiling(y0 - 0.5), clipTop);
            // Example: y0 10.2 and y1 13.9 give top 10 and bottom 14, so rows 10 to 13 are
            // sampled, at centres 10.5 to 13.5, all inside the edge. The clip cuts both ends.
            double bottom = Math.Min(Math.Ceiling(y1 - 0.5), clipBottom);
            // An edge that spans no sample centre inside the clip adds nothing.
            if (top >= bottom)
            {
                return;
            }
            double dxdy = (x1 - x0) / (y1 - y0);
            ScanConverterEdge edge = new ScanConverterEdge();
            edge.Y = (int)top;
            edge.YEnd = (int)bottom;
            // X is moved from the true start to the centre of the first sampled row, so
            // ResolveProcess and GenerateBookmark only add multiples of the slope.
            edge.X = x0 + (top + 0.5 - y0) * dxdy;
            edge.DxDy = dxdy;
            edge.Dir = dir;
            activeLine.Add(edge);
            double xa = edge.X;
            // X at the last sampled row, YEnd - 1. Together with xa it bounds this edge's reach
            // for minX and maxX.
            double xb = edge.X + (edge.YEnd - 1 - edge.Y) * dxdy;
            minX = Math.Min(minX, Math.Min(xa, xb));
            maxX = Math.Max(maxX, Math.Max(xa, xb));
            firstScan = Math.Min(firstScan, edge.Y);
            lastScan = Math.Max(lastScan, edge.YEnd - 1);
        }

        /// <summary>
        /// Returns min x, min y, max x and max y when the four corners form an axis-aligned
        /// rectangle, and null otherwise. Only an exactly equal closing point is dropped, while
        /// sides are compared with a small tolerance.
        /// </summary>
        private static double[] AsRectangle(double[] p)
        {
            // Drops a closing point that repeats the first one.
            int n = p.Length / 2;
            if (n == 5 && p[0] == p[8] && p[1] == p[9])
            {
                n = 4;
            }
            if (n != 4)
            {
                return null;
            }
            // horizontalFirst means sides run horizontal, vertical, horizontal, vertical from the
            // first corner. verticalFirst is the other order. Either way, corners 0 and 2 are
            // opposite, so they give the bounds.
            bool horizontalFirst = Same(p[1], p[3]) && Same(p[2], p[4]) && Same(p[5], p[7]) && Same(p[6], p[0]);
            bool verticalFirst = Same(p[0], p[2]) && Same(p[3], p[5]) && Same(p[4], p[6]) && Same(p[7], p[1]);
            if (!horizontalFirst && !verticalFirst)
            {
                return null;
            }
            return new double[]
            {
                Math.Min(p[0], p[4]), Math.Min(p[1], p[5]), Math.Max(p[0], p[4]), Math.Max(p[1], p[5])
            };
        }

        private static bool Same(double a, double b)
        {
            // The 1e-6 tolerance is measured in device pixels, because ReduceReference calls
            // AsRectangle after the transform.
            return Math.Abs(a - b) < 1e-6;
        }

        /// <summary>
        /// Bottom-up merge sort on the start row. Ties take from the left run, since only a
        /// strictly smaller Y on the right wins, so the sort is stable. With 0 or 1 edges no pass
        /// runs and a copy is returned.
        /// </summary>
        private static List<ScanConverterEdge> MergeSortByY(List<ScanConverterEdge> edges)
        {
            ScanConverterEdge[] a = edges.ToArray();
            ScanConverterEdge[] tmp = new ScanConverterEdge[a.Length];
            for (int width = 1; width < a.Length; width *= 2)
            {
                for (int lo = 0; lo < a.Length; lo += 2 * width)
                {
                    int mid = Math.Min(lo + width, a.Length), hi = Math.Min(lo + 2 * width, a.Length);
                    int i = lo, j = mid, k = lo;
                    while (i < mid && j < hi)
                    {
                        tmp[k++] = a[j].Y < a[i].Y ? a[j++] : a[i++];
                    }
                    while (i < mid)
                    {
                        tmp[k++] = a[i++];
                    }
                    while (j < hi)
                    {
                        tmp[k++] = a[j++];
                    }
                }
                // The arrays swap roles after each pass, so a always holds the latest merged
                // result.
                ScanConverterEdge[] t = a; a = tmp; tmp = t;
            }
            return new List<ScanConverterEdge>(a);
        }

        private static int FloorDiv(int a, int b)
        {
            // Integer division truncates toward zero, so negatives are shifted first to round
            // down: -1/17 gives -1 and -17/17 gives -1.
            return a < 0 ? (a - (b - 1)) / b : a / b;
        }

        private static int Clamp(int v, int lo, int hi)
        {
            return v < lo ? lo : (v > hi ? hi : v);
        }

        #endregion

        #region Flattening

        private class Subpath
        {
            internal List<double> Points = new List<double>();
            internal bool Closed;
        }

        /// <summary>
        /// Turns a path into polylines (user space); curves are cut so that no chord is further
        /// than flatness from the curve.
        /// </summary>
        private static List<Subpath> Flatten(GraphicPathItem item, double flatness)
        {
            // cx,cy is the current point and sx,sy is the start of the current subpath, the point
            // that close returns to.
            List<Subpath> result = new List<Subpath>();
            Subpath current = null;
            double cx = 0, cy = 0, sx = 0, sy = 0;
            // A flatness that is zero, negative, NaN or infinite would make AddCurve divide by
            // zero or give no bound, so 0.3 is used instead.
            if (flatness <= 0 || double.IsNaN(flatness) || double.IsInfinity(flatness))
            {
                flatness = 0.3;
            }
            for (; item != null; item = item.Next)
            {
                double[] p = item.Points;
                // Only the masked command bits choose the case. Commands that match none of the
                // cases leave the state unchanged.
                int command = item.ItemCommand & GraphicPathItem.CmdMask;
                switch (command)
                {
                    case GraphicPathItem.CmdMoveTo:
                        // Every move starts a new subpath, even if the previous one holds only its
                        // start point. Fill skips such one-point subpaths, while stroke turns them
                        // into cap-only dots.
                        cx = sx = p[0];
                        cy = sy = p[1];
                        current = new Subpath();
                        current.Points.Add(cx);
                        current.Points.Add(cy);
                        result.Add(current);
                        break;
                    case GraphicPathItem.CmdLineTo:
                        // A line or curve with no open subpath, e.g. right after a close, starts
                        // one at the current point.
                        current = Ensure(result, current, cx, cy);
                        cx = p[0];
                        cy = p[1];
                        current.Points.Add(cx);
                        current.Points.Add(cy);
                        break;
                    case GraphicPathItem.CmdCCurve:
                    case GraphicPathItem.CmdVCurve:
                    case GraphicPathItem.CmdYCurve:
                        current = Ensure(result, current, cx, cy);
                        double x1, y1, x2, y2, x3, y3;
                        if (command == GraphicPathItem.CmdCCurve)
                        {
                            x1 = p[0]; y1 = p[1]; x2 = p[2]; y2 = p[3]; x3 = p[4]; y3 = p[5];
                        }
                        else if (command == GraphicPathItem.CmdVCurve)
                        {
                            // This variant uses the current point as the first control point.
                            x1 = cx; y1 = cy; x2 = p[0]; y2 = p[1]; x3 = p[2]; y3 = p[3];
                        }
                        else
                        {
                            // This variant uses the end point as the second control point. p[2],
                            // p[3] serve as both control point and end.
                            x1 = p[0]; y1 = p[1]; x2 = p[2]; y2 = p[3]; x3 = p[2]; y3 = p[3];
                        }
                        // AddCurve appends only points after the start, so the current point is
                        // not repeated.
                        AddCurve(current.Points, cx, cy, x1, y1, x2, y2, x3, y3, flatness);
                        cx = x3;
                        cy = y3;
                        break;
                    case GraphicPathItem.CmdClose:
                        if (current != null)
                        {
                            current.Closed = true;
                            // Drawing after a close starts a new subpath at the start point.
                            current = null;
                        }
                        // The current point returns to the subpath start even when no subpath is
                        // open.
                        cx = sx;
                        cy = sy;
                        break;
                }
            }
            return result;
        }

        private static Subpath Ensure(List<Subpath> result, Subpath current, double x, double y)
        {
            if (current == null)
            {
                current = new Subpath();
                current.Points.Add(x);
                current.Points.Add(y);
                result.Add(current);
            }
            return current;
        }

        private static void AddCurve(List<double> points, double x0, double y0, double x1, double y1, double x2, double y2, double x3, double y3, double flatness)
        {
            // ddx and ddy are the largest second differences of the control polygon, which measure
            // how far the curve bends away from its chord.
            double ddx = Math.Max(Math.Abs(x0 - 2 * x1 + x2), Math.Abs(x1 - 2 * x2 + x3));
            double ddy = Math.Max(Math.Abs(y0 - 2 * y1 + y2), Math.Abs(y1 - 2 * y2 + y3));
            double dd = Math.Sqrt(ddx * ddx + ddy * ddy);
            // Example: dd 40 and flatness 0.3 give sqrt(0.75 × 40 / 0.3) = 10 segments. The count
            // is held between 1 and 500, and a straight curve (dd 0) gets one chord.
            int n = (int)Math.Ceiling(Math.Sqrt(0.75 * dd / flatness));
            if (n < 1 || double.IsNaN(dd))
            {
                n = 1;
            }
            else if (n > 500)
            {
                n = 500;
            }
            for (int i = 1; i <= n; i++)
            {
                // t runs from 1/n to 1, so the last point added is exactly the curve's end point
                // (x3, y3).
                double t = (double)i / n, u = 1 - t;
                double a = u * u * u, b = 3 * u * u * t, c = 3 * u * t * t, d = t * t * t;
                points.Add(a * x0 + b * x1 + c * x2 + d * x3);
                points.Add(a * y0 + b * y1 + c * y2 + d * y3);
            }
        }

        #endregion

        #region Stroking

        /// <summary>
        /// Outlines the stroke in user space as convex pieces (one per segment, join and cap), all
        /// turned the same way so the nonzero rule fills their union, then maps them to the device.
        /// </summary>
        private void AddStroke(GraphicPathItem item, PdfMatrix matrix, double flatness, double lineWidth, PdfLineJoin join, PdfLineCap cap, double miterLimit, double[] dash, double dashPhase)
        {
            // Set before the width test, so even a zero-width stroke turns off snapping for the
            // outline.
            stroked = true;
            double hw = Math.Abs(lineWidth) / 2;
            // Half the pen width is the offset on each side. The absolute value lets a negative
            // width stroke the same as a positive one, and zero or NaN adds nothing.
            if (hw <= 0 || double.IsNaN(hw))
            {
                return;
            }
            if (flatness <= 0 || double.IsNaN(flatness) || double.IsInfinity(flatness))
            {
                flatness = 0.3;
            }
            List<double[]> pieces = new List<double[]>();
            foreach (Subpath subpath in Flatten(item, flatness))
            {
                List<double> points = RemoveRepeats(subpath.Points);
                // A closed stroke needs at least three distinct points. With fewer, the subpath is
                // stroked open with caps.
                bool closed = subpath.Closed && points.Count >= 6;
                // An explicit closing point equal to the start is dropped, because StrokePolyline
                // adds the closing segment itself when closed is true.
                if (closed && points[0] == points[points.Count - 2] && points[1] == points[points.Count - 1])
                {
                    points.RemoveRange(points.Count - 2, 2);
                    closed = points.Count >= 4;
                }
                if (dash != null && HasDash(dash))
                {
                    if (closed)
                    {
                        // For dashing, the closing segment is written out as points so the pattern
                        // continues around it. The dash pieces are then stroked as open lines with
                        // caps.
                        points.Add(points[0]);
                        points.Add(points[1]);
                    }
                    foreach (List<double> on in Dash(points, dash, dashPhase))
                    {
                        StrokePolyline(pieces, on, false, hw, join, cap, miterLimit, flatness);
                    }
                }
                else
                {
                    StrokePolyline(pieces, points, closed, hw, join, cap, miterLimit, flatness);
                }
            }
            foreach (double[] piece in pieces)
            {
                // Each piece is turned to positive area in user space before the transform. The
                // matrix then flips all pieces alike, so they keep one winding.
                if (SignedArea(piece) < 0)
                {
                    Reverse(piece);
                }
                matrix.TransformPoints(piece);
                AddPolygon(piece);
            }
        }

        private static bool HasDash(double[] dash)
        {
            // A pattern with a negative entry, or one whose entries are all zero, counts as no
            // dash and the stroke is drawn solid.
            double sum = 0;
            foreach (double d in dash)
            {
                if (d < 0)
                {
                    return false;
                }
                sum += d;
            }
            return sum > 0;
        }

        private static List<double> RemoveRepeats(List<double> points)
        {
            // Drops only points that repeat the one before within 1e-9, so later steps never
            // divide by a zero segment length.
            List<double> result = new List<double>(points.Count);
            for (int i = 0; i < points.Count; i += 2)
            {
                int n = result.Count;
                if (n >= 2 && Math.Abs(result[n - 2] - points[i]) < 1e-9 && Math.Abs(result[n - 1] - points[i + 1]) < 1e-9)
                {
                    continue;
                }
                result.Add(points[i]);
                result.Add(points[i + 1]);
            }
            return result;
        }

        /// <summary>
        /// Cuts a polyline into its "on" pieces. A zero-length dash becomes a piece of one point
        /// followed by a direction (third pair) so that caps can still be drawn.
        /// </summary>
        private static List<List<double>> Dash(List<double> points, double[] dash, double phase)
        {
            List<List<double>> result = new List<List<double>>();
            // Odd-length arrays repeat once more, e.g. [3] means on 3, off 3.
            int period = dash.Length % 2 == 1 ? dash.Length * 2 : dash.Length;
            // HasDash has already made total positive, so the modulo below is defined.
            double total = 0;
            for (int i = 0; i < period; i++)
            {
                total += dash[i % dash.Length];
            }
            phase %= total;
            // C# % keeps the sign of the dividend, so a negative phase is moved into 0 to total.
            if (phase < 0)
            {
                phase += total;
            }
            int index = 0;
            // Skips whole entries covered by the phase. Example: [3, 1] with phase 4.5 gives phase
            // 0.5 at entry 0, on with 2.5 left. A zero entry at phase 0 stops the skip, so a
            // leading zero-length dash still yields a dot.
            while (phase >= dash[index % dash.Length] && !(dash[index % dash.Length] == 0 && phase == 0))
            {
                phase -= dash[index % dash.Length];
                index = (index + 1) % period;
            }
            // left is the length still to go in the current entry, and even entries are on.
            double left = dash[index % dash.Length] - phase;
            bool on = index % 2 == 0;
            List<double> current = null;
            if (on)
            {
                current = new List<double> { points[0], points[1] };
            }
            for (int i = 0; i + 3 < points.Count; i += 2)
            {
                double x0 = points[i], y0 = points[i + 1], x1 = points[i + 2], y1 = points[i + 3];
                double length = Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
                double ux = (x1 - x0) / length, uy = (y1 - y0) / length;
                double pos = 0;
                // Entries that end inside this segment switch state one at a time. An entry ending
                // exactly at the segment end carries over to the next segment, because the test is
                // strict.
                while (length - pos > left)
                {
                    pos += left;
                    double px = x0 + ux * pos, py = y0 + uy * pos;
                    if (on)
                    {
                        current.Add(px);
                        current.Add(py);
                        // A dash that ends where it began holds one point, so a unit step along
                        // the segment and a NaN pair are added. StrokePolyline reads this as a
                        // direction for its caps.
                        if (current.Count == 2)
                        {
                            current.Add(px + ux);
                            current.Add(py + uy);
                            current.Add(double.NaN);
                            current.Add(double.NaN);
                        }
                        result.Add(current);
                        current = null;
                    }
                    else
                    {
                        current = new List<double> { px, py };
                    }
                    on = !on;
                    index = (index + 1) % period;
                    left = dash[index % dash.Length];
                }
                // The rest of the segment is used up from the current entry before moving on.
                left -= length - pos;
                if (on)
                {
                    current.Add(x1);
                    current.Add(y1);
                }
            }
            // An on dash still open at the end is kept only if it holds at least two points. A
            // lone point here is dropped.
            if (on && current != null && current.Count >= 4)
            {
                result.Add(current);
            }
            return result;
        }

        private static void StrokePolyline(List<double[]> pieces, List<double> points, bool closed, double hw, PdfLineJoin join, PdfLineCap cap, double miterLimit, double flatness)
        {
            // A single point (a zero-length subpath or dash) only shows its caps.
            bool marker = points.Count == 6 && double.IsNaN(points[4]);
            // A marker's NaN pair must not be compared, so only real polylines lose their repeats.
            if (!marker)
            {
                points = RemoveRepeats(points);
            }
            int n = points.Count / 2;
            if (n == 0)
            {
                return;
            }
            if (n == 1 || marker)
            {
                // A lone point has no direction, so it uses +x. A marker uses the unit step stored
                // by Dash. Butt caps draw nothing for a point.
                double dx = 1, dy = 0;
                if (marker)
                {
                    dx = points[2] - points[0];
                    dy = points[3] - points[1];
                }
                if (cap == PdfLineCap.Round)
                {
                    pieces.Add(Circle(points[0], points[1], hw, flatness));
                }
                else if (cap == PdfLineCap.Square)
                {
                    // n is the normal and e the direction, both scaled to hw, giving a square of
                    // side 2hw centred on the point and turned with the line.
                    double nx = -dy * hw, ny = dx * hw, ex = dx * hw, ey = dy * hw;
                    pieces.Add(new double[]
                    {
                        points[0] - ex + nx, points[1] - ey + ny, points[0] + ex + nx, points[1] + ey + ny,
                        points[0] + ex - nx, points[1] + ey - ny, points[0] - ex - nx, points[1] - ey - ny
                    });
                }
                return;
            }
            // A closed polyline also draws the segment from the last point back to the first,
            // since j wraps to 0.
            int segments = closed ? n : n - 1;
            for (int i = 0; i < segments; i++)
            {
                int j = (i + 1) % n;
                double x0 = points[2 * i], y0 = points[2 * i + 1], x1 = points[2 * j], y1 = points[2 * j + 1];
                double length = Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
                double ux = (x1 - x0) / length, uy = (y1 - y0) / length;
                double nx = -uy * hw, ny = ux * hw;
                // Square caps on an open line extend the first segment backward and the last
                // segment forward by hw. With one segment, both ends move.
                if (!closed && cap == PdfLineCap.Square)
                {
                    if (i == 0)
                    {
                        x0 -= ux * hw;
                        y0 -= uy * hw;
                    }
                    if (i == segments - 1)
                    {
                        x1 += ux * hw;
                        y1 += uy * hw;
                    }
                }
                // Each segment becomes a rectangle of width 2hw: its ends shifted along the normal
                // to each side.
                pieces.Add(new double[] { x0 + nx, y0 + ny, x1 + nx, y1 + ny, x1 - nx, y1 - ny, x0 - nx, y0 - ny });
            }
            // Open lines join only interior points. Closed ones also join at the first point,
            // where the wrap uses the last point as prev.
            int firstJoin = closed ? 0 : 1;
            int lastJoin = closed ? n : n - 1;
            for (int i = firstJoin; i < lastJoin; i++)
            {
                int prev = (i - 1 + n) % n, next = (i + 1) % n;
                AddJoin(pieces, points[2 * prev], points[2 * prev + 1], points[2 * i], points[2 * i + 1], points[2 * next], points[2 * next + 1], hw, join, miterLimit, flatness);
            }
            // Round caps are full circles at both ends. The half inside the segment's rectangle is
            // covered anyway, so the union shows a half disc.
            if (!closed && cap == PdfLineCap.Round)
            {
                pieces.Add(Circle(points[0], points[1], hw, flatness));
                pieces.Add(Circle(points[2 * n - 2], points[2 * n - 1], hw, flatness));
            }
        }

        private static void AddJoin(List<double[]> pieces, double ax, double ay, double px, double py, double bx, double by, double hw, PdfLineJoin join, double miterLimit, double flatness)
        {
            // Segment lengths are nonzero because StrokePolyline removed repeated points before
            // calling.
            double l0 = Math.Sqrt((px - ax) * (px - ax) + (py - ay) * (py - ay));
            double l1 = Math.Sqrt((bx - px) * (bx - px) + (by - py) * (by - py));
            double d0x = (px - ax) / l0, d0y = (py - ay) / l0, d1x = (bx - px) / l1, d1y = (by - py) / l1;
            // cross gives the turn direction and dot the cosine of the turn. A near-zero cross
            // with a positive dot means the line goes straight on, and the segment rectangles
            // already meet.
            double cross = d0x * d1y - d0y * d1x;
            double dot = d0x * d1x + d0y * d1y;
            if (Math.Abs(cross) < 1e-9 && dot > 0)
            {
                return;
            }
            if (join == PdfLineJoin.Round)
            {
                // A round join is a full circle at the vertex. Its inner half lies under the
                // segments.
                pieces.Add(Circle(px, py, hw, flatness));
                return;
            }
            // The outer side is to the right of a left turn and to the left of a right turn.
            double side = cross > 0 ? -1 : 1;
            // o0 and o1 are unit normals on the outer side of the incoming and outgoing segments.
            // Their ends times hw are the corners the join has to fill.
            double o0x = -d0y * side, o0y = d0x * side, o1x = -d1y * side, o1y = d1x * side;
            if (join == PdfLineJoin.Miter)
            {
                // Miter length over line width is 1 / sin(phi / 2), phi the angle between the segments.
                double sinHalf = Math.Sqrt(Math.Max(0, (1 - dot) / 2));
                // s points along the bisector of the two outer normals. Scaling it by 2hw / |s|²
                // puts the tip where the two outer edges meet.
                double sx = o0x + o1x, sy = o0y + o1y;
                double s2 = sx * sx + sy * sy;
                // The miter is drawn only when 1 / sinHalf is within miterLimit and the normals
                // don't cancel out. Otherwise it falls through to the bevel below.
                if (sinHalf > 1e-9 && 1 / sinHalf <= miterLimit && s2 > 1e-12)
                {
                    double mx = px + sx * hw * 2 / s2, my = py + sy * hw * 2 / s2;
                    pieces.Add(new double[] { px, py, px + o0x * hw, py + o0y * hw, mx, my, px + o1x * hw, py + o1y * hw });
                    return;
                }
            }
            // A bevel is the triangle from the vertex to the two outer corners.
            pieces.Add(new double[] { px, py, px + o0x * hw, py + o0y * hw, px + o1x * hw, py + o1y * hw });
        }

        private static double[] Circle(double cx, double cy, double r, double flatness)
        {
            // The angle step keeps each chord within flatness of the arc. Example: r 20 and
            // flatness 0.3 give a step of about 0.347 rad and 19 points. Radii at or below
            // flatness, and any count outside 8 to 256, are clamped to those bounds.
            int n = 8;
            if (r > flatness)
            {
                double step = 2 * Math.Acos(1 - flatness / r);
                n = (int)Math.Ceiling(2 * Math.PI / step);
            }
            n = Math.Max(8, Math.Min(256, n));
            double[] p = new double[2 * n];
            for (int i = 0; i < n; i++)
            {
                // Angles increase from +x, so with y up the points run counterclockwise and
                // SignedArea is positive.
                double a = 2 * Math.PI * i / n;
                p[2 * i] = cx + r * Math.Cos(a);
                p[2 * i + 1] = cy + r * Math.Sin(a);
            }
            return p;
        }

        private static double SignedArea(double[] p)
        {
            double area = 0;
            int n = p.Length / 2;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                // Shoelace sum over each side, wrapping from the last point to the first. The sign
                // gives the turning direction and is compared with zero in AddStroke.
                area += p[2 * i] * p[2 * j + 1] - p[2 * j] * p[2 * i + 1];
            }
            return area / 2;
        }

        private static void Reverse(double[] p)
        {
            int n = p.Length / 2;
            // Swaps whole x,y pairs from both ends inward, reversing the point order in place.
            for (int i = 0, j = n - 1; i < j; i++, j--)
            {
                double x = p[2 * i], y = p[2 * i + 1];
                p[2 * i] = p[2 * j];
                p[2 * i + 1] = p[2 * j + 1];
                p[2 * j] = x;
                p[2 * j + 1] = y;
            }
        }

        #endregion
    }

    /// <summary>
    /// One non-horizontal edge: first sub-scanline Y, end YEnd (exclusive), X at the centre of the
    /// first sub-scanline, slope and winding direction.
    /// </summary>
    internal class ScanConverterEdge
    {
        /// <summary>
        /// Y is the first sampled sub-scanline and YEnd is one past the last, both set in AddEdge.
        /// </summary>
        internal int Y;
        internal int YEnd;
        internal double X;
        /// <summary>
        /// Sub-pixel X change per sub-scanline. This is the only step GenerateBookmark adds.
        /// </summary>
        internal double DxDy;
        /// <summary>
        /// +1 for an edge that ran downward in device space, -1 for one that ran upward. It becomes
        /// the crossing's Weight.
        /// </summary>
        internal int Dir;
        /// <summary>
        /// Working position. ResolveProcess sets it on activation and GenerateBookmark advances it
        /// one row at a time.
        /// </summary>
        internal double CurrentX;
        internal int CurrentY;
    }

    /// <summary>
    /// A crossing of the current sub-scanline: sub-pixel X and winding weight.
    /// </summary>
    internal struct ScanlineCrossing
    {
        internal int X;
        /// <summary>
        /// The crossing edge's Dir, +1 or -1. Summing weights from the left gives the winding
        /// number.
        /// </summary>
        internal int Weight;

        internal ScanlineCrossing(int x, int weight)
        {
            X = x;
            Weight = weight;
        }
    }
}
