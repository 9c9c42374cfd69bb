/*
 * End-to-end tests that drive the app's pages against a back-office server that BackOffice.Start
 * runs for the duration of a test. Each test boots AndroidHost, starts one or more servers, then
 * uses FirstStart to clear leftover popups, reset the session and local database, show a LoginPage
 * and answer its address prompt. UI actions go through AndroidDevice.RunOnMainThread, and results
 * are awaited by polling with WaitFor on page state, popup stack, alert count or sound count.
 * BackOffice.Store is read right after each Start to capture that server's store before another
 * server is started.
 */
using Android.StandIn;
using IxsaZa.Controls;
using IxsaZa.DataAccess;
using IxsaZa.Globals;
using IxsaZa.Models;
using IxsaZa.Resources;
using IxsaZa.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WebApi;
using Xamarin.Forms;
using Xunit;

using static IxsaZa.Tests.AndroidHost;

namespace IxsaZa.Tests
{
    /// <summary>
    /// The jobs that talk to the back-office server (the stand-in on 127.0.0.1:7100),
    /// from the LoginPage the program shows behind the licence step.
    /// </summary>
    public class BackOfficeTests
    {
        // Nothing listens on this loopback address: the server the user mistypes.
        private const string Unanswered = "127.0.0.2";

        [Fact]
        public async Task FirstStartAsksForTheServerRefusesADeadAddressAndDownloadsEverything()
        {
            AndroidHost.Boot();
            // Disposed at the end of the test, so the server stops even when an assertion fails.
            await using var app = BackOffice.Start("http://127.0.0.1:7100");
            var store = BackOffice.Store;
            // The unanswered address is typed first and refused, then the working one is accepted,
            // so exactly one refusal text is collected.
            var page = FirstStart(out var refusals, Unanswered, "127.0.0.1");

            // Only the start of the refusal is checked: the localized message followed by a
            // newline, with whatever follows left open.
            Assert.StartsWith(AppResources.InvalidServerIP + "\n", Assert.Single(refusals));
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            // Only the host was typed, yet the stored value carries the scheme and port, while the
            // label below shows the host alone.
            Assert.Equal("http://127.0.0.1:7100", await DataAccess.DataStore.GetDataAsync("ServerIP"));
            Assert.Equal("IXSAZA_DEMO", await DataAccess.DataStore.GetDataAsync("DbName"));
            Assert.NotNull(await DataAccess.DataStore.GetDataAsync("SyncedAt"));
            Assert.Equal("127.0.0.1", page.FindByName<Label>("lblServerIp").Text);
            Assert.Equal("IXSAZA_DEMO", page.FindByName<Label>("lblDbName").Text);

            // What the server holds is now on the phone.
            Assert.Equal(new[] { "admin", "cashier1", "cashier2" }, (await DataAccess.User.GetAsync()).Select(u => u.userid).OrderBy(i => i));
            // Compared with the row count of the server's own user table, so a partial download
            // fails here.
            Assert.Equal(store.Tables["user"].AsArray().Count, (await DataAccess.User.GetAsync()).Count);
            var cola = (await DataAccess.Item.GetWithChildrenAsync()).Single(i => i.product_barcode == "8850001000011");
            Assert.Equal("Beverages", cola.itemGroup.group_name);
            Assert.Equal("Soft Drinks", cola.itemSubGroup.subgroupname);
            Assert.Equal(600m, (await DataAccess.ItemPrice.GetAsync(cola.itemid, 2)).price);
            Assert.Equal(6, (await DataAccess.Item.GetAsync()).Count);
            Assert.Equal(3, (await Variables.SQLiteConn.Table<Models.PriceType>().ToListAsync()).Count);
            Assert.Equal(2, (await Variables.SQLiteConn.Table<Models.ItemMultiBarcode>().ToListAsync()).Count);
            var customers = await DataAccess.Customer.GetAsync();
            Assert.Equal(new[] { "C0001", "C0002", "C0003" }, customers.Select(c => c.customerid).OrderBy(i => i));
            // Downloaded customers arrive marked as synced, so a later Sync does not send them
            // back up.
            Assert.All(customers, c => Assert.True(c.sync));
            Assert.Equal("p", (await DataAccess.ProgramOption.GetAsync("DISTY")).value);
            Assert.Equal("Demo Mini Mart", (await DataAccess.Business.GetAsync()).business_name);
            Assert.Equal(2, (await DataAccess.SalePerson.GetAsync()).Count);
            Assert.Equal("MSP-RECEIVER-0001", (await DataAccess.SmartPay.GetAsync("MSP")).receiverId);
            Assert.Equal(2, (await DataAccess.UserPermission.GetAsync("cashier1")).Count);
            // A download posts nothing.
            Assert.Empty(store.ReceivedCustomers);
            Assert.Empty(store.ReceivedVouchers);
        }

        [Fact]
        public async Task LoginRefusesAWrongPasswordAndOpensTheMainPageWithItsMenu()
        {
            AndroidHost.Boot();
            await using var app = BackOffice.Start("http://127.0.0.1:7100");
            var page = FirstStart("127.0.0.1");

            // Alerts raised before this point are skipped below, so only the refusal from this
            // login is inspected.
            var alerts = AndroidDevice.Alerts.Count;
            LogIn(page, "cashier1", "2222");
            // A wrong password leaves the LoginPage in place instead of opening the main page.
            Assert.Same(page, Application.Current.MainPage);
            Assert.Equal(AppResources.InValidUserandPass, AndroidDevice.Alerts.Skip(alerts).Single().Message);

            LogIn(page, "cashier1", "1111");
            var main = Assert.IsType<MainPage>(Application.Current.MainPage);
            Assert.Equal("cashier1", Variables.CurrentUser.userid);
            Assert.Equal("cashier1", await DataAccess.DataStore.GetDataAsync("UserId"));
            Assert.Equal("Demo Mini Mart", Variables.Business.business_name);
            var menu = Assert.IsType<MenuPage>(main.Master);
            Assert.Equal("Cashier One", menu.UserName);
            var items = menu.FindByName<ListView>("ListViewMenu").ItemsSource.Cast<HomeMenuItem>().ToList();
            // The menu titles are checked in exact order, so inserting or reordering a menu item
            // breaks this test.
            Assert.Equal(new[] { AppResources.DashboardPage, AppResources.ItemList, AppResources.VoucherEntry, AppResources.SaleVoucher, AppResources.SaleReturnVoucher, AppResources.VoucherList, AppResources.Sync, AppResources.Settings, AppResources.Customer },
                items.Select(i => i.Title));
            // The detail side is a NavigationPage, and the dashboard is its first page after
            // login.
            Assert.IsType<DashboardPage>(((NavigationPage)main.Detail).CurrentPage);
        }

        [Fact]
        public async Task SyncUploadsUnsyncedCustomersAndVouchersToTheServerTheIpToolbarPointsAt()
        {
            AndroidHost.Boot();
            // The server the phone was set up with, holding the same database.
            await using var oldServer = BackOffice.Start("http://127.0.0.2:7100");
            var oldStore = BackOffice.Store;
            await using var app = BackOffice.Start("http://127.0.0.1:7100");
            var store = BackOffice.Store;
            // The phone is set up against the first server and logs in there; the Sync toolbar
            // later moves it to the second.
            LogIn(FirstStart("127.0.0.2"), "admin", "admin123");
            var main = (MainPage)Application.Current.MainPage;

            // A customer and a sale made on the phone, not yet sent.
            await DataAccess.Customer.InsertAsync(new CustomerSync { customerid = "C0100", name = "Ko Aung", address = "No. 7", phone = "0911", sync = false });
            Variables.CounterId = "A";
            var voucherid = await SaleVoucher.GetNewVoucherId();
            Assert.True(await SaleVoucher.InsertAsync(new SaleVoucherSync
            {
                voucherid = voucherid, invdate = DateTime.Today, invtype = "s", customerid = "C0100", userid = "admin", priceid = 2,
                voucherDetail = new[] { new Models.SaleVoucherDetail { voucherid = voucherid, detailno = 1, itemid = 1, priceid = 2, item_name = "Cola 330ml", price = 600, qty = 3, lineamount = 1800 } },
                cashReceive = new[] { new Models.SaleVoucherCashReceive { voucherid = voucherid, detailno = 1, date = DateTime.Today, receive = 1800, paytype = "Cash" } },
            }));
            // The new server holds no business info, so that step fails.
            store.Tables["businessinfo"] = null;

            // Completion is detected by a new sound rather than by IsSyncing alone, which is
            // already false before syncing starts.
            var sounds = AndroidDevice.Sounds.Count;
            var sync = Menu<SyncPage>(main, MenuItemType.Sync);
            // Both counts stay null until the page has loaded them, so both are awaited before
            // being read.
            WaitFor(() => sync.CusCount != null && sync.SvouCount != null);
            Assert.Equal("1", sync.CusCount);
            Assert.Equal("1", sync.SvouCount);

            // Activating the single toolbar item opens the address prompt, answered on the next
            // line with the new host.
            AndroidDevice.RunOnMainThread(() => ((IMenuItemController)sync.ToolbarItems.Single()).Activate());
            AnswerAddressPrompt("127.0.0.1");
            WaitFor(() => !sync.IsSyncing && AndroidDevice.Sounds.Count > sounds);

            // The new address is both used at once and persisted, with scheme and port added.
            Assert.Equal("http://127.0.0.1:7100", Variables.URL);
            Assert.Equal("http://127.0.0.1:7100", await DataAccess.DataStore.GetDataAsync("ServerIP"));
            // Nothing reached the first server, proving the upload followed the address chosen in
            // the prompt.
            Assert.Empty(oldStore.ReceivedCustomers);
            Assert.Empty(oldStore.ReceivedVouchers);
            var customer = Assert.Single(store.ReceivedCustomers);
            Assert.Equal("C0100", (string)customer["customerid"]);
            Assert.Equal("Ko Aung", (string)customer["name"]);
            var voucher = Assert.Single(store.ReceivedVouchers);
            Assert.Equal(voucherid, voucher.PostedId);
            // The posted detail line carries 3 × 600 = 1800, matching what was saved on the phone.
            Assert.Equal(1800m, voucher.Body["voucherDetail"][0]["lineamount"].GetValue<decimal>());

            // The phone now holds the server's customers (with the new one, synced) and no unsent sale.
            Assert.Empty(await DataAccess.Customer.GetUnsync());
            Assert.Contains(await DataAccess.Customer.GetAsync(), c => c.customerid == "C0100" && c.sync);
            // Once uploaded, the sale is removed from local storage, so the pending count drops to
            // zero.
            Assert.Empty(await SaleVoucher.GetAsync());
            Assert.Equal("0", sync.CusCount);
            Assert.Equal("0", sync.SvouCount);
            // The failed business-info step makes the whole run end with the fail sound even
            // though both uploads succeeded.
            Assert.Equal("fail.mp3", AndroidDevice.Sounds.Last());

            // The failed tile shows its error when tapped.
            var alerts = AndroidDevice.Alerts.Count;
            // The business tile is the one whose step failed, so tapping it shows the error
            // recorded for that step.
            var tile = sync.FindByName<SyncFrame>("fBusiness");
            AndroidDevice.RunOnMainThread(() => ((TapGestureRecognizer)tile.GestureRecognizers.Single()).SendTapped(tile));
            Assert.Equal("E001 : We found no business informations.", AndroidDevice.Alerts.Skip(alerts).Single().Message);

            // Once the server has its business info again, the next Sync succeeds throughout.
            store.Tables["businessinfo"] = oldStore.Tables["businessinfo"].DeepClone();
            sounds = AndroidDevice.Sounds.Count;
            // The button, unlike the toolbar item, syncs without asking for an address, so the
            // second server stays in use.
            AndroidDevice.RunOnMainThread(() => sync.FindByName<Button>("btnSync").SendClicked());
            WaitFor(() => !sync.IsSyncing && AndroidDevice.Sounds.Count > sounds);
            Assert.Equal("success.mp3", AndroidDevice.Sounds.Last());
            Assert.Equal("Demo Mini Mart", (await DataAccess.Business.GetAsync()).business_name);
        }

        [Fact]
        public async Task SyncWithTheServerDownKeepsTheStoredDatabaseNameAndUploadsOnceItIsBack()
        {
            AndroidHost.Boot();
            // Not declared with await using, because the test stops and disposes this server
            // itself partway through.
            var app = BackOffice.Start("http://127.0.0.1:7100");
            LogIn(FirstStart("127.0.0.1"), "admin", "admin123");
            var main = (MainPage)Application.Current.MainPage;
            var sync = Menu<SyncPage>(main, MenuItemType.Sync);
            var button = sync.FindByName<Button>("btnSync");
            // The button becomes enabled once the page has finished its first load.
            WaitFor(() => button.IsEnabled);

            // Nothing pending, and the server down: the refusal is shown and the sync ends.
            await app.StopAsync();
            // Stopping and disposing leaves nothing listening, so the next sync cannot reach the
            // server.
            await app.DisposeAsync();
            var alerts = AndroidDevice.Alerts.Count;
            AndroidDevice.RunOnMainThread(() => button.SendClicked());
            // The run is finished only when syncing has ended, the button is enabled again and a
            // new alert has appeared.
            WaitFor(() => !sync.IsSyncing && button.IsEnabled && AndroidDevice.Alerts.Count > alerts);
            // A failed sync does not overwrite the stored database name.
            Assert.Equal("IXSAZA_DEMO", await DataAccess.DataStore.GetDataAsync("DbName"));

            // A sale made meanwhile goes up with the next Sync once the server is back.
            var voucherid = await SaleVoucher.GetNewVoucherId();
            Assert.True(await SaleVoucher.InsertAsync(new SaleVoucherSync
            {
                voucherid = voucherid, invdate = DateTime.Today, invtype = "s", userid = "admin", priceid = 2,
                voucherDetail = new[] { new Models.SaleVoucherDetail { voucherid = voucherid, detailno = 1, itemid = 1, priceid = 2, item_name = "Cola 330ml", price = 600, qty = 1, lineamount = 600 } },
                cashReceive = new Models.SaleVoucherCashReceive[0],
            }));
            // Going to the dashboard and back to Sync makes the kept sync page recount its pending
            // sales, as the wait on its SvouCount shows.
            Menu<DashboardPage>(main, MenuItemType.Dashboard);
            Menu<SyncPage>(main, MenuItemType.Sync);
            WaitFor(() => sync.SvouCount == "1" && button.IsEnabled);
            // A new server at the same address with an empty store, so the single received voucher
            // below can only be this one.
            await using var back = BackOffice.Start("http://127.0.0.1:7100");
            var sounds = AndroidDevice.Sounds.Count;
            AndroidDevice.RunOnMainThread(() => button.SendClicked());
            WaitFor(() => !sync.IsSyncing && AndroidDevice.Sounds.Count > sounds);
            // BackOffice.Store now belongs to the restarted server, not the stopped one.
            Assert.Equal(voucherid, Assert.Single(BackOffice.Store.ReceivedVouchers).PostedId);
        }

        // ---- the user's hands ----

        /// <summary>A fresh phone's first start: the LoginPage, its address prompt answered, the download done.</summary>
        private static LoginPage FirstStart(params string[] addresses) => FirstStart(out _, addresses);

        private static LoginPage FirstStart(out List<string> refusals, params string[] addresses)
        {
            // Popups left open by an earlier test are closed first, so the prompt found later is
            // the one opened by this page.
            while (PopupNavigation.Instance.PopupStack.Count > 0)
                AndroidDevice.RunOnMainThread(() => PopupNavigation.Instance.PopAsync());
            AndroidHost.FreshSession();
            // Blocks on the async reset, so the page below starts against an empty local database.
            DbAccess.ResetAllDataAsync().GetAwaiter().GetResult();
            LoginPage page = null;
            // The page variable is assigned inside the main-thread call and read after it returns.
            AndroidDevice.RunOnMainThread(() => Application.Current.MainPage = page = new LoginPage());
            refusals = AnswerAddressPrompt(addresses);
            // An empty popup stack and a filled database-name label mean the address was accepted
            // and the download has finished.
            WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0 && !string.IsNullOrEmpty(page.FindByName<Label>("lblDbName").Text));
            return page;
        }

        private static void LogIn(LoginPage page, string user, string password)
        {
            var alerts = AndroidDevice.Alerts.Count;
            AndroidDevice.RunOnMainThread(() =>
            {
                page.FindByName<Entry>("entUserId").Text = user;
                page.FindByName<Entry>("entPassword").Text = password;
                page.FindByName<Button>("btnLogin").SendClicked();
            });
            // Waits for either outcome, the main page or a new alert, so the same helper serves
            // both a good and a bad password.
            WaitFor(() => Application.Current.MainPage is MainPage || AndroidDevice.Alerts.Count > alerts);
        }

        /// <summary>
        /// Types each address in turn into the app's address prompt and taps OK; an address the
        /// prompt refuses leaves it open with its error text, which is collected.
        /// </summary>
        private static List<string> AnswerAddressPrompt(params string[] addresses)
        {
            var refusals = new List<string>();
            // The address prompt is recognized as a popup holding an Entry; the last such popup is
            // the one on top.
            WaitFor(() => PopupNavigation.Instance.PopupStack.Any(p => Descendants(p).OfType<Entry>().Any()));
            var prompt = PopupNavigation.Instance.PopupStack.Last(p => Descendants(p).OfType<Entry>().Any());
            // Relies on the prompt's layout: OK is its last button and the error text is its
            // second label.
            var ok = Descendants(prompt).OfType<Button>().Last();
            var error = Descendants(prompt).OfType<Label>().ElementAt(1);
            foreach (var address in addresses)
            {
                AndroidDevice.RunOnMainThread(() =>
                {
                    Descendants(prompt).OfType<Entry>().Single().Text = address;
                    ok.SendClicked();
                });
                // Accepted means the prompt has left the stack; refused means it stays, with OK
                // enabled again and the error label visible.
                WaitFor(() => !PopupNavigation.Instance.PopupStack.Contains(prompt) || (ok.IsEnabled && error.IsVisible));
                if (PopupNavigation.Instance.PopupStack.Contains(prompt))
                    refusals.Add(error.Text);
            }
            return refusals;
        }

        /// <summary>
        /// Depth-first walk over logical children, each element yielded before its own descendants.
        /// </summary>
        private static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var d in Descendants(child))
                    yield return d;
            }
        }
    }
}
