using System.Collections.Generic;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf
{
    /// <summary>
    /// A page over its page dictionary. The boxes and the rotation are read from the dictionary,
    /// inherited through /Parent page tree nodes when the page itself has none; setting them writes
    /// the page dictionary.
    /// </summary>
    public class PdfPage : PdfContentStreamContainer
    {
        private readonly List<PdfAnnotation> annotations = new List<PdfAnnotation>();
        private PdfCosArray annotationsSource;
        private int annotationsSourceLength;

        /// <summary>
        /// Creates a page over <paramref name="pageDictionary"/> (its /Contents, /Resources, boxes).
        /// </summary>
        public PdfPage(PdfCosDictionaryContainer pageDictionary)
            : base(pageDictionary)
        {
            if (pageDictionary[PdfNames.Type] == null)
            {
                pageDictionary[PdfNames.Type] = new PdfCosName("/Page");
            }
        }

        /// <summary>
        /// The page dictionary.
        /// </summary>
        public PdfCosDictionary CosDictionary
        {
            get { return (PdfCosDictionary)this.ContentStreamContainer; }
        }

        /// <summary>
        /// The annotations drawn on the page, in drawing order, read from /Annots (read again when
        /// /Annots is replaced or changes its length).
        /// </summary>
        public List<PdfAnnotation> Annotations
        {
            get
            {
                PdfCosArray annots = this.CosDictionary["/Annots"] as PdfCosArray;
                if (annots != this.annotationsSource || (annots != null && annots.Length != this.annotationsSourceLength))
                {
                    this.annotations.Clear();
                    for (int i = 0; annots != null && i < annots.Length; i++)
                    {
                        PdfCosDictionary annotationDictionary = annots[i] as PdfCosDictionary;
                        if (annotationDictionary != null)
                        {
                            PdfAnnotation annotation = PdfAnnotation.Create(annotationDictionary);
                            annotation.Page = this;
                            this.annotations.Add(annotation);
                        }
                    }
                    this.annotationsSource = annots;
                    this.annotationsSourceLength = annots != null ? annots.Length : 0;
                }
                return this.annotations;
            }
        }

        public PdfStandardRectangle MediaBox
        {
            get { return ToRectangle(this.GetInherited(PdfNames.MediaBox) as PdfCosArray); }
            set { this.CosDictionary[PdfNames.MediaBox] = FromRectangle(value); }
        }

        /// <summary>
        /// The crop box, or null when the page has none (the media box applies then).
        /// </summary>
        public PdfStandardRectangle CropBox
        {
            get { return ToRectangle(this.GetInherited(PdfNames.CropBox) as PdfCosArray); }
            set { this.CosDictionary[PdfNames.CropBox] = FromRectangle(value); }
        }

        /// <summary>
        /// The /Rotate angle in degrees, normalized to 0, 90, 180 or 270.
        /// </summary>
        public int Rotation
        {
            get
            {
                PdfCosNumber rotate = this.GetInherited(PdfNames.Rotate) as PdfCosNumber;
                int angle = rotate != null ? (int)rotate.Value : 0;
                angle = ((angle % 360) + 360) % 360;
                return angle / 90 * 90;
            }
            set { this.CosDictionary[PdfNames.Rotate] = new PdfCosNumber(value); }
        }

        private PdfCosObject GetInherited(PdfCosName key)
        {
            HashSet<PdfCosDictionary> visited = new HashSet<PdfCosDictionary>();
            PdfCosDictionary node = this.CosDictionary;
            while (node != null && visited.Add(node))
            {
                PdfCosObject value = node[key];
                if (value != null)
                {
                    return value;
                }
                node = node[PdfNames.Parent] as PdfCosDictionary;
            }
            return null;
        }

        private static PdfStandardRectangle ToRectangle(PdfCosArray box)
        {
            if (box == null || box.Length < 4)
            {
                return null;
            }
            double x1 = box.GetElementAsNumber(0);
            double y1 = box.GetElementAsNumber(1);
            double x2 = box.GetElementAsNumber(2);
            double y2 = box.GetElementAsNumber(3);
            // Boxes may be given by any two opposite corners.
            return new PdfStandardRectangle(System.Math.Min(x1, x2), System.Math.Min(y1, y2), System.Math.Max(x1, x2), System.Math.Max(y1, y2));
        }

        private static PdfCosArray FromRectangle(PdfStandardRectangle rectangle)
        {
            return rectangle == null ? null : new PdfCosArray(rectangle.LLX, rectangle.LLY, rectangle.URX, rectangle.URY);
        }
    }
}
