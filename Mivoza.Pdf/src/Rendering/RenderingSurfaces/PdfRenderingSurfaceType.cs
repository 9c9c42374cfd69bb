/*
 * Lists rendering surface pixel formats; Unknown is 0, so unset fields default to it.
 */
namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	public enum PdfRenderingSurfaceType
	{
		Unknown = 0,
		ArgbInt = 1,
		ArgbByte = 2,
		RgbaInt = 3,
		RgbaByte = 4,
		RgbByte = 5,
		BgraInt = 6,
		BgraByte = 7,
		BgrByte = 8,
		GrayscaleByte = 9,
		BlackWhiteByte = 10
	}
}
