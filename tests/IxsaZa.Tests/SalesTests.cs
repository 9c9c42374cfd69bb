/*
 * Drives sale and sale-return vouchers through the app's screens as a user would, and checks what
 * the app stores and sends. Each test opens a SalesSession, which boots the shared Android host,
 * starts the back-office server and logs in, then opens the sales page from the menu.
 * SalesPageHandle reaches the page's private controls by reflection. User actions run on the main
 * thread through Do, which then waits for the work they started, and Db polls the stored voucher
 * because the app saves in the background. Static Variables, open popups and MessagingCenter
 * listeners outlive a test, so Dispose must run to reset them and stop the server.
 */
using Android.StandIn;
using DLToolkit.Forms.Controls;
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
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using WebApi;
using Xamarin.Forms;
using Xunit;

using static IxsaZa.Tests.AndroidHost;

namespace IxsaZa.Tests
{
    /// <summary>
    /// Sale and sale-return vouchers on SalesPage (menu 3 / 4), their VoucherDetail,
    /// PaymentDetail, the customer picker and CustomerDetail, reached as the program reaches
    /// them: the first-start download from the back-office stand-in, a login, MainPage's menu.
    /// </summary>
    public class SalesTests
    {
        [Fact]
        public void ItemTilesAddLinesSearchGroupAndPriceTypeFilterAndTheBadgeCountsTheQuantity()
        {
            using (var s = SalesSession.Start())
            {
                var page = s.Open(3);
                var vm = page.ViewModel;
                // Six items listed and the Retail price type chosen before any tap, so the prices
                // below are Retail ones.
                WaitFor(() => vm.DataItemList.Count == 6 && vm.SelectedPriceType?.price_name == "Retail");
                // One layout: the colour bar, the voucher detail column, the divider and the items.
                var grid = page.Field<Grid>("gLayout");
                Assert.IsType<BoxView>(grid.Children[0]);
                // The first child is a BoxView; the other three must follow in exactly this order.
                Assert.Equal(new View[] { page.Field<StackLayout>("fVdetail"), page.Field<BoxView>("bvline"), page.Field<StackLayout>("slItems") }, grid.Children.Skip(1));

                // Cola twice (one line, qty 2), Lemon Soda once (its Retail price has a 50% discount).
                page.TapItem(1);
                // A second tap on the same item raises that line's quantity rather than adding a
                // line.
                page.TapItem(1);
                page.TapItem(2);
                var id = page.Page.VoucherObj.voucherid;
                // The save is waited for until two lines with 3 units in all are stored: 2 of item
                // 1 and 1 of item 2.
                var saved = Db(id, v => v.voucherDetail.Length == 2 && v.voucherDetail.Sum(d => d.qty) == 3);
                // Menu row 3 stores invtype "s"; the return page (row 4) stores "r".
                Assert.Equal("s", saved.invtype);
                // Lines are taken in detailno order; item 1 comes to 2 × 600 = 1200, item 2 to 350
                // after its 50 % discount.
                Assert.Collection(saved.voucherDetail.OrderBy(d => d.detailno),
                    d => { Assert.Equal(1, d.itemid); Assert.Equal(2, d.qty); Assert.Equal(600, d.price); Assert.Equal(1200, d.lineamount); },
                    d => { Assert.Equal(2, d.itemid); Assert.Equal(1, d.qty); Assert.Equal(50, d.discount); Assert.Equal(350, d.lineamount); });
                // The badge counts units, not lines: 2 + 1 = 3 across two lines.
                Assert.Equal("3", page.Badge());

                // Search by name, then the group picker (Snacks), then the Wholesale price type.
                Do(() => page.Field<ClearEntry>("sbSearch").Text = "lemon");
                // The search text filters the listed tiles by name, leaving only item 2.
                Assert.Equal(new[] { 2 }, vm.DataItemList.Select(i => i.itemid));
                // Clearing the search brings the full list back before the group filter is tried.
                Do(() => page.Field<ClearEntry>("sbSearch").Text = "");
                // The group picker only stages its pick; it takes effect on the popup's Search
                // button.
                PickInPopup(page.Field<PopupMultiPicker>("pmpGroup"), o => ((Models.ItemGroup)o).group_name == "Snacks", commit: AppResources.Search);
                // Only the three items of that group remain, in any order.
                Assert.Equal(new[] { 4, 5, 6 }, vm.DataItemList.Select(i => i.itemid).OrderBy(i => i));
                // The price-type picker acts on selection, so no commit button is pressed.
                PickInPopup(page.Field<MyPicker>("pPriceType"), o => ((Models.PriceType)o).price_name == "Wholesale");
                // Item 6 is now listed at its wholesale price.
                Assert.Equal(700, vm.DataItemList.Single(i => i.itemid == 6).price);
                page.TapItem(6);

                saved = Db(id, v => v.voucherDetail.Length == 3);
                // The voucher takes the new price type, id 3, and the line added after the switch
                // carries it too.
                Assert.Equal(3, saved.priceid);
                var chips = saved.voucherDetail.Single(d => d.itemid == 6);
                Assert.Equal((3, 700m, 700m), (chips.priceid, chips.price, chips.lineamount));
                // The earlier lines keep their Retail amounts: 1200 + 350 + 700 = 2250.
                Assert.Equal(1200 + 350 + 700, saved.voucherDetail.Sum(d => d.lineamount));
                // One more unit on top of the three gives 4.
                Assert.Equal("4", page.Badge());
            }
        }

        [Fact]
        public void TheCameraScannerFillsTheSearchAndScannerModeAddsTheScannedItem()
        {
            // The camera scanner: the stand-in camera sees a printed Code 128 barcode of Cream Crackers.
            using (var s = SalesSession.Start())
            {
                var page = s.Open(3);
                // The host's camera sees this image the next time a scanner opens.
                ZXing.Net.Mobile.Forms.ZXingScannerView.CameraImagePath = BarcodeImage("8850002000027", ZXing.BarcodeFormat.CODE_128);
                var scanner = page.Field<Image>("imgScanner");
                // Tapping the scanner icon opens the camera page; the scanned text lands in the
                // search box.
                Do(() => ((TapGestureRecognizer)scanner.GestureRecognizers[0]).SendTapped(scanner));
                // The scanner page is closed again, leaving the sales page current in the detail
                // navigation.
                WaitFor(() => page.ViewModel.SearchText == "8850002000027" && ((NavigationPage)s.Main.Detail).CurrentPage == page.Page);
                // The scanned code matches exactly one item.
                Assert.Equal(new[] { 5 }, page.ViewModel.DataItemList.Select(i => i.itemid));
            }

            // Scanner mode (set in Settings): the search box takes a scanned code; Enter adds a
            // single match, anything else plays the fail sound.
            using (var s = SalesSession.Start(beforeLogin: () => Ui(async () =>
            {
                // The setting is stored before login so the app has it when the sales page opens.
                await DataAccess.DataStore.SaveAsync(new Models.DataStore { dataId = "IsScannerModeOn", data = "True" });
                return true;
            })))
            {
                var page = s.Open(3);
                // In scanner mode the camera icon is hidden; codes come through the search box.
                Assert.False(page.Field<Image>("imgScanner").IsVisible);
                var search = page.Field<ClearEntry>("sbSearch");
                // Completing the entry with a code that matches one item adds that item.
                Do(() => { search.Text = "8850001000999"; search.SendCompleted(); });
                // Sounds are counted first so only the unknown code's sound is checked.
                var sounds = AndroidDevice.Sounds.Count;
                Do(() => { search.Text = "0000000"; search.SendCompleted(); });
                // Exactly one new sound, the failure one.
                Assert.Equal("fail.mp3", AndroidDevice.Sounds.Skip(sounds).Single());

                // Only the first code added a line: one unit of item 1.
                var line = Assert.Single(Db(page.Page.VoucherObj.voucherid, v => v.voucherDetail.Length > 0).voucherDetail);
                Assert.Equal((1, 1m), (line.itemid, line.qty));
            }
        }

        [Fact]
        public void LinesAreEditedWithProductCodesAndExpiryDatesAndDeleted()
        {
            using (var s = SalesSession.Start())
            {
                var page = s.Open(3);
                // Five taps make four lines: item 1 twice, then items 3, 5 and 6, listed in that
                // order.
                page.TapItem(1);
                page.TapItem(1);
                page.TapItem(3);
                page.TapItem(5);
                page.TapItem(6);
                var id = page.Page.VoucherObj.voucherid;
                // The four lines are waited for before the detail is opened.
                Db(id, v => v.voucherDetail.Length == 4);

                // The voucher detail (a popup on a phone).
                page.Toolbar("Voucher Detail");
                // The detail control is found inside the popup now on top.
                var detail = Tree(TopPopup).OfType<VoucherDetail>().Single();

                // Cola: price typed (the admin may edit it), qty +1, discount +5 %, tax +5 %, and a
                // product code read by the camera.
                var editor = TapLine(detail, 0);
                // The line editor's numeric entries in tree order; the steps below use entry 0 as
                // price, 2 as discount and 4 as amount.
                var numbers = Tree(editor).OfType<NumericEntry>().ToList();
                // The price entry shows only for a user allowed to change prices; the cashier test
                // finds it hidden.
                Assert.True(numbers[0].IsVisible);
                Do(() => numbers[0].Text = "650");
                // The "+" buttons in tree order step quantity, discount and tax.
                var plus = Tree(editor).OfType<Button>().Where(b => b.Text == "+").ToList();
                // Quantity goes from 2 to 3.
                Do(() => plus[0].SendClicked());
                Do(() => plus[1].SendClicked());
                // Discount and tax each rise by 5, as the stored line later shows.
                Do(() => plus[2].SendClicked());
                // The editor's running amount, read before anything is applied.
                Assert.Equal(1945.65m, detail.Amount);
                // Tapping into the amount and out again changes nothing.
                Do(() => { Focused(numbers.Last(), true); Focused(numbers.Last(), false); });
                Assert.Equal(1945.65m, detail.Amount);
                Do(() => Tree(editor).OfType<MyButton>().Single(b => b.Text == "Product Code").SendClicked());
                // The product-code popup is now on top.
                var codes = TopPopup;
                Do(() => Tree(codes).OfType<MyButton>().Single(b => b.Text == AppResources.AddProductCode).SendClicked());
                ZXing.Net.Mobile.Forms.ZXingScannerView.CameraImagePath = BarcodeImage("SN-0001", ZXing.BarcodeFormat.CODE_128);
                // The new code row is the first templated cell of the popup's list.
                var codeRow = ((ViewCell)Tree(codes).OfType<ListView>().Single().TemplatedItems[0]).View;
                var scan = Tree(codeRow).OfType<Image>().Single();
                // Tapping the row's scan icon reads the camera image into that row.
                Do(() => ((TapGestureRecognizer)scan.GestureRecognizers[0]).SendTapped(scan));
                // The scan comes back to the same popup instead of closing it.
                Assert.Equal(codes, TopPopup);
                Assert.Equal("SN-0001", Tree(codeRow).OfType<MyEntry>().Single().Text);
                Do(() => Tree(codes).OfType<MyButton>().Single(b => b.Text == AppResources.Close).SendClicked());
                // Apply stores the editor's values on the line and closes the editor.
                Apply(editor);

                // Drinking water keeps expiry dates: one date for its one unit.
                editor = TapLine(detail, 1);
                // A 3 % discount and "-": the discount stops at 0.
                Do(() => Tree(editor).OfType<NumericEntry>().ElementAt(2).Text = "3");
                // Entry 2 (discount) has 3 typed; the second "-" lowers the discount, and the
                // stored 0 below shows it goes no lower.
                Do(() => Tree(editor).OfType<Button>().Where(b => b.Text == "-").ElementAt(1).SendClicked());
                // Expire opens the line's expiry popup.
                Do(() => Tree(editor).OfType<MyButton>().Single(b => b.Text == "Expire").SendClicked());
                var expires = TopPopup;
                Do(() => Tree(expires).OfType<MyButton>().Single(b => b.Text == AppResources.AddExpire).SendClicked());
                // The added expiry row is the first cell of that list.
                var expireRow = ((ViewCell)Tree(expires).OfType<ListView>().Single().TemplatedItems[0]).View;
                // The picked date is stored together with the row's quantity.
                Do(() => Tree(expireRow).OfType<DatePicker>().Single().Date = new DateTime(2027, 3, 31));
                Do(() => Tree(expires).OfType<MyButton>().Single(b => b.Text == AppResources.Close).SendClicked());
                Apply(editor);

                // Cream crackers: qty down to 0 removes the line; the chips go by the line's delete button.
                editor = TapLine(detail, 2);
                // Price 0, then an amount typed: no quantity comes of it.
                Do(() => Tree(editor).OfType<NumericEntry>().ElementAt(0).Text = "0");
                // With the price set to 0, the amount 500 is typed into entry 4.
                Do(() => Tree(editor).OfType<NumericEntry>().ElementAt(4).Text = "500");
                // The first "-" is the quantity's: 1 becomes 0, and Apply then drops the line.
                Do(() => Tree(editor).OfType<Button>().First(b => b.Text == "-").SendClicked());
                Apply(editor);
                // With the crackers gone, the third row is the chips line, as the check below
                // confirms.
                var chipsRow = (BaseActionViewCell)Tree(detail).OfType<ListView>().First().TemplatedItems[2];
                // Recognizer 1 is the swipe; a left swipe shows the row's delete button.
                Do(() => ((SwipeGestureRecognizer)chipsRow.View.GestureRecognizers[1]).SendSwiped(chipsRow.View, SwipeDirection.Left));
                Assert.Equal(6, ((Models.SaleVoucherDetail)chipsRow.BindingContext).itemid);
                // The row's only button after the swipe deletes the line.
                Do(() => Tree(chipsRow.View).OfType<MyButton>().Single().SendClicked());

                // Two lines remain, items 1 and 3.
                var saved = Db(id, v => v.voucherDetail.Length == 2);
                var cola = saved.voucherDetail.Single(d => d.itemid == 1);
                Assert.Equal((650m, 3m, 5m, 5m, 1945.65m), (cola.price, cola.qty, cola.discount, cola.tax, cola.lineamount));
                // The scanned product code is stored with the line.
                Assert.Equal("SN-0001", Assert.Single(cola.productCodes).product_code);
                var water = saved.voucherDetail.Single(d => d.itemid == 3);
                Assert.Equal(0m, water.discount);
                var expire = Assert.Single(water.expires);
                // One expiry for the line's one unit, compared by date without time.
                Assert.Equal((new DateTime(2027, 3, 31), 1m), (expire.expire.Value.Date, expire.qty));
                // The popup's total is the sum of the remaining lines.
                Assert.Equal(1945.65m + water.lineamount, detail.TotalAmt);
                // 3 units of item 1 plus 1 of item 3.
                Assert.Equal("4", page.Badge());
            }
        }

        [Fact]
        public void TheNoteSalePersonAndCustomerPickedAreSavedOnTheVoucher()
        {
            using (var s = SalesSession.Start())
            {
                var page = s.Open(3);
                // One line is enough to get the voucher stored, so its fields can be read back.
                page.TapItem(1);
                var id = page.Page.VoucherObj.voucherid;
                page.Toolbar("Voucher Detail");
                var detail = Tree(TopPopup).OfType<VoucherDetail>().Single();

                // The note is the only Entry limited to 50 characters.
                var note = Tree(detail).OfType<Entry>().Single(e => e.MaxLength == 50);
                // Focus moves in and out around the typing as a user's edit does; Db then waits
                // until the note is stored.
                Do(() => { Focused(note, true); note.Text = "Deliver after 5 pm"; Focused(note, false); });
                Assert.Equal("Deliver after 5 pm", Db(id, v => v.note != null).note);

                // The sale person picker is the popup picker whose DisplayMember is salepersonid.
                var salePerson = Tree(detail).OfType<PopupPicker>().Single(p => p.DisplayMember == "salepersonid");
                PickInPopup(salePerson, o => ((Models.SalePerson)o).salepersonid == "SP02");
                // The stored voucher reads back with its sale person joined in.
                Assert.Equal("SP02", Db(id, v => v.salepersonid != null).salePerson.salepersonid);

                var customers = Tree(detail).OfType<CustomerPicker>().Single();
                // A touch on the customer entry opens the customer list popup.
                Do(() => customers.clearEntry.OnTouchAction(ClearEntry.ActionType.Touch));
                TapRow(TopPopup, o => ((CustomerSync)o).customerid == "C0002");
                // The entry shows id and name joined by a comma and a space.
                Assert.Equal("C0002, Daw Aye Aye", customers.clearEntry.Text);
                Assert.Equal("Daw Aye Aye", Db(id, v => v.customerid != null).customer.name);

                // The sale person's clear button.
                Do(() => Tree(salePerson).OfType<ClearEntry>().First().OnTouchAction(ClearEntry.ActionType.Clear));
                // Clearing the sale person leaves customer and note stored.
                var saved = Db(id, v => v.salepersonid == null);
                Assert.Equal(("C0002", "Deliver after 5 pm"), (saved.customerid, saved.note));
            }
        }

        [Fact]
        public void CustomersAreAddedEditedAndDeletedThroughTheCustomerPickerAndReachTheBackOffice()
        {
            // Printing through the server (set in Settings): customers then go to the back-office.
            using (var s = SalesSession.Start(beforeLogin: ServerPrinting))
            {
                var page = s.Open(3);
                page.TapItem(1);
                var id = page.Page.VoucherObj.voucherid;
                page.Toolbar("Voucher Detail");
                var detail = Tree(TopPopup).OfType<VoucherDetail>().Single();
                var customers = Tree(detail).OfType<CustomerPicker>().Single();

                // Add: a new customer, who also becomes the voucher's customer.
                Do(() => customers.clearEntry.OnTouchAction(ClearEntry.ActionType.Touch));
                var list = TopPopup;
                // Add on the list popup opens an empty CustomerDetail.
                Do(() => Tree(list).OfType<MyButton>().Single(b => b.Text == AppResources.Add).SendClicked());
                FillCustomer((CustomerDetail)TopPopup, "C0100", "Ko Aung", "09444555666");
                // Saving a new customer closes the list popup as well.
                Assert.DoesNotContain(list, PopupNavigation.Instance.PopupStack);
                var added = Ui(() => DataAccess.Customer.GetAsync("C0100"));
                // The new customer is stored locally with its sync flag set.
                Assert.Equal(("Ko Aung", "09444555666", true), (added.name, added.phone, added.sync));
                // The new customer also becomes the voucher's customer.
                Assert.Equal("C0100", Db(id, v => v.customerid != null).customerid);
                // With server printing chosen, the saved customer is posted to the back-office at
                // once.
                Assert.Equal("Ko Aung", (string)BackOffice.Store.ReceivedCustomers.Last()["name"]);

                // Edit the new customer's name from its row.
                Do(() => customers.clearEntry.OnTouchAction(ClearEntry.ActionType.Touch));
                // DarkOrange is the row's edit button.
                RowButton(TopPopup, o => ((CustomerSync)o).customerid == "C0100", Color.DarkOrange);
                var edit = (CustomerDetail)TopPopup;
                Do(() => edit.FindByName<MyEntry>("CusName").Text = "Ko Aung Aung");
                // The save button is found by its style, not its text.
                Do(() => Tree(edit).OfType<MyButton>().Single(b => b.Style == (Style)Application.Current.Resources["SaveButton"]).SendClicked());
                WaitFor(() => Ui(() => DataAccess.Customer.GetAsync("C0100")).name == "Ko Aung Aung");
                // The entry follows the new name of the customer it shows.
                Assert.Equal("C0100, Ko Aung Aung", customers.clearEntry.Text);
                Assert.Equal("Ko Aung Aung", (string)BackOffice.Store.ReceivedCustomers.Last()["name"]);

                // Delete another customer from its row (confirmed), and the new one with CustomerDetail's Delete.
                RowButton(TopPopup, o => ((CustomerSync)o).customerid == "C0003", Color.Red);
                // Red is the row's delete button; the wait ends once the customer is gone from the
                // database.
                WaitFor(() => Ui(() => DataAccess.Customer.GetAsync("C0003")) == null);
                // The deleted customer also leaves the picker's list.
                Assert.DoesNotContain(customers.DataList, c => c.customerid == "C0003");
                RowButton(TopPopup, o => ((CustomerSync)o).customerid == "C0100", Color.DarkOrange);
                // CustomerDetail's own Delete removes the customer it was opened for.
                Do(() => ((CustomerDetail)TopPopup).FindByName<MyButton>("btnDelete").SendClicked());
                WaitFor(() => Ui(() => DataAccess.Customer.GetAsync("C0100")) == null);
                // Only the two other customers remain.
                Assert.Equal(new[] { "C0001", "C0002" }, customers.DataList.Select(c => c.customerid).OrderBy(c => c));
                // The back-office got two posts, both for C0100: the add and the edit; neither
                // delete posted a customer.
                Assert.Equal(new[] { "C0100", "C0100" }, BackOffice.Store.ReceivedCustomers.Select(c => (string)c["customerid"]));

                // The shown customer opened and cancelled, then another one edited: the entry keeps the shown one.
                TapRow(TopPopup, o => ((CustomerSync)o).customerid == "C0001");
                // Tapping a row picks that customer and closes the list, leaving only the voucher
                // detail popup.
                WaitFor(() => customers.clearEntry.Text == "C0001, Walk-in Customer" && PopupNavigation.Instance.PopupStack.Count == 1);
                Do(() => customers.clearEntry.OnTouchAction(ClearEntry.ActionType.Touch));
                RowButton(TopPopup, o => ((CustomerSync)o).customerid == "C0001", Color.DarkOrange);
                // Cancel closes CustomerDetail without saving.
                Do(() => Tree(TopPopup).OfType<MyButton>().Single(b => b.Style == (Style)Application.Current.Resources["CancelButton"]).SendClicked());
                RowButton(TopPopup, o => ((CustomerSync)o).customerid == "C0002", Color.DarkOrange);
                edit = (CustomerDetail)TopPopup;
                Do(() => edit.FindByName<MyEntry>("CusName").Text = "Ma Hla");
                Do(() => Tree(edit).OfType<MyButton>().Single(b => b.Style == (Style)Application.Current.Resources["SaveButton"]).SendClicked());
                WaitFor(() => Ui(() => DataAccess.Customer.GetAsync("C0002")).name == "Ma Hla");
                // Editing a customer other than the one shown leaves the entry as it was.
                Assert.Equal("C0001, Walk-in Customer", customers.clearEntry.Text);
            }
        }

        [Fact]
        public void LockUnlockAndDeleteFollowTheUsersPermissions()
        {
            // The administrator may lock, unlock and delete.
            using (var s = SalesSession.Start())
            {
                var page = s.Open(3);
                // An empty voucher offers neither lock nor delete.
                Assert.False(page.Shows("lock") || page.Shows("delete"));
                page.TapItem(1);
                var id = page.Page.VoucherObj.voucherid;
                Db(id, v => v.voucherDetail.Length == 1);
                // With a line stored, the administrator is offered lock and delete; unlock appears
                // only on a locked voucher.
                Assert.True(page.Shows("lock") && page.Shows("delete") && !page.Shows("unlock"));

                page.Toolbar("lock");
                // The lock is stored on the voucher.
                Assert.True(Db(id, v => v.svlock).svlock);
                // The page title starts with the lock sign.
                Assert.StartsWith("🔒", page.ViewModel.Title);
                // A locked voucher offers unlock but not delete.
                Assert.True(page.Shows("unlock") && !page.Shows("delete"));
                page.TapItem(2);
                // The tap on a locked voucher added no line; Db reads once, after Do has settled.
                Assert.Single(Db(id).voucherDetail);

                page.Toolbar("unlock");
                Assert.False(Db(id, v => !v.svlock).svlock);
                page.Toolbar("delete");
                // Delete asks first; the question's text is checked.
                Assert.Equal(AppResources.DeleteData + "?", AndroidDevice.Alerts.Last().Message);
                // The wait ends once the voucher is gone from the database.
                WaitFor(() => Db(id) == null);
                // The page moves on to a new, empty voucher.
                Assert.NotEqual(id, page.Page.VoucherObj.voucherid);
                Assert.Empty(page.Page.VoucherObj.voucherDetail);
            }

            // A cashier without those rights sees none of them, and may not change a line's price.
            using (var s = SalesSession.Start("cashier2", "2222"))
            {
                var page = s.Open(3);
                page.TapItem(1);
                Db(page.Page.VoucherObj.voucherid, v => v.voucherDetail.Length == 1);
                // Even with a line stored, none of the three commands is offered to this user.
                Assert.False(page.Shows("lock") || page.Shows("unlock") || page.Shows("delete"));
                page.Toolbar("Voucher Detail");
                var editor = TapLine(Tree(TopPopup).OfType<VoucherDetail>().Single(), 0);
                // The first numeric entry is the price; it is hidden for this user.
                Assert.False(Tree(editor).OfType<NumericEntry>().First().IsVisible);
            }

            // A cashier who may delete but not unlock is offered Delete on an unlocked voucher, not Lock.
            using (var s = SalesSession.Start("cashier1", "1111"))
            {
                var page = s.Open(3);
                page.TapItem(1);
                Db(page.Page.VoucherObj.voucherid, v => v.voucherDetail.Length == 1);
                // For this user, delete is offered on an unlocked voucher while lock is not.
                Assert.True(page.Shows("delete") && !page.Shows("lock") && !page.Shows("unlock"));
            }
        }

        [Fact]
        public void PreviousNextSwipesAndNewVoucher()
        {
            using (var s = SalesSession.Start())
            {
                var page = s.Open(3);
                page.TapItem(1);
                var first = page.Page.VoucherObj.voucherid;
                Db(first, v => v.voucherDetail.Length == 1);
                // newvoucher starts an empty voucher under a new id.
                page.Toolbar("newvoucher");
                var second = page.Page.VoucherObj.voucherid;
                Assert.NotEqual(first, second);
                Assert.Empty(page.Page.VoucherObj.voucherDetail);
                page.TapItem(2);
                Db(second, v => v.voucherDetail.Length == 1);

                // On a phone Prev and Next are the voucher detail popup's buttons.
                page.Toolbar("Voucher Detail");
                var detail = Tree(TopPopup).OfType<VoucherDetail>().Single();
                // Prev loads the first voucher into both the page and the open detail popup.
                Do(() => Tree(TopPopup).OfType<MyButton>().Single(b => b.Text == AppResources.Prev).SendClicked());
                Assert.Equal(first, page.Page.VoucherObj.voucherid);
                Assert.Equal(first, detail.Data.voucherid);
                Assert.Equal(1, Assert.Single(detail.Data.voucherDetail).itemid);
                Do(() => Tree(TopPopup).OfType<MyButton>().Single(b => b.Text == AppResources.Next).SendClicked());
                Assert.Equal(second, detail.Data.voucherid);
                // Next from the last stored voucher opens a new empty one.
                Do(() => Tree(TopPopup).OfType<MyButton>().Single(b => b.Text == AppResources.Next).SendClicked());
                Assert.NotEqual(second, detail.Data.voucherid);
                Assert.Empty(detail.Data.voucherDetail);
                // Only two vouchers are stored: the empty one is not saved.
                Assert.Equal(2, Ui(() => SaleVoucher.GetAsync()).Count);

                // Swipes on the items (SwipeEvent): right goes to the previous voucher, left to the next.
                Do(() => PopupNavigation.Instance.PopAllAsync());
                // The items area is the only StackLayout with two recognizers, one per swipe
                // direction.
                var itemArea = Tree(page.Page).OfType<StackLayout>().Single(l => l.GestureRecognizers.Count == 2);
                // Sends the swipe through the recognizer set up for that direction.
                void Swipe(SwipeDirection direction) =>
                    Do(() => itemArea.GestureRecognizers.OfType<SwipeGestureRecognizer>().Single(g => g.Direction == direction).SendSwiped(itemArea, direction));
                Swipe(SwipeDirection.Right);
                // From the unsaved empty voucher, a right swipe goes back to the second.
                Assert.Equal(second, page.Page.VoucherObj.voucherid);
                Swipe(SwipeDirection.Left);
                // A left swipe from the last stored voucher again opens a new empty one.
                Assert.NotEqual(second, page.Page.VoucherObj.voucherid);
                Assert.Empty(page.Page.VoucherObj.voucherDetail);
            }
        }

        [Fact]
        public void PaymentTakesDiscountsReceivesGivesChangeAndSavesTheCashReceipt()
        {
            using (var s = SalesSession.Start())
            {
                var page = s.Open(3);
                page.TapItem(1);
                page.TapItem(1);
                page.TapItem(5);
                var id = page.Page.VoucherObj.voucherid;
                Db(id, v => v.voucherDetail.Length == 2);

                var payment = OpenPayment(page);
                // 2 × 600 for item 1 plus item 5 make 2500, and nothing yet reduces the
                // receivable.
                Assert.Equal((2500m, 2500m), (payment.Payment.totalamt, payment.Payment.receivable));
                // On a sale the label reads Receivable; on a return it reads Refundable.
                Assert.Equal(AppResources.Receivable, payment.FindByName<Label>("lblRecRef").Text);
                // In tree order, entry 2 is the discount amount and entry 3 the discount percent.
                var numbers = Tree(payment).OfType<NumericEntry>().ToList();
                Do(() => numbers[2].Text = "100");
                // A discount of 100 gives 2500 − 100 = 2400.
                Assert.Equal(2400m, payment.Payment.receivable);
                Do(() => numbers[3].Text = "10");
                // The percent replaces the amount: 10 % of 2500 is 250, giving 2250 rather than
                // 2500 − 100 − 250.
                Assert.Equal(2250m, payment.Payment.receivable);
                var tick = Tree(payment).OfType<Image>().Single();
                Do(() => ((TapGestureRecognizer)tick.GestureRecognizers[0]).SendTapped(tick));
                // The tick copies the receivable into Receive.
                Assert.Equal(2250m, payment.Payment.receive);
                // No change is shown while the amount received equals the receivable.
                Assert.False(payment.FindByName<Label>("lblChange").IsVisible);
                Do(() => payment.FindByName<NumericEntry>("eReceive").Text = "3000");
                // Receiving 3000 against 2250 leaves −750, which is shown as change.
                Assert.Equal(-750m, payment.Payment.balance);
                Assert.True(payment.FindByName<Label>("lblChange").IsVisible);
                Do(() => payment.FindByName<MyButton>("btnSave").SendClicked());

                var saved = Db(id, v => v.cashReceive.Length == 1);
                // The voucher keeps the discount in both forms: 250 and 10 %.
                Assert.Equal((250m, 10m), (saved.discount_amount, saved.discount_percent));
                var receipt = saved.cashReceive.Single();
                // The receipt records cash taken and change given; the voucher's discount is not
                // repeated on it.
                Assert.Equal((3000m, 750m, 0m), (receipt.receive, receipt.change_given, receipt.discount));
                // Save closes the popups and starts a new voucher.
                Assert.Empty(PopupNavigation.Instance.PopupStack);
                Assert.NotEqual(id, page.Page.VoucherObj.voucherid);
            }

            // A sale return: the refund.
            using (var s = SalesSession.Start())
            {
                // Menu row 4 opens the sales page for returns.
                var page = s.Open(4);
                page.TapItem(6);
                var id = page.Page.VoucherObj.voucherid;
                // A return is stored with invtype "r".
                Assert.Equal("r", Db(id, v => v.voucherDetail.Length == 1).invtype);
                var payment = OpenPayment(page);
                Assert.Equal(AppResources.Refundable, payment.FindByName<Label>("lblRecRef").Text);
                var tick = Tree(payment).OfType<Image>().Single();
                Do(() => ((TapGestureRecognizer)tick.GestureRecognizers[0]).SendTapped(tick));
                Do(() => payment.FindByName<MyButton>("btnSave").SendClicked());
                // The refund stored is the return line's 800.
                Assert.Equal(800m, Db(id, v => v.cashReceive.Length == 1).cashReceive.Single().receive);
            }
        }

        [Fact]
        public void SaveAndPrintSavesPrintsOrShowsThePrintFailureAndTextsTheCustomer()
        {
            using (var s = SalesSession.Start(beforeLogin: () => Ui(async () =>
            {
                // Customer texts are switched on and a printer chosen before login, through the
                // stored settings.
                await DataAccess.DataStore.SaveAsync(new Models.DataStore { dataId = "IsCustomerSmsOn", data = "True" });
                await DataAccess.DataStore.SaveAsync(new Models.DataStore { dataId = "BluetoothPrinter", data = Newtonsoft.Json.JsonConvert.SerializeObject(new BDevice { Name = "BT-Printer", Address = "00:11:22:33:44:55" }) });
                return true;
            })))
            {
                var page = s.Open(3);
                page.TapItem(1);
                var id = page.Page.VoucherObj.voucherid;
                page.Toolbar("Voucher Detail");
                var customers = Tree(TopPopup).OfType<CustomerPicker>().Single();
                Do(() => customers.clearEntry.OnTouchAction(ClearEntry.ActionType.Touch));
                // The customer picked supplies the phone the text goes to.
                TapRow(TopPopup, o => ((CustomerSync)o).customerid == "C0002");
                Db(id, v => v.customerid == "C0002");
                // Popups are closed so OpenPayment starts from the page.
                Do(() => PopupNavigation.Instance.PopAllAsync());

                // Toasts and sent texts are counted so only this save's are checked.
                var toasts = AndroidDevice.Toasts.Count;
                var sent = Plugin.Messaging.SmsTask.Sent.Count;
                var payment = OpenPayment(page);
                var tick = Tree(payment).OfType<Image>().Single();
                Do(() => ((TapGestureRecognizer)tick.GestureRecognizers[0]).SendTapped(tick));
                // Save and print saves the payment, prints and texts in one step.
                Do(() => payment.FindByName<MyButton>("btnSavePrint").SendClicked());

                // The voucher is stored with its receipt and one print counted.
                var saved = Db(id, v => v.cashReceive.Length == 1 && v.printed_count == 1);
                Assert.Equal(600m, saved.cashReceive.Single().receive);
                WaitFor(() => Plugin.Messaging.SmsTask.Sent.Count > sent);
                // The slip goes to the Bluetooth printer, or the failure to print is shown.
                WaitFor(() => System.IO.File.Exists(AndroidDevice.Bluetooth.OutputPath("00:11:22:33:44:55")) || AndroidDevice.Toasts.Skip(toasts).Any(t => t.Text.StartsWith(AppResources.NotPrintVoucher)));
                // Either print outcome was accepted above; exactly one text was sent.
                var sms = Plugin.Messaging.SmsTask.Sent.Skip(sent).Single();
                Assert.Equal("09123456789", sms.recipient);
                // The text holds the business name, voucher number, today's date in the invariant
                // short form and the total, one per line.
                Assert.Equal("Demo Mini Mart\nVoucher No. : " + id + "\nDate : " + DateTime.Today.ToString("d", System.Globalization.CultureInfo.InvariantCulture) + "\nTotal : 600", sms.message);
            }
        }

        [Fact]
        public void SaveAndPrintOnTheServerPrinterKeepsTheCashReceiptUnderTheServersVoucherId()
        {
            using (var s = SalesSession.Start(beforeLogin: ServerPrinting))
            {
                var page = s.Open(3);
                page.TapItem(1);
                var payment = OpenPayment(page);
                var tick = Tree(payment).OfType<Image>().Single();
                Do(() => ((TapGestureRecognizer)tick.GestureRecognizers[0]).SendTapped(tick));
                Do(() => payment.FindByName<MyButton>("btnSavePrint").SendClicked());

                // Printing on the server posts the voucher to the back-office.
                WaitFor(() => BackOffice.Store.ReceivedVouchers.Count == 1);
                // The receipt is found under the voucher id the back-office holds.
                var saved = Db(BackOffice.Store.ReceivedVouchers.Single().VoucherId, v => v.cashReceive.Length == 1);
                Assert.Equal(600m, saved.cashReceive.Single().receive);
                var dashboard = s.Menu<DashboardPage>(MenuItemType.Dashboard);
                // The dashboard counts this one voucher.
                Assert.Equal((1m, 0m), (dashboard.VoucherCount, dashboard.RecAmt));
            }
        }

        [Fact]
        public void ThePrintPreviewsPrintSendsTheVoucherToTheBluetoothPrinter()
        {
            const string address = "00:11:22:33:44:70";
            // The host is booted here because the pairing must exist before the session starts.
            AndroidHost.Boot();
            // The pairing goes into the host shared by all tests; the finally block removes it
            // whatever happens.
            AndroidDevice.Bluetooth.Paired.Add(("Preview Printer", address));
            var output = AndroidDevice.Bluetooth.OutputPath(address);
            // A stale output file would end the wait at once.
            if (System.IO.File.Exists(output))
                System.IO.File.Delete(output);
            try
            {
                using (var s = SalesSession.Start(beforeLogin: () => Ui(async () =>
                {
                    await DataAccess.DataStore.SaveAsync(new Models.DataStore { dataId = "BluetoothPrinter", data = Newtonsoft.Json.JsonConvert.SerializeObject(new BDevice { Name = "Preview Printer", Address = address }) });
                    return true;
                })))
                {
                    var page = s.Open(3);
                    page.TapItem(1);
                    var id = page.Page.VoucherObj.voucherid;
                    Db(id, v => v.voucherDetail.Length == 1);
                    page.Toolbar("preview");
                    WaitFor(() => TopPopup is PopupPrintPreview);
                    Do(() => Tree(TopPopup).OfType<Button>().Single(b => b.Text == "Print").SendClicked());
                    // The wait ends when some bytes reach the printer's file.
                    WaitFor(() => System.IO.File.Exists(output) && new System.IO.FileInfo(output).Length > 0);
                    // The print is counted on the stored voucher.
                    Assert.Equal(1, Db(id, v => v.printed_count == 1).printed_count);
                    // Printing closes the preview.
                    Assert.Empty(PopupNavigation.Instance.PopupStack);
                }
            }
            finally
            {
                AndroidDevice.Bluetooth.Paired.Remove(("Preview Printer", address));
            }
        }

        [Fact]
        public void SmartPayThatIsNotApprovedShowsTheAnswerAndRecordsNoPayment()
        {
            using (var s = SalesSession.Start())
            {
                var page = s.Open(3);
                page.TapItem(1);
                var id = page.Page.VoucherObj.voucherid;
                Db(id, v => v.voucherDetail.Length == 1);
                var payment = OpenPayment(page);
                var tick = Tree(payment).OfType<Image>().Single();
                // The tick fills Receive with the 600 due.
                Do(() => ((TapGestureRecognizer)tick.GestureRecognizers[0]).SendTapped(tick));

                // The customer's QR code in front of the camera.
                ZXing.Net.Mobile.Forms.ZXingScannerView.CameraImagePath = BarcodeImage("MSP-PAY-0042", ZXing.BarcodeFormat.QR_CODE);
                var toasts = AndroidDevice.Toasts.Count;
                // Requests are counted so only this one is checked.
                var charges = SmartPay.MSP.Payments.Count;
                // The pay-by-QR button reads the camera image and sends the payment request.
                Do(() => Tree(payment).OfType<MyButton>().Single(b => b.Text == AppResources.SmartPay).SendClicked());

                var charge = SmartPay.MSP.Payments.Skip(charges).Single();
                // The request carries the receiver id, the scanned text and the 600 due; the
                // response code received is kept with it.
                Assert.Equal(("MSP-RECEIVER-0001", "MSP-PAY-0042", 600m, "001"), (charge.receiverId, charge.qrText, charge.amount, charge.responseCode));
                // A response that is not an approval is shown in this toast.
                Assert.Equal("Payment not approved.", AndroidDevice.Toasts.Skip(toasts).Single().Text);
                // The payment popup stays open.
                Assert.Equal(payment, TopPopup);
                Assert.Empty(payment.Voucher.cashReceive);
                // Settle lets any background save finish before the stored voucher is checked.
                Settle();
                Assert.Empty(Db(id).cashReceive);
            }
        }

        [Fact]
        public void CustomersPageFromTheMenuAddsAndEditsCustomersThatSyncReachesTheBackOffice()
        {
            using (var s = SalesSession.Start())
            {
                var page = s.Menu<CustomersPage>(MenuItemType.Customers);
                var vm = (CustomersViewModel)page.BindingContext;
                // Three customers come with the downloaded database.
                WaitFor(() => vm.DataList.Count == 3);

                // The page's only toolbar item opens an empty CustomerDetail.
                Do(() => ((IMenuItemController)page.ToolbarItems.Single()).Activate());
                FillCustomer((CustomerDetail)TopPopup, "C0200", "Ma Hla", "09777888999");
                WaitFor(() => vm.DataList.Any(c => c.customerid == "C0200"));
                Assert.Equal("Ma Hla", Ui(() => DataAccess.Customer.GetAsync("C0200")).name);
                EditPhone(page, "C0002", "09111222333");
                Assert.Equal("09111222333", vm.DataList.Single(c => c.customerid == "C0002").phone);
                // Three downloaded plus one added are stored; the edit added none.
                Assert.Equal(4, Ui(() => DataAccess.Customer.GetAsync()).Count);

                var sync = s.Menu<SyncPage>(MenuItemType.Sync);
                var button = sync.FindByName<Button>("btnSync");
                // The sync button is waited for until the page enables it.
                WaitFor(() => button.IsEnabled);
                var sounds = AndroidDevice.Sounds.Count;
                Do(() => button.SendClicked());
                // Sync is over when the page no longer syncs and a new sound has played.
                WaitFor(() => !sync.IsSyncing && AndroidDevice.Sounds.Count > sounds);
                Assert.Equal("success.mp3", AndroidDevice.Sounds.Last());
                // The back-office now holds the added customer and the changed phone.
                Assert.Equal("Ma Hla", (string)BackOffice.Store.Customers.Single(c => (string)c["customerid"] == "C0200")["name"]);
                Assert.Equal("09111222333", (string)BackOffice.Store.Customers.Single(c => (string)c["customerid"] == "C0002")["phone"]);

                // Chosen again, the row shows a new page, whose edits are saved as well.
                var again = s.Menu<CustomersPage>(MenuItemType.Customers);
                // Choosing the menu row again builds a new page instance.
                Assert.NotSame(page, again);
                WaitFor(() => ((CustomersViewModel)again.BindingContext).DataList.Count == 4);
                EditPhone(again, "C0001", "09444555666");
            }

            // Opens a customer's row, changes the phone and saves; the phone stores the change.
            static void EditPhone(CustomersPage page, string customerid, string phone)
            {
                var list = Tree(page).OfType<ListView>().Single();
                // Selecting a row opens CustomerDetail for that customer.
                Do(() => list.SelectedItem = ((CustomersViewModel)page.BindingContext).DataList.Single(c => c.customerid == customerid));
                var edit = (CustomerDetail)TopPopup;
                Do(() => edit.FindByName<MyEntry>("CusPhone").Text = phone);
                Do(() => Tree(edit).OfType<MyButton>().Single(b => b.Style == (Style)Application.Current.Resources["SaveButton"]).SendClicked());
                // The wait ends once the stored customer has the new phone.
                WaitFor(() => Ui(() => DataAccess.Customer.GetAsync(customerid)).phone == phone);
            }
        }

        // ---------------------------------------------------------------------------------

        sealed class SalesPageHandle
        {
            public SalesPage Page;
            /// <summary>
            /// Read on each use, so it follows the page's current BindingContext.
            /// </summary>
            public SalesViewModel ViewModel => (SalesViewModel)Page.BindingContext;
            /// <summary>
            /// Reads a private field of SalesPage by name; an unknown name makes the call throw.
            /// </summary>
            public T Field<T>(string name) => (T)typeof(SalesPage).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Page);

            // Taps an item tile.
            public void TapItem(int itemid)
            {
                // First throws when the item is not listed, for example after a search filtered it
                // out.
                var item = ViewModel.DataItemList.First(i => i.itemid == itemid);
                Do(() => Field<FlowListView>("flvItem").SendFlowItemTapped(item));
            }

            // The badge on the "Voucher Detail" item of the app bar.
            public string Badge()
            {
                // Settle first so the badge reflects every tap already made.
                Settle();
                var toolbar = (AndroidX.AppCompat.Widget.Toolbar)AndroidDevice.Activity.FindViewById(IxsaZa.Droid.Resource.Id.toolbar);
                // The position among toolbar items sorted by Priority is used as the index into
                // the app bar's menu.
                var index = Page.ToolbarItems.OrderBy(t => t.Priority).ToList().FindIndex(t => t.Text == "Voucher Detail");
                // Null when that icon is not a badge drawable.
                return (toolbar.Menu.GetItem(index).Icon as IxsaZa.Droid.BadgeDrawable)?.Text;
            }

            // Presses a toolbar item (primary or in the overflow menu) by its command or text.
            public void Toolbar(string commandOrText)
            {
                // The first item whose command parameter or text matches is used.
                var item = Page.ToolbarItems.First(t => (t.CommandParameter as string) == commandOrText || t.Text == commandOrText);
                // Activate runs the item as a tap does, overflow-menu items included.
                Do(() => ((IMenuItemController)item).Activate());
            }

            /// <summary>
            /// A command counts as offered only while the page has an item with that parameter.
            /// </summary>
            public bool Shows(string command) => Page.ToolbarItems.Any(t => (t.CommandParameter as string) == command);
        }

        sealed class SalesSession : IDisposable
        {
            public WebApplication Server;
            public MainPage Main;
            /// <summary>
            /// View models of pages opened in this session, whose voucher listeners Dispose
            /// removes.
            /// </summary>
            readonly List<SalesViewModel> opened = new List<SalesViewModel>();

            public static SalesSession Start(string user = "admin", string password = "admin123", Action beforeLogin = null)
            {
                AndroidHost.Boot();
                // Boot comes first, then the back-office server the login downloads from.
                var session = new SalesSession { Server = StartBackOffice() };
                // beforeLogin goes to the login step; the tests use it to store settings.
                session.Main = FirstStartAndLogIn(user, password, beforeLogin);
                return session;
            }

            // Taps a menu row and returns the page it shows, once what it set going is done.
            public T Menu<T>(MenuItemType id) where T : Page
            {
                var page = AndroidHost.Menu<T>(Main, id);
                // Settle lets the page's start-up work finish before it is returned.
                Settle();
                return page;
            }

            // Taps the menu row (3 sale voucher, 4 sale return) and returns the sales page shown,
            // once its six item tiles are listed.
            public SalesPageHandle Open(int id)
            {
                var page = new SalesPageHandle { Page = Menu<SalesPage>((MenuItemType)id) };
                // Six tiles mean the item list has loaded.
                WaitFor(() => page.ViewModel.DataItemList.Count == 6);
                // Kept so Dispose can unsubscribe it.
                opened.Add(page.ViewModel);
                return page;
            }

            public void Dispose()
            {
                // What the test set going ends here; the sales pages' voucher listeners end with them.
                Settle();
                // Each opened view model stops listening for "SaleVoucher" messages, so they
                // cannot reach it in later tests.
                foreach (var vm in opened)
                    MessagingCenter.Unsubscribe<object, MessageInfo>(vm, "SaleVoucher");
                // Popups are popped one at a time on the main thread until none remain.
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                    AndroidDevice.RunOnMainThread(() => PopupNavigation.Instance.PopAsync());
                // Static settings go back to the values later tests start from.
                Variables.IsTappedPage = false;
                Variables.IsScannerModeOn = Variables.IsCustomerSmsOn = false;
                Variables.BluetoothPrinter = null;
                // No camera image until a test sets one.
                ZXing.Net.Mobile.Forms.ZXingScannerView.CameraImagePath = null;
                SalesPage.ClearInstance();
                // The server is stopped, then disposed, blocking until each finishes.
                Server.StopAsync().GetAwaiter().GetResult();
                Server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
        }

        // The user moves the focus into or out of a field (as the platform reports it).
        static void Focused(VisualElement view, bool focused)
        {
            // IsFocused is read-only to callers; its property key, found by reflection, lets the
            // value be set as a renderer sets it, so focus handlers run.
            var key = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            ((IElementController)view).SetValueFromRenderer(key, focused);
        }

        // Settings' printer choice "Server" (no Bluetooth printer).
        static void ServerPrinting() => Ui(async () =>
        {
            await DataAccess.DataStore.SaveAsync(new Models.DataStore { dataId = "PrinterOption", data = "False" });
            return true;
        });

        // The payment popup, opened by the voucher detail popup's Payment button.
        static PaymentDetail OpenPayment(SalesPageHandle page)
        {
            // The voucher detail popup must be open for its Payment button to be found.
            page.Toolbar("Voucher Detail");
            Do(() => Tree(TopPopup).OfType<MyButton>().Single(b => b.Text == AppResources.Payment).SendClicked());
            // IsType fails the test unless the payment popup is on top, and returns it typed.
            return Assert.IsType<PaymentDetail>(TopPopup);
        }

        // Fills CustomerDetail and saves.
        static void FillCustomer(CustomerDetail page, string id, string name, string phone)
        {
            // The id is typed and settled in its own step, before name and phone.
            Do(() => page.FindByName<MyEntry>("CusId").Text = id);
            Do(() =>
            {
                page.FindByName<MyEntry>("CusName").Text = name;
                page.FindByName<MyEntry>("CusPhone").Text = phone;
            });
            Do(() => Tree(page).OfType<MyButton>().Single(b => b.Style == (Style)Application.Current.Resources["SaveButton"]).SendClicked());
            // Saving closes CustomerDetail; the wait ends when it leaves the stack.
            WaitFor(() => !PopupNavigation.Instance.PopupStack.Contains(page));
            Settle();
        }

        // Taps a row of a popup list of action rows (customer picker).
        static void TapRow(Rg.Plugins.Popup.Pages.PopupPage popup, Func<object, bool> which)
        {
            var cell = Row(popup, which);
            // Recognizer 0 of a row is its tap.
            Do(() => ((TapGestureRecognizer)cell.View.GestureRecognizers[0]).SendTapped(cell.View));
        }

        // Swipes a row open and presses its action button of that colour (edit, delete).
        static void RowButton(Rg.Plugins.Popup.Pages.PopupPage popup, Func<object, bool> which, Color color)
        {
            var cell = Row(popup, which);
            // Recognizer 1 is the swipe; the left swipe shows the row's buttons, told apart by
            // background colour.
            Do(() => ((SwipeGestureRecognizer)cell.View.GestureRecognizers[1]).SendSwiped(cell.View, SwipeDirection.Left));
            Do(() => Tree(cell.View).OfType<Button>().Single(b => b.BackgroundColor == color).SendClicked());
        }

        static BaseActionViewCell Row(Rg.Plugins.Popup.Pages.PopupPage popup, Func<object, bool> which)
        {
            // The first list in the popup holds the rows.
            var list = Tree(popup).OfType<ListView>().First();
            // The list fills in the background, so the wait ends once a matching item is present.
            WaitFor(() => ((System.Collections.IEnumerable)list.ItemsSource).Cast<object>().Any(which));
            var index = ((System.Collections.IEnumerable)list.ItemsSource).Cast<object>().ToList().FindIndex(o => which(o));
            // The templated cell at the item's index in ItemsSource is that item's row.
            return (BaseActionViewCell)list.TemplatedItems[index];
        }

        // Taps a line of the voucher detail: its editor opens.
        static Rg.Plugins.Popup.Pages.PopupPage TapLine(VoucherDetail detail, int index)
        {
            // Row index follows the order of the voucher's lines in the list.
            var cell = (BaseActionViewCell)Tree(detail).OfType<ListView>().First().TemplatedItems[index];
            Do(() => ((TapGestureRecognizer)cell.View.GestureRecognizers[0]).SendTapped(cell.View));
            // The line's editor is the popup now on top.
            return TopPopup;
        }

        // The editor's Apply.
        static void Apply(Rg.Plugins.Popup.Pages.PopupPage editor)
        {
            // The editor's Apply is its button with the SaveButton style.
            var save = (Style)Application.Current.Resources["SaveButton"];
            Do(() => Tree(editor).OfType<MyButton>().Single(b => b.Style == save).SendClicked());
            // Apply must close the editor.
            Assert.DoesNotContain(editor, PopupNavigation.Instance.PopupStack);
        }

        // The voucher as stored, with its lines, receipts, customer and sale person.
        static SaleVoucherSync Db(string voucherid) => Ui(() => SaleVoucher.GetWithChildAsync(voucherid));

        // Waits until the stored voucher is as the test expects (the app saves in the background).
        static SaleVoucherSync Db(string voucherid, Func<SaleVoucherSync, bool> until)
        {
            SaleVoucherSync v = null;
            // Polls, with the longer limit of 20, until the voucher exists and meets the
            // condition; the last read is returned.
            WaitFor(() => (v = Db(voucherid)) != null && until(v), 20);
            return v;
        }

        // Opens a picker's popup list as a tap on it does, picks a row, and (for pickers that
        // stage the pick) presses the popup's commit button.
        static void PickInPopup(View picker, Func<object, bool> which, string commit = null)
        {
            // Either the picker itself is the ClearEntry or its first ClearEntry descendant is
            // used.
            var entry = picker as ClearEntry ?? Tree(picker).OfType<ClearEntry>().First();
            Do(() => entry.OnTouchAction(ClearEntry.ActionType.Touch));
            // Waits for the popup the touch opens.
            WaitFor(() => TopPopup != null);
            var popup = TopPopup;
            var list = Tree(popup).OfType<ListView>().First();
            // The first item meeting the condition; First throws if none does.
            var item = ((System.Collections.IEnumerable)list.ItemsSource).Cast<object>().First(which);
            // Selecting the item is the pick.
            Do(() => list.SelectedItem = item);
            if (commit != null)
                Do(() => Tree(popup).OfType<MyButton>().First(b => b.Text == commit).SendClicked());
            // Done once the picker's popup has closed.
            WaitFor(() => !PopupNavigation.Instance.PopupStack.Contains(popup));
        }

        // A printed barcode (PNG file) for the stand-in camera to see.
        static string BarcodeImage(string text, ZXing.BarcodeFormat format)
        {
            // QR codes are drawn 400 × 400 and linear codes 400 × 160, each with a margin of 10.
            var writer = new ZXing.BarcodeWriterPixelData { Format = format, Options = new ZXing.Common.EncodingOptions { Width = 400, Height = format == ZXing.BarcodeFormat.QR_CODE ? 400 : 160, Margin = 10 } };
            var pixels = writer.Write(text);
            // A new file name per call keeps the images of different tests apart.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ixsaza-barcode-" + Guid.NewGuid().ToString("N") + ".png");
            // Bgra8888 matches the BGRA byte order of the writer's pixel data, so the bytes can be
            // copied as they are.
            var info = new SkiaSharp.SKImageInfo(pixels.Width, pixels.Height, SkiaSharp.SKColorType.Bgra8888, SkiaSharp.SKAlphaType.Premul);
            using (var bitmap = new SkiaSharp.SKBitmap(info))
            {
                // The pixel bytes go straight into the bitmap's memory.
                System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                // The bitmap is written as PNG to the temp path that is returned.
                using (var data = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
                using (var file = System.IO.File.Create(path))
                    data.SaveTo(file);
            }
            return path;
        }

        // The app's main thread runs a user's action, then what the action set going (the app's
        // activity has finished behind the licence step, so RunUntilIdle alone doesn't wait for it).
        static void Do(Action action)
        {
            // The action runs on the app's UI thread.
            AndroidDevice.RunOnMainThread(action);
            Settle();
        }




    }
}
