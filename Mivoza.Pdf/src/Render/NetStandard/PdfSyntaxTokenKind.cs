/*
 * Declares an internal set of twenty-four named constants with no explicit values, so each takes
 * its zero-based position, from currentCancel at 0 to childOutput at 23.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal enum PdfSyntaxTokenKind
    {
        currentCancel,
        previousManager,
        activeNode,
        namesInstance,
        outputInstance,
        containerMap,
        keywordsToken,
        childHandler,
        nodeCount,
        captionInitialized,
        nextId,
        messageList,
        nextOptions,
        propStoreEnabled,
        previousFilter,
        variableCollection,
        rootHandler,
        previousOutput,
        versionLength,
        pathPosition,
        windowID,
        captionInstance,
        parentName,
        childOutput,
    }
}
