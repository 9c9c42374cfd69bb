using Android.App;
using Android.StandIn;
using IxsaZa.Controls;
using IxsaZa.DataAccess;
using IxsaZa.Globals;
using IxsaZa.Models;
using IxsaZa.Resources;
using IxsaZa.Views;
using Microsoft.AspNetCore.Builder;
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
using WebApi;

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
            Settle();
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

        /// <summary>
        /// The back-office stand-in on the app's own port; another test run on this machine may
        /// hold the port for a while, so it waits for it.
        /// </summary>
        public static WebApplication StartBackOffice()
        {
            for (var deadline = DateTime.UtcNow.AddMinutes(10); ; Thread.Sleep(1000))
            {
                try { return BackOffice.Start("http://127.0.0.1:7100"); }
                catch (IOException) when (DateTime.UtcNow < deadline) { }
            }
        }

        /// <summary>
        /// A fresh phone's first start on the back-office stand-in: the server prompt answered
        /// with 127.0.0.1, the download done, then a login; the MainPage the app then shows.
        /// </summary>
        public static MainPage FirstStartAndLogIn(string user = "admin", string password = "admin123", Action beforeLogin = null)
        {
            FreshSession();
            Ui(async () => { await DbAccess.ResetAllDataAsync(); return true; });
            Variables.IsTappedPage = false;
            LoginPage login = null;
            AndroidDevice.RunOnMainThread(() => Xamarin.Forms.Application.Current.MainPage = login = new LoginPage());
            WaitFor(() => TopPopup != null && Tree(TopPopup).OfType<Entry>().Any());
            AndroidDevice.RunOnMainThread(() =>
            {
                Tree(TopPopup).OfType<Entry>().First().Text = "127.0.0.1";
                Tree(TopPopup).OfType<MyButton>().First(b => b.Text == AppResources.OK).SendClicked();
            });
            WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0 && Ui(() => DataAccess.DataStore.GetDataAsync("SyncedAt")) != null);
            beforeLogin?.Invoke();
            AndroidDevice.RunOnMainThread(() =>
            {
                login.FindByName<Entry>("entUserId").Text = user;
                login.FindByName<Entry>("entPassword").Text = password;
                login.FindByName<MyButton>("btnLogin").SendClicked();
            });
            WaitFor(() => Xamarin.Forms.Application.Current.MainPage is MainPage);
            return (MainPage)Xamarin.Forms.Application.Current.MainPage;
        }

        /// <summary>Taps a row of the side menu and returns the page it shows.</summary>
        public static T Menu<T>(MainPage main, MenuItemType id) where T : Page
        {
            var list = ((MenuPage)main.Master).FindByName<ListView>("ListViewMenu");
            var items = (List<HomeMenuItem>)list.ItemsSource;
            AndroidDevice.RunOnMainThread(() => list.NotifyRowTapped(items.FindIndex(i => i.Id == id), null));
            WaitFor(() => main.Detail is NavigationPage nav && nav.CurrentPage is T && !main.IsPresented);
            return (T)((NavigationPage)main.Detail).CurrentPage;
        }

        /// <summary>Runs the main thread for a while, so that what an action set going gets done.</summary>
        public static void Settle(int milliseconds = 700)
        {
            for (var end = DateTime.UtcNow.AddMilliseconds(milliseconds); DateTime.UtcNow < end; Thread.Sleep(10))
                AndroidDevice.RunUntilIdle();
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
