namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Exposes pixel data as bytes, while ServerSerializer exposes it as ints.
    /// </summary>
    internal interface NodeScope
    {
        byte[] Bitmap { get; }
    }
}
