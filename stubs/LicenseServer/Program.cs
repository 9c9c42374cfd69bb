// Stand-in for the licence server the app calls at Variables.LicURL: `dotnet run --project stubs/LicenseServer
// [--urls http://127.0.0.1:PORT]` serves LicenseServerHost's endpoints on loopback (default http://127.0.0.1:7200).
namespace LicenseServer
{
    internal static class Program
    {
        public static void Main(string[] args)
        {
            LicenseServerHost.Build(args, null).Run();
        }
    }
}
