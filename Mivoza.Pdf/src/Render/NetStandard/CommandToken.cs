namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Values run from 0 to 3 in declaration order; DeploymentHelper stores one per span.
    /// </summary>
    internal enum CommandToken
    {
        currentCancel,
        previousManager,
        activeNode,
        namesInstance,
    }
}
