/*
 * Pairs a render node built from page content with the page rotation at build time, so
 * ConvertRenderListToImage can draw it later.
 */
namespace Mivoza.Pdf.Rendering
{
    public class PdfRenderList
    {
        private Rendering.Core.PdfRenderNode renderNode;

        private int rotation;

        internal PdfRenderList(Rendering.Core.PdfRenderNode renderNode)
        {
            this.renderNode = renderNode;
        }

        internal Rendering.Core.PdfRenderNode DeletePage
        {
            get { return renderNode; }
            set { renderNode = value; }
        }

        internal int ViewForm
        {
            get { return rotation; }
            set { rotation = value; }
        }
    }
}
