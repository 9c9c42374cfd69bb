/*
 * Lists the annotation kinds read from an annotation's /Subtype. Unknown comes first, so a default
 * or zero-initialised field of this type holds Unknown.
 */
namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// The annotation types, from /Subtype.
    /// </summary>
    public enum PdfAnnotationType
    {
        Unknown,
        Text,
        Link,
        FreeText,
        Line,
        Square,
        Circle,
        Polygon,
        PolyLine,
        Highlight,
        Underline,
        Squiggly,
        StrikeOut,
        RubberStamp,
        Caret,
        Ink,
        Popup,
        FileAttachment,
        Sound,
        Movie,
        Widget,
        Screen,
        PrinterMark,
        TrapNet,
        Watermark,
        ThreeD,
        Redaction
    }
}
