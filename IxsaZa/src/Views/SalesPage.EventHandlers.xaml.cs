/*
 * Handles the sales page's user actions: opening the payment and voucher-detail popups, adding
 * tapped or scanned items to the current voucher, and showing or hiding the lock, unlock, delete,
 * print and preview toolbar items. Item_Tapped changes VoucherObj's detail lines and recomputes
 * their amounts. It then hands the voucher to the detail view, sends a "SaleVoucher" save message
 * and refreshes the toolbar. sbSearch_Completed sends a single scanner match through Item_Tapped.
 * The IsTapped flags stop the async handlers from running twice while a popup push is awaited.
 * UpdateLockDeletePrintToolbarItemVisible reads the permission flags that
 * UpdateLockDeletePermission sets, so those flags need to be filled first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxsaZa.ViewModels;
using IxsaZa.Models;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using IxsaZa.Globals;
using Mivoza.Pdf.Graphics;
using IxsaZa.Controls;
using ZXing.Net.Mobile.Forms;

namespace IxsaZa.Views
{
    public partial class SalesPage : ContentPage
    {
        private async void Payment_Clicked(object sender, EventArgs args)
        {
            // Returns early when there are no voucher lines to pay for or a payment popup is
            // already being opened.
            if(VoucherObj == null || VoucherObj.voucherDetail == null || 
               VoucherObj.voucherDetail.Length == 0 || IsTappedPayment) return;
            IsTappedPayment = true;

            var temp_Obj = new SaleVoucherPayment
            {
                voucherid = VoucherObj.voucherid,
                totalamt = VoucherObj.voucherDetail.Sum(d => d.lineamount)
            };
            if (VoucherObj.cashReceive != null && VoucherObj.cashReceive.Length > 0)
            {
                // Received money is net of change. For example, receipts of 100 and 50 with 20
                // change given give 130.
                temp_Obj.totalreceived = VoucherObj.cashReceive.Sum(r => r.receive) - VoucherObj.cashReceive.Sum(c => c.change_given);
                temp_Obj.totaldiscount = VoucherObj.discount_amount + VoucherObj.cashReceive.Sum(c => c.discount);
                // Continuing the example, a total of 200 with 130 received and 10 of combined
                // discounts leaves 60 receivable.
                temp_Obj.receivable = temp_Obj.totalamt - temp_Obj.totalreceived - temp_Obj.totaldiscount;
                temp_Obj.change_given = VoucherObj.cashReceive.Sum(c => c.change_given);
            }
            else
            {
                temp_Obj.totalreceived = 0;                
                temp_Obj.receivable = temp_Obj.totalamt;
            }
            temp_Obj.balance = temp_Obj.receivable - temp_Obj.receive;

            UpdateLockDeletePrintToolbarItemVisible(VoucherObj);
            // One-shot handler: when "StartNewVoucher" arrives, the page switches to a fresh
            // voucher and unsubscribes, so it reacts only once per payment opened.
            MessagingCenter.Subscribe<object>(this, "StartNewVoucher", (obj) =>
            {
                AssignVoucherObj(GetNewObj());
                MessagingCenter.Unsubscribe<object>(this, "StartNewVoucher");
            });
            await PopupNavigation.Instance.PushAsync(new PaymentDetail(temp_Obj, VoucherObj));

            // Cleared once PushAsync returns, which is after the popup is pushed, not after it
            // closes.
            IsTappedPayment = false;
        }

        async void VouDetail_Clicked(object sender, EventArgs args)
        {
            if (IsTappedDetail) return;
            IsTappedDetail = true;

            if (IsFromVouList)
                IsFromVouList = false;

            // The lock state shown in the detail popup is copied from the voucher's svlock.
            popup = new VoucherDetail(VoucherObj) { IsLock = VoucherObj.svlock, IsPopup = true, IsEditableBtn = true };

            await Task.Delay(50);

            // creating frame with shadow
            Frame frame = new Frame
            {
                BackgroundColor = Color.White,
                Content = new StackLayout { Children = { popup } },
                Margin = 10,
                Padding = 0
            };

            PopupPage popupPage = new PopupPage()
            {
                Content = frame,
                CloseWhenBackgroundIsClicked = false
            };

            popupPage.Appearing += (sender1, e1) =>
            {
                // Pops the top modal page of the main page without awaiting it, then hands control
                // to the shared appearing logic.
                Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
                VoucherDetailPopup_Appearing(popupPage, sender1, e1);
            };

            popupPage.Disappearing += (sender1, e1) =>
            {
                VoucherDetailPopup_Disappearing(popupPage, sender1, e1);
            };

            await PopupNavigation.Instance.PushAsync(popupPage);

            IsTappedDetail = false;
        }

        private void sbSearch_Completed(object sender, EventArgs e)
        {
            // Only in scanner mode does Enter act. If exactly one item matches, it is added as if
            // tapped, and the search is cleared and refocused for the next scan. Otherwise a
            // failure sound plays.
            if (Variables.IsScannerModeOn)
            {
                viewModel.FilterData(true);
                if (viewModel.DataItemList.Count == 1)
                {
                    Item_Tapped(flvItem, new ItemTappedEventArgs(null, viewModel.DataItemList[0]));
                    viewModel.SearchText = "";
                    sbSearch.Focus();
                }                    
                else
                    viewModel.AudioPlayer.Play("fail.mp3");
            }
        }

        async void Item_Tapped(object sender, ItemTappedEventArgs args)
        {
            // Ignores taps on anything that is not an ItemListVir.
            if (!(args.Item is ItemListVir tappeditem))
                return;

            // Locked vouchers cannot gain lines.
            if (VoucherObj.svlock)
                return;

            // Discount and tax come from the item's price entry for the selected price type. Each
            // is 0 when no entry matches or when its option (IsSpDis or IsSpTax) is off.
            int index = tappeditem.itemPrices.FindIndex(ip => ip.priceid == viewModel.SelectedPriceType.priceid);
            decimal discount = (index >= 0 && Options.options.IsSpDis) ? tappeditem.itemPrices[index].discount : 0; 
            decimal tax = (index >= 0 && Options.options.IsSpTax) ? tappeditem.itemPrices[index].tax : 0;

            var tempSaleVoucherDetails = VoucherObj.voucherDetail;
            // Looks for an existing line with the same item and price type. It is reused only when
            // IsSaIqd is on, otherwise a new line is added.
            int targetItemDetailIndex = tempSaleVoucherDetails.FindIndex(v => v.itemid == tappeditem.itemid && v.priceid == viewModel.SelectedPriceType.priceid);            
            //Same item and Add Item Qty Option
            if (targetItemDetailIndex >= 0 && Options.options.IsSaIqd)
            {
                tempSaleVoucherDetails[targetItemDetailIndex].qty += 1;
                // For type "p", a discount over 100 is ignored, else it is floor(price × pct ×
                // qty). For example, price 999 at 10% with qty 2 gives floor(199.8) = 199. Other
                // types multiply the per-unit discount by qty.
                decimal d = VoucherObj.discounttype == "p" ? (discount > 100 ? 0 : Math.Floor((Decimal)tappeditem.price * (discount / 100) * tempSaleVoucherDetails[targetItemDetailIndex].qty)) : discount * tempSaleVoucherDetails[targetItemDetailIndex].qty;
                // Tax is charged on the discounted amount. Continuing the example with 5% tax,
                // (1998 − 199) × 0.05 = 89.95, so the line amount is 1998 + 89.95 − 199 = 1888.95.
                decimal t = (tempSaleVoucherDetails[targetItemDetailIndex].price * tempSaleVoucherDetails[targetItemDetailIndex].qty - d) * (tax / 100);
                tempSaleVoucherDetails[targetItemDetailIndex].lineamount = (tempSaleVoucherDetails[targetItemDetailIndex].price * tempSaleVoucherDetails[targetItemDetailIndex].qty) + t - d;
            }
            else
            {
                // New line numbers are max + 1 rather than count + 1, so they stay unique even
                // when earlier numbers have gaps.
                int detailno = VoucherObj.voucherDetail.Length > 0 ? VoucherObj.voucherDetail.Max(v => v.detailno) + 1 : 1;                     
                // Same discount rule as above for a single unit. For example, price 250 at 10%
                // gives floor(25) = 25.
                decimal d = VoucherObj.discounttype == "p" ? (discount > 100 ? 0 : Math.Floor((Decimal)tappeditem.price * (discount / 100))) : discount;                
                decimal t = ((Decimal)tappeditem.price - d) * (tax / 100);

                SaleVoucherDetail temp_Vdetail = new SaleVoucherDetail()
                {
                    voucherid = VoucherObj.voucherid,
                    detailno = detailno,
                    itemid = tappeditem.itemid,
                    item = tappeditem,
                    priceid = viewModel.SelectedPriceType.priceid,
                    item_name = tappeditem.item_name,
                    product_barcode = tappeditem.product_barcode,
                    price = tappeditem.price,
                    qty = 1,
                    discount = VoucherObj.discounttype == "p" && discount > 100 ? 0 : discount,                    
                    tax = tax,
                    lineamount = tappeditem.price + t - d,
                    cost = 200,
                    productCodes = new SaleVoucherDetailProductCode[] { },
                    expires = new SaleVoucherDetailExpire[] { }
                };
                // The array is replaced by the one Add returns, so the new line is kept only
                // through this assignment.
                VoucherObj.voucherDetail = VoucherObj.voucherDetail.Add<SaleVoucherDetail>(temp_Vdetail);
            }

            // Pushes the updated voucher to the detail view and refreshes the quantity count and
            // toolbar before the save message goes out.
            vd.Data = VoucherObj;
            ShowVoucherQtyCount();
            viewModel.IsNewVoucher = false;
            UpdateLockDeletePrintToolbarItemVisible(VoucherObj);
            MessagingCenter.Send<object, MessageInfo>(this, "SaleVoucher", new MessageInfo() { MsgType = "Save", Obj = VoucherObj });
            VibrateDevice();

            if (Variables.IsScannerModeOn)
            {
                if (!string.IsNullOrWhiteSpace(viewModel.SearchText))
                    viewModel.SearchText = string.Empty;

                // Waits briefly so refocusing the search bar takes effect after the update.
                await Task.Delay(10);
                sbSearch.Focus();
            }
        }

        void UpdateLockDeletePermission()
        {
            // Uses the user's "SaleVoucher" permission entry. When there is none, the existing
            // flags stay as they were.
            var permission = Variables.CurrentUser.permissions?.FirstOrDefault(p => p.formid == "SaleVoucher");
            if (permission == null)
                return;

            IsDeletePermission = permission.allow_to_delete ? true : false;
            IsLockPermission = permission.allow_to_unlock ? true : false;
        }

        void UpdateLockDeletePrintToolbarItemVisible(SaleVoucherSync obj)
        {
            // Lock, unlock and delete are all hidden for a new voucher or when the user has
            // neither permission.
            if ((!IsDeletePermission && !IsLockPermission) || viewModel.IsNewVoucher == true)
            {
                viewModel.ShowUnlock = viewModel.ShowDelete = viewModel.ShowLock = false;
            }
            else
            {
                if (IsLockPermission)
                {
                    // Unlock is shown for a locked voucher and lock for an unlocked one, so
                    // exactly one of them is visible.
                    viewModel.ShowUnlock = obj.svlock;
                    viewModel.ShowLock = !obj.svlock;
                }
                // Delete requires an unlocked voucher, delete permission and a voucherid
                // containing "@".
                if (!obj.svlock && IsDeletePermission && obj.voucherid.Contains("@"))
                    viewModel.ShowDelete = true;
                else
                    viewModel.ShowDelete = false;
            }

            // Print and preview are hidden only while the voucher is new.
            if (viewModel.IsNewVoucher == true)
            {
                viewModel.ShowPrint = false;
                viewModel.ShowPreview = false;
            }
            else
            {
                viewModel.ShowPrint = true;
                viewModel.ShowPreview = true;
            }
            // Refreshes the title after the flags change.
            AssignTitle();
        }
    }
}
