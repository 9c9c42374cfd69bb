/*
 * Callback taking a form XObject stream plus a rendering graphics state.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Rendering;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal delegate void FormXObjectHandler(PdfCosStream formXObject, PdfRenderingGraphicsState gs);
}
