/*
 * Exercises the MainPage menu screens against a back-office server started for each session, after
 * the first-start download and a login. Session.Start boots the host, starts the back office, runs
 * FirstStartAndLogIn and keeps the resulting MainPage. Menu opens a screen by its row and returns
 * the shown page, and SaveVoucher inserts vouchers straight into the phone database. The helpers
 * act as a user would: PickInPopup opens a picker popup and selects a row, Filter fills the
 * voucher filter, and Tap fires a view's gesture recognizer. Stored and AssertStored read the
 * DataStore with waits because handlers save asynchronously, and globals a test changes are reset
 * in finally blocks.
 */
using Android.StandIn;
using IxsaZa.Controls;
using IxsaZa.DataAccess;
using IxsaZa.Globals;
using IxsaZa.Models;
using IxsaZa.Resources;
using IxsaZa.ViewModels;
using IxsaZa.Views;
using Microsoft.AspNetCore.Builder;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WebApi;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

using static IxsaZa.Tests.AndroidHost;

namespace IxsaZa.Tests
{
    /// <summary>
    /// The pages of the MainPage menu: dashboard, items, vouchers, settings, the menu
    /// itself and logout, reached as the program reaches them: the first-start download from
    /// the back-office stand-in on LoginPage, a login, then MainPage and its menu.
    /// </summary>
    public class PagesTests
    {
        [Fact]
        public void DashboardShowsVoucherCountTotalSalesCreditVouchersAndReceivable()
        {
            // The using block makes Dispose close popups, clear the sales page and stop the server
            // after each test.
            using (var session = Session.Start())
            {
                // Two sales (one paid, one on credit) and a return, saved as the sales page saves them.
                session.SaveVoucher("s", lineAmount: 1000, received: 1000);
                // 600 sold with 200 received leaves 400 owed, which makes this the one credit
                // voucher.
                session.SaveVoucher("s", lineAmount: 600, received: 200);
                // A return of 300 with nothing received.
                session.SaveVoucher("r", lineAmount: 300, received: 0);

                // Switching to Items and back makes the dashboard show its figures after the three
                // vouchers exist.
                session.Menu(MenuItemType.Items);
                var dashboard = session.Menu(MenuItemType.Dashboard) as DashboardPage;
                Assert.NotNull(dashboard);
                // Each figure is checked against the matching SaleVoucher query run on the main
                // thread.
                Assert.Equal(Ui(() => SaleVoucher.GetVoucherCount()), (int)dashboard.VoucherCount);
                Assert.Equal(Ui(() => SaleVoucher.GetTotalSales()), dashboard.TotalSalesAmt);
                Assert.Equal(Ui(() => SaleVoucher.GetCreditVoucherCount()), (int)dashboard.CVoucherCount);
                Assert.Equal(Ui(() => SaleVoucher.GetTotalReceivable()), dashboard.RecAmt);
                // Only the two sales count: vouchers 2, total 1000 + 600 = 1600, and one of them
                // has an unpaid balance.
                Assert.Equal((2m, 1600m, 1m), (dashboard.VoucherCount, dashboard.TotalSalesAmt, dashboard.CVoucherCount));
                // 600 - 200 = 400; the fully paid sale and the return add nothing to the
                // receivable.
                Assert.Equal(400m, dashboard.RecAmt);
                // The total is shown with a thousands separator and no decimals.
                Assert.Equal("1,600", dashboard.FindByName<NumericLabel>("lblTotalSalesAmt").Text);
            }
        }

        [Fact]
        public void ItemsPageSearchesFiltersByGroupAndPriceTypeRefreshesAndShowsStockBalance()
        {
            using (var session = Session.Start())
            {
                var page = (ItemsPage)session.Menu(MenuItemType.Items);
                var vm = (ItemsViewModel)page.BindingContext;
                // All stored items, read once; their count is what the unfiltered list must show.
                var stored = Ui(() => DataAccess.Item.GetWithChildrenAsync());
                // The view model loads asynchronously, so the test waits until every item is
                // listed and a price type is selected.
                WaitFor(() => vm.DataItemList.Count == stored.Count && vm.SelectedPriceType != null);
                var list = Tree(page).OfType<ListView>().First();
                // The lambda re-reads ItemsSource on each call, so it sees the list after every
                // filter change.
                Func<List<ItemListVir>> rows = () => ((IEnumerable<ItemListVir>)list.ItemsSource).ToList();
                // The first price type is left out; the list opens on the next one (Retail).
                Assert.Equal("Retail", vm.SelectedPriceType.price_name);
                // Item 1 costs 600 under Retail.
                Assert.Equal(600m, rows().Single(i => i.itemid == 1).price);

                // Price type: Wholesale.
                var priceType = Tree(page).OfType<MyPicker>().Single(p => p.DisplayMember == "price_name");
                // PickInPopup returns only after the popup has left the stack, so the list is
                // already re-priced.
                PickInPopup(priceType, o => ((Models.PriceType)o).price_name == "Wholesale");
                Assert.Equal(550m, rows().Single(i => i.itemid == 1).price);

                // Search by an extra barcode of the chips.
                var search = page.FindByName<ClearEntry>("sbSearch");
                AndroidDevice.RunOnMainThread(() => search.Text = "chips50");
                // The search matches the extra barcode, but the row shows the item's main barcode.
                Assert.Equal(new[] { "8850002000034" }, rows().Select(i => i.product_barcode));
                // Clearing the search shows every stored item again.
                AndroidDevice.RunOnMainThread(() => search.Text = "");
                Assert.Equal(stored.Count, rows().Count);

                // Group: Snacks.
                var group = page.FindByName<PopupMultiPicker>("pmpGroup");
                // The group picker only stages the pick; its Search button commits it.
                PickInPopup(group, o => ((Models.ItemGroup)o).group_name == "Snacks", commit: AppResources.Search);
                Assert.Equal(stored.Count(i => i.groupid == 2), rows().Count);
                Assert.All(rows(), i => Assert.Equal(2, i.groupid));

                // Pull to refresh reads an item added to the phone's database meanwhile.
                Ui(async () =>
                {
                    // Item 99 and its price under price id 2 are written straight to the database,
                    // bypassing the page, so only a reload can list them.
                    await DataAccess.Item.InsertAsync(new[] { new ItemSync { itemid = 99, item_name = "Crackers", product_barcode = "CR99", unit = "Pack", groupid = 2, subgroupid = 3 } });
                    await DataAccess.ItemPrice.InsertAsync(new[] { new Models.ItemPrice { itemid = 99, priceid = 2, price = 250 } });
                    return true;
                });
                // SendRefreshing triggers the list's pull-to-refresh.
                AndroidDevice.RunOnMainThread(() => ((IListViewController)list).SendRefreshing());
                // The reload also reads the groups and price types again and goes back to Retail.
                WaitFor(() => rows().Any(i => i.itemid == 99) && vm.SelectedPriceType.price_name == "Retail");
                // 250 is the price inserted above for price id 2, which the Retail selection now
                // shows.
                Assert.Equal(250m, rows().Single(i => i.itemid == 99).price);

                // Sub-group: the Chips chip under Snacks.
                AndroidDevice.RunOnMainThread(() => Tree(group).OfType<ClearEntry>().First().OnTouchAction(ClearEntry.ActionType.Touch));
                WaitFor(() => TopPopup != null);
                // Taps the last frame whose subtree contains a label reading Chips.
                Tap(Tree(TopPopup).OfType<Frame>().Last(f => Tree(f).OfType<Label>().Any(l => l.Text == "Chips")));
                WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0);
                // The picker joins the group and sub-group with " , ".
                Assert.Equal("Snacks , Chips", group.Text);
                Assert.Equal(new[] { "Potato Chips 50g" }, rows().Select(i => i.item_name));

                // Item detail, with the stock balance from the back-office when the option is on.
                Variables.IsStockBalanceOn = true;
                // The option is a global, so the finally block switches it off again even if an
                // assertion fails.
                try
                {
                    // Item 99 was added only to the phone's database, so the stock check uses
                    // another row.
                    var row = rows().First(i => i.itemid != 99);
                    AndroidDevice.RunOnMainThread(() => list.SelectedItem = row);
                    // Selecting a row must open ItemDetail as the top popup without any wait.
                    var detail = Assert.IsType<ItemDetail>(TopPopup);
                    Assert.Equal(BackOffice.Store.StockBalance(row.itemid), detail.StockBalance);
                    Assert.True(detail.FindByName<FlexLayout>("flStockQty").IsVisible);
                    // The balance is shown with the "#,0" format.
                    Assert.Equal(detail.StockBalance.Value.ToString("#,0"), detail.FindByName<NumericLabel>("nlblStockQty").Text);
                    // The detail's only button closes it.
                    AndroidDevice.RunOnMainThread(() => Tree(detail).OfType<MyButton>().Single().SendClicked());
                    Assert.Empty(PopupNavigation.Instance.PopupStack);
                }
                finally
                {
                    Variables.IsStockBalanceOn = false;
                }
            }
        }

        [Fact]
        public void ItemsPageOpensTheDetailOfEachRowTappedInTurn()
        {
            using (var session = Session.Start())
            {
                var page = (ItemsPage)session.Menu(MenuItemType.Items);
                var vm = (ItemsViewModel)page.BindingContext;
                // At least two items are needed, because two rows are tapped in turn.
                WaitFor(() => vm.DataItemList.Count > 1 && vm.SelectedPriceType != null);
                var list = Tree(page).OfType<ListView>().First();
                var rows = ((IEnumerable<ItemListVir>)list.ItemsSource).ToList();
                foreach (var row in rows.Take(2))
                {
                    // NotifyRowTapped is called with the row's index and no cell, as a tap would
                    // do.
                    AndroidDevice.RunOnMainThread(() => list.NotifyRowTapped(rows.IndexOf(row), null));
                    WaitFor(() => TopPopup is ItemDetail);
                    var detail = (ItemDetail)TopPopup;
                    // The detail must hold the same row object that was tapped.
                    Assert.Same(row, detail.data);
                    AndroidDevice.RunOnMainThread(() => Tree(detail).OfType<MyButton>().Single().SendClicked());
                    // Waiting for the popup to close ensures the next TopPopup is the next row's
                    // detail.
                    WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0);
                }
            }
        }

        [Fact]
        public void VouchersPageFiltersRefreshesShowsAVoucherReadOnlyAndEditsItInSalesPage()
        {
            using (var session = Session.Start())
            {
                // Arguments in order: type, line amount, amount received, customer id, sale person
                // id.
                var mine = session.SaveVoucher("s", 1000, 1000, "C0002", "SP01");
                session.SaveVoucher("s", 700, 0, "C0003", "SP02");
                session.SaveVoucher("r", 300, 0, "C0002", "SP01");
                // Dated yesterday, so it stays out of the default list, which shows only today's
                // vouchers.
                var older = session.SaveVoucher("s", 400, 100, "C0002", "SP02", DateTime.Today.AddDays(-1));

                var page = (VouchersPage)session.Menu(MenuItemType.Vouchers);
                var vm = (VouchersViewModel)page.BindingContext;
                var list = Tree(page).OfType<ListView>().First();
                Func<List<VoucherView>> rows = () => ((IEnumerable<VoucherView>)list.ItemsSource).ToList();
                // Today's vouchers, of every type, customer and sale person; returns count negative.
                WaitFor(() => rows().Count == 3 && vm.DataCustomerList.Count > 0 && vm.DataSalePersonList.Count > 0);
                Assert.Equal(("All", "All", "All"), (vm.CusName, vm.SalePersonName, vm.SelectedType));
                // Returns count negative: 1000 + 700 - 300 = 1400.
                Assert.Equal(1000m + 700m - 300m, vm.TotalAmt);
                // Balances are 0 for the paid sale, 700 for the credit sale and -300 for the
                // return, giving 400.
                Assert.Equal(700m - 300m, vm.TotalBalance);

                // The filter popup: customer C0002, sale vouchers, from yesterday.
                Filter(page, customer: "C0002", type: "Sale Voucher", from: DateTime.Today.AddDays(-1));
                // Both lists are sorted, so the row order on screen does not matter.
                Assert.Equal(new[] { older.voucherid, mine.voucherid }.OrderBy(id => id), rows().Select(v => v.voucherid).OrderBy(id => id));
                // The view model shows the customer's name rather than the id.
                Assert.Equal(("Daw Aye Aye", "Sale Voucher"), (vm.CusName, vm.SelectedType));
                Assert.Equal(DateTime.Today.AddDays(-1), vm.SelectedsDate);

                // Pull to refresh reads a voucher saved meanwhile.
                var added = session.SaveVoucher("s", 50, 0, "C0002", "SP01");
                // The new voucher matches the active filters (customer C0002, sale, from
                // yesterday), so the refresh must list it.
                AndroidDevice.RunOnMainThread(() => ((IListViewController)list).SendRefreshing());
                WaitFor(() => rows().Any(v => v.voucherid == added.voucherid));

                // Then the sale person as well.
                Filter(page, salePerson: "SP02");
                // Filters accumulate: among customer C0002's sales, only the older voucher has
                // SP02.
                Assert.Equal(new[] { older.voucherid }, rows().Select(v => v.voucherid));
                Assert.Equal("Ma Su Su", vm.SalePersonName);

                // A row opens the voucher read-only; Edit opens it in the sales page.
                AndroidDevice.RunOnMainThread(() => list.SelectedItem = rows().Single());
                // Waiting for the Edit button ensures the popup is fully built before it is read.
                WaitFor(() => TopPopup != null && Tree(TopPopup).OfType<MyButton>().Any(b => b.Text == AppResources.Edit));
                var detail = Tree(TopPopup).OfType<VoucherDetail>().Single();
                Assert.Equal(older.voucherid, detail.Data.voucherid);
                // The voucher opened from the list is read-only.
                Assert.False(detail.IsEditable);
                Assert.Equal(400m, detail.Data.voucherDetail.Sum(d => d.lineamount));
                AndroidDevice.RunOnMainThread(() => Tree(TopPopup).OfType<MyButton>().Single(b => b.Text == AppResources.Edit).SendClicked());
                // Edit pushes SalesPage onto the detail NavigationPage and closes the popup.
                WaitFor(() => ((NavigationPage)session.Main.Detail).CurrentPage is SalesPage);
                Assert.Empty(PopupNavigation.Instance.PopupStack);
                var sales = (SalesPage)((NavigationPage)session.Main.Detail).CurrentPage;
                // The sales page loads the same voucher for editing.
                Assert.Equal(older.voucherid, sales.VoucherObj.voucherid);
            }
        }

        // Opens the voucher filter from the toolbar and searches with what is given.
        static void Filter(VouchersPage page, string customer = null, string salePerson = null, string type = null, DateTime? from = null)
        {
            // The page has exactly one toolbar item, and it opens the filter popup.
            AndroidDevice.RunOnMainThread(() => ((IMenuItemController)page.ToolbarItems.Single()).Activate());
            WaitFor(() => TopPopup != null);
            var popup = TopPopup;
            // By order, picker 0 is the customer and picker 1 the sale person.
            var pickers = Tree(popup).OfType<PopupPicker>().ToList();
            if (customer != null)
                PickInPopup(pickers[0], o => ((CustomerSync)o).customerid == customer);
            if (salePerson != null)
                PickInPopup(pickers[1], o => ((Models.SalePerson)o).salepersonid == salePerson);
            // The type picker is the popup's only MyPicker.
            if (type != null)
                PickInPopup(Tree(popup).OfType<MyPicker>().Single(), o => (string)o == type);
            // The first DatePicker is the from date.
            if (from != null)
                AndroidDevice.RunOnMainThread(() => Tree(popup).OfType<DatePicker>().First().Date = from.Value);
            AndroidDevice.RunOnMainThread(() => Tree(popup).OfType<MyButton>().Single(b => b.Text == AppResources.Search).SendClicked());
            // Search closes the filter popup; the wait is on this popup leaving the stack.
            WaitFor(() => !PopupNavigation.Instance.PopupStack.Contains(popup));
        }

        [Fact]
        public void SettingsPrinterPopupSavesBluetoothAndServerPrintersAndPrintTestReachesThePrinter()
        {
            // Name and address, in the form the Paired list holds.
            var printer = ("XP-58 Printer", "66:55:44:33:22:11");
            // The Paired list is cleared here and again in finally, so no other test sees these
            // devices.
            AndroidDevice.Bluetooth.Paired.Clear();
            AndroidDevice.Bluetooth.Paired.Add(("Kitchen", "AA:BB:CC:DD:EE:01"));
            AndroidDevice.Bluetooth.Paired.Add(printer);
            // Cleared so the later assertion sees only the permissions requested in this test.
            Xamarin.Essentials.Permissions.Requested.Clear();
            try
            {
                using (var session = Session.Start())
                {
                    // Android 13: the paired devices are listed only once the user grants the
                    // Bluetooth permission the page asks for.
                    Xamarin.Essentials.Permissions.DeniedByUser.Add("android.permission.BLUETOOTH_CONNECT");
                    // Opening Settings asks for the permission, which the user denies.
                    var page = (SettingsPage)session.Menu(MenuItemType.Settings);
                    var epPrinter = page.FindByName<ClearEntry>("epPrinter");
                    Assert.Contains("android.permission.BLUETOOTH_CONNECT", Xamarin.Essentials.Permissions.Requested);
                    // With the permission denied, the device list stays empty.
                    Assert.Empty(page.DeviceList);
                    // Clearing the denial lets the popup list the paired devices.
                    Xamarin.Essentials.Permissions.DeniedByUser.Clear();

                    // Bluetooth printer: the paired device, 58 mm paper, the Sunmi command, two copies.
                    var popup = OpenPrinterPopup(epPrinter);
                    var devices = Tree(popup).OfType<ListView>().Single();
                    // None comes first, then the paired devices in the order they were added.
                    Assert.Equal(new[] { "None", "Kitchen", "XP-58 Printer" }, ((IEnumerable<BDevice>)devices.ItemsSource).Select(d => d.Name));
                    AndroidDevice.RunOnMainThread(() => devices.SelectedItem = ((IEnumerable<BDevice>)devices.ItemsSource).Single(d => d.Name == printer.Item1));
                    var pickers = Tree(popup).OfType<MyPicker>().ToList();
                    // The two pickers are told apart by the ItemsSource list each is bound to.
                    PickInPopup(pickers.Single(p => p.ItemsSource == page.PaperSizes), o => (string)o == "58 mm");
                    PickInPopup(pickers.Single(p => p.ItemsSource == page.PrinterCommands), o => (string)o == "ESC/POS Sunmi");
                    // The last + button belongs to the Bluetooth copy count; after one press, the
                    // stored count is checked as 2.
                    AndroidDevice.RunOnMainThread(() => Tree(popup).OfType<Button>().Last(b => b.Text == "+").SendClicked());
                    AndroidDevice.RunOnMainThread(() => Tree(popup).OfType<MyButton>().Single(b => b.Text == AppResources.OK).SendClicked());
                    WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0);
                    Assert.Equal(printer.Item1, epPrinter.Text);
                    // The printer is stored as an object, which Stored converts back to a BDevice;
                    // saving is asynchronous, hence the wait.
                    WaitFor(() => Stored<BDevice>("BluetoothPrinter")?.Address == printer.Item2, 10);
                    AssertStored("PrinterOption", "True");
                    // Enum settings are stored as their integer value in text.
                    AssertStored("BluetoothPaperWidth", ((int)Variables.BluetoothPaperSize.mm58).ToString());
                    AssertStored("PrinterCommand", ((int)Variables.PrintCommand.Sunmi).ToString());
                    AssertStored("CopyCount", "2");

                    // Print test: the printer receives the test page.
                    var output = AndroidDevice.Bluetooth.OutputPath(printer.Item2);
                    // The file the device host writes for that address is deleted first, so its
                    // existence proves that this print reached the printer.
                    if (System.IO.File.Exists(output))
                        System.IO.File.Delete(output);
                    var btnPrintTest = page.FindByName<Button>("btnPrintTest");
                    Assert.True(btnPrintTest.IsVisible);
                    AndroidDevice.RunOnMainThread(() => btnPrintTest.SendClicked());
                    WaitFor(() => System.IO.File.Exists(output) && new System.IO.FileInfo(output).Length > 0);

                    // Server printer (its copy count comes first in the popup): A4 paper, two copies.
                    popup = OpenPrinterPopup(epPrinter);
                    // The second checkbox selects the server printer.
                    var chkServer = Tree(popup).OfType<CheckBox>().ElementAt(1);
                    AndroidDevice.RunOnMainThread(() => chkServer.IsChecked = true);
                    // The server paper sizes come from a static list on SettingsPage.
                    PickInPopup(Tree(popup).OfType<MyPicker>().Single(p => p.ItemsSource == SettingsPage.ServerPaperSizes), o => (string)o == "A4 Paper");
                    // The first + button is the server copy count.
                    AndroidDevice.RunOnMainThread(() => Tree(popup).OfType<Button>().First(b => b.Text == "+").SendClicked());
                    AndroidDevice.RunOnMainThread(() => Tree(popup).OfType<MyButton>().Single(b => b.Text == AppResources.OK).SendClicked());
                    WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0);
                    Assert.Equal("Server Printer", epPrinter.Text);
                    // Print test is hidden once the server printer is chosen.
                    Assert.False(btnPrintTest.IsVisible);
                    // PrinterOption False records the server printer.
                    AssertStored("PrinterOption", "False");
                    AssertStored("ServerPaperSize", ((int)Variables.ServerPaperSize.A4Paper).ToString());
                    AssertStored("ServerCopyCount", "2");
                }
            }
            finally
            {
                Xamarin.Essentials.Permissions.DeniedByUser.Clear();
                AndroidDevice.Bluetooth.Paired.Clear();
            }
        }

        /// <summary>
        /// Opens the printer popup and returns it once one of its checkboxes is checked, which
        /// shows it has loaded the current option.
        /// </summary>
        static Rg.Plugins.Popup.Pages.PopupPage OpenPrinterPopup(ClearEntry epPrinter)
        {
            AndroidDevice.RunOnMainThread(() => epPrinter.OnTouchAction(ClearEntry.ActionType.Touch));
            // A checked checkbox shows the popup has loaded the current printer option.
            WaitFor(() => TopPopup != null && Tree(TopPopup).OfType<CheckBox>().Any(c => c.IsChecked));
            return TopPopup;
        }

        [Fact]
        public void SettingsSaveCounterDefaultCustomerAndSalePersonSwitchesAndReconnect()
        {
            using (var session = Session.Start())
            {
                // A phone whose database name went missing shows the reconnect row.
                Ui(async () => { await DataAccess.DataStore.DeleteAsync("DbName"); return true; });
                // DbName was removed before Settings opened, so the page finds it missing when it
                // loads.
                var page = (SettingsPage)session.Menu(MenuItemType.Settings);
                var reconnect = page.FindByName<StackLayout>("slReconnectLocalDb");
                var customer = page.FindByName<PopupPicker>("pDfCustomer");
                var salePerson = page.FindByName<PopupPicker>("pDfSalePerson");
                // Every picker's source is filled asynchronously, so the test waits for all of
                // them.
                WaitFor(() => reconnect.IsVisible && page.FindByName<MyPicker>("pAlpha").ItemsSource != null && customer.ItemsSource != null && salePerson.ItemsSource != null);

                // The counter letter is saved under CounterId.
                PickInPopup(page.FindByName<MyPicker>("pAlpha"), o => (string)o == "C");
                AssertStored("CounterId", "C");
                // New voucher ids start with @ followed by the counter letter.
                Assert.StartsWith("@C", Ui(() => SaleVoucher.GetNewVoucherId()));

                Assert.True(customer.IsVisible);
                PickInPopup(customer, o => ((CustomerSync)o).customerid == "C0002");
                // The picker shows "id, name".
                Assert.Equal("C0002, Daw Aye Aye", customer.Text);
                WaitFor(() => Stored<CustomerSync>("DefaultCustomer")?.customerid == "C0002", 10);

                PickInPopup(salePerson, o => ((Models.SalePerson)o).salepersonid == "SP02");
                Assert.Equal("SP02, Ma Su Su", salePerson.Text);
                WaitFor(() => Stored<Models.SalePerson>("DefaultSalePerson")?.salepersonid == "SP02", 10);

                try
                {
                    // Each tuple pairs a switch's name with the DataStore key its handler writes.
                    foreach (var (name, key) in new[] { ("swCustomerSms", "IsCustomerSmsOn"), ("swScannerMode", "IsScannerModeOn"), ("swStockBalance", "IsStockBalanceOn") })
                    {
                        // Each switch is turned on, and its key must then read True.
                        AndroidDevice.RunOnMainThread(() => page.FindByName<Switch>(name).IsToggled = true);
                        AssertStored(key, "True");
                    }
                    Assert.True(Variables.IsCustomerSmsOn && Variables.IsScannerModeOn && Variables.IsStockBalanceOn);
                }
                finally
                {
                    // Turns the three global switches off again for later tests.
                    Variables.IsCustomerSmsOn = Variables.IsScannerModeOn = Variables.IsStockBalanceOn = false;
                }

                // Reconnect asks the back-office for its database name and hides the row.
                AndroidDevice.RunOnMainThread(() => Tree(reconnect).OfType<Button>().Single().SendClicked());
                // Reconnect asks the back office for its database name and hides the row.
                WaitFor(() => !reconnect.IsVisible);
                // The stored name must equal the back office's database name.
                AssertStored("DbName", BackOffice.Store.DatabaseName);

                // The default customer deleted on the Customers page: Settings still opens.
                var customers = (CustomersPage)session.Menu(MenuItemType.Customers);
                // The Customers view model loads its list asynchronously, hence the wait below.
                var cvm = (CustomersViewModel)customers.BindingContext;
                WaitFor(() => cvm.DataList.Any(c => c.customerid == "C0002"));
                // Selecting the row opens CustomerDetail as the top popup.
                AndroidDevice.RunOnMainThread(() => Tree(customers).OfType<ListView>().Single().SelectedItem = cvm.DataList.Single(c => c.customerid == "C0002"));
                // Delete removes C0002 from the phone's database.
                AndroidDevice.RunOnMainThread(() => ((CustomerDetail)TopPopup).FindByName<MyButton>("btnDelete").SendClicked());
                // Waits until the customer is gone from the database.
                WaitFor(() => Ui(() => DataAccess.Customer.GetAsync("C0002")) == null);
                var again = (SettingsPage)session.Menu(MenuItemType.Settings);
                var againCustomer = again.FindByName<PopupPicker>("pDfCustomer");
                // The reopened Settings lists only remaining customers.
                WaitFor(() => againCustomer.ItemsSource is List<CustomerSync> list && list.Count > 0 && list.All(c => c.customerid != "C0002"));
                // The stored default no longer matches any customer, so no default is selected.
                Assert.Null(again.SelectedCustomer);
            }
        }

        [Fact]
        public void SettingsOpenSystemOptionsAndLicenceAndSaveLanguageAndFont()
        {
            // Language and font are saved here and restored in finally.
            var language = Variables.Language;
            var font = Variables.SystemFont;
            using (var session = Session.Start())
            {
                var page = (SettingsPage)session.Menu(MenuItemType.Settings);
                var nav = (NavigationPage)session.Main.Detail;

                // The system options page, read-only, from the back-office's program options.
                Tap(page.FindByName<StackLayout>("slSysOption"));
                // The tap pushes the system options page onto the detail NavigationPage.
                WaitFor(() => nav.CurrentPage != page);
                var options = nav.CurrentPage;
                Assert.Equal(AppResources.SystemOptions, options.Title);
                // One label reads Percent(%), from the back office's program options.
                Assert.Contains("Percent(%)", Tree(options).OfType<Label>().Select(l => l.Text));
                AndroidDevice.RunOnMainThread(() => nav.PopAsync());
                // The wait also needs Variables.IsTappedPage cleared before the next row is
                // tapped.
                WaitFor(() => nav.CurrentPage == page && !Variables.IsTappedPage);

                // The licence row.
                Tap(page.FindByName<StackLayout>("slLicense"));
                // The licence row pushes LicenseInfoPage.
                WaitFor(() => nav.CurrentPage is LicenseInfoPage);
                AndroidDevice.RunOnMainThread(() => nav.PopAsync());
                WaitFor(() => nav.CurrentPage == page && !Variables.IsTappedPage);

                // Language and font: saved, then the app closes.
                try
                {
                    // The language row opens a popup with a language picker and a font picker.
                    Tap(page.FindByName<StackLayout>("slSysLanguage"));
                    WaitFor(() => TopPopup != null);
                    var popup = TopPopup;
                    var pickers = Tree(popup).OfType<MyPicker>().ToList();
                    PickInPopup(pickers[0], o => (string)o == "Myanmar Unicode");
                    PickInPopup(pickers[1], o => (string)o == "Pyidaungsu");
                    var alerts = AndroidDevice.Alerts.Count;
                    // The queued true answers the confirmation alert.
                    AndroidDevice.AlertAnswers.Enqueue(true);
                    AndroidDevice.RunOnMainThread(() => Tree(popup).OfType<MyButton>().Single(b => b.Text == AppResources.OK).SendClicked());
                    WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0);
                    // The first alert raised after the click is the language-change notice.
                    Assert.Equal(AppResources.LanguageChange, AndroidDevice.Alerts[alerts].Message);
                    // Enum settings are stored as their integer value.
                    AssertStored("SystemLanguage", ((int)Variables.Lang.MyanmarUnicode).ToString());
                    AssertStored("SystemFont", ((int)Variables.Font.Pyidaungsu).ToString());
                }
                finally
                {
                    Variables.Language = language;
                    Variables.SystemFont = font;
                }
            }
        }

        [Fact]
        public void MyanmarChosenInSettingsShowsMyanmarTextFromTheNextStartAndEnglishAgainAfterEnglish()
        {
            var font = Variables.SystemFont;
            using (var session = Session.Start())
            {
                try
                {
                    var dashboard = ChooseLanguageAndOpenAgain(session, "Myanmar Unicode");
                    // After the restart, the dashboard's first label is in Myanmar.
                    Assert.Equal("ဘောက်ချာ အရေအတွက်", Tree(dashboard).OfType<Label>().First().Text);
                    // The menu titles are translated as well.
                    Assert.Equal("ဆက်တင်များ", MenuPage.menuItems.Single(i => i.Id == MenuItemType.Settings).Title);

                    dashboard = ChooseLanguageAndOpenAgain(session, "English");
                    Assert.Equal("Number of Vouchers", Tree(dashboard).OfType<Label>().First().Text);
                    Assert.Equal("Settings", MenuPage.menuItems.Single(i => i.Id == MenuItemType.Settings).Title);
                }
                finally
                {
                    Variables.Language = Variables.Lang.English;
                    Variables.SystemFont = font;
                    // Resets the resource culture from the restored language.
                    AppResources.Culture = IxsaZa.Helpers.TranslateExtension.GetCurrentCultureInfo();
                }
            }
        }

        // Settings > language > OK, then the user opens the app again (it stops at the licence
        // step); the signed-in cashier's main page, as the app shows it behind that step.
        static DashboardPage ChooseLanguageAndOpenAgain(Session session, string language)
        {
            // Settings is opened through the menu on the current main page.
            var page = (SettingsPage)session.Menu(MenuItemType.Settings);
            Tap(page.FindByName<StackLayout>("slSysLanguage"));
            WaitFor(() => TopPopup != null);
            var popup = TopPopup;
            PickInPopup(Tree(popup).OfType<MyPicker>().First(), o => (string)o == language);
            // The queued true answers the confirmation alert.
            AndroidDevice.AlertAnswers.Enqueue(true);
            AndroidDevice.RunOnMainThread(() => Tree(popup).OfType<MyButton>().Single(b => b.Text == AppResources.OK).SendClicked());
            WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0);

            // Booting again with the app's MainActivity assembly acts as the app being opened
            // anew.
            AndroidDevice.Boot(typeof(IxsaZa.Droid.MainActivity).Assembly);
            // Storing the new page in session.Main makes later Menu calls use it.
            AndroidDevice.RunOnMainThread(() => Application.Current.MainPage = session.Main = new MainPage());
            // The new main page opens on the dashboard.
            WaitFor(() => ((NavigationPage)session.Main.Detail).CurrentPage is DashboardPage);
            return (DashboardPage)((NavigationPage)session.Main.Detail).CurrentPage;
        }

        [Fact]
        public void MenuOpensEveryScreenAndLogoutReturnsToLoginPage()
        {
            using (var session = Session.Start())
            {
                // The menu shows the logged-in user's name.
                Assert.Equal("Administrator", session.MenuPage.UserName);
                // Each menu id maps to the page type it must show; Sales and SalesReturn both open
                // SalesPage.
                var expected = new Dictionary<MenuItemType, Type>
                {
                    { MenuItemType.Items, typeof(ItemsPage) },
                    { MenuItemType.Sales, typeof(SalesPage) },
                    { MenuItemType.SalesReturn, typeof(SalesPage) },
                    { MenuItemType.Vouchers, typeof(VouchersPage) },
                    { MenuItemType.Sync, typeof(SyncPage) },
                    { MenuItemType.Settings, typeof(SettingsPage) },
                    { MenuItemType.Customers, typeof(CustomersPage) },
                    { MenuItemType.Dashboard, typeof(DashboardPage) },
                };
                foreach (var entry in expected)
                {
                    Assert.IsType(entry.Value, session.Menu(entry.Key));
                    // The chosen row turns #e5e5e5 and every other row #ffffff.
                    Assert.Equal(Color.FromHex("#e5e5e5"), MenuPage.menuItems.Single(i => i.Id == entry.Key).SelectedColor);
                    Assert.All(MenuPage.menuItems.Where(i => i.Id != entry.Key), i => Assert.Equal(Color.FromHex("#ffffff"), i.SelectedColor));
                }
                // The header row opens nothing.
                var shown = session.Main.Detail;
                // VoucherEntry is the header row; selecting it leaves the detail page unchanged.
                session.Menu(MenuItemType.VoucherEntry);
                Assert.Same(shown, session.Main.Detail);

                // The menu's only ImageButton is logout.
                var logout = Tree(session.MenuPage).OfType<ImageButton>().Single();
                AndroidDevice.RunOnMainThread(() => ((IButtonController)logout).SendClicked());
                WaitFor(() => Application.Current.MainPage is LoginPage);
                // Logout clears the current user and the stored UserId.
                Assert.Null(Variables.CurrentUser);
                Assert.Null(Ui(() => DataAccess.DataStore.GetDataAsync("UserId")));
            }
        }

        static T Stored<T>(string key) where T : class
        {
            // Returns null when nothing is stored under the key.
            var data = Ui(() => DataAccess.DataStore.GetDataAsync(key));
            return data == null ? null : Functions.ConvertObj<T>(data);
        }

        // What the app stored under a key, once its handler has saved it.
        static void AssertStored(string key, string expected)
        {
            // Waits up to 10 for the stored value to match.
            try
            {
                WaitFor(() => Ui(() => DataAccess.DataStore.GetDataAsync(key)) == expected, 10);
            }
            catch (TimeoutException)
            {
                // On timeout, the equality assert fails with a message showing the value actually
                // stored.
                Assert.Equal(expected, Ui(() => DataAccess.DataStore.GetDataAsync(key)));
            }
        }

        static void Tap(View view)
        {
            // The view must have exactly one gesture recognizer.
            AndroidDevice.RunOnMainThread(() => ((TapGestureRecognizer)view.GestureRecognizers.Single()).SendTapped(view));
        }

        // ---------------------------------------------------------------------------------

        // Opens a picker's popup list as a tap on it does, picks a row, and (for pickers that
        // stage the pick) presses the popup's commit button.
        static void PickInPopup(View picker, Func<object, bool> which, string commit = null)
        {
            // A picker is either a ClearEntry itself or contains one.
            var entry = picker as ClearEntry ?? Tree(picker).OfType<ClearEntry>().First();
            AndroidDevice.RunOnMainThread(() => entry.OnTouchAction(ClearEntry.ActionType.Touch));
            WaitFor(() => TopPopup != null);
            var popup = TopPopup;
            var list = Tree(popup).OfType<ListView>().First();
            // The first item that matches is picked; if none matches, First throws.
            var item = ((System.Collections.IEnumerable)list.ItemsSource).Cast<object>().First(which);
            AndroidDevice.RunOnMainThread(() => list.SelectedItem = item);
            // Only pickers that stage the pick need their commit button pressed.
            if (commit != null)
                AndroidDevice.RunOnMainThread(() => Tree(popup).OfType<MyButton>().First(b => b.Text == commit).SendClicked());
            // Returns once this popup has left the stack.
            WaitFor(() => !PopupNavigation.Instance.PopupStack.Contains(popup));
        }






        sealed class Session : IDisposable
        {
            /// <summary>
            /// The back-office server for this session, stopped in Dispose.
            /// </summary>
            public WebApplication Server;
            /// <summary>
            /// The current main page; the language test replaces it after a restart.
            /// </summary>
            public MainPage Main;
            int voucherNo;

            public static Session Start(string user = "admin", string password = "admin123")
            {
                AndroidHost.Boot();
                // The back office is started before FirstStartAndLogIn, which downloads from it.
                var session = new Session { Server = StartBackOffice() };
                session.Main = FirstStartAndLogIn(user, password);
                return session;
            }

            /// <summary>
            /// The menu is the MainPage's Master.
            /// </summary>
            public MenuPage MenuPage => (MenuPage)Main.Master;

            // Taps the menu row of a screen and returns the page it shows.
            public Page Menu(MenuItemType id) => AndroidHost.Menu<Page>(Main, id);

            public SaleVoucherSync SaveVoucher(string type, decimal lineAmount, decimal received, string customerId = null, string salePersonId = null, DateTime? date = null)
            {
                // The id comes from the app's own generator, so it follows the counter's sequence.
                var id = Ui(() => SaleVoucher.GetNewVoucherId());
                // One line for item 1 at quantity 1, priced at lineAmount under price id 2, with a
                // percent discount type.
                var voucher = new SaleVoucherSync
                {
                    voucherid = id,
                    invdate = date ?? DateTime.Today,
                    invtime = DateTime.Now.ToString("h:mm tt"),
                    invtype = type,
                    customerid = customerId,
                    salepersonid = salePersonId,
                    userid = Variables.CurrentUser.userid,
                    priceid = 2,
                    discounttype = "p",
                    voucherDetail = new[] { new Models.SaleVoucherDetail { voucherid = id, detailno = 1, itemid = 1, priceid = 2, item_name = "Cola 330ml", qty = 1, price = lineAmount, lineamount = lineAmount } },
                    cashReceive = received == 0 ? new Models.SaleVoucherCashReceive[0] : new[] { new Models.SaleVoucherCashReceive { voucherid = id, detailno = 1, date = DateTime.Today, receive = received } },
                };
                // The insert must report success.
                Assert.True(Ui(() => SaleVoucher.InsertAsync(voucher)));
                return voucher;
            }

            static void ClosePopups()
            {
                // Pending work runs first, so no popup can appear after the loop ends.
                AndroidDevice.RunUntilIdle();
                // Popups are popped one at a time until the stack is empty.
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                    AndroidDevice.RunOnMainThread(() => PopupNavigation.Instance.PopAsync());
            }

            public void Dispose()
            {
                // Popups are closed before the server stops.
                ClosePopups();
                Variables.IsTappedPage = false;
                // Clears the sales page instance, so the next session starts with a new one.
                AndroidDevice.RunOnMainThread(() => SalesPage.ClearInstance());
                // The server is stopped, then disposed, synchronously.
                Server.StopAsync().GetAwaiter().GetResult();
                Server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
        }
    }
}
