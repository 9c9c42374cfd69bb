namespace Mivoza.Pdf.Rendering
{
	/// <summary>
	/// ThrowPageContentErrors is 0, so it is the default for an unset field of this type.
	/// </summary>
	public enum PdfRenderingErrorHandling
	{
		ThrowPageContentErrors = 0,
		IgnorePageContentErrors = 1
	}
}
