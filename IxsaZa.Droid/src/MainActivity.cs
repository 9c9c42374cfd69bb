/*
 * Starts the app on Android: the launcher activity sets up the plugins and Xamarin.Forms,
 * registers two platform services with DependencyService, then loads the shared App.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using IxsaZa.Droid.Services;
using IxsaZa.Services;
using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace IxsaZa.Droid
{
    /// <summary>
    /// Because these configuration changes are listed, rotation, size and UI mode changes are
    /// handled by the running activity instead of recreating it and reloading App.
    /// </summary>
    [Activity(Label = "VALNOTEC Mobile", Theme = "@style/MainTheme", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // These two carry no [Dependency] attribute, so they are registered here.
            DependencyService.Register<IDeviceService, DeviceService>();
            DependencyService.Register<IAppVersion, AppVersionService>();

            // Comes last so the plugins, Forms and the registered services are ready before App is
            // built.
            LoadApplication(new App());
        }
    }
}
