// Stand-in for namespaces of Rg.Plugins.Popup (not served) that the app imports but whose
// members it does not use; a namespace exists in an assembly only through a type in it.
namespace Rg.Plugins.Popup.Extensions
{
    internal static class NamespaceMarker { }
}

namespace Rg.Plugins.Popup.Contracts
{
    internal static class NamespaceMarker { }
}
