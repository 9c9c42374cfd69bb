namespace Mivoza.Pdf.Rendering.Imaging
{
    /// <summary>
    /// Represents the Floyd-Steinberg error diffusion filter: 7/16 of the error goes right, 3/16, 5/16
    /// and 1/16 go to the row below.
    /// </summary>
    public class PdfFloydSteinbergDitheringFilter : PdfErrorDiffusionDitheringFilter
    {
        /// <summary>
        /// Initializes new instance of the PdfFloydSteinbergDitheringFilter class.
        /// </summary>
        public PdfFloydSteinbergDitheringFilter()
            : base(new int[][] { new int[] { 7 }, new int[] { 3, 5, 1 } })
        {
        }
    }
}
