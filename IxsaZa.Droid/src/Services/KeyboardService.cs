/*
 * Hides the soft keyboard for the activity tracked by the CurrentActivity plugin, then clears
 * focus in that activity's window. Nothing happens when no input method manager is returned.
 */
using Android.Content;
using Android.Views.InputMethods;
using IxsaZa.Services;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(IxsaZa.Droid.Services.KeyboardService))]
namespace IxsaZa.Droid.Services
{
    public class KeyboardService : IKeyboardService
    {
        public void HideKeyboard()
        {
            var context = Android.App.Application.Context;

            if (context?.GetSystemService(Context.InputMethodService) is InputMethodManager inputMethodManager)
            {
                // CurrentFocus is null when no view holds focus, so the token passed on may be
                // null.
                var token = CrossCurrentActivity.Current.Activity.CurrentFocus?.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
                CrossCurrentActivity.Current.Activity.Window.DecorView.ClearFocus();
            }
        }
    }
}
