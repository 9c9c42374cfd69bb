// Stand-in for the namespace SmartPay.Win10Com of the MSP payment client, which the app imports
// but whose members it does not use; a namespace exists in an assembly only through a type in it.
namespace SmartPay.Win10Com
{
    internal static class NamespaceMarker { }
}
