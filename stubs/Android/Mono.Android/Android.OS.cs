// Stand-in for small Mono.Android namespaces the Android head calls: Android.OS (Build, Bundle,
// IBinder), Android.Provider (Settings), Android.Telephony, Android.Runtime, Android.Manifest,
// Android.Util, Android.Text. Values come from the stand-in phone (Android.StandIn.AndroidDevice).
using System;
using Android.StandIn;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34,
        VanillaIceCream = 35,
    }

    public class Build
    {
        public class VERSION
        {
            public static BuildVersionCodes SdkInt => AndroidDevice.SdkInt;
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    // A window's token: views attached to the same window hand out the same one.
    internal sealed class Binder : Java.Lang.Object, IBinder
    {
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(Android.Content.ContentResolver resolver, string name)
                => resolver.GetSecureSetting(name);
        }
    }
}

namespace Android.Telephony
{
    public sealed class TelephonyManager : Java.Lang.Object
    {
        // From Android 10 (API 29) on, only privileged apps may read the IMEI.
        public string GetImei(int slotIndex)
        {
            if ((int)AndroidDevice.SdkInt >= 29)
                throw new Java.Lang.SecurityException("getImeiForSlot: The user " + AndroidDevice.Uid + " does not meet the requirements to access device identifiers.");
            return slotIndex == 0 ? AndroidDevice.Imei : null;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // The app's resource ids are fixed at build time here; there is nothing to update.
        public static void UpdateIdValues()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android
{
    public class Manifest
    {
        public class Permission
        {
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothAdvertise = "android.permission.BLUETOOTH_ADVERTISE";
        }
    }
}

namespace Android.Util
{
    public class AndroidRuntimeException : Java.Lang.RuntimeException
    {
        public AndroidRuntimeException(string message) : base(message) { }
    }
}

namespace Android.Text
{
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public string Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener
    {
    }

    // The key listener an editable text view starts with.
    internal sealed class TextKeyListener : Java.Lang.Object, IKeyListener
    {
    }
}
