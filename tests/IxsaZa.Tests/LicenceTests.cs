/*
 * Drives the licence screens of the booted app and checks what each screen shows, which alerts
 * appear, and that no licence file is ever written. Each UI test runs inside a StandIn, which
 * starts a local licence server on a free loopback port and points Variables.LicURL at it. When
 * the test ends, StandIn closes leftover popups and puts back the URL, device and licence type it
 * captured. UI actions go through Ui so they run on the main thread, and asynchronous outcomes are
 * awaited with WaitFor on alert counts or re-enabled buttons. The last test calls Licensing's
 * static rules directly, with no server.
 */
using Android.StandIn;
using IxsaZa.Controls;
using IxsaZa.Globals;
using IxsaZa.Helpers;
using IxsaZa.Models;
using IxsaZa.Resources;
using IxsaZa.Views;
using LicenseServer;
using Microsoft.AspNetCore.Builder;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xamarin.Forms;
using Xunit;

using static IxsaZa.Tests.AndroidHost;

namespace IxsaZa.Tests
{
    /// <summary>
    /// The licence screens against the licence-server stand-in, which holds no licence
    /// and refuses every request: the start, registration, the licence key page and the licence
    /// details page, and Licensing's rules.
    /// </summary>
    public class LicenceTests
    {
        [Fact]
        public void StartWithTheServerReachableShowsTheRegistrationScreen()
        {
            // The using block makes Dispose restore the globals and stop the server even when an
            // assertion throws.
            using (new StandIn())
            {
                // The alert count is taken before the start so that only alerts raised by it are
                // compared later; it must stay unchanged.
                var alerts = AndroidDevice.Alerts.Count;

                // The activity's start runs the application's OnStart again.
                Ui(() => Application.Current.SendStart());
                // WaitFor is given a limit of 30; the null-conditional keeps the condition false
                // while the main page is not a ContentPage.
                WaitFor(() => (Application.Current.MainPage as ContentPage)?.Content is BusinessInfo, 30);

                var page = (ContentPage)Application.Current.MainPage;
                // The shown page must also be the last one recorded in AndroidDevice.Pages.
                Assert.Same(page, AndroidDevice.Pages.Last());
                var info = (BusinessInfo)page.Content;
                // IsPopup is false here, whereas the edit flow in the licence details test opens
                // the same control with IsPopup true.
                Assert.False(info.IsPopup);
                Assert.True(info.FindByName<MyButton>("btnRegister").IsVisible);
                Assert.Equal(alerts, AndroidDevice.Alerts.Count);
                // No licence was granted, so no licence file may exist.
                Assert.False(File.Exists(Variables.LicFilePath));
            }
        }

        [Fact]
        public void RegisterRefusesEmptyFieldsThenShowsTheRefusal()
        {
            using (new StandIn())
            {
                // The page is built inside the main-thread lambda, and the captured variable
                // carries it out to the test thread.
                BusinessInfo info = null;
                Ui(() => Application.Current.MainPage = new ContentPage { Content = info = new BusinessInfo() });
                var register = info.FindByName<MyButton>("btnRegister");
                var alerts = AndroidDevice.Alerts.Count;

                // With every field empty the click stops at validation: three error lines show and
                // no alert appears, so no request was sent.
                Ui(() => register.SendClicked());
                Assert.Equal(AppResources.WarningBusinessName, ErrorShown(info, "myenName"));
                Assert.Equal(AppResources.WarningPhone, ErrorShown(info, "myenPhone"));
                Assert.Equal(AppResources.WarningEmail, ErrorShown(info, "myenEmail"));
                Assert.Equal(alerts, AndroidDevice.Alerts.Count);

                // Type sets each field's inner Entry, so the control's own text handling runs as
                // it would for keyboard input.
                Ui(() =>
                {
                    Type(info, "myenName", "Shwe Store");
                    Type(info, "myenAddress", "12 Bogyoke Road");
                    Type(info, "myenPhone", "09123456789");
                    Type(info, "myenEmail", "shop@example.com");
                });
                // Filling the name hides that field's error line again.
                Assert.Null(ErrorShown(info, "myenName"));
                Ui(() => register.SendClicked());
                // The refusal is visible only as a new alert, so the wait is on the alert count.
                WaitFor(() => AndroidDevice.Alerts.Count > alerts, 30);

                Assert.Equal(AppResources.ErrorRegisterDevice, AndroidDevice.Alerts.Last().Message);
                // A failed registration leaves the same BusinessInfo instance on screen.
                Assert.Same(info, ((ContentPage)Application.Current.MainPage).Content);
                Assert.False(File.Exists(Variables.LicFilePath));
            }
        }

        [Fact]
        public void LicenceKeyBoxesThenActivateAndTransferShowTheRefusal()
        {
            using (new StandIn())
            {
                LicensePage page = null;
                Ui(() => Application.Current.MainPage = page = new LicensePage());
                // Index order matters: 0 to 3 are the four key boxes, 4 and 5 the two
                // transfer-code boxes, and focused uses the same indices.
                var boxes = new[] { "entryFirst", "entrySec", "entryThird", "entryFourth", "enTransFirst", "enTransSec" }.Select(n => page.FindByName<Entry>(n)).ToArray();
                // Focus asked for, box by box.
                var focused = new bool[boxes.Length];
                for (int i = 0; i < boxes.Length; i++)
                {
                    // A per-iteration copy is needed because the lambda would otherwise capture
                    // the shared loop variable, which ends at boxes.Length.
                    var index = i;
                    // The |= keeps an entry true once any focus request has arrived for that box.
                    boxes[i].FocusChangeRequested += (s, e) => focused[index] |= e.Focus;
                }
                var activate = page.FindByName<Button>("btnAct");
                var transfer = page.FindByName<Button>("btnLicTransfer");

                // Four characters typed in lower case are stored upper-cased and ask for focus on
                // the next box; three boxes are still empty, so Activate stays disabled.
                Ui(() => boxes[0].Text = "ab12");
                Assert.Equal("AB12", boxes[0].Text);
                Assert.True(focused[1]);
                Assert.False(activate.IsEnabled);
                // The text "c-" is not kept; the box ends up with null text.
                Ui(() => boxes[1].Text = "c-");
                Assert.Null(boxes[1].Text);
                Ui(() => { boxes[1].Text = "cd34"; boxes[2].Text = "ef56"; boxes[3].Text = "gh78"; });
                // Filling boxes 0, 1 and 2 asked focus for boxes 1, 2 and 3; no focus was asked
                // for box 0 itself, nor for box 4 after box 3 was filled.
                Assert.Equal(new[] { false, true, true, true, false, false }, focused);
                Assert.True(activate.IsEnabled);

                var alerts = AndroidDevice.Alerts.Count;
                Ui(() => activate.SendClicked());
                // Waiting also for Activate to be enabled again ensures the request has fully
                // finished before the message is read.
                WaitFor(() => AndroidDevice.Alerts.Count > alerts && activate.IsEnabled, 30);
                // The message shows the four boxes joined with hyphens in upper case, followed by
                // Variables.DeviceId.
                Assert.Equal($"Licence key AB12-CD34-EF56-GH78 is not valid for device {Variables.DeviceId}.", AndroidDevice.Alerts.Last().Message);

                var right = page.FindByName<Frame>("fRight");
                // Firing the first gesture recognizer of the right frame switches the page to the
                // transfer section.
                Ui(() => ((TapGestureRecognizer)right.GestureRecognizers[0]).SendTapped(right));
                Assert.True(page.FindByName<StackLayout>("slLicTransfer").IsVisible);
                Assert.False(transfer.IsEnabled);
                // Filling box 4 asks focus for box 5, and Transfer enables once both boxes are
                // filled.
                Ui(() => { boxes[4].Text = "wx12"; boxes[5].Text = "yz34"; });
                Assert.True(focused[5]);
                Assert.True(transfer.IsEnabled);

                alerts = AndroidDevice.Alerts.Count;
                Ui(() => transfer.SendClicked());
                WaitFor(() => AndroidDevice.Alerts.Count > alerts && transfer.IsEnabled, 30);
                // The transfer code in the message is the two boxes joined with a hyphen.
                Assert.Equal($"No uninstalled licence has the code WX12-YZ34; the transfer to device {Variables.DeviceId} is refused.", AndroidDevice.Alerts.Last().Message);
                Assert.Same(page, Application.Current.MainPage);
                Assert.False(File.Exists(Variables.LicFilePath));
            }
        }

        [Fact]
        public void LicenceInfoShowsTheDeviceAndRefusesEditAndUninstall()
        {
            using (new StandIn())
            {
                // The device the program would hold (in memory only), and the licence type the
                // menu derives from it.
                var device = new DeviceInfo
                {
                    deviceId = Variables.DeviceId, deviceType = Variables.DeviceType, businessName = "Shwe Store", address = "12 Bogyoke Road",
                    city = "Yangon", phone = "09123456789", email = "shop@example.com", installedDate = new DateTime(2025, 1, 5), licenseDays = 365
                };
                // Set directly on the globals; StandIn.Dispose later puts back the values it
                // captured.
                Variables.DeviceInfo = device;
                // 30 licence days means Trial and any other count License, so 365 here gives
                // License.
                Variables.LicenseType = device.licenseDays == 30 ? Variables.LicType.Trial : Variables.LicType.License;
                LicenseInfoPage page = null;
                Ui(() => Application.Current.MainPage = new NavigationPage(page = new LicenseInfoPage()));

                // Below walks the logical tree recursively, so labels at any depth are collected.
                var shown = Below(page.Content).OfType<Label>().Select(l => l.Text).ToList();
                Assert.Contains("Shwe Store", shown);
                Assert.Contains("12 Bogyoke Road", shown);
                Assert.Contains("Yangon", shown);
                Assert.Contains("09123456789", shown);
                Assert.Contains("shop@example.com", shown);
                // The installed date is compared in the current culture's short date form.
                Assert.Contains(device.installedDate.ToShortDateString(), shown);
                var buttons = Below(page.Content).OfType<MyButton>().ToList();

                // Edit: the business details in a popup; Save is refused and the device kept.
                Ui(() => buttons.Single(b => b.Text == AppResources.Edit).SendClicked());
                // Exactly one popup must be open, and its tree must hold exactly one BusinessInfo.
                var info = Below(Assert.Single(PopupNavigation.Instance.PopupStack)).OfType<BusinessInfo>().Single();
                Assert.True(info.IsPopup);
                // The popup opens filled from Variables.DeviceInfo.
                Assert.Equal("Shwe Store", info.BusinessName);
                var alerts = AndroidDevice.Alerts.Count;
                Ui(() => { Type(info, "myenName", "Shwe Store 2"); info.FindByName<MyButton>("btnSave").SendClicked(); });
                WaitFor(() => AndroidDevice.Alerts.Count > alerts, 30);
                Assert.Equal(AppResources.ErrorSaveBusInfo, AndroidDevice.Alerts.Last().Message);
                // After the refused save, the global device still has its old name.
                Assert.Equal("Shwe Store", Variables.DeviceInfo.businessName);
                Ui(() => info.FindByName<MyButton>("btnCancel").SendClicked());
                Assert.Empty(PopupNavigation.Instance.PopupStack);

                // Uninstall: confirmed, then the password ("1234" is refused, "0000" taken); the
                // server's refusal is shown.
                var uninstall = buttons.Single(b => b.Text == AppResources.Uninstall);
                Assert.True(uninstall.IsVisible);
                alerts = AndroidDevice.Alerts.Count;
                Ui(() => uninstall.SendClicked());
                // The confirmation alert is raised first; the wait ends when the password prompt
                // is the single popup.
                WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 1, 30);
                Assert.Equal(AppResources.UninstallLicense, AndroidDevice.Alerts.Last().Message);
                var prompt = PopupNavigation.Instance.PopupStack[0];
                var password = Below(prompt).OfType<Entry>().Single();
                var ok = Below(prompt).OfType<MyButton>().Single(b => b.Text == AppResources.OK);
                Ui(() => { password.Text = "1234"; ok.SendClicked(); });
                // OK being enabled again marks the end of the password check.
                WaitFor(() => ok.IsEnabled, 30);
                // Only visible labels are read, so the error text must actually be shown.
                Assert.Contains(AppResources.InvalidPassword, Below(prompt).OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text));
                Ui(() => { password.Text = "0000"; ok.SendClicked(); });
                // The alerts + 1 term counts the confirmation alert already raised; the wait needs
                // one more alert (the server's refusal) and Uninstall enabled again.
                WaitFor(() => AndroidDevice.Alerts.Count > alerts + 1 && uninstall.IsEnabled, 30);
                Assert.Empty(PopupNavigation.Instance.PopupStack);
                Assert.Equal("The request carries no device data.", AndroidDevice.Alerts.Last().Message);
                Assert.True(uninstall.IsEnabled);
                // Assert.Same requires the very same object, not a replacement.
                Assert.Same(device, Variables.DeviceInfo);
                Assert.False(File.Exists(Variables.LicFilePath));
            }
        }

        [Fact]
        public void LicensingRulesOnTheirBranches()
        {
            // A single Now is shared by every case so that all the day counts are measured from
            // the same instant.
            var now = DateTime.Now;
            // With no licence days the remaining count is 0.
            Assert.Equal(0, Licensing.CalcRemainDays(now, null));
            // Installed 10 days ago with 30 days leaves about 20; the result is fractional, so a
            // narrow range is checked instead of an exact value.
            Assert.InRange(Licensing.CalcRemainDays(now.AddDays(-10), 30), 19.99, 20.01);
            // Installed 40 days ago with 30 days gives about -10, so an expired licence reports a
            // negative count rather than zero.
            Assert.InRange(Licensing.CalcRemainDays(now.AddDays(-40), 30), -10.01, -9.99);

            Assert.False(Licensing.IsLicenseValid(null));
            Assert.True(Licensing.IsLicenseValid(new DeviceInfo { installedDate = now.AddDays(-10), licenseDays = 30 }));
            Assert.False(Licensing.IsLicenseValid(new DeviceInfo { installedDate = now.AddDays(-40), licenseDays = 30 }));
            // Null licence days is invalid even for a device installed just now.
            Assert.False(Licensing.IsLicenseValid(new DeviceInfo { installedDate = now, licenseDays = null }));
            // A key of only whitespace does not count as held, so the expired days decide.
            Assert.False(Licensing.IsLicenseValid(new DeviceInfo { installedDate = now.AddDays(-40), licenseDays = 30, deviceLicenses = new[] { new DeviceLicense { licenseKey = " " } } }));
            // A held licence counts whatever the days; an uninstalled device never does.
            var held = new[] { new DeviceLicense { licenseKey = "held" } };
            Assert.True(Licensing.IsLicenseValid(new DeviceInfo { installedDate = now.AddDays(-40), licenseDays = 30, deviceLicenses = held }));
            // An uninstalled date makes the device invalid despite a held key and fresh days.
            Assert.False(Licensing.IsLicenseValid(new DeviceInfo { installedDate = now, licenseDays = 30, deviceLicenses = held, uninstalledDate = now }));
        }

        // ---------------------------------------------------------------------------------

        /// <summary>The booted app with Variables.LicURL on the licence-server stand-in, for one test.</summary>
        sealed class StandIn : IDisposable
        {
            /// <summary>
            /// The local licence server, started in the constructor and stopped in Dispose.
            /// </summary>
            readonly WebApplication server;
            readonly string licUrl;
            /// <summary>
            /// Field initializers run before the constructor body, so this captures
            /// Variables.DeviceInfo before Boot runs.
            /// </summary>
            readonly DeviceInfo device = Variables.DeviceInfo;
            readonly Variables.LicType licenseType = Variables.LicenseType;

            public StandIn()
            {
                AndroidHost.Boot();
                // Read after Boot so that it holds the app's own URL, which Dispose restores.
                licUrl = Variables.LicURL;
                // Port 0 lets the operating system pick a free loopback port; the listener is
                // stopped at once so the server can bind that port.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                server = LicenseServerHost.Start(url);
                // The app's requests go to the /api/device path under the server's root.
                Variables.LicURL = url + "/api/device";
            }

            public void Dispose()
            {
                Ui(() =>
                {
                    // Closes any popup a test left open so the next test starts with an empty
                    // popup stack.
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                        PopupNavigation.Instance.PopAllAsync();
                });
                Variables.LicURL = licUrl;
                Variables.DeviceInfo = device;
                Variables.LicenseType = licenseType;
                // The server is stopped only after the globals are restored.
                server.StopAsync().Wait();
                ((IDisposable)server).Dispose();
            }
        }

        /// <summary>
        /// Every UI change is run through AndroidDevice.RunOnMainThread.
        /// </summary>
        static void Ui(Action action) => AndroidDevice.RunOnMainThread(action);

        /// <summary>
        /// Pre-order walk of the logical tree: each child is followed by its descendants, and the
        /// element itself is not included.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Element> Below(Element element)
            => ((IElementController)element).LogicalChildren.SelectMany(c => new[] { c }.Concat(Below(c)));

        // Typing in a validated field: its inner entry, as the keyboard fills it.
        static void Type(BusinessInfo info, string name, string text) => ((Entry)info.FindByName<ValidationEntry>(name).Children[0]).Text = text;

        // The error line under a validated field, or null while none shows.
        static string ErrorShown(BusinessInfo info, string name)
        {
            // A ValidationEntry holds its input entry at index 0 (as Type assumes) and its error
            // label at index 1.
            var error = (Label)info.FindByName<ValidationEntry>(name).Children[1];
            return error.IsVisible ? error.Text : null;
        }
    }
}
