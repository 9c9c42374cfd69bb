/*
 * Ends the app by finishing the activity tracked by the CurrentActivity plugin and removing its
 * task from recent tasks; it is registered for DependencyService lookup.
 */
using Android.App;
using IxsaZa.Droid.Services;
using IxsaZa.Services;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(CloseApplicationService))]
namespace IxsaZa.Droid.Services
{
    public class CloseApplicationService : ICloseApplicationService
    {
        public void CloseApplication()
        {
            CrossCurrentActivity.Current.Activity.FinishAndRemoveTask();
        }
    }
}
