/*
 * Opens the system Bluetooth settings screen and requests the Bluetooth connect permission through
 * Xamarin.Essentials; it is registered for DependencyService.
 */
using Android.App;
using Android.Content;
using Android.Provider;
using IxsaZa.Droid.Helpers;
using IxsaZa.Services;
using System.Threading.Tasks;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(IxsaZa.Droid.Services.SystemService))]
namespace IxsaZa.Droid.Services
{
    /// <summary>
    /// System Service where you can call "System" App, i.e. WiFi, Bluetooth setting
    /// </summary>
    public class SystemService : ISystemService
    {
        public void OpenBluetoothSetting()
        {
            var intent = new Intent();
            intent.SetAction(Settings.ActionBluetoothSettings);
            // NewTask is required because the activity is started from the application context
            // rather than from an activity.
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }

        public async Task<bool> RequestBluetoothPermission()
        {
            // The prompt appears only when the permission is not already granted. Any final status
            // other than Granted yields false.
            var status = await Permissions.CheckStatusAsync<BluetoothConnectPermission>();
            if (status == PermissionStatus.Granted)
                return true;

            status = await Permissions.RequestAsync<BluetoothConnectPermission>();
            return status == PermissionStatus.Granted;
        }
    }
}
