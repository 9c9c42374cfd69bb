// Stand-in for Xamarin.Essentials.Connectivity (the phone's network state), which only the
// Android build of Xamarin.Essentials answers; the stand-in phone is online unless a test sets otherwise.
namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }
}
