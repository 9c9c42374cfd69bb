namespace Mivoza.Pdf.Rendering
{
	/// <summary>
	/// ThrowException is 0, so it is the default for an unset field of this type.
	/// </summary>
	public enum PdfRenderingErrorHandling
	{
		ThrowException = 0,
		IgnorePageContentErrors = 1
	}
}
