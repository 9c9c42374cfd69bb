namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// How a field widget shows on screen and in print.
    /// </summary>
    public enum PdfFieldWidgetVisibility
    {
        Visible,
        Hidden,
        VisibleButDoesNotPrint,
        HiddenButPrintable
    }
}
