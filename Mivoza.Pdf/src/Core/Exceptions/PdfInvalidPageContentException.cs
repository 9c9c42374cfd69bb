/*
 * Exception that carries only a message about invalid page content.
 */
using System;

namespace Mivoza.Pdf.Core.Exceptions
{
    public class PdfInvalidPageContentException : Exception
    {
        public PdfInvalidPageContentException(string message) : base(message) { }
    }
}
