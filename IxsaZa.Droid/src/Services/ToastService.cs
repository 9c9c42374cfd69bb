/*
 * Shows Android toasts of long or short duration using the application context.
 */
using Android.App;
using Android.Widget;
using IxsaZa.Services;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(IxsaZa.Droid.Services.ToastService))]
namespace IxsaZa.Droid.Services
{
    public class ToastService : IToast
    {
        public void LongAlert(string message)
        {
            // Posting to the main thread lets callers raise a toast from any thread; the method
            // returns before the toast appears.
            Device.BeginInvokeOnMainThread(() =>
            Toast.MakeText(Application.Context, message, ToastLength.Long).Show()
            );
        }

        public void ShortAlert(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            Toast.MakeText(Application.Context, message, ToastLength.Short).Show()
            );

        }
    }
}
