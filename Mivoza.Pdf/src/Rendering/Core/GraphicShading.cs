/*
 * Turns a PDF shading dictionary into a flat list of vertex values and, for axial and radial data
 * or when mesh types have functions, a 256-row table of sampled function output. CreateFromCos
 * reads the color space, background, box and functions. It then passes control, by shading type,
 * to one builder. That builder either records two axial or radial end points, or breaks a function
 * grid, triangle stream, lattice or patch stream into triangles. Every builder appends through
 * DrawPoint, so each vertex is stored as X, Y and then one sampled value or one value per color
 * component. Where SampleFunctions runs it must come before the first vertex, so the record width
 * stays uniform for GetBounds.
 */
using Mivoza.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.Core
{
    /// <summary>
	/// This class represents Graphic Shading object.
	/// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class GraphicShading
    {
        /// <summary>
        /// Width of each vertex color array, each sampled table row and each component range array;
        /// also the cell count per side of the function-shading grid and one of the accepted
        /// BitsPerCoordinate values.
        /// </summary>
        internal const int StackDepth = 32;

        /// <summary>
        /// Set to 0 by the axial builder and 1 by the radial one; every other builder leaves the
        /// constructor's 2, which GetBounds treats as a list of vertex records.
        /// </summary>
        private int _type;
        /// <summary>
        /// Keeps the constructor's {1, 1, -1, -1} unless the dictionary has a BBox array, whose
        /// numbers then replace it as read.
        /// </summary>
        private double[] _bounds;
        private PdfColorSpace _colorSpace;
        private PdfMatrix _matrix;
        private bool _useBackground;
        /// <summary>
        /// 256 slots until CreateFromCos swaps in the numbers of a Background array and sets
        /// _useBackground.
        /// </summary>
        private double[] _background;
        /// <summary>
        /// True once SampleFunctions has run; from then on DrawPoint stores one color value per
        /// vertex instead of one per component.
        /// </summary>
        private bool _useFunction;
        /// <summary>
        /// 256 rows of StackDepth slots; row i holds the function output for t0 + i/255 * (t1 -
        /// t0), followed by a 1 in the slot after the last output.
        /// </summary>
        private double[][] _functions;
        /// <summary>
        /// Start and end flags from the Extend array for axial and radial data; both stay false
        /// when the array is absent or not two long.
        /// </summary>
        private bool[] _extends;
        /// <summary>
        /// Flat vertex records appended by DrawPoint: X, Y, then the color values; for the triangle
        /// builders every three consecutive records form one triangle.
        /// </summary>
        private List<double> _mesh;

        /// <summary>
		/// The GraphicShading class constructor.
		/// </summary>
		internal GraphicShading()
        {
            _bounds = new double[] { 1, 1, -1, -1 };
            _useBackground = false;
            _background = new double[256];

            _useFunction = false;
            // Rows are allocated here because SingleStore and MultipleStore write into them
            // without creating them.
            _functions = new double[256][];
            for (var i = 0; i < _functions.Length; i++)
            {
                _functions[i] = new double[StackDepth];
            }

            _extends = new bool[2];

            // A shading that no builder retypes keeps 2, which GetBounds handles as a vertex list.
            _type = 2;
            _mesh = new List<double>();
        }

        /// <summary>
        /// The Type of shadding.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Clip bounds.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public double[] Bbox
        {
            get
            {
                return _bounds;
            }
            set
            {
                _bounds = value;
            }
        }

        /// <summary>
        /// Color space of shading.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfColorSpace ColorSpace
        {
            get
            {
                return _colorSpace;
            }
            set
            {
                _colorSpace = value;
            }
        }

        /// <summary>
        /// Pattern matrix.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfMatrix Matrix
        {
            get
            {
                return _matrix;
            }
            set
            {
                _matrix = value;
            }
        }

        /// <summary>
        /// Use background color.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool UseBackground
        {
            get
            {
                return _useBackground;
            }
            set
            {
                _useBackground = value;
            }
        }

        /// <summary>
        /// Background color components.
        /// </summary>
        public double[] Background
        {
            get { return _background; }
            set { _background = value; }
        }

        /// <summary>
        /// Use function.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool UseFunction
        {
            get
            {
                return _useFunction;
            }
            set
            {
                _useFunction = value;
            }
        }

        /// <summary>
        /// Sampled function values.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public double[][] Function
        {
            get
            {
                return _functions;
            }
            set
            {
                _functions = value;
            }
        }

        /// <summary>
        /// Extend flags.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool[] Extend
        {
            get
            {
                return _extends;
            }
            set
            {
                _extends = value;
            }
        }

        /// <summary>
        /// Mesh data.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public List<double> Mesh
        {
            get
            {
                return _mesh;
            }
            set
            {
                _mesh = value;
            }
        }

        /// <summary>
        /// Returns shading bound box transformed with the provided matrix.
        /// </summary>
        /// <param name="matrix">
        /// Transformation matrix.
        /// </param>
        /// <returns>Shading bound box.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BoundingBox GetBounds(PdfMatrix matrix)
        {
            // Index of the next record's X in _mesh; it advances by one record width per vertex.
            int i = 0;

            // Multiplication is done on a new matrix built from the argument rather than on the
            // argument itself, combined with the pattern matrix so each vertex is mapped by both.
            matrix = new PdfMatrix(matrix);
            matrix.Multiply(_matrix, false);

            int index;
            // Record width: 3 when one sampled value follows X and Y, otherwise 2 plus the
            // component count; for three components without functions it is 5, so 15 stored values
            // give 3 vertices.
            var step = UseFunction ? 3 : 2 + _colorSpace.ColorComponentCount;
            // Counts vertex records, not patches; a trailing partial record is dropped by the
            // integer division.
            var patchCount = _mesh.Count / step;

            // Axial (0) and radial (1) data get the fixed box {1, 1, -1, -1} whatever their end
            // points are.
            if (_type == 0 || _type == 1)
            {
                return new BoundingBox(1, 1, -1, -1);
            }

            // With no complete record the result is an all-zero box.
            if (patchCount == 0)
            {
                return new BoundingBox(0, 0, 0, 0);
            }

            // The first vertex seeds all four extremes, so the loop below needs no sentinel
            // values.
            PdfPoint p = new PdfPoint();

            p.X = _mesh[0];
            p.Y = _mesh[1];
            i += step;

            p = matrix.TransformPoint(p);

            double llx, lly, urx, ury;
            llx = urx = p.X;
            lly = ury = p.Y;

            // Each further vertex is transformed and can only widen the box; with an identity
            // transform, points (0, 0) and (2, 3) give the box (0, 0, 2, 3).
            for (index = 1; index < patchCount; index++)
            {
                p.X = _mesh[i];
                p.Y = _mesh[i + 1];

                p = matrix.TransformPoint(p);

                i += step;

                if (p.X < llx)
                    llx = p.X;

                if (p.Y < lly)
                    lly = p.Y;

                if (p.X > urx)
                    urx = p.X;

                if (p.Y > ury)
                    ury = p.Y;
            }

            return new BoundingBox(llx, lly, urx, ury);
        }

        /// <summary>
        /// Creates an instance of GraphicShading class from a shading dictionary.
        /// </summary>
        /// <param name="data">Shading decoded content.</param>
        /// <returns>New instance of GraphicShading class, or null when the shading has no color space or its functions do not match it.</returns>
        internal static GraphicShading CreateFromCos(PdfCosDictionary data)
        {
            // Ends up with zero functions, one function, or one per color component, depending on
            // whether Function is absent, a dictionary or an array.
            List<Pdf.PdfFunctions.PdfFunction> functions = new List<PdfFunctions.PdfFunction>();
            GraphicShading shading = new GraphicShading();

            // A missing ShadingType reads as -1, which matches no builder, so the result keeps
            // type 2 and an empty mesh.
            int shadingType = (int)data.GetKeyValueAsNumber(PdfNames.ShadingType, -1);

            // Without a color space there is no component count for vertex records, so null is
            // returned.
            if (data[PdfNames.ColorSpace] == null)
            {
                return null;
            }

            shading.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(data[PdfNames.ColorSpace]);

            PdfCosArray bg = data[PdfNames.Background] as PdfCosArray;

            if (bg != null)
            {
                shading.UseBackground = true;
                // Background is read before the type is checked and is kept for every type.
                shading.Background = CosNumberArrayReader.FreeReference(bg);
            }

            PdfCosArray box = data[PdfNames.BBox] as PdfCosArray;

            if (box != null)
            {
                shading.Bbox = CosNumberArrayReader.FreeReference(box);
            }

            PdfCosDictionary func = data[PdfNames.Function] as PdfCosDictionary;

            // A single function dictionary yields the whole color per call; an array must give one
            // function per color component, each supplying one component.
            if (func != null)
            {
                var function = PdfFunctions.PdfFunction.CreateFromCosFunction(func);
                functions.Add(function);
            }
            else
            {
                PdfCosArray functions_array = data[PdfNames.Function] as PdfCosArray;

                if (functions_array != null)
                {
                    // An array of the wrong length rejects the whole shading; for example, two
                    // functions for a three-component space return null.
                    if (functions_array.Length != shading.ColorSpace.ColorComponentCount)
                    {
                        return null;
                    }

                    for (int i = 0; i < functions_array.Length; i++)
                    {
                        var function = PdfFunctions.PdfFunction.CreateFromCosFunction(functions_array[i] as PdfCosDictionary);
                        functions.Add(function);
                    }
                }
            }

            Stream mesh = null;

            // Only types 4 to 7 take vertex data from the stream body, so for them the dictionary
            // is expected to be a stream.
            if (shadingType >= 4 && shadingType <= 7)
            {
                mesh = (data as PdfCosStream).DecodedStream;
            }

            // At most one builder runs, chosen by type, and it appends to shading.Mesh; any type
            // outside 1 to 7 leaves the mesh empty.
            if (shadingType == 1)
            {
                BuildFunctionShading(data, shading, functions);
            }

            if (shadingType == 2)
            {
                BuildAxialShading(data, shading, functions);
            }

            if (shadingType == 3)
            {
                BuildRadialShading(data, shading, functions);
            }

            if (shadingType == 4)
            {
                BuildFreeFormShading(data, shading, functions, mesh);
            }

            if (shadingType == 5)
            {
                BuildLatticeFormShading(data, shading, functions, mesh);
            }

            if (shadingType == 6)
            {
                BuildCoonsPatchShading(data, shading, functions, mesh);
            }

            if (shadingType == 7)
            {
                BuildTensorPatchShading(data, shading, functions, mesh);
            }

            return shading;
        }

        #region SHADIDNGN PRIVATE MEMBERS

        /// <summary>
        /// Covers Domain with a 32 by 32 grid and evaluates the functions at each cell's corners in
        /// domain space. It maps the corners through Matrix and adds each cell as two triangles,
        /// 6144 vertices in all. UseFunction stays false, so each vertex stores full component
        /// values.
        /// </summary>
        private static void BuildFunctionShading(PdfCosDictionary data, GraphicShading shading, List<PdfFunctions.PdfFunction> functions)
        {
            double x_min, x_max, y_min, y_max;

            ShadingVertex[] p = new ShadingVertex[4];

            for (int i = 0; i < p.Length; i++)
            {
                p[i] = new ShadingVertex();
            }

            // Used when Domain is absent or not four numbers long: the unit square.
            x_min = y_min = 0;
            x_max = y_max = 1;

            PdfCosArray domain = data[PdfNames.Domain] as PdfCosArray;

            if (domain != null)
            {
                if (domain.Length == 4)
                {
                    double[] coords = CosNumberArrayReader.FreeReference(domain);

                    x_min = coords[0];
                    x_max = coords[1];
                    y_min = coords[2];
                    y_max = coords[3];
                }
            }

            // Identity unless Matrix holds exactly six numbers.
            PdfMatrix m = new PdfMatrix();

            PdfCosArray matrix_data = data[PdfNames.Matrix] as PdfCosArray;

            if (matrix_data != null)
            {
                if (matrix_data.Length == 6)
                {
                    double[] coords = CosNumberArrayReader.FreeReference(matrix_data);

                    m = new PdfMatrix(coords[0], coords[1], coords[2], coords[3], coords[4], coords[5]);
                }
            }

            PdfPoint tmpPoint = new PdfPoint();

            double[] xy = new double[2];

            for (int y = 0; y < StackDepth; y++)
            {
                // Row edges split the Y range into StackDepth equal steps; for a Y domain of 0 to
                // 1, row 0 spans 0 to 0.03125.
                double dy1 = y_min + ((y_max - y_min) * y / StackDepth);
                double dy2 = y_min + ((y_max - y_min) * (y + 1) / StackDepth);

                for (int x = 0; x < StackDepth; x++)
                {
                    double dx1 = x_min + ((x_max - x_min) * x / StackDepth);
                    double dx2 = x_min + ((x_max - x_min) * (x + 1) / StackDepth);

                    // Corners go round the cell as (x1,y1), (x2,y1), (x2,y2), (x1,y2), the order
                    // PatchDraw splits along its diagonal.
                    p[0].X = dx1;
                    p[0].Y = dy1;

                    p[1].X = dx2;
                    p[1].Y = dy1;

                    p[2].X = dx2;
                    p[2].Y = dy2;

                    p[3].X = dx1;
                    p[3].Y = dy2;

                    for (int i = 0; i < 4; i++)
                    {
                        xy[0] = p[i].X;
                        xy[1] = p[i].Y;

                        // A lone function returns all components at once, and its output array
                        // becomes the vertex color; otherwise function j supplies component j from
                        // its first output.
                        if (functions.Count == 1)
                        {
                            p[i].Color = functions[0].Calculate(xy);
                        }
                        else
                        {
                            for (var j = 0; j < functions.Count; j++)
                            {
                                p[i].Color[j] = functions[j].Calculate(xy)[0];
                            }
                        }

                        // Color is taken before the transform because the functions take domain
                        // coordinates, while the stored X and Y are in transformed space.
                        tmpPoint.X = p[i].X;
                        tmpPoint.Y = p[i].Y;

                        tmpPoint = m.TransformPoint(tmpPoint.X, tmpPoint.Y);

                        p[i].X = tmpPoint.X;
                        p[i].Y = tmpPoint.Y;
                    }

                    PatchDraw(shading, p[0], p[1], p[2], p[3]);
                }
            }
        }

        /// <summary>
        /// Fills the 256-row table over Domain, then records the axis as two vertices with a 0
        /// color placeholder, so the mesh becomes x0, y0, 0, x1, y1, 0.
        /// </summary>
        internal static void BuildAxialShading(PdfCosDictionary data, GraphicShading shading, List<Pdf.PdfFunctions.PdfFunction> functions)
        {
            double x0, x1, y0, y1;
            // Used when Coords is absent or not four long: the axis from (0, 0) to (1, 1).
            x0 = y0 = 0;
            x1 = y1 = 1;

            PdfCosArray coords_array = data[PdfNames.Coords] as PdfCosArray;

            if (coords_array != null)
            {
                if (coords_array.Length == 4)
                {
                    double[] coords = CosNumberArrayReader.FreeReference(coords_array);

                    x0 = coords[0];
                    y0 = coords[1];

                    x1 = coords[2];
                    y1 = coords[3];
                }
            }

            double t0, t1;
            t0 = 0;
            t1 = 1;

            PdfCosArray domain = data[PdfNames.Domain] as PdfCosArray;

            if (domain != null)
            {
                if (domain.Length == 2)
                {
                    double[] d = CosNumberArrayReader.FreeReference(domain);

                    t0 = d[0];
                    t1 = d[1];
                }
            }

            bool extend_f = false;
            bool extend_l = false;

            PdfCosArray extend = data[PdfNames.Extend] as PdfCosArray;

            if (extend != null && extend.Length == 2)
            {
                extend_f = extend.GetElementAsBool(0);
                extend_l = extend.GetElementAsBool(1);
            }

            // Must precede the DrawPoint calls, because it sets UseFunction, and that makes each
            // point store exactly one color slot.
            SampleFunctions(shading, functions, t0, t1);

            shading.Type = 0;
            shading.Extend[0] = extend_f;
            shading.Extend[1] = extend_l;

            ShadingVertex coord1 = new ShadingVertex();

            coord1.X = x0;
            coord1.Y = y0;
            coord1.Color[0] = 0;

            DrawPoint(shading, coord1);

            ShadingVertex coord2 = new ShadingVertex();

            coord2.X = x1;
            coord2.Y = y1;
            coord2.Color[0] = 0;

            DrawPoint(shading, coord2);
        }

        /// <summary>
        /// Uses the same layout as the axial builder, but each end point's color slot holds its
        /// circle radius, giving x0, y0, r0, x1, y1, r1. Without a six-number Coords array, the
        /// defaults are circles of radius 1 at (0, 0) and (1, 1).
        /// </summary>
        internal static void BuildRadialShading(PdfCosDictionary data, GraphicShading shading, List<Pdf.PdfFunctions.PdfFunction> functions)
        {
            double x0, x1, y0, y1, r0, r1;

            x0 = y0 = 0;
            x1 = y1 = r0 = r1 = 1;

            PdfCosArray coords_array = data[PdfNames.Coords] as PdfCosArray;

            if (coords_array != null)
            {
                if (coords_array.Length == 6)
                {
                    double[] coords = CosNumberArrayReader.FreeReference(coords_array);

                    x0 = coords[0];
                    y0 = coords[1];
                    r0 = coords[2];

                    x1 = coords[3];
                    y1 = coords[4];
                    r1 = coords[5];
                }
            }

            double t0, t1;
            t0 = 0;
            t1 = 1;

            PdfCosArray domain = data[PdfNames.Domain] as PdfCosArray;

            if (domain != null)
            {
                if (domain.Length == 2)
                {
                    double[] d = CosNumberArrayReader.FreeReference(domain);

                    t0 = d[0];
                    t1 = d[1];
                }
            }

            bool extend_f = false;
            bool extend_l = false;

            PdfCosArray extend = data[PdfNames.Extend] as PdfCosArray;

            if (extend != null)
            {
                if (extend.Length == 2)
                {
                    extend_f = extend.GetElementAsBool(0);
                    extend_l = extend.GetElementAsBool(1);
                }
            }

            SampleFunctions(shading, functions, t0, t1);

            shading.Type = 1;
            shading.Extend[0] = extend_f;
            shading.Extend[1] = extend_l;

            ShadingVertex coord1 = new ShadingVertex();

            coord1.X = x0;
            coord1.Y = y0;
            coord1.Color[0] = r0;

            DrawPoint(shading, coord1);

            ShadingVertex coord2 = new ShadingVertex();

            coord2.X = x1;
            coord2.Y = y1;
            coord2.Color[0] = r1;

            DrawPoint(shading, coord2);
        }

        /// <summary>
        /// Decodes a free-form triangle stream in which each vertex is a flag, X, Y and num_comp
        /// values; the flag decides whether the vertex starts a new triangle or extends the last
        /// one.
        /// </summary>
        internal static void BuildFreeFormShading(PdfCosDictionary data, GraphicShading shading, List<Pdf.PdfFunctions.PdfFunction> function, Stream mesh)
        {
            var gd = ReadShadeData(data);

            int num_comp;

            // With functions each vertex holds one parametric value, and the table is sampled over
            // component 0's Decode range; otherwise one value per color component is read.
            if (function.Count > 0)
            {
                num_comp = 1;
                SampleFunctions(shading, function, gd.ComponentMin[0], gd.ComponentMax[0]);
            }
            else
            {
                num_comp = shading.ColorSpace.ColorComponentCount;
            }

            // p1 to p3 hold the current triangle; p4 receives each newly read vertex.
            ShadingVertex p1 = new ShadingVertex();
            ShadingVertex p2 = new ShadingVertex();
            ShadingVertex p3 = new ShadingVertex();
            ShadingVertex p4 = new ShadingVertex();

            BitStreamReader ms = new BitStreamReader(mesh);

            while (ms.MoreData)
            {
                int flag = (int)ms.ReadBits(gd.BitsPerFlag);

                p4.X = ReadValue(ms, gd.BitsPerCoordinate, gd.XMin, gd.XMax);
                p4.Y = ReadValue(ms, gd.BitsPerCoordinate, gd.YMin, gd.YMax);

                for (var i = 0; i < num_comp; i++)
                {
                    p4.Color[i] = ReadValue(ms, gd.BitsPerComponent, gd.ComponentMin[i], gd.ComponentMax[i]);
                }

                ShadingVertex free;

                // Flag 0 starts a fresh triangle from this vertex and the next two; 1 reuses the
                // last two vertices; 2 keeps the first and last ones; any other value reads a
                // vertex but draws nothing.
                switch (flag)
                {
                    // The swap keeps p1 and p4 as separate objects, so the next read into p4
                    // cannot alter p1.
                    case 0:
                        free = p1;
                        p1 = p4;
                        p4 = free;

                        // The flags of the second and third vertices are read and discarded.
                        ms.ReadBits(gd.BitsPerFlag);

                        p2.X = ReadValue(ms, gd.BitsPerCoordinate, gd.XMin, gd.XMax);
                        p2.Y = ReadValue(ms, gd.BitsPerCoordinate, gd.YMin, gd.YMax);

                        for (var i = 0; i < num_comp; i++)
                        {
                            p2.Color[i] = ReadValue(ms, gd.BitsPerComponent, gd.ComponentMin[i], gd.ComponentMax[i]);
                        }

                        ms.ReadBits(gd.BitsPerFlag);

                        p3.X = ReadValue(ms, gd.BitsPerCoordinate, gd.XMin, gd.XMax);
                        p3.Y = ReadValue(ms, gd.BitsPerCoordinate, gd.YMin, gd.YMax);

                        for (var i = 0; i < num_comp; i++)
                        {
                            p3.Color[i] = ReadValue(ms, gd.BitsPerComponent, gd.ComponentMin[i], gd.ComponentMax[i]);
                        }

                        DrawTriangle(shading, p1, p2, p3);

                        break;

                    // Rotating through free moves the oldest vertex object into p4 for reuse;
                    // triangle A, B, C plus new vertex D becomes B, C, D.
                    case 1:
                        free = p1;
                        p1 = p2;
                        p2 = p3;
                        p3 = p4;
                        p4 = free;

                        DrawTriangle(shading, p1, p2, p3);

                        break;

                    // The first vertex stays: triangle A, B, C plus new vertex D becomes A, C, D.
                    case 2:
                        free = p2;
                        p2 = p3;
                        p3 = p4;
                        p4 = free;

                        DrawTriangle(shading, p1, p2, p3);

                        break;
                }
            }
        }

        /// <summary>
        /// Reads the stream as rows of RowCount vertices without flags and, from the second row on,
        /// draws the quads between each pair of adjacent rows.
        /// </summary>
        internal static void BuildLatticeFormShading(PdfCosDictionary data, GraphicShading shading, List<Pdf.PdfFunctions.PdfFunction> function, Stream mesh)
        {
            int num_comp;

            var gd = ReadShadeData(data);

            if (function.Count > 0)
            {
                num_comp = 1;
                SampleFunctions(shading, function, gd.ComponentMin[0], gd.ComponentMax[0]);
            }
            else
            {
                num_comp = shading.ColorSpace.ColorComponentCount;
            }

            if (mesh != null && mesh.CanSeek)
            {
                // A row longer than the whole stream never completes, so nothing could be drawn from it.
                long bitsPerVertex = (2L * gd.BitsPerCoordinate) + ((long)num_comp * gd.BitsPerComponent);
                // With 8-bit coordinates and three 8-bit components a vertex takes 40 bits, so a
                // 100-byte stream holds 20 vertices and a RowCount of 25 returns with nothing
                // drawn; ReadShadeData keeps BitsPerCoordinate at least 1, so the divisor is never
                // zero.
                long vertexCapacity = (mesh.Length * 8L) / bitsPerVertex;

                if (gd.RowCount > vertexCapacity)
                {
                    return;
                }
            }

            // RowCount is at least 2 after ReadShadeData, so each row yields at least one quad.
            ShadingVertex[] p1 = new ShadingVertex[gd.RowCount];
            ShadingVertex[] p2 = new ShadingVertex[gd.RowCount];

            for (var i = 0; i < gd.RowCount; i++)
            {
                p1[i] = new ShadingVertex();
                p2[i] = new ShadingVertex();
            }

            bool first = true;

            BitStreamReader ms = new BitStreamReader(mesh);

            while (ms.MoreData)
            {
                // p1 receives the new row while p2 still holds the previous one.
                for (var i = 0; i < gd.RowCount; i++)
                {
                    p1[i].X = ReadValue(ms, gd.BitsPerCoordinate, gd.XMin, gd.XMax);
                    p1[i].Y = ReadValue(ms, gd.BitsPerCoordinate, gd.YMin, gd.YMax);

                    for (int j = 0; j < num_comp; j++)
                    {
                        p1[i].Color[j] = ReadValue(ms, gd.BitsPerComponent, gd.ComponentMin[j], gd.ComponentMax[j]);
                    }
                }

                if (!first)
                {
                    for (var i = 0; i < gd.RowCount - 1; i++)
                    {
                        // Column i of the two rows forms a quad ordered previous i, previous i+1,
                        // new i+1, new i; rows of 3 vertices give 2 quads, that is 4 triangles.
                        PatchDraw(shading, p2[i], p2[i + 1], p1[i + 1], p1[i]);
                    }
                }

                // Swapping makes this row the previous one and lets the next read overwrite the
                // older row without allocating.
                var swap = p2;
                p2 = p1;
                p1 = swap;

                first = false;
            }
        }

        /// <summary>
        /// Reads Coons patches of 12 boundary points and four corner colors. A patch shares an edge
        /// with the previous one when its flag is 1, 2 or 3. Each patch is drawn through
        /// CreatePatch and SplitPatch.
        /// </summary>
        internal static void BuildCoonsPatchShading(PdfCosDictionary data, GraphicShading shading, List<Pdf.PdfFunctions.PdfFunction> function, Stream mesh)
        {
            bool done, start;

            // pc and pd hold the last drawn patch's corner colors and points, which supply shared
            // edges.
            double[][] pc = ShadingTriangleRasterizer.CreateRectangularArray<double>(4, StackDepth);

            int num_comp;

            PatchPoint[] pd = new PatchPoint[12];

            for (var i = 0; i < pd.Length; i++)
            {
                pd[i] = new PatchPoint();
            }

            var gd = ReadShadeData(data);

            if (function.Count > 0)
            {
                num_comp = 1;
                SampleFunctions(shading, function, gd.ComponentMin[0], gd.ComponentMax[0]);
            }
            else
            {
                num_comp = shading.ColorSpace.ColorComponentCount;
            }

            start = false;

            BitStreamReader ms = new BitStreamReader(mesh);

            // p0 and cc hold the patch being read; cc has four corner rows of StackDepth values.
            PatchPoint[] p0 = new PatchPoint[12];

            for (var i = 0; i < p0.Length; i++)
            {
                p0[i] = new PatchPoint();
            }

            double[][] cc = ShadingTriangleRasterizer.CreateRectangularArray<double>(4, StackDepth);

            while (ms.MoreData)
            {
                int firstPoint, firstColor;
                int flag = (int)ms.ReadBits(gd.BitsPerFlag);

                // Flag 0 reads all 12 points and 4 colors; any other flag reads only points 4 to
                // 11 and colors 2 and 3, because the first four points and two colors come from
                // the previous patch.
                if (flag == 0)
                {
                    firstPoint = 0;
                    firstColor = 0;
                }
                else
                {
                    firstPoint = 4;
                    firstColor = 2;
                }

                for (var i = firstPoint; i < 12; i++)
                {
                    p0[i].X = ReadValue(ms, gd.BitsPerCoordinate, gd.XMin, gd.XMax);
                    p0[i].Y = ReadValue(ms, gd.BitsPerCoordinate, gd.YMin, gd.YMax);
                }

                for (var i = firstColor; i < 4; i++)
                {
                    for (var j = 0; j < num_comp; j++)
                    {
                        cc[i][j] = ReadValue(ms, gd.BitsPerComponent, gd.ComponentMin[j], gd.ComponentMax[j]);
                    }
                }

                // A nonzero flag before any patch has been drawn, or a flag above 3, leaves done
                // false, so its data is consumed but not drawn.
                done = false;

                if (flag == 0)
                {
                    done = true;
                }
                else if ((flag == 1) && start)
                {
                    // Flag 1 takes the previous patch's edge from point 3 to point 6, with its
                    // colors 1 and 2 as the new colors 0 and 1; PatchPoint is a struct, so these
                    // assignments copy values.
                    p0[0] = pd[3];
                    p0[1] = pd[4];
                    p0[2] = pd[5];
                    p0[3] = pd[6];

                    Array.Copy(pc[1], cc[0], num_comp);
                    Array.Copy(pc[2], cc[1], num_comp);

                    done = true;
                }
                else if ((flag == 2) && start)
                {
                    // Flag 2 takes the edge from point 6 to point 9, with colors 2 and 3.
                    p0[0] = pd[6];
                    p0[1] = pd[7];
                    p0[2] = pd[8];
                    p0[3] = pd[9];

                    Array.Copy(pc[2], cc[0], num_comp);
                    Array.Copy(pc[3], cc[1], num_comp);

                    done = true;
                }
                else if ((flag == 3) && start)
                {
                    // Flag 3 takes the edge from point 9 round to point 0, with colors 3 and 0.
                    p0[0] = pd[9];
                    p0[1] = pd[10];
                    p0[2] = pd[11];
                    p0[3] = pd[0];

                    Array.Copy(pc[3], cc[0], num_comp);
                    Array.Copy(pc[0], cc[1], num_comp);

                    done = true;
                }

                if (done)
                {
                    // Type 6 derives the four interior control points from the boundary.
                    PatchData pe = CreatePatch(6, p0);

                    for (var i = 0; i < 4; i++)
                    {
                        Array.Copy(cc[i], pe.Function[i], num_comp);
                    }

                    // Three halvings in each direction give 64 sub-patches, each drawn as two
                    // triangles, so 384 vertices per patch.
                    SplitPatch(shading, pe, 3, 3);

                    // Saved after drawing so the next patch's shared edge and colors come from
                    // this one; being struct copies, they do not follow later reads into p0.
                    for (var i = 0; i < 12; i++)
                    {
                        pd[i] = p0[i];
                    }

                    for (var i = 0; i < 4; i++)
                    {
                        Array.Copy(cc[i], pc[i], num_comp);
                    }

                    start = true;
                }
            }
        }

        /// <summary>
        /// Follows the same flow as the Coons reader, but each patch carries 16 points, the last
        /// four being interior control points that CreatePatch uses as given.
        /// </summary>
        internal static void BuildTensorPatchShading(PdfCosDictionary data, GraphicShading shading, List<Pdf.PdfFunctions.PdfFunction> function, Stream mesh)
        {
            bool done, start;

            double[][] pc = ShadingTriangleRasterizer.CreateRectangularArray<double>(4, StackDepth);

            int num_comp;

            PatchPoint[] pd = new PatchPoint[16];

            for (var i = 0; i < pd.Length; i++)
            {
                pd[i] = new PatchPoint();
            }

            var gd = ReadShadeData(data);

            if (function.Count > 0)
            {
                num_comp = 1;
                SampleFunctions(shading, function, gd.ComponentMin[0], gd.ComponentMax[0]);
            }
            else
            {
                num_comp = shading.ColorSpace.ColorComponentCount;
            }

            start = false;

            BitStreamReader ms = new BitStreamReader(mesh);

            PatchPoint[] p0 = new PatchPoint[16];

            for (var i = 0; i < p0.Length; i++)
            {
                p0[i] = new PatchPoint();
            }

            double[][] cc = ShadingTriangleRasterizer.CreateRectangularArray<double>(4, StackDepth);

            while (ms.MoreData)
            {
                int firstPoint, firstColor;

                int flag = (int)ms.ReadBits(gd.BitsPerFlag);

                if (flag == 0)
                {
                    firstPoint = 0;
                    firstColor = 0;
                }
                else
                {
                    firstPoint = 4;
                    firstColor = 2;
                }

                for (var i = firstPoint; i < 16; i++)
                {
                    p0[i].X = ReadValue(ms, gd.BitsPerCoordinate, gd.XMin, gd.XMax);
                    p0[i].Y = ReadValue(ms, gd.BitsPerCoordinate, gd.YMin, gd.YMax);
                }

                for (var i = firstColor; i < 4; i++)
                {
                    for (var j = 0; j < num_comp; j++)
                    {
                        cc[i][j] = ReadValue(ms, gd.BitsPerComponent, gd.ComponentMin[j], gd.ComponentMax[j]);
                    }
                }

                done = false;

                if (flag == 0)
                {
                    done = true;
                }
                else if ((flag == 1) && start)
                {
                    p0[0] = pd[3];
                    p0[1] = pd[4];
                    p0[2] = pd[5];
                    p0[3] = pd[6];

                    Array.Copy(pc[1], cc[0], num_comp);
                    Array.Copy(pc[2], cc[1], num_comp);

                    done = true;
                }
                else if ((flag == 2) && start)
                {
                    p0[0] = pd[6];
                    p0[1] = pd[7];
                    p0[2] = pd[8];
                    p0[3] = pd[9];

                    Array.Copy(pc[2], cc[0], num_comp);
                    Array.Copy(pc[3], cc[1], num_comp);

                    done = true;
                }
                else if ((flag == 3) && start)
                {
                    p0[0] = pd[9];
                    p0[1] = pd[10];
                    p0[2] = pd[11];
                    p0[3] = pd[0];

                    Array.Copy(pc[3], cc[0], num_comp);
                    Array.Copy(pc[0], cc[1], num_comp);

                    done = true;
                }

                if (done)
                {
                    PatchData pe = CreatePatch(7, p0);

                    for (var i = 0; i < 4; i++)
                    {
                        Array.Copy(cc[i], pe.Function[i], num_comp);
                    }

                    SplitPatch(shading, pe, 3, 3);

                    for (var i = 0; i < 16; i++)
                    {
                        pd[i] = p0[i];
                    }

                    for (var i = 0; i < 4; i++)
                    {
                        Array.Copy(cc[i], pc[i], cc[i].Length);
                    }

                    start = true;
                }
            }
        }

        /// <summary>
        /// Splits a quad whose corners are given in order around it into triangles p1, p2, p4 and
        /// p2, p4, p3, which share the diagonal from p2 to p4.
        /// </summary>
        private static void PatchDraw(GraphicShading shading, ShadingVertex p1, ShadingVertex p2, ShadingVertex p3, ShadingVertex p4)
        {
            DrawTriangle(shading, p1, p2, p4);
            DrawTriangle(shading, p2, p4, p3);
        }

        /// <summary>
        /// Appends the three vertices in order with no separator, so each triangle is three
        /// consecutive records.
        /// </summary>
        private static void DrawTriangle(GraphicShading shading, ShadingVertex p1, ShadingVertex p2, ShadingVertex p3)
        {
            DrawPoint(shading, p1);
            DrawPoint(shading, p2);
            DrawPoint(shading, p3);
        }

        /// <summary>
        /// Writes one record: X, Y, then one value when UseFunction is set or ColorComponentCount
        /// values otherwise, which is the width GetBounds steps by.
        /// </summary>
        private static void DrawPoint(GraphicShading shading, ShadingVertex p)
        {
            int num_comp;

            if (shading.UseFunction)
            {
                num_comp = 1;
            }
            else
            {
                num_comp = shading.ColorSpace.ColorComponentCount;
            }

            shading.Mesh.Add(p.X);
            shading.Mesh.Add(p.Y);

            // Only the first num_comp color slots are stored; the rest of the vertex's color array
            // is ignored.
            for (var i = 0; i < num_comp; i++)
            {
                shading.Mesh.Add(p.Color[i]);
            }
        }

        /// <summary>
        /// Marks the shading as table-driven and fills Function for 256 evenly spaced inputs from
        /// t0 to t1.
        /// </summary>
        internal static void SampleFunctions(GraphicShading shading, List<Pdf.PdfFunctions.PdfFunction> functions, double t0, double t1)
        {
            shading.UseFunction = true;

            // One function gives whole colors; several give one component each.
            if (functions.Count == 1)
            {
                SingleStore(shading, functions[0], t0, t1);
            }
            else
            {
                MultipleStore(shading, functions, t0, t1);
            }
        }

        internal static void SingleStore(GraphicShading shading, Pdf.PdfFunctions.PdfFunction function, double t0, double t1)
        {
            double[] xy = new double[1];

            for (int i = 0; i < 256; i++)
            {
                // i = 0 gives t0 and i = 255 gives t1; with t0 = 0 and t1 = 2, row 128 samples
                // about 1.004.
                xy[0] = t0 + (i / 255d * (t1 - t0));

                double[] color = function.Calculate(xy);

                // Copies every output value; the 1 written next sits at index ColorComponentCount,
                // just after the components.
                Array.Copy(color, 0, shading.Function[i], 0, color.Length);

                shading.Function[i][shading.ColorSpace.ColorComponentCount] = 1;
            }
        }

        internal static void MultipleStore(GraphicShading shading, List<Pdf.PdfFunctions.PdfFunction> functions, double t0, double t1)
        {
            double[] xy = new double[1];

            int j;

            for (int i = 0; i < 256; i++)
            {
                xy[0] = t0 + (i / 255d) * (t1 - t0);

                for (j = 0; j < functions.Count; j++)
                {
                    var color = functions[j].Calculate(xy);

                    // Function j contributes only its first output, as component j.
                    shading.Function[i][j] = color[0];
                }

                // After the loop j equals the function count, so the 1 lands just after the last
                // component; three functions put it at index 3.
                shading.Function[i][j] = 1;
            }
        }

        /// <summary>
        /// Collects the stream layout for types 4 to 7 and forces the row count and each bit width
        /// into an accepted value.
        /// </summary>
        internal static ShadeData ReadShadeData(PdfCosDictionary data)
        {
            int i, num;

            ShadeData gd = new ShadeData();

            // Unit ranges for X, Y and every component, used when Decode is absent or shorter than
            // six numbers.
            gd.XMin = gd.YMin = 0;

            gd.XMax = gd.YMax = 1;

            for (i = 0; i < gd.ComponentMin.Length; i++)
            {
                gd.ComponentMin[i] = 0;

                gd.ComponentMax[i] = 1;
            }

            gd.RowCount = (int)data.GetKeyValueAsNumber(PdfNames.VerticesPerRow, 0);
            gd.BitsPerFlag = (int)data.GetKeyValueAsNumber(PdfNames.BitsPerFlag, 0);
            gd.BitsPerCoordinate = (int)data.GetKeyValueAsNumber(PdfNames.BitsPerCoordinate, 0);
            gd.BitsPerComponent = (int)data.GetKeyValueAsNumber(PdfNames.BitsPerComponent, 0);

            PdfCosArray decode_array = data[PdfNames.Decode] as PdfCosArray;

            if (decode_array != null)
            {
                if (decode_array.Length >= 6)
                {
                    double[] arr = CosNumberArrayReader.FreeReference(decode_array);

                    // Pairs after the first four entries become component ranges, capped at
                    // StackDepth; 10 numbers give 3 ranges, and with an odd count the last number
                    // is dropped.
                    num = Math.Min((arr.Length - 4) / 2, gd.ComponentMin.Length);

                    gd.XMin = arr[0];
                    gd.XMax = arr[1];
                    gd.YMin = arr[2];
                    gd.YMax = arr[3];

                    for (i = 0; i < num; i++)
                    {
                        gd.ComponentMin[i] = arr[4 + (i * 2)];
                        gd.ComponentMax[i] = arr[5 + (i * 2)];
                    }
                }
            }

            // Below 2 a row could form no quad, so smaller values, including a missing key, become
            // 2.
            if (gd.RowCount < 2)
            {
                gd.RowCount = 2;
            }

            // Widths outside the accepted sets, including a missing key read as 0, fall back to 8
            // bits.
            if (gd.BitsPerFlag != 2 && gd.BitsPerFlag != 4 && gd.BitsPerFlag != 8)
            {
                gd.BitsPerFlag = 8;
            }

            // Accepted coordinate widths are 1, 2, 4, 8, 12, 16, 24 and 32 bits, the last written
            // as StackDepth.
            if (gd.BitsPerCoordinate != 1 && gd.BitsPerCoordinate != 2 && gd.BitsPerCoordinate != 4 && gd.BitsPerCoordinate != 8 && gd.BitsPerCoordinate != 12 && gd.BitsPerCoordinate != 16 && gd.BitsPerCoordinate != 24 && gd.BitsPerCoordinate != StackDepth)
            {
                gd.BitsPerCoordinate = 8;
            }

            if (gd.BitsPerComponent != 1 && gd.BitsPerComponent != 2 && gd.BitsPerComponent != 4 && gd.BitsPerComponent != 8 && gd.BitsPerComponent != 12 && gd.BitsPerComponent != 16)
            {
                gd.BitsPerComponent = 8;
            }

            return gd;
        }

        /// <summary>
        /// Maps the value read from n bits onto [a, b] as a + v * (b - a) / (2^n - 1); with n = 8,
        /// a = 0 and b = 10, v = 0 gives 0, v = 51 gives 2 and v = 255 gives 10.
        /// </summary>
        internal static double ReadValue(BitStreamReader ms, int n, double a, double b)
        {
            var den = 1 / (Math.Pow(2, n) - 1);
            var ret = a + (ms.ReadBits(n) * (b - a) * den);

            return ret;
        }

        /// <summary>
        /// Lays the stream's point order onto a 4 by 4 control grid. Points 0 to 3 run along row 0,
        /// 4 and 5 run down column 3, 6 to 9 run back along row 3, and 10 and 11 run up column 0.
        /// Type 6 computes the four inner points, and type 7 takes them from points 12 to 15. Any
        /// other num fills nothing here.
        /// </summary>
        internal static PatchData CreatePatch(int num, PatchPoint[] pd)
        {
            PatchData c = new PatchData();

            if (num == 6)
            {
                c.Coordinate[0][0] = pd[0];
                c.Coordinate[0][1] = pd[1];
                c.Coordinate[0][2] = pd[2];
                c.Coordinate[0][3] = pd[3];

                c.Coordinate[1][3] = pd[4];
                c.Coordinate[2][3] = pd[5];

                c.Coordinate[3][3] = pd[6];
                c.Coordinate[3][2] = pd[7];
                c.Coordinate[3][1] = pd[8];
                c.Coordinate[3][0] = pd[9];

                c.Coordinate[2][0] = pd[10];
                c.Coordinate[1][0] = pd[11];

                c.Coordinate[1][1] = Interpolate(c.Coordinate[0][0], c.Coordinate[0][1], c.Coordinate[1][0], c.Coordinate[0][3], c.Coordinate[3][0], c.Coordinate[3][1], c.Coordinate[1][3], c.Coordinate[3][3]);
                c.Coordinate[1][2] = Interpolate(c.Coordinate[0][3], c.Coordinate[0][2], c.Coordinate[1][3], c.Coordinate[0][0], c.Coordinate[3][3], c.Coordinate[3][2], c.Coordinate[1][0], c.Coordinate[3][0]);

                c.Coordinate[2][1] = Interpolate(c.Coordinate[3][0], c.Coordinate[3][1], c.Coordinate[2][0], c.Coordinate[3][3], c.Coordinate[0][0], c.Coordinate[0][1], c.Coordinate[2][3], c.Coordinate[0][3]);
                c.Coordinate[2][2] = Interpolate(c.Coordinate[3][3], c.Coordinate[3][2], c.Coordinate[2][3], c.Coordinate[3][0], c.Coordinate[0][3], c.Coordinate[0][2], c.Coordinate[2][0], c.Coordinate[0][0]);
            }
            else if (num == 7)
            {
                c.Coordinate[0][0] = pd[0];
                c.Coordinate[0][1] = pd[1];
                c.Coordinate[0][2] = pd[2];
                c.Coordinate[0][3] = pd[3];

                c.Coordinate[1][3] = pd[4];
                c.Coordinate[2][3] = pd[5];

                c.Coordinate[3][3] = pd[6];
                c.Coordinate[3][2] = pd[7];
                c.Coordinate[3][1] = pd[8];
                c.Coordinate[3][0] = pd[9];

                c.Coordinate[2][0] = pd[10];
                c.Coordinate[1][0] = pd[11];

                c.Coordinate[1][1] = pd[12];
                c.Coordinate[1][2] = pd[13];
                c.Coordinate[2][2] = pd[14];
                c.Coordinate[2][1] = pd[15];
            }

            return c;
        }

        /// <summary>
        /// Computes (-4*z1 + 6*(z2+z3) - 2*(z4+z5) + 3*(z6+z7) - z8) / 9 for X and Y separately. z1
        /// is the corner nearest the interior point, z2 and z3 are its boundary neighbors, z4 and
        /// z5 are the adjacent corners, and z8 is the opposite corner. The weights sum to 9, so
        /// eight points all at X = 5 give X = 5.
        /// </summary>
        internal static PatchPoint Interpolate(PatchPoint z1, PatchPoint z2, PatchPoint z3, PatchPoint z4, PatchPoint z5, PatchPoint z6, PatchPoint z7, PatchPoint z8)
        {
            PatchPoint result = new PatchPoint() { X = -4 * z1.X };

            result.X += 6 * (z2.X + z3.X);
            result.X += -2 * (z4.X + z5.X);
            result.X += 3 * (z6.X + z7.X);
            result.X += -1 * z8.X;
            result.X = result.X / 9;

            result.Y = -4 * z1.Y;
            result.Y += 6 * (z2.Y + z3.Y);
            result.Y += -2 * (z4.Y + z5.Y);
            result.Y += 3 * (z6.Y + z7.Y);
            result.Y += -1 * z8.Y;
            result.Y /= 9;

            return result;
        }

        /// <summary>
        /// Halves every row curve of the patch level times in all and passes each of the 2^level
        /// pieces to SplitStripe; level 3 gives 8 pieces, and level must be at least 1, since the
        /// recursion stops only when it reaches 0.
        /// </summary>
        internal static void SplitPatch(GraphicShading shading, PatchData pe, int level, int depth)
        {
            PatchData pf = new PatchData();
            PatchData pg = new PatchData();

            SubDivide(pe, pf, pg);

            level--;

            if (level == 0)
            {
                SplitStripe(pf, shading, depth);
                SplitStripe(pg, shading, depth);
            }
            else
            {
                SplitPatch(shading, pf, level, depth);
                SplitPatch(shading, pg, level, depth);
            }
        }

        /// <summary>
        /// Splits p0 at the middle of its column range into p1, the columns near 0, and p2, the
        /// columns near 3; along the cut, each half's corner colors are averages of the corners it
        /// runs between.
        /// </summary>
        internal static void SubDivide(PatchData p0, PatchData p1, PatchData p2)
        {
            SetupList(p0.Coordinate[0], p1.Coordinate[0], p2.Coordinate[0], 1);
            SetupList(p0.Coordinate[1], p1.Coordinate[1], p2.Coordinate[1], 1);

            SetupList(p0.Coordinate[2], p1.Coordinate[2], p2.Coordinate[2], 1);
            SetupList(p0.Coordinate[3], p1.Coordinate[3], p2.Coordinate[3], 1);

            // Corner colors are indexed 0 at grid point (0,0), 1 at (0,3), 2 at (3,3) and 3 at
            // (3,0), the order DrawPatch reads them in.
            Array.Copy(p0.Function[0], p1.Function[0], p0.Function[0].Length);

            NextList(p1.Function[1], p0.Function[0], p0.Function[1]);
            NextList(p1.Function[2], p0.Function[2], p0.Function[3]);

            Array.Copy(p0.Function[3], p1.Function[3], p0.Function[3].Length);

            Array.Copy(p1.Function[1], p2.Function[0], p1.Function[1].Length);
            Array.Copy(p0.Function[1], p2.Function[1], p0.Function[1].Length);
            Array.Copy(p0.Function[2], p2.Function[2], p0.Function[2].Length);
            Array.Copy(p1.Function[2], p2.Function[3], p1.Function[2].Length);
        }

        /// <summary>
        /// Writes the element-wise average of p1 and p2 into p0 for p0's full length, so p1 and p2
        /// must be at least that long.
        /// </summary>
        internal static void NextList(double[] p0, double[] p1, double[] p2)
        {
            for (var i = 0; i < p0.Length; i++)
            {
                p0[i] = (p1[i] + p2[i]) * 0.5;
            }
        }

        /// <summary>
        /// Splits one cubic Bezier curve, stored at indices 0, j, 2j and 3j of p0, at its midpoint
        /// by de Casteljau steps: p1 gets the first half and p2 the second, and both share the
        /// midpoint. On one axis, points 0, 0, 0, 8 split into 0, 0, 0, 1 and 1, 2, 4, 8.
        /// </summary>
        internal static void SetupList(PatchPoint[] p0, PatchPoint[] p1, PatchPoint[] p2, int j)
        {
            // Midpoint of the two inner control points, used by both halves.
            double pm0 = (p0[j].X + p0[2 * j].X) * 0.5;
            double pm1 = (p0[j].Y + p0[2 * j].Y) * 0.5;

            p1[j].X = (p0[0].X + p0[j].X) * 0.5;
            p1[j].Y = (p0[0].Y + p0[j].Y) * 0.5;

            p2[2 * j].X = (p0[2 * j].X + p0[3 * j].X) * 0.5;
            p2[2 * j].Y = (p0[2 * j].Y + p0[3 * j].Y) * 0.5;

            p1[2 * j].X = (p1[j].X + pm0) * 0.5;
            p1[2 * j].Y = (p1[j].Y + pm1) * 0.5;

            p2[j].X = (pm0 + p2[2 * j].X) * 0.5;
            p2[j].Y = (pm1 + p2[2 * j].Y) * 0.5;

            p1[3 * j].X = (p1[2 * j].X + p2[j].X) * 0.5;
            p1[3 * j].Y = (p1[2 * j].Y + p2[j].Y) * 0.5;

            p2[0].X = (p1[2 * j].X + p2[j].X) * 0.5;
            p2[0].Y = (p1[2 * j].Y + p2[j].Y) * 0.5;

            p1[0].X = p0[0].X;
            p1[0].Y = p0[0].Y;

            p2[3 * j].X = p0[3 * j].X;
            p2[3 * j].Y = p0[3 * j].Y;
        }

        /// <summary>
        /// Halves every column curve depth times in all and draws each of the 2^depth pieces; depth
        /// 3 gives 8, and like level in SplitPatch it must be at least 1 for the recursion to stop.
        /// </summary>
        internal static void SplitStripe(PatchData pe, GraphicShading shading, int depth)
        {
            PatchData pf = new PatchData();
            PatchData pg = new PatchData();

            SubDivideStripe(pe, pf, pg);

            depth--;

            if (depth == 0)
            {
                DrawPatch(pf, shading);
                DrawPatch(pg, shading);
            }
            else
            {
                SplitStripe(pf, shading, depth);
                SplitStripe(pg, shading, depth);
            }
        }

        /// <summary>
        /// Applies SetupList to each column's four points, so p1 takes the rows near 0 and p2 the
        /// rows near 3; p1's corners 2 and 3 get colors midway between p0's corners 1 and 2 and
        /// between 0 and 3.
        /// </summary>
        internal static void SubDivideStripe(PatchData p0, PatchData p1, PatchData p2)
        {
            for (var col = 0; col < 4; col++)
            {
                // SetupList works on a single array, so each column is gathered into one; the
                // struct values are copied in here and copied back out below.
                PatchPoint[] source = { p0.Coordinate[0][col], p0.Coordinate[1][col], p0.Coordinate[2][col], p0.Coordinate[3][col] };
                PatchPoint[] first = new PatchPoint[4];
                PatchPoint[] second = new PatchPoint[4];

                SetupList(source, first, second, 1);

                for (var row = 0; row < 4; row++)
                {
                    p1.Coordinate[row][col] = first[row];
                    p2.Coordinate[row][col] = second[row];
                }
            }

            Array.Copy(p0.Function[0], p1.Function[0], p0.Function[0].Length);
            Array.Copy(p0.Function[1], p1.Function[1], p0.Function[1].Length);

            NextList(p1.Function[2], p0.Function[1], p0.Function[2]);
            NextList(p1.Function[3], p0.Function[0], p0.Function[3]);

            Array.Copy(p1.Function[3], p2.Function[0], p1.Function[3].Length);
            Array.Copy(p1.Function[2], p2.Function[1], p1.Function[2].Length);
            Array.Copy(p0.Function[2], p2.Function[2], p0.Function[2].Length);
            Array.Copy(p0.Function[3], p2.Function[3], p0.Function[3].Length);
        }

        /// <summary>
        /// Draws a sub-patch from its four corner points only, taken as (0,0), (0,3), (3,3), (3,0),
        /// with Function rows 0 to 3 as their colors; inner control points play no part at this
        /// stage.
        /// </summary>
        internal static void DrawPatch(PatchData pe, GraphicShading shading)
        {
            ShadingVertex p1, p2, p3, p4;

            p1 = new ShadingVertex();
            p2 = new ShadingVertex();
            p3 = new ShadingVertex();
            p4 = new ShadingVertex();

            p1.X = pe.Coordinate[0][0].X;
            p1.Y = pe.Coordinate[0][0].Y;
            // Copies the full Color width, so each Function row must hold at least StackDepth
            // values.
            Array.Copy(pe.Function[0], p1.Color, p1.Color.Length);

            p2.X = pe.Coordinate[0][3].X;
            p2.Y = pe.Coordinate[0][3].Y;
            Array.Copy(pe.Function[1], p2.Color, p2.Color.Length);

            p3.X = pe.Coordinate[3][3].X;
            p3.Y = pe.Coordinate[3][3].Y;
            Array.Copy(pe.Function[2], p3.Color, p3.Color.Length);

            p4.X = pe.Coordinate[3][0].X;
            p4.Y = pe.Coordinate[3][0].Y;
            Array.Copy(pe.Function[3], p4.Color, p4.Color.Length);

            PatchDraw(shading, p1, p2, p3, p4);
        }

        #endregion
    }
}
