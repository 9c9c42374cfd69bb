using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.Core.Cos
{
    /// <summary>
    /// An array object.
    /// </summary>
    public class PdfCosArray : PdfCosObject
    {
        private readonly List<PdfCosObject> items = new List<PdfCosObject>();

        public PdfCosArray()
        {
        }

        public PdfCosArray(params PdfCosObject[] items)
        {
            this.items.AddRange(items);
        }

        /// <summary>
        /// Creates an array of numbers.
        /// </summary>
        public PdfCosArray(params double[] numbers)
        {
            for (int i = 0; i < numbers.Length; i++)
            {
                this.items.Add(new PdfCosNumber(numbers[i]));
            }
        }

        public override PdfCosObjectType Type
        {
            get { return PdfCosObjectType.Array; }
        }

        public int Length
        {
            get { return this.items.Count; }
        }

        /// <summary>
        /// Gets or sets an element; an index outside the array reads as null.
        /// </summary>
        public PdfCosObject this[int index]
        {
            get { return index >= 0 && index < this.items.Count ? this.items[index] : null; }
            set { this.items[index] = value; }
        }

        public void Add(PdfCosObject item)
        {
            this.items.Add(item);
        }

        /// <summary>
        /// The element as a number, 0 when it is not one.
        /// </summary>
        public double GetElementAsNumber(int index)
        {
            PdfCosNumber n = this[index] as PdfCosNumber;
            return n != null ? n.Value : 0;
        }

        /// <summary>
        /// The element as a boolean, false when it is not one.
        /// </summary>
        public bool GetElementAsBool(int index)
        {
            PdfCosBoolean b = this[index] as PdfCosBoolean;
            return b != null && b.Value;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            for (int i = 0; i < this.items.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(' ');
                }
                sb.Append(this.items[i]);
            }
            return sb.Append(']').ToString();
        }
    }
}
