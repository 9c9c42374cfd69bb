/*
 * Drives the Android head through the app's own pages and Functions, then checks what
 * AndroidDevice recorded: bytes written to each printer's output file, toasts, alerts, shown
 * lines, permission requests, focus and keyboard state. The tests share global state in Variables,
 * AndroidDevice and the Essentials permission lists, so each test restores what it changed in a
 * finally block. Printer must run before SetUpBluetoothPrinting so that the output file starts
 * empty. Expected printer bytes are built here from the same pixel rule the image is drawn with:
 * IsBlack feeds MakeVoucherImage, Raster and PosJob. UI work goes through Ui, and async work is
 * waited on by polling a flag with WaitFor.
 */
using Android.StandIn;
using IxsaZa.Globals;
using IxsaZa.Models;
using IxsaZa.Resources;
using IxsaZa.Views;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xunit;

using static IxsaZa.Tests.AndroidHost;

namespace IxsaZa.Tests
{
    /// <summary>
    /// The Android head's services on the Android stand-in, reached through the app's
    /// own callers: printing (the settings page's print test and Functions.Print with the image
    /// of a voucher), toasts, the keyboard, closing, the device id and app version, the
    /// Bluetooth permission, the toolbar badge, and the renderers and effect of the app's
    /// controls.
    /// </summary>
    public class DroidServiceTests
    {
        // ---- printing ----

        [Fact]
        public void PrintTestOnTheSettingsPageSendsTheTestTextThenTheCut()
        {
            // Printer runs before the settings are saved, so the output file holds only what this
            // test sends.
            AndroidHost.Boot();
            var printer = Printer("Test Printer 1", "00:11:22:33:44:01");
            SetUpBluetoothPrinting(printer, Variables.PrintCommand.POS, autoCutter: true, copies: 1);
            try
            {
                var page = ShowSettingsPage();
                // The settings page has picked the saved Variables.BluetoothPrinter out of the
                // paired devices, so the Print Test button prints to it.
                Assert.Equal(printer.Address, page.SelectedBluetoothPrinter.Address);

                Ui(() => page.FindByName<Button>("btnPrintTest").SendClicked());
                // "Print Test" one byte a character, five line feeds, then the cut.
                var expected = Encoding.ASCII.GetBytes("Print Test").Concat(new byte[] { 0x0A, 0x0A, 0x0A, 0x0A, 0x0A, 0x1B, 0x69 }).ToArray();
                // This job is 10 text bytes, 5 line feeds and 2 cut bytes, 17 bytes in all.
                Assert.Equal(expected, File.ReadAllBytes(OutputOf(printer)));

                // The Sunmi command prints the test the same way; without the cutter, no cut.
                Variables.PrinterCommand = Variables.PrintCommand.Sunmi;
                // The command and the cutter are changed in Variables directly; the page is still
                // the same, so the second click reads these new values.
                Variables.AutoCutter = false;
                Ui(() => page.FindByName<Button>("btnPrintTest").SendClicked());
                // The output file keeps the first job, so it now holds those 17 bytes followed by
                // the same job without its last two cut bytes, 32 bytes in all.
                Assert.Equal(expected.Concat(expected.Take(expected.Length - 2)), File.ReadAllBytes(OutputOf(printer)));
            }
            finally
            {
                TearDownBluetoothPrinting();
            }
        }

        /// <summary>
        /// With two copies the whole job appears twice in a row. For 58 mm one copy is 3 alignment
        /// bytes, 19 bands of 8 header bytes and 1 line feed each, 26,880 raster bytes, 3 line
        /// feeds and the 2-byte cut, which makes 27,059 bytes.
        /// </summary>
        [Fact]
        public void VoucherImagePrintsAsPosRasterInWholeBandsOncePerCopy()
        {
            AndroidHost.Boot();
            var printer = Printer("POS Printer", "00:11:22:33:44:02");
            SetUpBluetoothPrinting(printer, Variables.PrintCommand.POS, autoCutter: true, copies: 2);
            // This is set after SetUpBluetoothPrinting, because that method always resets the
            // width to 80 mm.
            Variables.PrintPaperWidth = Variables.BluetoothPaperSize.mm58;
            try
            {
                var image = MakeVoucherImage();
                Assert.True(PrintVoucher(image));

                // 58 mm paper is 384 dots: the 48-pixel image is scaled 8 times to 384 x 560 dots.
                var job = PosJob(Raster(8), 384, 560, cut: true);
                // Raster(8) is 48 bytes a row by 560 rows. PosJob splits those rows into 18 bands
                // of 30 and a last band of 20.
                Assert.Equal(job.Concat(job), File.ReadAllBytes(OutputOf(printer)));
            }
            finally
            {
                TearDownBluetoothPrinting();
            }
        }

        /// <summary>
        /// Here the whole image goes as a single GS v 0 block at twice its size, 96 x 140 dots or
        /// 12 x 140 = 1,680 raster bytes, followed by the cut. Unlike the POS job there are no
        /// alignment bytes, no bands and no trailing line feeds.
        /// </summary>
        [Fact]
        public void VoucherImagePrintsAsSunmiRaster()
        {
            AndroidHost.Boot();
            var printer = Printer("Sunmi Printer", "00:11:22:33:44:03");
            SetUpBluetoothPrinting(printer, Variables.PrintCommand.Sunmi, autoCutter: true, copies: 1);
            try
            {
                var image = MakeVoucherImage();
                Assert.True(PrintVoucher(image));

                // GS v 0, 12 bytes (96 dots) by 140 rows: the image doubled, then the cut.
                var expected = new byte[] { 0x1D, 0x76, 0x30, 0x00, 12, 0, 140, 0 }.Concat(Raster(2)).Concat(new byte[] { 0x1B, 0x69 });
                Assert.Equal(expected, File.ReadAllBytes(OutputOf(printer)));
            }
            finally
            {
                TearDownBluetoothPrinting();
            }
        }

        /// <summary>
        /// A link that breaks part way through is opened again and the job is sent again from its
        /// first byte. No failure toast appears.
        /// </summary>
        [Fact]
        public void BrokenPipeReconnectsAndSendsTheWholeJobAgain()
        {
            AndroidHost.Boot();
            var printer = Printer("Far Printer", "00:11:22:33:44:04");
            SetUpBluetoothPrinting(printer, Variables.PrintCommand.POS, autoCutter: false, copies: 1);
            Variables.PrintPaperWidth = Variables.BluetoothPaperSize.mm58;
            // The link breaks after five writes: align, band header, band, line feed, band header.
            AndroidDevice.Bluetooth.BreakNextLinkAfterWrites = 5;
            // The toast count is taken before printing, so the last assertion shows that the retry
            // added no toast.
            var toasts = AndroidDevice.Toasts.Count;
            try
            {
                var image = MakeVoucherImage();
                Assert.True(PrintVoucher(image));

                var job = PosJob(Raster(8), 384, 560, cut: false);
                // 3 + 8 + 1,440 + 1 + 8 = 1,460 bytes reached the file before the break. The
                // complete 27,057-byte job without the cut follows them.
                Assert.Equal(job.Take(3 + 8 + 48 * 30 + 1 + 8).Concat(job), File.ReadAllBytes(OutputOf(printer)));
                Assert.Equal(toasts, AndroidDevice.Toasts.Count);
            }
            finally
            {
                // This is cleared so that links in later tests don't break.
                AndroidDevice.Bluetooth.BreakNextLinkAfterWrites = null;
                TearDownBluetoothPrinting();
            }
        }

        /// <summary>
        /// When the print service refuses, the page shows AppResources.NotPrintTest as a long
        /// toast, the toast is also logged in Shown, and no byte reaches the printer.
        /// </summary>
        [Fact]
        public void FailedPrintTestShowsTheToast()
        {
            AndroidHost.Boot();
            var printer = Printer("Test Printer 5", "00:11:22:33:44:05");
            SetUpBluetoothPrinting(printer, Variables.PrintCommand.POS, autoCutter: false, copies: 1);
            try
            {
                var page = ShowSettingsPage();
                // The Shown count is captured here, so Contains only searches the lines logged
                // after this point.
                var shown = AndroidDevice.Shown.Count;

                // Bluetooth switched off after the printer was chosen: the print service refuses.
                AndroidDevice.Bluetooth.Enabled = false;
                Ui(() => page.FindByName<Button>("btnPrintTest").SendClicked());

                var toast = AndroidDevice.Toasts.Last();
                Assert.Equal(AppResources.NotPrintTest, toast.Text);
                Assert.Equal(Android.Widget.ToastLength.Long, toast.Duration);
                Assert.Contains("[toast] " + AppResources.NotPrintTest, AndroidDevice.Shown.Skip(shown));
                // Printer deleted the file at the start, so the missing file proves that nothing
                // was written.
                Assert.False(File.Exists(OutputOf(printer)));
            }
            finally
            {
                TearDownBluetoothPrinting();
            }
        }

        // ---- Bluetooth permission and paired devices ----

        [Fact]
        public void SettingsPageListsThePairedPrintersOnlyWithTheBluetoothPermission()
        {
            // On Android 13 a new settings page asks for three Bluetooth permissions in a fixed
            // order. With the connect permission refused, the device list stays empty and no
            // printer is chosen.
            AndroidHost.Boot();
            var printer = Printer("Test Printer 6", "00:11:22:33:44:06");
            SetUpBluetoothPrinting(printer, Variables.PrintCommand.POS, autoCutter: false, copies: 1);
            // Requested is a running log shared across tests, so only the entries after this count
            // are compared.
            var requested = Xamarin.Essentials.Permissions.Requested.Count;
            try
            {
                // Android 13 asks for the Bluetooth permissions; the user refuses.
                Xamarin.Essentials.Permissions.DeniedByUser.Add(Android.Manifest.Permission.BluetoothConnect);
                SettingsPage page = null;
                Ui(() => Application.Current.MainPage = page = new SettingsPage());
                WaitFor(() => Xamarin.Essentials.Permissions.Requested.Count > requested, 20);
                Assert.Equal(new[] { Android.Manifest.Permission.BluetoothScan, Android.Manifest.Permission.BluetoothConnect, Android.Manifest.Permission.BluetoothAdvertise },
                    Xamarin.Essentials.Permissions.Requested.Skip(requested));
                Assert.Empty(page.DeviceList);
                Assert.Null(page.SelectedBluetoothPrinter);

                // Granted: the paired devices are listed by name, the saved printer chosen.
                Xamarin.Essentials.Permissions.DeniedByUser.Clear();
                requested = Xamarin.Essentials.Permissions.Requested.Count;
                // LoadPrinterInfo runs again after the refusal is lifted. The Requested count is
                // unchanged afterwards, so this load requests no permission.
                Ui(async () => await page.LoadPrinterInfo());
                WaitFor(() => page.SelectedBluetoothPrinter != null, 20);
                Assert.Equal(requested, Xamarin.Essentials.Permissions.Requested.Count);
                // Every paired device is listed in name order; the two lists are compared by
                // address.
                Assert.Equal(AndroidDevice.Bluetooth.Paired.OrderBy(p => p.Name).Select(p => p.Address), page.DeviceList.Select(d => d.Address));
                Assert.Equal(printer.Address, page.SelectedBluetoothPrinter.Address);
            }
            finally
            {
                // TearDownBluetoothPrinting also clears DeniedByUser, so later tests get their
                // permissions.
                TearDownBluetoothPrinting();
            }
        }

        // ---- keyboard ----

        [Fact]
        public void CompletedLicenceKeyHidesTheKeyboard()
        {
            // The licence key is split over four entries. Three filled entries leave the keyboard
            // up; filling the fourth hides it and clears focus.
            var activity = AndroidHost.Boot();
            LicensePage page = null;
            Ui(() => Application.Current.MainPage = page = new LicensePage());
            var boxes = new[] { "entryFirst", "entrySec", "entryThird", "entryFourth" }.Select(n => NativeOf(page.FindByName<Entry>(n))).ToArray();
            // The input method manager reports whether the soft keyboard is shown.
            var keyboard = (Android.Views.InputMethods.InputMethodManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.InputMethodService);

            // A tap on the first box focuses it and brings up the keyboard.
            Ui(() => Tap(boxes[0], 10));
            Assert.True(keyboard.IsKeyboardShown);
            Assert.Same(boxes[0], activity.CurrentFocus);

            Ui(() => { boxes[0].Text = "ab12"; boxes[1].Text = "cd34"; boxes[2].Text = "ef56"; });
            Assert.True(keyboard.IsKeyboardShown);
            // Setting the native Text fires the entry's change handling, just as typing would.
            Ui(() => boxes[3].Text = "gh78");
            Assert.False(keyboard.IsKeyboardShown);
            Assert.Null(activity.CurrentFocus);
        }

        // ---- start: device id, app version, closing ----

        [Fact]
        public void StartReadsTheImeiBelowAndroid10AndTheAndroidIdFromIt()
        {
            // LicURL points at a loopback port where nothing listens, so each start ends in the
            // licence alert. The alert's title carries the manifest's versionName, and its message
            // ends with the SDK code name.
            AndroidHost.Boot();
            var licenceUrl = Variables.LicURL;
            // UnusedLoopbackPort supplies a free port that has no listener.
            Variables.LicURL = "http://127.0.0.1:" + UnusedLoopbackPort() + "/api/device";
            var manifest = System.Xml.Linq.XDocument.Load(typeof(IxsaZa.Droid.MainActivity).Assembly.GetManifestResourceStream("AndroidManifest.xml"));
            // The versionName attribute lives in the android XML namespace, so it is read with
            // that namespace attached.
            var versionName = (string)manifest.Root.Attribute((System.Xml.Linq.XNamespace)"http://schemas.android.com/apk/res/android" + "versionName");
            try
            {
                // Android 9 with a SIM: the IMEI, and the OS version by its SDK name.
                SetAndroidVersion(Android.OS.BuildVersionCodes.P, 9);
                AndroidDevice.Imei = "356938035643809";
                var alert = StartAgainUntilTheLicenceAlert();
                Assert.Equal("IMEI356938035643809", Variables.DeviceId);
                Assert.Equal("VALNOTEC Mobile v" + versionName, alert.Title);
                // The message uses the BuildVersionCodes name P, not the number 9.
                Assert.EndsWith("\nOS Version: P", alert.Message);

                // Android 11: no access to the IMEI, so the Android ID.
                SetAndroidVersion(Android.OS.BuildVersionCodes.R, 11);
                alert = StartAgainUntilTheLicenceAlert();
                // Android 11 gives the device id the prefix AndroidId, and its message shows R.
                Assert.Equal("AndroidId" + AndroidDevice.AndroidId, Variables.DeviceId);
                Assert.EndsWith("\nOS Version: R", alert.Message);
            }
            finally
            {
                // The version goes back to Android 13, which the other tests expect.
                SetAndroidVersion(Android.OS.BuildVersionCodes.Tiramisu, 13);
                AndroidDevice.Imei = null;
                Variables.LicURL = licenceUrl;
            }
        }

        /// <summary>
        /// With READ_PHONE_STATE refused on Android 9, the newly booted activity finishes and
        /// removes its task. The refused permission is the last one requested.
        /// </summary>
        [Fact]
        public void RefusedPhonePermissionOnAndroid9ClosesTheAppAndRemovesItsTask()
        {
            AndroidHost.Boot();
            SetAndroidVersion(Android.OS.BuildVersionCodes.P, 9);
            Xamarin.Essentials.Permissions.DeniedByUser.Add("android.permission.READ_PHONE_STATE");
            var shown = AndroidDevice.Shown.Count;
            try
            {
                // The user opens the app again after its last close.
                var activity = AndroidDevice.Boot(typeof(IxsaZa.Droid.MainActivity).Assembly);
                // The booted activity is also the one that CrossCurrentActivity reports as
                // current.
                Assert.Same(activity, Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);
                Assert.True(activity.IsFinishing);
                Assert.True(activity.IsTaskRemoved);
                Assert.Contains("[finish] VALNOTEC Mobile finished and removed its task", AndroidDevice.Shown.Skip(shown));
                Assert.Equal("android.permission.READ_PHONE_STATE", Xamarin.Essentials.Permissions.Requested.Last());
            }
            finally
            {
                Xamarin.Essentials.Permissions.DeniedByUser.Clear();
                SetAndroidVersion(Android.OS.BuildVersionCodes.Tiramisu, 13);
            }
        }

        // ---- toolbar badge ----

        [Fact]
        public void SalesPageBadgesTheVoucherDetailItemWithTheVoucherQuantity()
        {
            // The two detail lines have quantities 2 and 3, so the badge on Voucher Detail must
            // read 5.
            AndroidHost.Boot();
            var main = SignIn();
            var voucher = new SaleVoucherSync
            {
                voucherid = "@B" + Guid.NewGuid().ToString("N").Substring(0, 8), invdate = DateTime.Today, invtype = "s", userid = Variables.CurrentUser.userid,
                voucherDetail = new[]
                {
                    new SaleVoucherDetail { detailno = 1, itemid = 1, item_name = "Cola", qty = 2, price = 300, lineamount = 600 },
                    new SaleVoucherDetail { detailno = 2, itemid = 2, item_name = "Chips", qty = 3, price = 200, lineamount = 600 },
                },
                cashReceive = new SaleVoucherCashReceive[0],
            };
            // Each detail line is given its voucher's id so that the lines belong to this voucher.
            foreach (var detail in voucher.voucherDetail)
                detail.voucherid = voucher.voucherid;
            // ClearInstance runs before and after, so a sales page left by another test can't be
            // the one that answers.
            SalesPage.ClearInstance();
            try
            {
                // The voucher opened from the voucher list.
                Ui(async () => await main.NavigateFromMenu((int)MenuItemType.Sales, voucher, true));
                var toolbar = AndroidDevice.Activity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(IxsaZa.Droid.Resource.Id.toolbar);
                // Item looks up the menu item by its title. It returns null until the menu is
                // built, which is why the WaitFor uses ?.
                Android.Views.IMenuItem Item() => Enumerable.Range(0, toolbar.Menu.Size()).Select(toolbar.Menu.GetItem).FirstOrDefault(i => i.TitleFormatted == "Voucher Detail");
                // On a phone the voucher's detail opens over the page as well.
                // (A sales page shown before may still badge the toolbar until this one sets it.)
                WaitFor(() => Item()?.Icon is IxsaZa.Droid.BadgeDrawable shown && shown.Text == "5" && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 1, 20);

                var badge = (IxsaZa.Droid.BadgeDrawable)Item().Icon;
                // The badge's background and text colours are compared as ARGB integers.
                Assert.Equal(unchecked((int)0xFFFF0000), badge.BackgroundColor.ToArgb());
                Assert.Equal(unchecked((int)0xFFFFFFFF), badge.TextColor.ToArgb());
            }
            finally
            {
                // Closing the detail popup and clearing the instance leaves the next test a clean
                // page state.
                ClosePopups();
                SalesPage.ClearInstance();
            }
        }

        // ---- renderers and effect of the app's controls ----

        [Fact]
        public void PopupEntriesOfTheSettingsPageTakeNoKeyboardAndOpenTheirPopupOnATap()
        {
            // Both epPrinter and pAlpha are looked up as ClearEntry. Their native views refuse
            // focus and key input, and a tap on either one opens a popup instead.
            AndroidHost.Boot();
            var printer = Printer("Test Printer 7", "00:11:22:33:44:07");
            SetUpBluetoothPrinting(printer, Variables.PrintCommand.POS, autoCutter: false, copies: 1);
            try
            {
                var page = ShowSettingsPage();
                foreach (var name in new[] { "epPrinter", "pAlpha" })
                {
                    // The printer field (ClearEntry) and the counter picker (MyPicker).
                    var entry = page.FindByName<Controls.ClearEntry>(name);
                    var edit = NativeOf(entry);
                    Assert.False(edit.Focusable);
                    Assert.Null(edit.KeyListener);
                    Assert.Equal(Android.Text.InputTypes.Null, edit.InputType);

                    Ui(() => Tap(edit, 10));
                    // Exactly one popup must be on the stack. ClosePopups empties the stack before
                    // the next field, so each count starts again from zero.
                    WaitFor(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 1, 20);
                    Assert.False(edit.IsFocused);
                    ClosePopups();
                }
            }
            finally
            {
                ClosePopups();
                TearDownBluetoothPrinting();
            }
        }

        [Fact]
        public void SearchBoxOfTheItemsPageShowsTheClearIconAndClearsOnItsTap()
        {
            AndroidHost.Boot();
            ItemsPage page = null;
            Ui(() => Application.Current.MainPage = page = new ItemsPage());
            var search = page.FindByName<Controls.ClearEntry>("sbSearch");
            var edit = NativeOf(search);
            Assert.True(edit.Width > 0);
            // Index 2 of GetCompoundDrawables is the end drawable, and an empty box has none.
            Assert.Null(edit.GetCompoundDrawables()[2]);

            // Typing shows the clear icon at the end of the box.
            Ui(() => edit.Text = "cola");
            Assert.Equal("cola", search.Text);
            var icon = edit.GetCompoundDrawables()[2];
            Assert.NotNull(icon);
            Assert.True(icon.Bounds.Width() > 0);

            // A tap on the icon clears the box (and takes no focus); the icon goes.
            Ui(() => Tap(edit, edit.Width - icon.Bounds.Width() / 2));
            // The tap at the width minus half the icon's width lands on the icon's horizontal
            // centre.
            Assert.Equal("", search.Text);
            Assert.Null(edit.GetCompoundDrawables()[2]);
            Assert.Null(AndroidDevice.Activity.CurrentFocus);

            // A tap elsewhere is the box's own: it takes focus for typing.
            Ui(() => Tap(edit, 5));
            // A tap at x 5 is far from the icon, so the box takes focus and brings up the
            // keyboard.
            Assert.Same(edit, AndroidDevice.Activity.CurrentFocus);
            var keyboard = (Android.Views.InputMethods.InputMethodManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.InputMethodService);
            Assert.True(keyboard.IsKeyboardShown);
            // The keyboard is hidden and focus dropped, so the next test starts without them.
            Ui(() => { keyboard.HideSoftInputFromWindow(edit.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None); edit.ClearFocus(); });
        }

        /// <summary>
        /// The same ClearEntry behaviour holds inside MainPage's Detail: a tap at x 5 keeps the
        /// text, and only a tap on the icon clears it.
        /// </summary>
        [Fact]
        public void SearchBoxOfTheSalesPageInTheMainPageClearsOnlyOnItsIcon()
        {
            AndroidHost.Boot();
            var main = SignIn();
            SalesPage.ClearInstance();
            try
            {
                Ui(async () => await main.NavigateFromMenu((int)MenuItemType.Sales));
                var page = (SalesPage)((NavigationPage)main.Detail).CurrentPage;
                // sbSearch is read by reflection from SalesPage's non-public instance field.
                var search = (Controls.ClearEntry)typeof(SalesPage).GetField("sbSearch", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page);
                var edit = NativeOf(search);
                Ui(() => edit.Text = "cola");
                var icon = edit.GetCompoundDrawables()[2];

                // Away from the icon the tap is the box's own; on the icon it clears the box.
                Ui(() => Tap(edit, 5));
                Assert.Equal("cola", search.Text);
                Ui(() => Tap(edit, edit.Width - icon.Bounds.Width() / 2));
                Assert.Equal("", search.Text);
                var keyboard = (Android.Views.InputMethods.InputMethodManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.InputMethodService);
                Ui(() => { keyboard.HideSoftInputFromWindow(edit.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None); edit.ClearFocus(); });
            }
            finally
            {
                ClosePopups();
                SalesPage.ClearInstance();
            }
        }

        /// <summary>
        /// Every MyFrame's renderer background is a GradientDrawable. Its colour and its tint both
        /// come from BackgroundColorHexCode, and the renderer's elevation is 4.
        /// </summary>
        [Fact]
        public void HeaderFrameOfTheCustomersPageTakesItsColourAndElevation()
        {
            AndroidHost.Boot();
            CustomersPage page = null;
            Ui(() => Application.Current.MainPage = page = new CustomersPage());
            var frames = Tree(page).OfType<Controls.MyFrame>().ToList();
            Assert.NotEmpty(frames);
            foreach (var frame in frames)
            {
                var renderer = Assert.IsType<IxsaZa.Droid.Renderers.MyFrameRenderer>(Xamarin.Forms.Platform.Android.Platform.GetRenderer(frame));
                var background = Assert.IsType<Android.Graphics.Drawables.GradientDrawable>(renderer.Background);
                var colour = Android.Graphics.Color.ParseColor(frame.BackgroundColorHexCode).ToArgb();
                Assert.Equal(colour, background.Color.DefaultColor);
                Assert.Equal(colour, background.TintList.DefaultColor);
                Assert.Equal(4f, renderer.Elevation);
            }
            // The first frame's background colour is also checked against a fixed ARGB value.
            Assert.Equal(unchecked((int)0xFFE6E6E6), ((Android.Graphics.Drawables.GradientDrawable)Xamarin.Forms.Platform.Android.Platform.GetRenderer(frames[0]).View.Background).Color.DefaultColor);
        }

        // ---- helpers ----

        private static void Ui(Action action) => AndroidDevice.RunOnMainThread(action);

        /// <summary>
        /// ClearEntry controls can be passed because they are Entry. The cast throws if the
        /// renderer isn't an EntryRenderer.
        /// </summary>
        private static Android.Widget.EditText NativeOf(Entry entry)
            => ((Xamarin.Forms.Platform.Android.EntryRenderer)Xamarin.Forms.Platform.Android.Platform.GetRenderer(entry)).Control;

        // A finger's tap on a view: down, then up at the same place.
        private static void Tap(Android.Views.View view, float x)
        {
            // Down at time 0 and up 50 ms later, both at y 5 and the given x, so the view handles
            // one tap at x.
            view.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(0, 0, Android.Views.MotionEventActions.Down, x, 5, Android.Views.MetaKeyStates.None));
            view.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(0, 50, Android.Views.MotionEventActions.Up, x, 5, Android.Views.MetaKeyStates.None));
        }


        private static void ClosePopups()
        {
            // The stack is checked again after each pop until it is empty, instead of trusting a
            // single pop to clear it.
            while (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                Ui(async () => await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false));
            // Variables.IsTappedPage is reset once the popups are gone.
            Variables.IsTappedPage = false;
        }

        // The phone's Android version: its SDK level and the version the Essentials report.
        private static void SetAndroidVersion(Android.OS.BuildVersionCodes sdk, int major)
        {
            // Both the SDK level and the Essentials version are set, so code that reads either one
            // sees the same Android version.
            AndroidDevice.SdkInt = sdk;
            Xamarin.Essentials.DeviceInfo.Version = new Version(major, 0);
        }

        // The activity's start again (App.OnStart), up to the alert that the licence server is out
        // of reach.
        private static AlertShown StartAgainUntilTheLicenceAlert()
        {
            // Alerts from before this start are skipped, so an older licence alert isn't returned.
            // Single throws if this start raised more than one.
            var alerts = AndroidDevice.Alerts.Count;
            Ui(() => Application.Current.SendStart());
            WaitFor(() => AndroidDevice.Alerts.Skip(alerts).Any(a => a.Title.StartsWith("VALNOTEC Mobile v")), 20);
            return AndroidDevice.Alerts.Skip(alerts).Single(a => a.Title.StartsWith("VALNOTEC Mobile v"));
        }

        private static int UnusedLoopbackPort()
        {
            // Port 0 lets the system pick a free loopback port. Stopping the listener leaves
            // nothing listening there.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // A cashier signed in on this phone, as the login leaves it; the app then shows MainPage.
        private static MainPage SignIn()
        {
            // An async lambda passed as an Action returns at its first await. The saved flag and
            // WaitFor hold the caller until all three writes have finished.
            MainPage main = null;
            var saved = false;
            Ui(async () =>
            {
                // C9 is deleted first, so the insert doesn't add a second C9.
                await DataAccess.User.DeleteAsync("C9");
                // The password is stored as Functions.GenerateHash of "9999".
                await DataAccess.User.InsertAsync(new[] { new UserSync { userid = "C9", username = "Cashier Nine", password = Functions.GenerateHash("9999") } });
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "UserId", data = "C9" });
                saved = true;
            });
            WaitFor(() => saved, 20);
            // With the UserId entry saved, Functions.IsUserLoggedIn must return true before
            // MainPage is shown.
            Assert.True(Functions.IsUserLoggedIn());
            Ui(() => Application.Current.MainPage = main = new MainPage());
            return main;
        }

        // A printer paired with the phone and switched on, with nothing printed yet.
        private static BDevice Printer(string name, string address)
        {
            // Bluetooth is set present and enabled, so a switched-off adapter from an earlier test
            // doesn't carry over.
            var bluetooth = AndroidDevice.Bluetooth;
            bluetooth.Present = true;
            bluetooth.Enabled = true;
            // Paired holds (name, address) tuples, and each printer is added only once however
            // many tests use it.
            if (!bluetooth.Paired.Contains((name, address)))
                bluetooth.Paired.Add((name, address));
            // Output from earlier runs is deleted, so the assertions read only this test's bytes.
            if (File.Exists(bluetooth.OutputPath(address)))
                File.Delete(bluetooth.OutputPath(address));
            return new BDevice { Name = name, Address = address };
        }

        /// <summary>
        /// Each printer address has its own output file, which collects every byte sent to that
        /// printer.
        /// </summary>
        private static string OutputOf(BDevice printer) => AndroidDevice.Bluetooth.OutputPath(printer.Address);

        /// <summary>
        /// This is a single saved slot. A second SetUpBluetoothPrinting before
        /// TearDownBluetoothPrinting would overwrite the values first saved.
        /// </summary>
        private static (bool, BDevice, Variables.PrintCommand, bool, int, Variables.BluetoothPaperSize, bool) savedPrinting;

        // The printer settings as the settings page saves them (those in place are put back after).
        private static void SetUpBluetoothPrinting(BDevice printer, Variables.PrintCommand command, bool autoCutter, int copies)
        {
            // The tuple's order matches the deconstruction in TearDownBluetoothPrinting.
            savedPrinting = (Variables.PrintByBluetooth, Variables.BluetoothPrinter, Variables.PrinterCommand, Variables.AutoCutter, Variables.CopyCount, Variables.PrintPaperWidth, Variables.IsStockBalanceOn);
            Variables.PrintByBluetooth = true;
            Variables.BluetoothPrinter = printer;
            Variables.PrinterCommand = command;
            Variables.AutoCutter = autoCutter;
            Variables.CopyCount = copies;
            // The width is always 80 mm here; tests that need 58 mm set it afterwards.
            Variables.PrintPaperWidth = Variables.BluetoothPaperSize.mm80;
            Variables.IsStockBalanceOn = false;
        }

        private static void TearDownBluetoothPrinting()
        {
            (Variables.PrintByBluetooth, Variables.BluetoothPrinter, Variables.PrinterCommand, Variables.AutoCutter, Variables.CopyCount, Variables.PrintPaperWidth, Variables.IsStockBalanceOn) = savedPrinting;
            // Present and Enabled are set back because some tests switch Bluetooth off.
            AndroidDevice.Bluetooth.Present = true;
            AndroidDevice.Bluetooth.Enabled = true;
            Xamarin.Essentials.Permissions.DeniedByUser.Clear();
        }

        private static SettingsPage ShowSettingsPage()
        {
            SettingsPage page = null;
            Ui(() => Application.Current.MainPage = page = new SettingsPage());
            // The wait ends once the page has either chosen a printer or listed at least one
            // device.
            WaitFor(() => page.SelectedBluetoothPrinter != null || page.DeviceList.Count > 0, 20);
            return page;
        }

        // Prints a voucher's image as the sales page does once the image is made.
        private static bool PrintVoucher(string imagePath)
        {
            // The result stays null until Functions.Print has finished, for the same async lambda
            // reason as in SignIn.
            bool? printed = null;
            // Each voucher id is made unique with the first eight hex digits of a fresh Guid.
            var voucher = new SaleVoucherSync { voucherid = "@P" + Guid.NewGuid().ToString("N").Substring(0, 8), invtype = "s", invdate = DateTime.Today };
            Ui(async () => printed = await Functions.Print(voucher, imagePath));
            WaitFor(() => printed != null, 20);
            return printed.Value;
        }

        // The voucher image of the tests: 48 x 70 opaque pixels, black on a diagonal pattern,
        // along the right edge and along the bottom row, white elsewhere.
        private const int ImageWidth = 48, ImageHeight = 70;

        /// <summary>
        /// For example (0,0), (5,1) and (1,3) are black because 0, 7 and 7 are multiples of 7.
        /// Every pixel with x 47 or y 69 is black too.
        /// </summary>
        private static bool IsBlack(int x, int y) => (x + 2 * y) % 7 == 0 || x == ImageWidth - 1 || y == ImageHeight - 1;

        private static string MakeVoucherImage()
        {
            var path = Path.Combine(AndroidDevice.DeviceDirectory, "voucher-" + Guid.NewGuid().ToString("N") + ".png");
            // The bitmap is opaque, and each pixel is set to exactly black or white before it is
            // encoded as PNG.
            using (var bitmap = new SKBitmap(ImageWidth, ImageHeight, SKColorType.Rgba8888, SKAlphaType.Opaque))
            {
                for (int y = 0; y < ImageHeight; y++)
                    for (int x = 0; x < ImageWidth; x++)
                        bitmap.SetPixel(x, y, IsBlack(x, y) ? SKColors.Black : SKColors.White);
                using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                using (var file = File.Create(path))
                    data.SaveTo(file);
            }
            return path;
        }

        // The image scaled by a whole factor, one bit a dot, the leftmost dot in the highest bit,
        // 1 for black, each row padded to whole bytes.
        private static byte[] Raster(int scale)
        {
            // Scale 8 gives 384 x 560 dots and 48 bytes a row. Scale 2 gives 96 x 140 dots and 12
            // bytes a row.
            int width = ImageWidth * scale, height = ImageHeight * scale, bytesPerRow = (width + 7) / 8;
            var raster = new byte[bytesPerRow * height];
            // Each dot takes the colour of image pixel (x/scale, y/scale). For example, dot x 9
            // sets bit 0x40 of byte 1 in its row.
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    if (IsBlack(x / scale, y / scale))
                        raster[y * bytesPerRow + x / 8] |= (byte)(0x80 >> (x % 8));
            return raster;
        }

        // The POS job: centred, the raster in bands of 30 rows (GS v 0, each band ended by a line
        // feed), three line feeds, and the cut when the cutter is on.
        private static byte[] PosJob(byte[] raster, int width, int height, bool cut)
        {
            int bytesPerRow = (width + 7) / 8;
            var job = new List<byte> { 0x1B, 0x61, 0x01 };
            // A height of 560 gives band tops from 0 to 540 in steps of 30, that is 18 full bands
            // and a last band of 20 rows.
            for (int top = 0; top < height; top += 30)
            {
                int rows = Math.Min(30, height - top);
                // The bytes per row go low byte first, so 48 becomes 48, 0. The row count fits in
                // one byte because a band has at most 30 rows.
                job.AddRange(new byte[] { 0x1D, 0x76, 0x30, 0x00, (byte)(bytesPerRow % 256), (byte)(bytesPerRow / 256), (byte)rows, 0x00 });
                job.AddRange(raster.Skip(top * bytesPerRow).Take(rows * bytesPerRow));
                job.Add(0x0A);
            }
            // The three closing line feeds come after the last band's own line feed.
            job.AddRange(new byte[] { 0x0A, 0x0A, 0x0A });
            if (cut)
                job.AddRange(new byte[] { 0x1B, 0x69 });
            return job.ToArray();
        }
    }
}
