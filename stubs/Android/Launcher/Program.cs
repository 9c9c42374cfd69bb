// The stand-in phone's launcher (no Android here): boots the app's launcher activity on the
// Android stand-in, runs its main thread and prints what the app shows, until the activity
// finishes or the app goes idle. The device folder is ANDROID_DEVICE_DIR (default
// ~/.android-standin) or the first argument.
using System;
using Android.StandIn;

if (args.Length > 0)
    AndroidDevice.DeviceDirectory = args[0];
Console.WriteLine("[device] " + AndroidDevice.DeviceDirectory);
try
{
    // The app's own HTTP calls may take up to their 30-minute timeout.
    var activity = AndroidDevice.Boot(timeout: TimeSpan.FromMinutes(31));
    Console.WriteLine(activity.IsFinishing ? "[device] the app closed" : "[device] the app is idle");
    return 0;
}
catch (Exception e)
{
    Console.Error.WriteLine(e);
    return 1;
}
