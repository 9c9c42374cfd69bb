// Stand-in for the namespace DLToolkit.Forms of the FlowListView package (not served), which the
// app imports but whose members it does not use; a namespace exists in an assembly only through a type in it.
namespace DLToolkit.Forms
{
    internal static class NamespaceMarker { }
}
