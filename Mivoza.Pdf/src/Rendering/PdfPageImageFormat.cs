namespace Mivoza.Pdf.Rendering
{
    /// <summary>
    /// This enum represents the image file formats for image file which can be created from pdf page.
    /// </summary>
    public enum PdfPageImageFormat
    {
        /// <summary>
        /// Raw unencoded image.
        /// </summary>
        Raw = 0,

        /// <summary>
        /// PNG image.
        /// </summary>
        Png = 1,

        /// <summary>
        /// TIFF image uncompressed.
        /// </summary>
        Tiff = 2,

        /// <summary>
        /// TIFF image Zip Compressed.
        /// </summary>
        TiffZipCompressed = 3
    }
}
