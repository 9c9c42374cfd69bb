namespace Mivoza.Pdf.Imaging
{
    /// <summary>
    /// Settings the image decoder is given by the renderer for one page.
    /// </summary>
    public class PdfImageDecoderContext
    {
        public PdfImageDecoderContext()
        {
        }

        /// <summary>
        /// The image is decoded for display only (the renderer allows fast JPEG handling).
        /// </summary>
        public bool DecodeForRendering { get; set; }

        /// <summary>
        /// Decoded samples are kept in memory buffers (tile rendering reads them many times).
        /// </summary>
        public bool UseBuffer { get; set; }
    }
}
