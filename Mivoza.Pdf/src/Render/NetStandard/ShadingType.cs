namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Render codes GraphicShading stores in its Type: 0 axial, 1 radial, 2 (the default) triangle mesh.
    /// </summary>
    internal static class ShadingType
    {
        internal const int Axial = 0;
        internal const int Radial = 1;
        internal const int TriangleMesh = 2;
    }
}
