/*
 * Declares a factory contract that produces IGraphicRenderer instances on request.
 */
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering.Core
{
	public interface IGraphicRendererFactory
	{
		IGraphicRenderer CreateRenderer();
	}
}
