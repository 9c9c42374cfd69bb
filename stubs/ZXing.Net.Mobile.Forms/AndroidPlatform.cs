// Stand-in for ZXing.Net.Mobile.Forms.Android.Platform (the package's Android start-up hook).
namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        // Called by the Android start; the stand-in camera needs no set-up.
        public static void Init()
        {
        }
    }
}
