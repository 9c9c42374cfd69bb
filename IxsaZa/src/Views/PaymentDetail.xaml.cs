/*
 * Shows a payment popup for a sale voucher, or for a refund when the voucher type is not "s", and
 * records a cash receipt on that voucher. Discount, discount-percent and cash-entry handlers
 * recompute Payment.receivable and Payment.balance, while CheckBalance and CheckEnableBtn keep the
 * change label and buttons in step. Save and save-and-print append a receipt to the voucher, close
 * every open popup and hand the voucher on through MessagingCenter. For sales, a smart-pay button
 * is added once settings load; it opens a QR scanner whose first result is passed to
 * SmartPay.Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IxsaZa.Controls;
using IxsaZa.Converters;
using IxsaZa.DataAccess;
using IxsaZa.Globals;
using IxsaZa.Models;
using IxsaZa.Resources;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SmartPay;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SaleVoucherCashReceive = IxsaZa.Models.SaleVoucherCashReceive;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentDetail : PopupPage
    {
        public SaleVoucherPayment Payment { get; set; }
        public SaleVoucherSync Voucher { get; set; }
        public SaleVoucherCashReceive SaleVoucherCashReceive { get; set; }
        private SmartPay.MSP MSP { get; set; }
        private List<Models.SmartPay> SmartPays { get; set; }
        private Models.SmartPay SmartPay { get; set; }
        /// <summary>
        /// Discount computed from discount_percent by CalcBalanceByDiscountPercent, later reused
        /// when the receipt is written.
        /// </summary>
        private decimal DisAmt { get; set; }
        private bool isPaid;
        public bool IsPaid
        {
            get { return isPaid; }
            set
            {
                isPaid = value;
                // Passing null raises change notification for every bound property, so any setter
                // refreshes the whole binding context.
                OnPropertyChanged(null);
            }
        }

        private bool isVisibleGroup;
        public bool IsVisibleGroup
        {
            get { return isVisibleGroup; }
            set
            {
                isVisibleGroup = value;
                OnPropertyChanged(null);
            }
        }

        private bool isEnableSaveBtn;
        public bool IsEnableSaveBtn
        {
            get { return isEnableSaveBtn; }
            set
            {
                isEnableSaveBtn = value;
                OnPropertyChanged(null);
            }
        }

        private bool isEnableSmartPayBtn;
        public bool IsEnableSmartPayBtn
        {
            get { return isEnableSmartPayBtn; }
            set
            {
                isEnableSmartPayBtn = value;
                OnPropertyChanged(null);
            }
        }

        /// <summary>
        /// Null arguments are replaced with empty objects, so later code can read Payment and
        /// Voucher without null checks.
        /// </summary>
        public PaymentDetail(SaleVoucherPayment payment, SaleVoucherSync voucher)
        {
            InitializeComponent();
            CloseWhenBackgroundIsClicked = false;
            Payment = payment ?? new SaleVoucherPayment();
            Voucher = voucher ?? new SaleVoucherSync();
            SaleVoucherCashReceive = new SaleVoucherCashReceive();
            if (Voucher.invtype == "s")
            {
                // Async void: the constructor does not wait for it, so the smart-pay button
                // appears only after the settings lookup finishes.
                InitializeSmartPayObj();
            }
            lblRecRef.Text = Voucher.invtype == "s" ? AppResources.Receivable : AppResources.Refundable;
            lblCashRecRefAmt.Text = Voucher.invtype == "s" ? AppResources.CashReceipt : AppResources.RefundAmount;
            BindingContext = this;
        }

        /// <summary>
        /// Amount still owed: total minus discounts minus net cash already taken. Example: 1000
        /// total, 50 discount, 300 received, 20 change gives 1000 - 50 - (300 - 20) = 670.
        /// </summary>
        private decimal CalcReceivable(decimal tolAmt, decimal tolDisAmt, decimal tolRec, decimal tolChange)
        {
            return tolAmt - tolDisAmt - (tolRec - tolChange);
        }

        private void CheckEnableBtn()
        {
            IsEnableSaveBtn = Voucher.svlock;
            // The smart-pay button binds to this flag through InverseBoolConverter in
            // InitializeSmartPayButton.
            IsEnableSmartPayBtn = Voucher.svlock || Payment.receive <= 0;
        }

        private void CheckBalance()
        {
            // A negative balance means the entry exceeds what is owed, so the change label shows,
            // unless the voucher is already paid.
            if (Payment.balance < 0 && !IsPaid)
            {
                lblChange.IsVisible = true;
            }
            else
            {
                lblChange.IsVisible = false;
            }
        }

        private void InitializeData()
        {
            // The earlier-receipts row appears only once something has been received or discounted
            // before.
            if (Payment.totalreceived > 0 || Payment.totaldiscount > 0)
            {
                flTotalReceived.IsVisible = true;
            }
            else
            {
                flTotalReceived.IsVisible = false;
            }
            IsVisibleGroup = Payment.receivable == 0;
            // The voucher counts as paid when nothing remains receivable or when Voucher.svlock is
            // set.
            IsPaid = IsVisibleGroup || Voucher.svlock;
            CheckBalance();
            CheckEnableBtn();
        }

        private void CalcBalanceAndAddNewCashReceiveObj()
        {
            // Nothing is recorded when the voucher has no receipt array or no amount was entered.
            if(Voucher.cashReceive == null || Payment.receive == 0)
            {
                return;
            }
            // Recomputes receivable and balance first, so DisAmt and balance match the current
            // inputs before they are copied.
            CalcBalanceByDiscountPercent();
            // On the first receipt the discount is written to the voucher itself; on later
            // receipts it goes into the receipt's discount field, which is zero for the first.
            if (Voucher.cashReceive.Length == 0)
            {
                Voucher.discount_amount = Payment.discount_percent > 0 ? DisAmt : Payment.discount_amount;
                Voucher.discount_percent = Payment.discount_percent;
            }
            // Detail numbers continue from the highest existing one, e.g. receipts numbered 1 and
            // 3 give 4.
            var detailNo = Voucher.cashReceive.Length == 0 ? 1
                : Voucher.cashReceive.Max(v => v.detailno) + 1;
            SaleVoucherCashReceive.cash_receive_id = null;
            // Overpayment becomes change: a balance of -30 stores change_given 30.
            SaleVoucherCashReceive.change_given = Payment.balance < 0 ? Math.Abs(Payment.balance) : 0;
            SaleVoucherCashReceive.date = DateTime.Today;
            SaleVoucherCashReceive.detailno = detailNo;
            SaleVoucherCashReceive.discount = Voucher.cashReceive.Length == 0 ? 0 :
                Payment.discount_percent > 0 ? DisAmt : Payment.discount_amount;
            SaleVoucherCashReceive.receive = Payment.receive;
            SaleVoucherCashReceive.voucherid = Voucher.voucherid;
            // Append plus ToArray builds a new array holding the old receipts and the new one,
            // then replaces the voucher's array.
            Voucher.cashReceive = Voucher.cashReceive.Append(SaleVoucherCashReceive).ToArray();
        }

        private async void PerformVoucherPrint()
        {
            await Functions.Print(Voucher,null);
            if (Variables.IsCustomerSmsOn)
            {
                SendSmsToCustomer();
            }
        }

        private async void SendSmsToCustomer()
        {
            if(Voucher.customer != null && !string.IsNullOrWhiteSpace(Voucher.customer.phone) && Voucher.customerid != null)
            {
                var isPermitted = await Functions.RequestPermission<Permissions.Sms>();
                if (isPermitted)
                {
                    // The phone field may hold several numbers separated by commas; each is
                    // checked on its own and only passing ones are messaged.
                    var nos = Regex.Split(Voucher.customer.phone, ",");
                     var phNos = new List<string>();
                    foreach (var no in nos)
                    {
                        if (IsValidPhNo(no))
                        {
                            phNos.Add(no);
                        }
                    }
                    if (phNos.Count > 0)
                    {
                        var to = string.Join(", ", phNos);
                        var date = Voucher.invdate.ToString("d", System.Globalization.CultureInfo.InvariantCulture);
                        var total = string.Format(Options.options.SpDecFormat, Payment.totalamt);
                        var msg = Variables.Business.business_name + "\n" + "Voucher No. : " + Voucher.voucherid + "\n" +
                            "Date : " + date + "\nTotal : " + total;
                        Functions.SendSms(to, msg);
                    }
                    else
                    {
                        // Shown only when the customer has phone text but none of its numbers pass
                        // IsValidPhNo.
                        DependencyService.Get<Services.IToast>().LongAlert(AppResources.InValidPhone);
                    }
                }
            }
        }

        private static bool IsValidPhNo(string number)
        {
            number = Regex.Replace(number, " ", string.Empty);
            // Spaces are removed before matching; the pattern allows an optional plus, up to two
            // digits, an optional hyphen, then digits only, so letters or other symbols fail.
            return Regex.IsMatch(number, @"^\+?\d{0,2}\-?[0-9]*$");
        }

        private void CalcBalanceByDiscountPercent()
        {
            // The percentage applies to what is still owed before this discount. Example: total
            // 1000, earlier discount 0, received 200, change 0 gives a base of 800; 10% makes
            // DisAmt 80, receivable 720, and a 750 entry leaves balance -30.
            DisAmt = Payment.discount_percent *
                CalcReceivable(Payment.totalamt, Payment.totaldiscount, Payment.totalreceived, Payment.change_given) / 100;
            // When a percentage is set it takes precedence and the typed discount_amount is
            // ignored.
            var totalDisAmt = Payment.discount_percent > 0 ? Payment.totaldiscount + DisAmt :
                Payment.totaldiscount + Payment.discount_amount;
            Payment.receivable = CalcReceivable(Payment.totalamt, totalDisAmt, Payment.totalreceived, Payment.change_given);
            Payment.balance = Payment.receivable - Payment.receive;
            CheckBalance();
        }

        private async void InitializeSmartPayObj()
        {
            SmartPays = await DataAccess.SmartPay.GetAsync();
            if (SmartPays != null && SmartPays.Count > 0)
            {
                // Looks for the entry whose payname is "MSP"; without it no smart-pay client or
                // button is made.
                var smartPay = SmartPay = SmartPays.Find(msp => msp.payname == "MSP");
                if (smartPay != null)
                {
                    MSP = new MSP(smartPay.receiverId, Variables.BaseSecret);
                    InitializeSmartPayButton();
                }
            }
        }

        private void InitializeSmartPayButton()
        {
            var mspBtn = new MyButton
            {
                ImageSource = "mspicon.png",
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Text = AppResources.SmartPay,
                TextColor = Color.Black,
                BackgroundColor = (Color)Application.Current.Resources["HfColor"]
            };
            // Enabled state follows IsEnableSmartPayBtn through InverseBoolConverter, so it
            // updates whenever that flag changes.
            mspBtn.SetBinding(IsEnabledProperty, nameof(IsEnableSmartPayBtn), converter: new InverseBoolConverter());
            mspBtn.Clicked += SmartPay_Clicked;
            slPay.Children.Add(mspBtn);
        }

        private async void InitializeQRCodeScanner()
        {
            var zxingScannerView = new ZXing.Net.Mobile.Forms.ZXingScannerView
            {
                IsScanning = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Shared by every scan callback; Interlocked.Exchange lets only the first result
            // through, because the scanner can report several before it stops.
            var scanHandled = 0;
            zxingScannerView.OnScanResult += (result) =>
            {
                if (System.Threading.Interlocked.Exchange(ref scanHandled, 1) == 1) return;
                // Stops scanning, closes the scanner popup, then passes the payment, voucher and
                // scan result to SmartPay.Save, in that order on the main thread.
                Device.BeginInvokeOnMainThread(async () => {
                     zxingScannerView.IsScanning = false;
                     await PopupNavigation.Instance.PopAsync(true);
                     await SmartPay.Save(this.Payment, this.Voucher, result);
                });
            };

            var scanFrame = new ZXing.Net.Mobile.Forms.ZXingDefaultOverlay();

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { zxingScannerView, scanFrame }
            };

            var closeBtn = new MyButton { Style = (Style)Application.Current.Resources["CancelButton"] };
            closeBtn.Clicked += async (sd, er) => await PopupNavigation.Instance.PopAsync(true);
            var closeBtnStack = new StackLayout
            {
                Children = { closeBtn },
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 5, 10, 10)
            };

            // The scanner sits in its own popup pushed above this one, so popping it returns to
            // the payment form.
            var contentPg = new PopupPage
            {
                Content = new StackLayout
                {
                    Children = { grid, closeBtnStack },
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                }
            };

            await PopupNavigation.Instance.PushAsync(contentPg, true);
        }

        private void Discount_NumberValueChanged(object sender, decimal e)
        {
            // The typed amount drives the totals only when no percentage is set; otherwise the
            // percentage calculation already applies and only the change label is refreshed.
            if (Payment.discount_percent == 0)
            {
                Payment.receivable = CalcReceivable(Payment.totalamt, Payment.totaldiscount + Payment.discount_amount,
                Payment.totalreceived, Payment.change_given);
                Payment.balance = Payment.receivable - Payment.receive;
            }
            CheckBalance();
        }

        private void DiscountPercent_NumberValueChanged(object sender, decimal e)
        {
            CalcBalanceByDiscountPercent();
        }

        private void DiscountPercent_Unfocused(object sender, FocusEventArgs e)
        {
            // Values above 100 are clamped on leaving the field, then totals are recomputed.
            if (Payment.discount_percent > 100)
            {
                Payment.discount_percent = 100;
                CalcBalanceByDiscountPercent();
            }
        }

        private void Payment_NumberValueChanged(object sender, decimal e)
        {
            // Only the cash entry changed, so receivable stays as it is and just the balance is
            // updated.
            Payment.balance = Payment.receivable - Payment.receive;
            CheckBalance();
            CheckEnableBtn();
        }

        private async void SmartPay_Clicked(object sender, EventArgs args)
        {
            // Checks run in order, zero amount, internet, then camera permission, and any failure
            // stops before the scanner opens.
            if (Payment.receive <= 0)
            {
                DependencyService.Get<Services.IToast>().LongAlert("Payment must be greater than zero.");
                return;
            }
            if (!Functions.IsInternetAvailable())
            {
                await Application.Current.MainPage.DisplayAlert("VALNOTEC Mobile", AppResources.RequireInternet, AppResources.OK);
                return;
            }
            if (!await Functions.CheckPermissionStatus<Permissions.Camera>())
            {
                if (!await Functions.RequestPermission<Permissions.Camera>())
                {
                    return;
                }
            }
            InitializeQRCodeScanner();
        }

        private async void Save_Clicked(object sender, EventArgs args)
        {
            // The receipt is appended before popups close and before the voucher is sent, so
            // receivers get the updated voucher.
            CalcBalanceAndAddNewCashReceiveObj();
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                // Closes this popup and any stacked above it, such as a scanner left open.
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            MessagingCenter.Send<object>(this, "StartNewVoucher");
            MessagingCenter.Send<object, MessageInfo>(this, "SaleVoucher", new MessageInfo
            {
                MsgType = "Save",
                Obj = Voucher
            });
        }

        private async void SavePrint_Clicked(object sender, EventArgs args)
        {
            CalcBalanceAndAddNewCashReceiveObj();
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            MessagingCenter.Send<object>(this, "StartNewVoucher");
            MessagingCenter.Send<object, MessageInfo>(this, "SaleVoucher", new MessageInfo
            {
                MsgType = "Save",
                Obj = Voucher
            });
            // Runs after the save messages and is not awaited, so the handler finishes while
            // printing and any SMS continue.
            PerformVoucherPrint();
        }

        private async void Close_Clicked(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Phones lay each amount row out horizontally and shrink the save-and-print text;
            // larger screens stack them vertically and set the font size back to 0.
            if (Variables.isPhone)
            {
                flAmount.Direction = flTotalReceived.Direction = flDiscount.Direction = flReceivable.Direction =
                    flCashReceipt.Direction = flBalance.Direction = FlexDirection.Row;
                btnSavePrint.FontSize = 12;
            }
            else
            {
                flAmount.Direction = flTotalReceived.Direction = flDiscount.Direction = flReceivable.Direction =
                    flCashReceipt.Direction = flBalance.Direction = FlexDirection.Column;
                btnSavePrint.FontSize = 0;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so paid state, visibility and button states are rebuilt
            // from the current Payment and Voucher.
            InitializeData();
            eReceive.Focus();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Reads the backing field directly; once paid, tapping leaves the entered amount
            // unchanged.
            if (Payment == null || isPaid) return;
            // Fills the cash entry with the full amount owed.
            Payment.receive = Payment.receivable;
        }
    }
}
