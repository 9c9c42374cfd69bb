/*
 * Wraps one PDF annotation dictionary and reads its subtype, its rectangle in top-down page
 * coordinates and its normal appearance stream from it. For an annotation with no appearance,
 * CreateAppearance writes a form XObject content stream from /Rect, /C, /IC and the border width
 * for Square, Circle, Line and Ink annotations. It keeps that stream in createdAppearance and can
 * also write it into /AP /N. NormalAppearance prefers any stream found in the dictionary over the
 * built one. Create is the factory that picks the subclass for widgets, using field entries
 * inherited through the /Parent chain.
 */
using System.Globalization;
using System.Text;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// An annotation of a page over its annotation dictionary: its type (/Subtype), its rectangle and
    /// its normal appearance (/AP /N, the state named by /AS when /N holds several).
    /// </summary>
    public class PdfAnnotation
    {
        /// <summary>
        /// Set only by CreateAppearance. NormalAppearance returns it only when the dictionary
        /// yields no stream, so a stream stored under /AP /N wins.
        /// </summary>
        private PdfAnnotationAppearance createdAppearance;

        public PdfAnnotation(PdfCosDictionary annotationDictionary)
        {
            this.CosDictionary = annotationDictionary;
        }

        public PdfCosDictionary CosDictionary { get; private set; }

        /// <summary>
        /// The page that holds the annotation, when it was read from a page.
        /// </summary>
        public PdfPage Page { get; internal set; }

        public PdfAnnotationType Type
        {
            // Recomputed from /Subtype on every read, so a change to the dictionary shows at once.
            get { return GetType(this.CosDictionary); }
        }

        /// <summary>
        /// The normal appearance: the /AP /N stream, or the entry of the /AP /N state dictionary
        /// named by /AS; null when there is none.
        /// </summary>
        public PdfAnnotationAppearance NormalAppearance
        {
            get
            {
                PdfCosObject normal = GetNormalAppearanceEntry(this.CosDictionary);
                PdfCosStream stream = normal as PdfCosStream;
                // /N may be a single stream or a dictionary of named states. A state dictionary is
                // used only when /AS is a name whose entry there is a stream.
                if (stream == null && normal is PdfCosDictionary)
                {
                    PdfCosName state = this.CosDictionary["/AS"] as PdfCosName;
                    if (state != null)
                    {
                        stream = ((PdfCosDictionary)normal)[state] as PdfCosStream;
                    }
                }
                if (stream != null)
                {
                    // Each read wraps the stream in a new appearance object.
                    return new PdfAnnotationAppearance(stream);
                }
                // The built appearance is null until CreateAppearance has succeeded.
                return this.createdAppearance;
            }
        }

        /// <summary>
        /// The annotation rectangle (/Rect) as seen on the page: left, top (from the top of the page's
        /// media box, when the page is known), width and height; null without /Rect.
        /// </summary>
        public PdfVisualRectangle VisualRectangle
        {
            get
            {
                PdfCosArray rect = this.CosDictionary[PdfNames.Rect] as PdfCosArray;
                // A /Rect with fewer than four entries gives null rather than a partial rectangle.
                if (rect == null || rect.Length < 4)
                {
                    return null;
                }
                double x1 = rect.GetElementAsNumber(0);
                double y1 = rect.GetElementAsNumber(1);
                double x2 = rect.GetElementAsNumber(2);
                double y2 = rect.GetElementAsNumber(3);
                // The corners may come in either order. The smaller x and the larger y give the
                // top-left corner in PDF's bottom-up space. Example: /Rect [100 700 50 650] gives
                // left 50, top 700, width 50, height 50.
                double left = System.Math.Min(x1, x2);
                double top = System.Math.Max(y1, y2);
                PdfStandardRectangle mediaBox = this.Page != null ? this.Page.MediaBox : null;
                if (mediaBox != null)
                {
                    // Flips y to measure from the top of the page. With a media box URY of 792,
                    // top 700 becomes 92. Without a known page, the raw PDF y is returned.
                    top = mediaBox.URY - top;
                }
                return new PdfVisualRectangle(left, top, System.Math.Abs(x2 - x1), System.Math.Abs(y2 - y1));
            }
        }

        /// <summary>
        /// Builds a normal appearance for an annotation that has none, from its rectangle, colours
        /// (/C, /IC) and border width (/BS /W, /Border): Square, Circle, Line and Ink annotations.
        /// Other types get none.
        /// </summary>
        /// <param name="storeInDocument">Write the appearance into /AP /N of the annotation
        /// dictionary; otherwise it is only kept by this object.</param>
        public void CreateAppearance(bool storeInDocument)
        {
            PdfCosArray rect = this.CosDictionary[PdfNames.Rect] as PdfCosArray;
            if (rect == null || rect.Length < 4)
            {
                return;
            }
            // The corners are normalised so that the inset arithmetic below can assume llx <= urx
            // and lly <= ury.
            double llx = System.Math.Min(rect.GetElementAsNumber(0), rect.GetElementAsNumber(2));
            double lly = System.Math.Min(rect.GetElementAsNumber(1), rect.GetElementAsNumber(3));
            double urx = System.Math.Max(rect.GetElementAsNumber(0), rect.GetElementAsNumber(2));
            double ury = System.Math.Max(rect.GetElementAsNumber(1), rect.GetElementAsNumber(3));

            // The width starts at 1. /BS, when present, is used instead of /Border.
            double borderWidth = 1;
            PdfCosDictionary borderStyle = this.CosDictionary["/BS"] as PdfCosDictionary;
            PdfCosArray border = this.CosDictionary["/Border"] as PdfCosArray;
            if (borderStyle != null)
            {
                borderWidth = borderStyle.GetKeyValueAsNumber(PdfNames.W, 1);
            }
            else if (border != null && border.Length >= 3)
            {
                // The width is the third element of the /Border array.
                borderWidth = border.GetElementAsNumber(2);
            }

            StringBuilder content = new StringBuilder();
            string stroke = ColorOperator(this.CosDictionary["/C"] as PdfCosArray, true);
            string fill = ColorOperator(this.CosDictionary["/IC"] as PdfCosArray, false);
            // A missing or unsupported /C, or a width of zero or less, means nothing is stroked
            // and no width operator is written.
            if (stroke == null || borderWidth <= 0)
            {
                stroke = null;
            }
            else
            {
                content.Append(stroke).Append(Number(borderWidth)).Append(" w\n");
            }
            if (fill != null)
            {
                content.Append(fill);
            }
            // B fills and strokes, S only strokes and f only fills. Null means there is nothing to
            // paint.
            string paint = stroke != null ? (fill != null ? "B\n" : "S\n") : (fill != null ? "f\n" : null);
            // The stroke is centred on the path, so insetting by half the width keeps it inside
            // /Rect. Example: rect 0 0 100 50 with width 4 gives "2 2 96 46 re".
            double inset = stroke != null ? borderWidth / 2 : 0;

            switch (this.Type)
            {
                case PdfAnnotationType.Square:
                    // A square with neither stroke nor fill returns before any appearance is
                    // built.
                    if (paint == null)
                    {
                        return;
                    }
                    content.Append(Number(llx + inset)).Append(' ').Append(Number(lly + inset)).Append(' ')
                        .Append(Number(urx - llx - 2 * inset)).Append(' ').Append(Number(ury - lly - 2 * inset)).Append(" re\n").Append(paint);
                    break;
                case PdfAnnotationType.Circle:
                    if (paint == null)
                    {
                        return;
                    }
                    AppendEllipse(content, llx + inset, lly + inset, urx - inset, ury - inset);
                    content.Append(paint);
                    break;
                case PdfAnnotationType.Line:
                    // A line is drawn from the four /L coordinates, not from /Rect, and needs a
                    // stroke colour.
                    PdfCosArray line = this.CosDictionary["/L"] as PdfCosArray;
                    if (stroke == null || line == null || line.Length < 4)
                    {
                        return;
                    }
                    content.Append(Number(line.GetElementAsNumber(0))).Append(' ').Append(Number(line.GetElementAsNumber(1))).Append(" m ")
                        .Append(Number(line.GetElementAsNumber(2))).Append(' ').Append(Number(line.GetElementAsNumber(3))).Append(" l S\n");
                    break;
                case PdfAnnotationType.Ink:
                    PdfCosArray inkList = this.CosDictionary["/InkList"] as PdfCosArray;
                    if (stroke == null || inkList == null)
                    {
                        return;
                    }
                    // Round caps and joins for the freehand strokes.
                    content.Append("1 J 1 j\n");
                    for (int i = 0; i < inkList.Length; i++)
                    {
                        PdfCosArray points = inkList[i] as PdfCosArray;
                        // Each inner array is one path of x y pairs. Paths with fewer than two
                        // numbers are skipped, and an odd trailing value is ignored by the p + 1
                        // test. The first pair moves and the rest draw lines.
                        if (points == null || points.Length < 2)
                        {
                            continue;
                        }
                        for (int p = 0; p + 1 < points.Length; p += 2)
                        {
                            content.Append(Number(points.GetElementAsNumber(p))).Append(' ').Append(Number(points.GetElementAsNumber(p + 1))).Append(p == 0 ? " m\n" : " l\n");
                        }
                        content.Append("S\n");
                    }
                    break;
                default:
                    // Other types, like the early returns above, leave any appearance built
                    // earlier unchanged.
                    return;
            }

            // ASCII is enough because the content holds only numbers and operator names. The /BBox
            // is the normalised /Rect, in the same coordinates the path uses.
            PdfCosStream appearance = new PdfCosStream(Encoding.ASCII.GetBytes(content.ToString()));
            appearance[PdfNames.Type] = new PdfCosName("/XObject");
            appearance[PdfNames.Subtype] = new PdfCosName("/Form");
            appearance[PdfNames.BBox] = new PdfCosArray(llx, lly, urx, ury);
            this.createdAppearance = new PdfAnnotationAppearance(appearance);
            if (storeInDocument)
            {
                // An existing /AP dictionary is reused, so only its /N entry is replaced and any
                // other entries stay.
                PdfCosDictionary ap = this.CosDictionary["/AP"] as PdfCosDictionary;
                if (ap == null)
                {
                    ap = new PdfCosDictionary();
                    this.CosDictionary["/AP"] = ap;
                }
                ap["/N"] = appearance;
            }
        }

        /// <summary>
        /// Makes the annotation object for an annotation dictionary: form field widgets become
        /// <see cref="PdfFieldWidget"/>s, check boxes and radio buttons <see cref="PdfCheckWidget"/>s.
        /// </summary>
        internal static PdfAnnotation Create(PdfCosDictionary annotationDictionary)
        {
            // Annotations other than widgets get the base class.
            if (GetType(annotationDictionary) != PdfAnnotationType.Widget)
            {
                return new PdfAnnotation(annotationDictionary);
            }
            PdfCosName fieldType = GetInheritedField(annotationDictionary, "/FT") as PdfCosName;
            PdfCosNumber fieldFlags = GetInheritedField(annotationDictionary, "/Ff") as PdfCosNumber;
            // Bit 17 of /Ff (1 << 16) marks a push button, so a /Btn field without it is a check
            // box or radio button. Example: /Ff 65536 gives a PdfFieldWidget. A missing /Ff counts
            // as not a push button.
            const int pushButton = 1 << 16;
            if (fieldType != null && fieldType.Value == "/Btn" && (fieldFlags == null || ((long)fieldFlags.Value & pushButton) == 0))
            {
                return new PdfCheckWidget(annotationDictionary);
            }
            return new PdfFieldWidget(annotationDictionary);
        }

        internal static PdfCosObject GetNormalAppearanceEntry(PdfCosDictionary annotationDictionary)
        {
            PdfCosDictionary ap = annotationDictionary["/AP"] as PdfCosDictionary;
            return ap != null ? ap["/N"] : null;
        }

        /// <summary>
        /// A field entry of a widget, inherited through the /Parent fields.
        /// </summary>
        internal static PdfCosObject GetInheritedField(PdfCosDictionary dictionary, string key)
        {
            // The depth cap of 64 ends a cyclic or very deep /Parent chain with null rather than
            // looping forever.
            for (int depth = 0; dictionary != null && depth < 64; depth++)
            {
                PdfCosObject value = dictionary[key];
                if (value != null)
                {
                    return value;
                }
                dictionary = dictionary[PdfNames.Parent] as PdfCosDictionary;
            }
            return null;
        }

        /// <summary>
        /// Maps /Subtype to the enum. A missing or unlisted name gives Unknown, /Stamp maps to
        /// RubberStamp and /Redact to Redaction.
        /// </summary>
        private static PdfAnnotationType GetType(PdfCosDictionary annotationDictionary)
        {
            PdfCosName subtype = annotationDictionary[PdfNames.Subtype] as PdfCosName;
            if (subtype == null)
            {
                return PdfAnnotationType.Unknown;
            }
            switch (subtype.Value)
            {
                case "/Text": return PdfAnnotationType.Text;
                case "/Link": return PdfAnnotationType.Link;
                case "/FreeText": return PdfAnnotationType.FreeText;
                case "/Line": return PdfAnnotationType.Line;
                case "/Square": return PdfAnnotationType.Square;
                case "/Circle": return PdfAnnotationType.Circle;
                case "/Polygon": return PdfAnnotationType.Polygon;
                case "/PolyLine": return PdfAnnotationType.PolyLine;
                case "/Highlight": return PdfAnnotationType.Highlight;
                case "/Underline": return PdfAnnotationType.Underline;
                case "/Squiggly": return PdfAnnotationType.Squiggly;
                case "/StrikeOut": return PdfAnnotationType.StrikeOut;
                case "/Stamp": return PdfAnnotationType.RubberStamp;
                case "/Caret": return PdfAnnotationType.Caret;
                case "/Ink": return PdfAnnotationType.Ink;
                case "/Popup": return PdfAnnotationType.Popup;
                case "/FileAttachment": return PdfAnnotationType.FileAttachment;
                case "/Sound": return PdfAnnotationType.Sound;
                case "/Movie": return PdfAnnotationType.Movie;
                case "/Widget": return PdfAnnotationType.Widget;
                case "/Screen": return PdfAnnotationType.Screen;
                case "/PrinterMark": return PdfAnnotationType.PrinterMark;
                case "/TrapNet": return PdfAnnotationType.TrapNet;
                case "/Watermark": return PdfAnnotationType.Watermark;
                case "/3D": return PdfAnnotationType.ThreeD;
                case "/Redact": return PdfAnnotationType.Redaction;
                default: return PdfAnnotationType.Unknown;
            }
        }

        /// <summary>
        /// The colour operator for a /C or /IC array (0 entries: none, 1 gray, 3 RGB, 4 CMYK).
        /// </summary>
        private static string ColorOperator(PdfCosArray color, bool stroking)
        {
            if (color == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            // The components are written before the operator is chosen. Arrays of 0, 2 or more
            // than 4 entries give null, so nothing is painted with that colour. Example: [1 0 0]
            // for stroking gives "1 0 0 RG".
            for (int i = 0; i < color.Length; i++)
            {
                sb.Append(Number(color.GetElementAsNumber(i))).Append(' ');
            }
            switch (color.Length)
            {
                case 1:
                    return sb.Append(stroking ? "G\n" : "g\n").ToString();
                case 3:
                    return sb.Append(stroking ? "RG\n" : "rg\n").ToString();
                case 4:
                    return sb.Append(stroking ? "K\n" : "k\n").ToString();
                default:
                    return null;
            }
        }

        private static void AppendEllipse(StringBuilder content, double x1, double y1, double x2, double y2)
        {
            // Kappa is the usual control-point factor for drawing a quarter ellipse as one cubic
            // Bézier. The path starts at the rightmost point and runs counter-clockwise through
            // four curves.
            const double kappa = 0.5522847498;
            double cx = (x1 + x2) / 2;
            double cy = (y1 + y2) / 2;
            double rx = (x2 - x1) / 2;
            double ry = (y2 - y1) / 2;
            content.Append(Number(cx + rx)).Append(' ').Append(Number(cy)).Append(" m\n");
            AppendCurve(content, cx + rx, cy + ry * kappa, cx + rx * kappa, cy + ry, cx, cy + ry);
            AppendCurve(content, cx - rx * kappa, cy + ry, cx - rx, cy + ry * kappa, cx - rx, cy);
            AppendCurve(content, cx - rx, cy - ry * kappa, cx - rx * kappa, cy - ry, cx, cy - ry);
            AppendCurve(content, cx + rx * kappa, cy - ry, cx + rx, cy - ry * kappa, cx + rx, cy);
        }

        private static void AppendCurve(StringBuilder content, params double[] values)
        {
            // Each call passes six values, the two control points and the end point of one curve.
            foreach (double value in values)
            {
                content.Append(Number(value)).Append(' ');
            }
            content.Append("c\n");
        }

        private static string Number(double value)
        {
            // Writes up to four decimals with trailing zeros dropped, using the invariant culture
            // so the separator is always a dot. Example: 2.5 gives "2.5" and 1/3 gives "0.3333".
            return value.ToString("0.####", CultureInfo.InvariantCulture);
        }
    }
}
