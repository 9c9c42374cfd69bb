namespace Mivoza.Pdf.Core.Cos
{
    /// <summary>
    /// Kinds of COS objects.
    /// </summary>
    public enum PdfCosObjectType
    {
        Null,
        Boolean,
        Number,
        String,
        Name,
        Array,
        Dictionary,
        Stream
    }

    /// <summary>
    /// Base class of the objects a PDF file is made of.
    /// </summary>
    public abstract class PdfCosObject
    {
        /// <summary>
        /// Gets the kind of this object.
        /// </summary>
        public abstract PdfCosObjectType Type { get; }
    }

    /// <summary>
    /// The PDF null object.
    /// </summary>
    public class PdfCosNull : PdfCosObject
    {
        public static readonly PdfCosNull Value = new PdfCosNull();

        public override PdfCosObjectType Type
        {
            get { return PdfCosObjectType.Null; }
        }

        public override string ToString()
        {
            return "null";
        }
    }

    /// <summary>
    /// A boolean object.
    /// </summary>
    public class PdfCosBoolean : PdfCosObject
    {
        public PdfCosBoolean(bool value)
        {
            this.Value = value;
        }

        public bool Value { get; set; }

        public override PdfCosObjectType Type
        {
            get { return PdfCosObjectType.Boolean; }
        }

        public override string ToString()
        {
            return this.Value ? "true" : "false";
        }
    }

    /// <summary>
    /// A number object; integers and reals are both held as double.
    /// </summary>
    public class PdfCosNumber : PdfCosObject
    {
        public PdfCosNumber(double value)
        {
            this.Value = value;
        }

        public double Value { get; set; }

        public override PdfCosObjectType Type
        {
            get { return PdfCosObjectType.Number; }
        }

        public override string ToString()
        {
            return this.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
