using Android.App;
using Android.StandIn;
using IxsaZa.Globals;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace IxsaZa.Tests
{
    /// <summary>
    /// The app booted once for all tests, as the launcher boots it: 002's MainActivity on the
    /// Android stand-in, on a fresh device folder, with the licence address on a loopback port
    /// where nothing listens (tests that need the licence stand-in point it there themselves).
    /// </summary>
    public static class AndroidHost
    {
        private static readonly object Gate = new object();

        /// <summary>The activity of the first start, whatever later tests reopen.</summary>
        public static Activity FirstActivity { get; private set; }

        public static Activity Boot()
        {
            lock (Gate)
            {
                if (AndroidDevice.IsBooted)
                    return AndroidDevice.Activity;
                AndroidDevice.DeviceDirectory = Path.Combine(Path.GetTempPath(), "ixsaza-device-" + Guid.NewGuid().ToString("N"));
                Variables.LicURL = "http://127.0.0.1:" + UnusedLoopbackPort() + "/api/device";
                return FirstActivity = AndroidDevice.Boot(typeof(IxsaZa.Droid.MainActivity).Assembly);
            }
        }

        /// <summary>
        /// A fresh phone for the next session: the pages of an earlier session and their message
        /// listeners are gone, as after the app was closed and opened again.
        /// </summary>
        public static void FreshSession()
        {
            // What the last session set going (its voucher saves) ends first.
            for (var end = DateTime.UtcNow.AddMilliseconds(700); DateTime.UtcNow < end; Thread.Sleep(10))
                AndroidDevice.RunUntilIdle();
            while (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                AndroidDevice.RunOnMainThread(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync());
            // The app's own messages only; the host's alert and action-sheet listeners stay.
            var subscriptions = (System.Collections.IDictionary)typeof(Xamarin.Forms.MessagingCenter)
                .GetField("_subscriptions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(Xamarin.Forms.MessagingCenter.Instance);
            foreach (var key in new System.Collections.ArrayList(subscriptions.Keys))
                if (!((string)key.GetType().GetProperty("Item1").GetValue(key)).StartsWith("Xamarin."))
                    subscriptions.Remove(key);
            IxsaZa.Views.SalesPage.ClearInstance();
        }

        /// <summary>Runs a call on the main thread and waits for its result.</summary>
        public static T Ui<T>(Func<Task<T>> call)
        {
            T result = default;
            var done = false;
            AndroidDevice.Post(async () => { result = await call(); done = true; });
            WaitFor(() => done);
            return result;
        }

        /// <summary>Runs the main thread until the condition holds (the app's async work goes on meanwhile).</summary>
        public static void WaitFor(Func<bool> condition, int seconds = 60)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                AndroidDevice.RunUntilIdle();
                if (condition())
                    return;
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("The app did not get there in time; last alert: " + AndroidDevice.Alerts.LastOrDefault()?.Message
                        + "; last toast: " + AndroidDevice.Toasts.LastOrDefault()?.Text + "; popups: " + string.Join(",", PopupNavigation.Instance.PopupStack.Select(p => p.GetType().Name)));
                Thread.Sleep(20);
            }
        }

        /// <summary>An element and all its logical descendants.</summary>
        public static IEnumerable<Element> Tree(Element root)
        {
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren)
                foreach (var e in Tree(child))
                    yield return e;
        }

        /// <summary>The popup on top of the popup stack, if any.</summary>
        public static Rg.Plugins.Popup.Pages.PopupPage TopPopup => PopupNavigation.Instance.PopupStack.LastOrDefault();

        private static int UnusedLoopbackPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
