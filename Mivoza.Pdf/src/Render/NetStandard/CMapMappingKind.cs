namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Values run from 0 to 3 in declaration order; CMapMappingRange stores one per span.
    /// </summary>
    internal enum CMapMappingKind
    {
        currentCancel,
        previousManager,
        activeNode,
        namesInstance,
    }
}
