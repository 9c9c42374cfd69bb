// Stand-in for Xamarin.Essentials.DeviceInfo (the device's Android version), which only the
// Android build of Xamarin.Essentials answers; the stand-in phone reports the version set here.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        // Android 13 (API 33), the platform the Android head is built for; a test may set another.
        public static Version Version { get; set; } = new Version(13, 0);
    }
}
