/*
 * Delegate type mapping one double argument to one double result.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal delegate double FilterKernelFunction(double d);
}
