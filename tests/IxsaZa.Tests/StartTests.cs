using Android.StandIn;
using IxsaZa.Globals;
using IxsaZa.Resources;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace IxsaZa.Tests
{
    /// <summary>
    /// The start: MainActivity on the Android stand-in, with no licence file and the licence
    /// server out of reach.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartReachesTheLicenceStepShowsTheUnreachableServerAlertAndClosesTheApp()
        {
            AndroidHost.Boot();
            var activity = AndroidHost.FirstActivity;

            // App.OnStart's blank page, then the alert with the app version (from the manifest)
            // and the OS version (the SDK name), then the app closes itself.
            Assert.IsType<Xamarin.Forms.ContentPage>(AndroidDevice.Pages.First());
            var alert = AndroidDevice.Alerts.First(a => a.Title.StartsWith("VALNOTEC Mobile v"));
            Assert.Equal("VALNOTEC Mobile v1.0.0", alert.Title);
            Assert.Equal(AppResources.NotConnectServer + "\nOS Version: Tiramisu", alert.Message);
            Assert.True(activity.IsFinishing);
            Assert.True(activity.IsTaskRemoved);

            // The fresh data folder holds the app's database and still no licence file.
            var dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Assert.StartsWith(AndroidDevice.DeviceDirectory, dataFolder);
            Assert.True(File.Exists(Path.Combine(dataFolder, "IxsaZa.db3")));
            Assert.Equal(Path.Combine(dataFolder, "License.dat"), Variables.LicFilePath);
            Assert.False(File.Exists(Variables.LicFilePath));
        }
    }
}
