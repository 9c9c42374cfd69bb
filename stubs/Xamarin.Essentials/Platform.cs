// Stand-in for Xamarin.Essentials.Platform (the Android start-up hook of Xamarin.Essentials).
namespace Xamarin.Essentials
{
    public static class Platform
    {
        // Called by the Android start with its activity and saved state; the stand-in phone's
        // permissions and device values need no activity, so there is nothing to keep.
        public static void Init(object activity, object bundle)
        {
        }
    }
}
