/*
 * Builds a device identifier string and reports the OS API level. The identifier prefers the IMEI
 * on older Android and falls back to the Android ID.
 */
using Android.OS;
using Android.Provider;
using Android.Telephony;
using IxsaZa.Services;
using Android.App;

namespace IxsaZa.Droid.Services
{
    public class DeviceService : IDeviceService
    {
        public string GetDeviceId()
        {
            // Below API 29, the IMEI of slot 0 is tried. A blank result falls through to the
            // Android ID instead of returning.
            if ((int)Build.VERSION.SdkInt < 29) //Android device Version 10 (Q)
            {
                TelephonyManager telephonyManager = (TelephonyManager)Application.Context.GetSystemService(Android.Content.Context.TelephonyService);
                string id = telephonyManager.GetImei(0);
                if (!string.IsNullOrWhiteSpace(id))
                {
                    // The prefix tells callers which source was used, so IMEI 123 becomes
                    // "IMEI123". If neither source is non-blank, the result is null.
                    return "IMEI" + id;
                }
            }

            string andoridId = Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);

            if (!string.IsNullOrWhiteSpace(andoridId))
            {
                return "AndroidId" + andoridId;
            }

            return null;
        }

        public string GetOsVersion()
        {
            // Calling ToString on the BuildVersionCodes enum gives the value's name where one is
            // defined, otherwise its number.
            return Build.VERSION.SdkInt.ToString(); //Get the SDK Version
        }
    }
}
