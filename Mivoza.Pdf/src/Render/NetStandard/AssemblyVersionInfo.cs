/*
 * Keeps version strings as compile-time constants; only the file version has a fourth component.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal class AssemblyVersionInfo
    {
        private const string ShortVersion = "9.6.1";
        internal const string FileVersion = "9.6.1.3";
        internal const string ProductVersion = "9.6.1";
    }
}
