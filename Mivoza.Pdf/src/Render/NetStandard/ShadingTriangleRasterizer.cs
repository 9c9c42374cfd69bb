/*
 * Rasterises axial, radial and triangle-mesh shadings onto a rendering surface. SortOutline
 * combines the matrices and dispatches on the shading type. Axial bands, radial ring segments and
 * their extensions are all reduced to quads, which are split into triangles. Each triangle is
 * clipped to the rendering area, converted to 16.16 fixed point and filled scanline by scanline
 * with linearly interpolated values. When the shading uses a function, the geometry first carries
 * a 0..255 parameter in a two-channel surface, and each pixel is then mapped through a 256-row
 * colour table into a compatible surface that is composited onto the target.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Render.NetStandard;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using System;

namespace Mivoza.Pdf.Render.NetStandard
{
  internal class ShadingTriangleRasterizer
  {
    /// <summary>
    /// Builds a jagged array of arrays rows, each arraylength elements long and zero-initialised.
    /// </summary>
    internal static T[][] CreateRectangularArray<T>(int arrays, int arraylength)
    {
      T[][] array = new T[arrays][];
      for (int i = 0; i < arrays; i++)
      {
        array[i] = new T[arraylength];
      }
      return array;
    }

    internal static void SortOutline(GraphicShading shading, PdfMatrix matrix, PdfRenderingSurface surface, BoundingBox renderingArea)
    {
      PdfRenderingSurface shadingSurface = null;
      PdfRenderingSurface targetSurface = surface;
      const int maxCoord = byte.MaxValue;
      // There is one row per parameter value 0..255 that function mode writes into channel 0, and
      // each row holds up to 32 bytes.
      byte[][] colorTable = CreateRectangularArray<byte>(maxCoord + 1, MaxColorsInAcolorSpace);
      const int maxFunctionOutput = 32;
      double[] output = new double[maxFunctionOutput];
      const int maxScanLineWidth = 16384;
      byte[] scanLine = new byte[maxScanLineWidth];
      int x;

      // localMatrix combines the caller's matrix with the shading's own matrix, and every shading
      // point is mapped through it before rasterising.
      PdfMatrix localMatrix = new PdfMatrix(matrix);
      localMatrix.Multiply(shading.Matrix, false);

      if (shading.UseFunction)
      {

        int i;

        // Each sampled function value is converted into the surface's colour space and scaled to a
        // byte. The sample's entry at the shading's component count is stored right after the
        // converted components.
        for (i = 0; i <= maxCoord; i++)
        {
          SurfaceColorConverter.SortOutline(shading.ColorSpace, shading.Function[i], 0, surface.ColorSpace, output, 0);
          for (x = 0; x < surface.ColorSpace.ColorComponentCount; x++)
          {
            colorTable[i][x] = (byte)(output[x] * 255);
          }
          colorTable[i][x] = (byte)(shading.Function[i][shading.ColorSpace.ColorComponentCount] * 255);
        }

        // In function mode the geometry is drawn into a new two-channel surface over the rendering
        // area. shadingSurface receives the final colours, and targetSurface keeps the original
        // surface for the composite at the end.
        shadingSurface = surface.CreateCompatibleSurface(renderingArea.X1, renderingArea.Y1,
            renderingArea.X2 - renderingArea.X1, renderingArea.Y2 - renderingArea.Y1);

        surface = new NChannelRenderingSurface(renderingArea.X1, renderingArea.Y1,
            renderingArea.X2 - renderingArea.X1, renderingArea.Y2 - renderingArea.Y1, 2);
      }

      // Only the axial, radial and triangle-mesh types produce geometry.
      if (shading.Type == ShadingType.Axial)
      {
        ConnectDirectory(shading, localMatrix, surface, renderingArea, scanLine);
      }
      else if (shading.Type == ShadingType.Radial)
      {
        FillRadialShading(shading, localMatrix, surface, renderingArea, scanLine);
      }
      else if (shading.Type == ShadingType.TriangleMesh)
      {
        FillTriangleMeshShading(shading, localMatrix, surface, renderingArea, scanLine);
      }

      if (shading.UseFunction)
      {
        byte[] color = new byte[MaxColorsInAcolorSpace];
        byte[] outputPixel = new byte[MaxColorsInAcolorSpace];

        // Channel 0 of each pixel selects a colour-table row. Channel 1 is combined with that
        // row's entry at ChangeOutline - 1 to give the alpha, and every colour component is then
        // combined with that alpha. Both surfaces are created at (X1, Y1) of the rendering area,
        // so each is addressed relative to its own origin.
        for (var j = renderingArea.Y1; j < renderingArea.Y2; j++)
        {
          for (var i = renderingArea.X1; i < renderingArea.X2; i++)
          {
            var o = 0;
            surface.GetPixel(i - surface.X, j - surface.Y, color, 0);
            var index = color[0];
            var alpha = BlendModeArithmetic.ExitForm(color[1], colorTable[index][shadingSurface.ChangeOutline - 1]);
            for (var k = 0; k < shadingSurface.ChangeOutline - 1; k++)
            {
              outputPixel[o++] = (byte)BlendModeArithmetic.ExitForm(colorTable[index][k], alpha);
            }
            outputPixel[o] = (byte)alpha;
            shadingSurface.SetPixel(i - shadingSurface.Bounds.X1, j - shadingSurface.Bounds.Y1, outputPixel, 0);
          }
        }

        SurfaceCompositor.BatchBuildAddin(targetSurface, shadingSurface, byte.MaxValue, scanLine);
      }
    }

    /// <summary>
    /// The axis runs from the transformed (Mesh[0], Mesh[1]) to the transformed (Mesh[3], Mesh[4]).
    /// Adding π/2 to its angle gives the perpendicular direction.
    /// </summary>
    internal static void ConnectDirectory(GraphicShading shading, PdfMatrix matrix, PdfRenderingSurface surface, BoundingBox renderingArea, byte[] scanLine)
    {
      PdfPoint point1 = new PdfPoint();
      PdfPoint point2 = new PdfPoint();

      var point = matrix.TransformPoint(shading.Mesh[0], shading.Mesh[1]);
      var extendPoint = matrix.TransformPoint(shading.Mesh[3], shading.Mesh[4]);

      var alpha = Math.Atan2(extendPoint.Y - point.Y, extendPoint.X - point.X);
      alpha += (float)(Math.PI / 2.0d);

      // Both axis ends are offset 32000 units each way along the perpendicular, which makes a band
      // 64000 units wide. Its values run from 0 on the start edge to 255 on the end edge, so the
      // gradient changes along the axis and stays constant across it.
      var extendPoint1 = MovePoint(point, 32000, alpha);
      var extendPoint2 = MovePoint(extendPoint, 32000, alpha);
      var extendPoint3 = MovePoint(point, -32000, alpha);
      var extendPoint4 = MovePoint(extendPoint, -32000, alpha);

      FillGradientQuad(surface, extendPoint1, extendPoint2, extendPoint3, extendPoint4, 0, 255d, 0, 255d, GradientValueCount,
        renderingArea, scanLine);


      // The start edge is pushed back by 32000 times the axis vector. That vector is not
      // normalised, so the reach scales with the axis length. The resulting quad is filled with
      // the constant 0.
      if (shading.Extend[0])
      {
        point1.X = extendPoint1.X - (extendPoint.X - point.X) * 32000;
        point1.Y = extendPoint1.Y - (extendPoint.Y - point.Y) * 32000;
        point2.X = extendPoint3.X - (extendPoint.X - point.X) * 32000;
        point2.Y = extendPoint3.Y - (extendPoint.Y - point.Y) * 32000;

        FillGradientQuad(surface, point1, point2, extendPoint1, extendPoint3, 0, 0, 0, 0, GradientValueCount,
          renderingArea, scanLine);
      }

      // The same extension beyond the end edge is filled with the constant 255.
      if (shading.Extend[1])
      {
        point1.X = extendPoint2.X + (extendPoint.X - point.X) * 32000;
        point1.Y = extendPoint2.Y + (extendPoint.Y - point.Y) * 32000;
        point2.X = extendPoint4.X + (extendPoint.X - point.X) * 32000;
        point2.Y = extendPoint4.Y + (extendPoint.Y - point.Y) * 32000;

        FillGradientQuad(surface, point1, point2, extendPoint2, extendPoint4, 255d, 255d, 255d, 255d, GradientValueCount,
          renderingArea, scanLine);
      }
    }

    /// <summary>
    /// The circles stay in shading space here. FillRadialSegments transforms each point afterwards,
    /// so the matrix shapes the circles.
    /// </summary>
    private static void FillRadialShading(GraphicShading shading, PdfMatrix matrix, PdfRenderingSurface surface, BoundingBox renderingArea, byte[] scanLine)
    {
      PdfPoint extendPoint = new PdfPoint();
      double extendPointRadius;

      PdfPoint point = new PdfPoint(shading.Mesh[0], shading.Mesh[1]);
      double radius = shading.Mesh[2];
      PdfPoint extendPoint2 = new PdfPoint(shading.Mesh[3], shading.Mesh[4]);
      double extendPoint2Radius = shading.Mesh[5];

      // When the start circle is smaller, k = r0 / (r0 - r1) is negative and puts the extension
      // where the interpolated radius reaches zero. For example, r0 = 10 and r1 = 30 give k = -0.5
      // and a radius of 10 + 20 × -0.5 = 0, centred half the centre distance behind the start.
      // Otherwise k = -32000 places it far behind, with a radius no smaller than r0.
      if (shading.Extend[0])
      {
        double k;
        if (radius < extendPoint2Radius)
        {
          k = radius / (radius - extendPoint2Radius);
        }
        else
        {
          k = -32000;
        }

        extendPoint.X = point.X + (extendPoint2.X - point.X) * k;
        extendPoint.Y = point.Y + (extendPoint2.Y - point.Y) * k;

        extendPointRadius = radius + (extendPoint2Radius - radius) * k;

        FillRadialSegments(surface, matrix, extendPoint, extendPointRadius, 0, point, radius, 0,
         renderingArea, scanLine);
      }

      // The main ring runs from value 0 on the first circle to 255 on the second.
      FillRadialSegments(surface, matrix, point, radius, 0, extendPoint2, extendPoint2Radius, 255d,
        renderingArea, scanLine);

      // This mirrors the start extension: the radius reaches zero beyond a smaller second circle,
      // or the extension lies 32000 centre distances past it. The area is filled with the constant
      // 255.
      if (shading.Extend[1])
      {
        double k;
        if (radius > extendPoint2Radius)
        {
          k = extendPoint2Radius / (extendPoint2Radius - radius);
        }
        else
        {
          k = -32000;
        }

        extendPoint.X = extendPoint2.X + (point.X - extendPoint2.X) * k;
        extendPoint.Y = extendPoint2.Y + (point.Y - extendPoint2.Y) * k;

        extendPointRadius = extendPoint2Radius + (radius - extendPoint2Radius) * k;

        FillRadialSegments(surface, matrix, extendPoint2, extendPoint2Radius, 255d, extendPoint, extendPointRadius, 255d,
         renderingArea, scanLine);
      }
    }

    /// <summary>
    /// Each vertex is x and y followed by either one parameter (function mode, 9 numbers per
    /// triangle) or the shading's colour components, for example 15 numbers per triangle with 3
    /// components. The integer division drops a trailing partial triangle.
    /// </summary>
    private static void FillTriangleMeshShading(GraphicShading shading, PdfMatrix matrix, PdfRenderingSurface surface, BoundingBox renderingArea, byte[] scanLine)
    {
      double[][] triangle = CreateRectangularArray<double>(3, ShadingTriangleRasterizer.MaxComponentsForColorSpace);
      PdfPoint point = new PdfPoint();

      int c = 0;

      var arr = shading.Mesh.ToArray();
      var subItemsCount = shading.UseFunction
        ? arr.Length / 9
        : arr.Length / ((2 + shading.ColorSpace.ColorComponentCount) * 3);

      while (subItemsCount-- > 0)
      {
        for (int j = 0; j < 3; j++)
        {
          point.X = arr[c++];
          point.Y = arr[c++];
          point = matrix.TransformPoint(point);

          triangle[j][0] = point.X;
          triangle[j][1] = point.Y;

          if (!shading.UseFunction)
          {
            // The colour is converted into triangle[j] from index 2 and scaled to 0..255, so
            // FillSpan's 16.16 values become bytes.
            SurfaceColorConverter.SortOutline(shading.ColorSpace, arr, c, surface.ColorSpace, triangle[j], 2);
            for (int i = 0; i < surface.ColorSpace.ColorComponentCount; i++)
            {
              triangle[j][i + 2] *= 255;
            }
            c += shading.ColorSpace.ColorComponentCount;
          }
          else
          {
            // The parameter is scaled to 0..255 so that it later serves as the colour-table row
            // index.
            triangle[j][2] = arr[c++] * 255;
          }
        }

        DrawGradientClippedTriangle(surface, triangle[0], triangle[1], triangle[2],
          2 + surface.ColorSpace.ColorComponentCount, renderingArea, scanLine);
      }
    }

    /// <summary>
    /// Returns the point at distance dist from origin in direction angle (radians). A negative dist
    /// moves the opposite way.
    /// </summary>
    private static PdfPoint MovePoint(PdfPoint origin, double dist, double angle)
    {
      double x = origin.X + Math.Cos(angle) * dist;
      double y = origin.Y + Math.Sin(angle) * dist;
      return new PdfPoint(x, y);
    }

    /// <summary>
    /// Approximates the ring between two circles with 32 quads. Sixteen steps of π/16 fan out in
    /// each direction from the centre line, together covering the whole circle. Each quad joins a
    /// chord on c0, with value c0Triangle, to the matching chord on c1, with value c1Triangle.
    /// </summary>
    private static void FillRadialSegments(
      PdfRenderingSurface surface,
      PdfMatrix m,
      PdfPoint c0,
      double r0,
      double c0Triangle,
      PdfPoint c1,
      double r1,
      double c1Triangle,
      BoundingBox renderingArea,
      byte[] scanLine)
    {
      const int splits = 16;
      double step = Math.PI / (double)splits;

      var angle = Math.Atan2(c1.Y - c0.Y, c1.X - c0.X);

      for (var j = 0; j < splits; j++)
      {
        var c0p1 = MovePoint(c0, r0, angle + j * step);
        var c0p2 = MovePoint(c0, r0, angle + j * step + step);
        var c1p1 = MovePoint(c1, r1, angle + j * step);
        var c1p2 = MovePoint(c1, r1, angle + j * step + step);

        var c0p3 = MovePoint(c0, r0, angle - j * step);
        var c0p4 = MovePoint(c0, r0, angle - j * step - step);
        var c1p3 = MovePoint(c1, r1, angle - j * step);
        var c1p4 = MovePoint(c1, r1, angle - j * step - step);

        c0p1 = m.TransformPoint(c0p1);
        c0p2 = m.TransformPoint(c0p2);
        c1p1 = m.TransformPoint(c1p1);
        c1p2 = m.TransformPoint(c1p2);

        c0p3 = m.TransformPoint(c0p3);
        c0p4 = m.TransformPoint(c0p4);
        c1p3 = m.TransformPoint(c1p3);
        c1p4 = m.TransformPoint(c1p4);

        FillGradientQuad(surface, c0p1, c0p2, c1p1, c1p2,
          c0Triangle, c0Triangle, c1Triangle, c1Triangle, GradientValueCount, renderingArea, scanLine);

        FillGradientQuad(surface, c0p3, c0p4, c1p3, c1p4,
          c0Triangle, c0Triangle, c1Triangle, c1Triangle, GradientValueCount, renderingArea, scanLine);
      }
    }

    /// <summary>
    /// Points 1, 3, 4, 2 are taken as the quad's outline in that order, and the quad is split along
    /// the 1–4 diagonal into triangles (1,3,4) and (1,4,2). Each vertex row holds x, y and one
    /// value.
    /// </summary>
    private static void FillGradientQuad(
                PdfRenderingSurface surface,
                PdfPoint point1,
                PdfPoint point2,
                PdfPoint point3,
                PdfPoint point4,
                double arg1,
                double arg2,
                double arg3,
                double arg4,
                int valuesCount,
                BoundingBox outputSize,
                byte[] scanLine)
    {
      double[][] triangle = CreateRectangularArray<double>(4, GradientValueCount);
      triangle[0][0] = point1.X;
      triangle[0][1] = point1.Y;
      triangle[0][2] = arg1;
      triangle[1][0] = point2.X;
      triangle[1][1] = point2.Y;
      triangle[1][2] = arg2;
      triangle[2][0] = point3.X;
      triangle[2][1] = point3.Y;
      triangle[2][2] = arg3;
      triangle[3][0] = point4.X;
      triangle[3][1] = point4.Y;
      triangle[3][2] = arg4;

      DrawGradientClippedTriangle(surface, triangle[0], triangle[2], triangle[3],
        valuesCount, outputSize, scanLine);
      DrawGradientClippedTriangle(surface, triangle[0], triangle[3], triangle[1],
        valuesCount, outputSize, scanLine);
    }

    /// <summary>
    /// Fills one triangle with linearly interpolated values. It is clipped to outputSize, converted
    /// to fixed point, and then its two edge chains are walked from the smallest y to the largest.
    /// </summary>
    private static void DrawGradientClippedTriangle(PdfRenderingSurface surface, double[] p1, double[] p2, double[] p3,
      int cn, BoundingBox outputSize, byte[] scanLine)
    {
      {
        // The two buffers let the four clip passes alternate between them. Each pass adds at most
        // one vertex, so a clipped triangle has at most 3 + 4 = 7 points.
        double[][] triangles = CreateRectangularArray<double>(MaxClippedPoints, MaxComponentsForColorSpace);
        double[][] clipped = CreateRectangularArray<double>(MaxClippedPoints, MaxComponentsForColorSpace);

        double minx = outputSize.X1;
        double miny = outputSize.Y1;
        double maxx = outputSize.X2;
        double maxy = outputSize.Y2;

        int[][] point = CreateRectangularArray<int>(MaxClippedPoints, MaxComponentsForColorSpace);
        int[][] edgePoints = CreateRectangularArray<int>(2, 2);
        int[][] edgeDirs = CreateRectangularArray<int>(2, MaxComponentsForColorSpace);
        int[][] edgeSteps = CreateRectangularArray<int>(2, MaxComponentsForColorSpace);

        Array.Copy(p1, triangles[0], cn);
        Array.Copy(p2, triangles[1], cn);
        Array.Copy(p3, triangles[2], cn);

        // The passes clip against X1, X2, Y1 and Y2 in turn. After the even number of passes, the
        // result is back in triangles.
        int n = ClipPolygon(triangles, clipped, 3, cn, minx, false, false);
        n = ClipPolygon(clipped, triangles, n, cn, maxx, false, true);
        n = ClipPolygon(triangles, clipped, n, cn, miny, true, false);
        n = ClipPolygon(clipped, triangles, n, cn, maxy, true, true);

        // Fewer than 3 remaining points means the triangle lies outside the area.
        if (n < 3)
          return;

        for (var i = 0; i < n; i++)
        {
          // x is rounded to a whole pixel and stored as 16.16, so 12.6 becomes 13 × 65536 =
          // 851968. y becomes an integer scanline, and each value becomes 16.16.
          point[i][0] = (int)(Math.Floor(triangles[i][0] + 0.5) * 65536);
          point[i][1] = (int)Math.Floor(triangles[i][1] + 0.5);
          for (int j = 2; j < cn; j++)
          {
            point[i][j] = (int)(triangles[i][j] * 65536);
          }
        }

        //Calculate the lower and upper points of the triangle based on the Y coordinate.
        var lowerY = 0;
        var higherY = 0;
        for (var i = 0; i < n; i++)
        {
          if (point[i][1] < point[lowerY][1])
          {
            lowerY = i;
          }
          if (point[i][1] > point[higherY][1])
          {
            higherY = i;
          }
        }

        //If triangle height is zero there is nothing to draw.
        if ((point[higherY][1] - point[lowerY][1]) == 0)
        {
          return;
        }

        // Chain 0 walks the vertices forward and chain 1 walks them backward, both starting from
        // the smallest-y vertex.
        var coordinateY = point[lowerY][1];
        var traversal = FindNextEdge(point, n, lowerY, ref edgePoints[0][0], ref edgePoints[0][1], 1);
        if (traversal != 0)
          return;

        traversal = FindNextEdge(point, n, lowerY, ref edgePoints[1][0], ref edgePoints[1][1], -1);
        if (traversal != 0)
          return;

        InitializeEdge(point, edgePoints[0][0], edgePoints[0][1], edgeDirs[0], edgeSteps[0], cn);
        InitializeEdge(point, edgePoints[1][0], edgePoints[1][1], edgeDirs[1], edgeSteps[1], cn);

        while (true)
        {
          int x1 = edgeDirs[0][0] >> 16;
          int x2 = edgeDirs[1][0] >> 16;

          // Comparing the fixed-point x values decides which edge is the left one. The span covers
          // pixels from the left x up to, but not including, the right x.
          if (edgeDirs[0][0] < edgeDirs[1][0])
            FillSpan(surface, coordinateY, x1, x2, edgeDirs[0], 2, edgeDirs[1], 2, cn - 2, scanLine);
          else
            FillSpan(surface, coordinateY, x2, x1, edgeDirs[1], 2, edgeDirs[0], 2, cn - 2, scanLine);

          AdvanceEdge(edgeDirs[0], edgeSteps[0], cn);
          AdvanceEdge(edgeDirs[1], edgeSteps[1], cn);

          // When the scanline reaches an edge's end vertex, that chain moves on to its next edge.
          // The method returns once a chain has no further edge toward larger y.
          coordinateY++;
          if (coordinateY >= point[edgePoints[0][1]][1])
          {
            traversal = FindNextEdge(point, n, edgePoints[0][1], ref edgePoints[0][0], ref edgePoints[0][1], 1);
            if (traversal != 0)
              return;
            InitializeEdge(point, edgePoints[0][0], edgePoints[0][1], edgeDirs[0], edgeSteps[0], cn);
          }
          if (coordinateY >= point[edgePoints[1][1]][1])
          {
            traversal = FindNextEdge(point, n, edgePoints[1][1], ref edgePoints[1][0], ref edgePoints[1][1], -1);
            if (traversal != 0)
              return;
            InitializeEdge(point, edgePoints[1][0], edgePoints[1][1], edgeDirs[1], edgeSteps[1], cn);
          }
        }
      }
    }

    /// <summary>
    /// Clips the polygon against one line, ping-ponging between the two buffers. Each edge is
    /// tested on copies, so pin is left unchanged. Code 0 emits the end point and 1 emits nothing.
    /// Code 3 emits the intersection, and code 2 emits the intersection followed by the end point.
    /// </summary>
    private static int ClipPolygon(double[][] pin, double[][] output, int n, int cn, double limit, bool clipY, bool keepAbove)
    {
      double[] p1 = new double[MaxComponentsForColorSpace];
      double[] p2 = new double[MaxComponentsForColorSpace];


      int previous = n - 1;
      int pout = 0;

      for (int index = 0; index < n; index++)
      {
        Array.Copy(pin[previous], p1, cn);
        Array.Copy(pin[index], p2, cn);

        int vis;
        if (clipY)
        {
          vis = ClipEdgeY(limit, keepAbove, p1, p2, cn);
        }
        else
        {
          vis = ClipEdgeX(limit, keepAbove, p1, p2, cn);
        }

        switch (vis)
        {
          case 0:
            Array.Copy(p2, output[pout++], cn);
            break;
          case 3:
            Array.Copy(p2, output[pout++], cn);
            break;
          case 2:
            Array.Copy(p1, output[pout++], cn);
            Array.Copy(p2, output[pout++], cn);
            break;
        }
        previous = index;
      }
      return pout;
    }

    /// <summary>
    /// A point counts as above when it is on the discarded side, x &gt; limit with keepAbove or x
    /// &lt; limit without it; points exactly on the limit are kept. The two x values differ
    /// whenever k is computed, so the division never has a zero denominator.
    /// </summary>
    private static int ClipEdgeX(double limit, bool keepAbove, double[] p1, double[] p2, int cn)
    {
      double k;
      var p1Above = keepAbove ? p1[0] > limit : p1[0] < limit;
      var p2Above = keepAbove ? p2[0] > limit : p2[0] < limit;
      if (!p1Above && !p2Above)
      {
        return 0;
      }

      if (p1Above && p2Above)
      {
        return 1;
      }

      if (p2Above)
      {
        k = (limit - p1[0]) / (p2[0] - p1[0]);
        p2[0] = limit;
        p2[1] = p1[1] + k * (p2[1] - p1[1]);
        for (var i = 2; i < cn; i++)
        {
          p2[i] = p1[i] + k * (p2[i] - p1[i]);
        }
        return 3;
      }

      // Example with limit 0 and keepAbove false: p1 = (-10, 0, 0) and p2 = (10, 20, 255) give k =
      // -10 / -20 = 0.5. p1 becomes (0, 10, 127.5) and the method returns 2.
      k = (limit - p2[0]) / (p1[0] - p2[0]);
      p1[0] = limit;
      p1[1] = p2[1] + k * (p1[1] - p2[1]);
      for (var i = 2; i < cn; i++)
      {
        p1[i] = p2[i] + k * (p1[i] - p2[i]);
      }

      return 2;
    }

    /// <summary>
    /// Applies the same rule and interpolation as ClipEdgeX, but tests y.
    /// </summary>
    private static int ClipEdgeY(double limit, bool keepAbove, double[] p1, double[] p2, int cn)
    {
      var p1Above = keepAbove ? p1[1] > limit : p1[1] < limit;
      var p2Above = keepAbove ? p2[1] > limit : p2[1] < limit;
      if (!p1Above && !p2Above)
      {
        return 0;
      }

      if (p1Above && p2Above)
      {
        return 1;
      }

      if (p2Above)
      {
        var k = (limit - p1[1]) / (p2[1] - p1[1]);
        p2[0] = p1[0] + k * (p2[0] - p1[0]);
        p2[1] = limit;
        for (var i = 2; i < cn; i++)
        {
          p2[i] = p1[i] + k * (p2[i] - p1[i]);
        }
        return 3;
      }

      {
        var k = (limit - p2[1]) / (p1[1] - p2[1]);
        p1[0] = p2[0] + k * (p1[0] - p2[0]);
        p1[1] = limit;
        for (var i = 2; i < cn; i++)
        {
          p1[i] = p2[i] + k * (p1[i] - p2[i]);
        }
        return 2;
      }
    }

    /// <summary>
    /// Steps from edgePointIndex in traversalDirection, wrapping around, and skips neighbours at
    /// the same y so that horizontal edges are passed over. The skip loop ends because zero-height
    /// polygons have already returned. The method returns 0 and sets the edge's start and end
    /// indices when the next distinct vertex has a larger y, and returns 1 otherwise.
    /// </summary>
    private static int FindNextEdge(int[][] point, int pointsInTriangle, int edgePointIndex, ref int otherPoint, ref int anotherPoint, int traversalDirection)
    {
      int traversalPointIndex;

      while (true) //traverse the polygon until a point with a different Y coordinate is found
      {
        traversalPointIndex = edgePointIndex + traversalDirection;

        if (traversalPointIndex == pointsInTriangle) //traversed past the last point, back to the first.
          traversalPointIndex = 0;

        if (traversalPointIndex == -1) //traversing back from first point, set to last.
          traversalPointIndex = pointsInTriangle - 1;

        if (point[traversalPointIndex][1] != point[edgePointIndex][1]) //found connecting point with different Y coordinate, return it
          break;

        edgePointIndex = traversalPointIndex; //else use it as source point to traverse from
      }

      if (point[traversalPointIndex][1] > point[edgePointIndex][1]) //connecting point is at lower Y, use it as leading.
      {
        otherPoint = edgePointIndex;
        anotherPoint = traversalPointIndex;
        return 0;
      }

      return 1; //connecting point is higher, assume as ending.
    }

    /// <summary>
    /// After ordering the two vertices by y, g gets the start x and values and c gets their change
    /// per scanline, using integer division by h. Example: x moving from pixel 10 to pixel 20 over
    /// h = 5 gives 655360 / 5 = 131072, two pixels per scanline. Index 1 (y) is skipped.
    /// </summary>
    private static void InitializeEdge(int[][] point, int top, int bottom, int[] g, int[] c, int cn)
    {
      if (point[top][1] > point[bottom][1])
      {
        int swap = top;
        top = bottom;
        bottom = swap;
      }

      int i;
      int h = point[bottom][1] - point[top][1];
      g[0] = point[top][0];
      c[0] = (point[bottom][0] - point[top][0]) / h;

      for (i = 2; i < cn; i++)
      {
        g[i] = point[top][i];
        c[i] = (point[bottom][i] - point[top][i]) / h;
      }
    }

    /// <summary>
    /// Moves the edge down one scanline, again skipping index 1.
    /// </summary>
    private static void AdvanceEdge(int[] g, int[] c, int cn)
    {
      g[0] += c[0];

      for (int i = 2; i < cn; i++)
      {
        g[i] += c[i];
      }
    }

    /// <summary>
    /// Writes n channels to pixels leftx through rightx - 1 on row y, each stepping by (right -
    /// left) / steps in 16.16, followed by 255. Example: a value going from 0 to 255 × 65536 over 5
    /// pixels steps 51 × 65536 and gives 0, 51, 102, 153, 204. An empty span writes nothing.
    /// </summary>
    private static void FillSpan(PdfRenderingSurface surface, int y, int leftx, int rightx, int[] gpipe, int goffs, int[] cpipe, int coffs, int n, byte[] scanLine)
    {
      int steps = rightx - leftx;
      if (steps == 0)
      {
        return;
      }

      int[] g = new int[MaxColorsInAcolorSpace];
      int[] c = new int[MaxColorsInAcolorSpace];

      for (int i = 0; i < n; i++)
      {
        g[i] = gpipe[goffs + i];
        c[i] = (cpipe[coffs + i] - gpipe[goffs + i]) / steps;
      }

      while (steps-- > 0)
      {
        int i;
        for (i = 0; i < n; i++)
        {
          scanLine[i] = (byte)(g[i] >> 16);
          g[i] += c[i];
        }
        scanLine[n] = byte.MaxValue;

        // The pixel coordinates are converted to be relative to the surface origin.
        surface.SetPixel(leftx - surface.X, y - surface.Y, scanLine, 0);
        leftx++;
      }
    }

    private const int MaxColorsInAcolorSpace = 32;
    private const int ExtendDistance = 32000;
    /// <summary>
    /// Seven is 3 triangle points plus one per clip pass.
    /// </summary>
    private const int MaxClippedPoints = 7;
    /// <summary>
    /// Thirty-four is x and y plus up to 32 colour components.
    /// </summary>
    private const int MaxComponentsForColorSpace = 34;
    private const int XIndex = 0;
    private const int YIndex = 1;
    private const int ValueIndex = 2;
    /// <summary>
    /// Each gradient-quad vertex holds x, y and one value.
    /// </summary>
    private const int GradientValueCount = 3;
  }
}
