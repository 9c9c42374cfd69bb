namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Exposes pixel data as bytes, while IIntBitmapSurface exposes it as ints.
    /// </summary>
    internal interface IByteBitmapSurface
    {
        byte[] Bitmap { get; }
    }
}
