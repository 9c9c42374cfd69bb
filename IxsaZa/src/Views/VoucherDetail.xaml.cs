/*
 * Shows one sale voucher as a bindable view and lets the user edit its detail lines in a popup.
 * Setting Data fills the title, totals and visibility flags. GetRequiredData loads sale persons
 * and price types in the background. InitializeView builds the header, customer, sale person,
 * note, line list and totals after a short delay. Tapping a line copies its values into the Price,
 * Qty, Discount, Tax, Amount, ProductCodes and Expires properties, which the edit popup binds to,
 * and Apply writes them back to the line. Voucher changes are sent through MessagingCenter as a
 * "SaleVoucher" Save message, and list-level events reach the owner through OnDataChanged.
 */
using IxsaZa.Controls;
using IxsaZa.DataAccess;
using IxsaZa.Globals;
using IxsaZa.Models;
using IxsaZa.Resources;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using SalePerson = IxsaZa.Models.SalePerson;
using SaleVoucherDetailProductCode = IxsaZa.Models.SaleVoucherDetailProductCode;
using SaleVoucherDetail = IxsaZa.Models.SaleVoucherDetail;
using PriceType = IxsaZa.Models.PriceType;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoucherDetail : ContentView
    {
        /// <summary>
        /// Callback to the owner with an event name and a payload: "PrevNextClick" with "previous"
        /// or "next", "VoucherDetailDelete" with Data, and "ChangeDetail" with null. Every call is
        /// null-checked, so leaving it unset is allowed.
        /// </summary>
        public Action<string, object> OnDataChanged;

        /// <summary>
        /// Validation callbacks collected from product-code rows. When Variables.isPhone is false,
        /// each row template adds its check to ValidateBarcode and clears ValidateBarcodePopup; on
        /// phones it is the other way round. Apply in the edit popup invokes only ValidateBarcode,
        /// so on phones it is null there and the IsProCodeValid value left by typing is what
        /// counts.
        /// </summary>
        Action ValidateBarcode;
        Action ValidateBarcodePopup;

        /// <summary>
        /// Re-entry guards for the tap handlers. Each is set when its handler starts and cleared
        /// when it finishes, so a second tap while a popup is being built is ignored.
        /// IsTappedListRow also tells the price-type picker handler to skip the change raised while
        /// the edit popup is being filled.
        /// </summary>
        bool IsTappedListRow;
        bool IsTappedProCode;
        bool IsTappedExpCode;
        bool IsTappedAddBtn;
        /// <summary>
        /// True only while the amount entry's Unfocused handler runs AssignAmount, which turns on
        /// the minimum-amount rule there.
        /// </summary>
        bool IsAmtUnfocused;
        /// <summary>
        /// Result of the latest product-code check; it starts true so a line without codes can be
        /// applied.
        /// </summary>
        bool IsProCodeValid = true;

        /// <summary>
        /// Label text placed before the voucher id on non-phone layouts; ChangeVoucherType sets it
        /// from invtype.
        /// </summary>
        string VoucherType = string.Empty;

        /// <summary>
        /// Null when the application's main page is not a MainPage; only the Edit button uses it.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        /// <summary>
        /// The line list built by InitializeView and the numeric entries of the most recently
        /// opened edit popup; each new popup replaces the entries.
        /// </summary>
        ListView listview;
        NumericEntry eAmount;
        NumericEntry eQty;
        NumericEntry ePrice;

        /// <summary>
        /// Left and right halves of the edit popup body and its stock balance row, kept so
        /// Page_SizeChanged can rearrange them for phone or wider layouts.
        /// </summary>
        ScrollView slBodyLeft;
        StackLayout slBodyRight;
        StackLayout slStockBalance;

        /// <summary>
        /// Buttons that open the product-code or expiry list in a popup of its own;
        /// Page_SizeChanged shows them only on phones.
        /// </summary>
        Button btnProCode;
        Button btnExpire;

        /// <summary>
        /// Edit popup of the most recently tapped line.
        /// </summary>
        PopupPage itemDetailPopup;

        /// <summary>
        /// Red bar at the top of the view, shown only on phones for vouchers whose invtype is not
        /// "s"; ChangeVoucherType and LayoutChildren toggle it.
        /// </summary>
        BoxView boxview = new BoxView { Color = Color.IndianRed, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HeightRequest = 5 };

        #region Properties

        /// <summary>
        /// The voucher being shown. When the value is non-null, setting it refreshes the voucher
        /// type label and the title. It always re-reads the customer and sale person switches from
        /// Options, recomputes the totals and notifies bindings. With null, the title and totals
        /// keep their old values, because both steps return early.
        /// </summary>
        SaleVoucherSync data;
        public SaleVoucherSync Data { 
            get => data; 
            set {
                data = value;
                if (data != null)
                {
                    ChangeVoucherType(data.invtype);
                    AssignTitle();
                }
                IsVisibleCustomer = Options.options.IsSaCus;
                IsVisibleSalePerson = Options.options.IsSaPer;
                CalculateTotal();
                OnPropertyChanged();
            } 
        }

        /// <summary>
        /// Working copy of the tapped line's expiry rows. Setting it re-checks whether another
        /// expiry row may be added, using the current qty field. It must be non-null before Qty
        /// changes, because the Qty setter sums it.
        /// </summary>
        SaleVoucherDetailExpire[] expires;
        public SaleVoucherDetailExpire[] Expires
        {
            get => expires;
            set
            {
                expires = value;
                CheckRequireForExpire(qty);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Working copy of the tapped line's product codes, bound to the product-code list. Setting
        /// it re-checks the add button and list height against the current qty field. Like Expires,
        /// it must be non-null before Qty changes.
        /// </summary>
        SaleVoucherDetailProductCode[] productCodes;
        public SaleVoucherDetailProductCode[] ProductCodes
        {
            get => productCodes;
            set
            {
                productCodes = value;
                CheckRequireForProCode(qty);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The line shown in the edit popup; Apply writes the edited values into it.
        /// </summary>
        SaleVoucherDetail selectedDetail;
        public SaleVoucherDetail SelectedDetail
        {
            get => selectedDetail;
            set
            {
                selectedDetail = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sale persons for the picker, filled asynchronously by GetRequiredData.
        /// </summary>
        List<SalePerson> saleperson;
        public List<SalePerson> SalePerson
        {
            get => saleperson;
            set
            {
                saleperson = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Price types for the edit popup picker, filled asynchronously by GetRequiredData without
        /// the first entry the data layer returns.
        /// </summary>
        List<PriceType> priceTypes;
        public List<PriceType> PriceTypes
        {
            get => priceTypes;
            set
            {
                priceTypes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Price type shown in the edit popup; Apply stores its priceid on the line.
        /// </summary>
        PriceType selectedPriceType = null;
        public PriceType SelectedPriceType
        {
            get => selectedPriceType;
            set
            {
                selectedPriceType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sum of lineamount over all lines, maintained by CalculateTotal.
        /// </summary>
        decimal totalAmt = 0;
        public decimal TotalAmt { 
            get => totalAmt; 
            set 
            { 
                totalAmt = value;
                OnPropertyChanged();
            } 
        }

        /// <summary>
        /// Sum of qty over all lines, maintained by CalculateTotal.
        /// </summary>
        decimal totalQty = 0;
        public decimal TotalQty
        {
            get => totalQty;
            set
            {
                totalQty = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Decides whether the customer, sale person and note fields and the row delete buttons are
        /// usable. ViewCell_TappedItem opens nothing while it is false.
        /// </summary>
        bool isEditable = false;
        public bool IsEditable
        {
            get => isEditable;
            set
            {
                isEditable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Locking also turns IsEditable off, and unlocking turns it on. When Data is set, the
        /// title gets a lock symbol in front while locked. It then shows the bare voucher id on
        /// phones, or VoucherType and the id elsewhere, the same layout AssignTitle builds from
        /// data.svlock.
        /// </summary>
        bool isLock = false;
        public bool IsLock
        {
            get => isLock;
            set
            {
                isLock = value;
                IsEditable = !isLock;
                if (Data != null)
                {
                    VoucherId = (isLock ? "🔒" : "") + (Variables.isPhone ? data.voucherid : VoucherType + " : " + data.voucherid);
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shows the title bar, the separator lines and the popup button bar when this view is
        /// hosted in a popup.
        /// </summary>
        bool isPopup = false;
        public bool IsPopup
        {
            get => isPopup;
            set
            {
                isPopup = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When true, the Prev/Next and Payment buttons show; when false, only the Edit button
        /// shows.
        /// </summary>
        bool isEditableBtn = false;
        public bool IsEditableBtn
        {
            get => isEditableBtn;
            set
            {
                isEditableBtn = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Clones of ProductCodes and Expires, taken each time those lists are filled or changed in
        /// the edit popup.
        /// </summary>
        SaleVoucherDetailProductCode[] TempProductCodes;
        SaleVoucherDetailExpire[] TempExpire;

        /// <summary>
        /// Visibility of the customer and sale person rows, copied from Options each time Data is
        /// set.
        /// </summary>
        bool isVisibleCustomer;
        public bool IsVisibleCustomer
        {
            get => isVisibleCustomer;
            set
            {
                isVisibleCustomer = value;
                OnPropertyChanged();
            }
        }
        bool isVisibleSalePerson;
        public bool IsVisibleSalePerson
        {
            get => isVisibleSalePerson;
            set
            {
                isVisibleSalePerson = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Show the add buttons for product codes and expiry rows while the qty field still exceeds
        /// what the lists cover; CheckRequireForProCode and CheckRequireForExpire set them.
        /// </summary>
        bool isVisibleAddBtn = false;
        public bool IsVisibleAddBtn
        {
            get => isVisibleAddBtn;
            set
            {
                isVisibleAddBtn = value;
                OnPropertyChanged();
            }
        }

        bool isVisibleAddBtnExp = false;
        public bool IsVisibleAddBtnExp
        {
            get => isVisibleAddBtnExp;
            set
            {
                isVisibleAddBtnExp = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shows the product-code warning when the list holds more codes than the qty field.
        /// SetWarningVisible sets it, and a tap on a line clears it.
        /// </summary>
        bool isVisibleWarningMsg = false;
        public bool IsVisibleWarningMsg
        {
            get => isVisibleWarningMsg;
            set
            {
                isVisibleWarningMsg = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Requested heights of the product-code and expiry lists, 45 units per row.
        /// </summary>
        double lvHeight = 0;
        public double LvHeight
        {
            get => lvHeight;
            set
            {
                lvHeight = value;
                OnPropertyChanged();
            }
        }

        double lvExpHeight = 0;
        public double LvExpHeight
        {
            get => lvExpHeight;
            set
            {
                lvExpHeight = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Editable item name in the popup; it notifies only on an actual change.
        /// </summary>
        string name;
        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Title text bound to the header label, built by AssignTitle or the IsLock setter.
        /// </summary>
        string voucherid = null;
        public string VoucherId
        {
            get => voucherid;
            set
            {
                voucherid = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Popup field values for the tapped line. Price, Qty, Discount and Tax feed AssignAmount,
        /// and Amount feeds AssignQty, so editing one side recomputes the other.
        /// </summary>
        decimal price = 0;
        public decimal Price
        {
            get => price;
            set
            {
                price = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Notifies and re-checks the expiry and product-code add buttons only when the value
        /// actually changes. Setting it to the value it already holds does nothing, which is why
        /// ViewCell_TappedItem calls both checks itself.
        /// </summary>
        decimal qty = 0;
        public decimal Qty
        {
            get => qty;
            set
            {
                if (qty != value)
                {
                    qty = value;
                    OnPropertyChanged();

                    CheckRequireForExpire(qty);
                    CheckRequireForProCode(qty);
                }

            }
        }

        /// <summary>
        /// Discount per unit, or a percent when Data.discounttype is "p"; it notifies only on
        /// change.
        /// </summary>
        decimal discount = 0;
        public decimal Discount
        {
            get => discount;
            set
            {
                if (discount != value)
                {
                    discount = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Tax percent applied to the discounted subtotal; it notifies only on change.
        /// </summary>
        decimal tax = 0;
        public decimal Tax
        {
            get => tax;
            set
            {
                if (tax != value)
                {
                    tax = value;
                    OnPropertyChanged();
                }
            }
        }

        decimal amt = 0;
        public decimal Amount
        {
            get => amt;
            set
            {
                if (amt != value)
                {
                    amt = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Stock balance of the tapped item. A null value turns the stock balance text red through
        /// IsValidStockBalance, and any value turns it black.
        /// </summary>
        decimal? stockbalance = null;
        public decimal? StockBalance
        {
            get => stockbalance;
            set
            {
                stockbalance = value;
                IsValidStockBalance = stockbalance.HasValue ? Color.Black : Color.Red;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Text colour of the stock balance row, driven only by the StockBalance setter.
        /// </summary>
        Color isvalidstockbalance;
        public Color IsValidStockBalance
        {
            get => isvalidstockbalance;
            set
            {
                isvalidstockbalance = value;
                OnPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Sets this control as BindingContext before anything else. Data stays null, so the title
        /// and totals stay empty until a caller sets Data.
        /// </summary>
        public VoucherDetail()
        {
            BindingContext = this;
            GetRequiredData();
            InitializeView();
        }

        /// <summary>
        /// A null argument becomes an empty SaleVoucherSync, so the Data setter and later handlers
        /// do not receive a null voucher. BindingContext is set last. The content itself is built
        /// after InitializeView's delay, and its bindings then resolve against this control.
        /// </summary>
        public VoucherDetail(SaleVoucherSync datavd)
        {
            Data = datavd ?? new SaleVoucherSync();
            GetRequiredData();
            InitializeView();
            BindingContext = this;
        }

        /// <summary>
        /// Runs unawaited from both constructors, so SalePerson and PriceTypes stay empty until
        /// both loads finish and the property notifications refresh the pickers. The first price
        /// type in the returned list is removed before publishing. On an empty list, FirstOrDefault
        /// gives null and Remove finds nothing to remove.
        /// </summary>
        private async void GetRequiredData()
        {
            SalePerson = await DataAccess.SalePerson.GetAsync();
            var priceTypes = await DataAccess.PriceType.GetAsync();
            priceTypes.Remove(priceTypes.FirstOrDefault());
            PriceTypes = priceTypes;
        }

        /// <summary>
        /// Rebuilds TotalAmt and TotalQty from zero by summing every line. For example, two lines
        /// with amounts 12.5 and 30 and quantities 1 and 2 give TotalAmt 42.5 and TotalQty 3. A
        /// null or empty detail array leaves both at zero.
        /// </summary>
        private void CalculateTotal()
        {
            if(Data == null)
            {
                return;
            }
            TotalAmt = 0;
            TotalQty = 0;
            if (Data.voucherDetail != null && Data.voucherDetail.Length > 0)
            {
                foreach (var detail in Data.voucherDetail)
                {
                    TotalAmt += detail.lineamount;
                    TotalQty += detail.qty;
                }
            }
        }

        /// <summary>
        /// Picker text for a sale person, written as "id , name"; empty for null.
        /// </summary>
        private string GenerateSaPerData(SalePerson saleperson)
        {
            if (saleperson == null)
            {
                return "";
            }
            return $"{saleperson.salepersonid} , {saleperson.name}";
        }

        /// <summary>
        /// Builds the whole voucher view in code. The short delay makes the rest run after the
        /// constructor has returned. By then BindingContext is set in both constructors, so every
        /// SetBinding below resolves against this control.
        /// </summary>
        private async void InitializeView()
        {
            await Task.Delay(10);
            var bxLine1 = new BoxView { Style = (Style)Application.Current.Resources["Line"], Margin = 0 };
            // Both separator lines, the title bar and the popup button bar appear only while
            // IsPopup is true.
            bxLine1.SetBinding(IsVisibleProperty, "IsPopup");

            var bxLine2 = new BoxView { Style = (Style)Application.Current.Resources["Line"], Margin = 0 };
            bxLine2.SetBinding(IsVisibleProperty, "IsPopup");

            var lbtitle = new Label { FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 4, 0, 0) };
            lbtitle.SetBinding(Label.TextProperty, "VoucherId");

            MyButton btnPrev = new MyButton { Style = (Style)Application.Current.Resources["ButtonStyle"], BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"], WidthRequest = 70, Text = AppResources.Prev, Padding = 0, Margin = new Thickness(0, 1, 0, 2) };
            // Prev and Next only notify the owner, which decides which voucher to load.
            btnPrev.Clicked += (sd, er) =>
            {
                OnDataChanged?.Invoke("PrevNextClick", "previous");
            };

            MyButton btnNext = new MyButton { Style = (Style)Application.Current.Resources["ButtonStyle"], BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"], WidthRequest = 70, Text = AppResources.Next, Padding = 0, Margin = new Thickness(0, 1, 0, 2) };
            btnNext.Clicked += (sd, er) =>
            {
                OnDataChanged?.Invoke("PrevNextClick", "next");
            };

            // Prev/Next share the IsEditableBtn switch with the Payment button, while Edit uses
            // the inverse, so only one of the two groups is visible at a time.
            var slPrevNext = new StackLayout { Children = { btnPrev, btnNext }, HorizontalOptions = LayoutOptions.EndAndExpand, Orientation = StackOrientation.Horizontal };
            slPrevNext.SetBinding(IsVisibleProperty, "IsEditableBtn");

            var slTitle = new StackLayout { VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal, Padding = 5, Children = { lbtitle, slPrevNext } };
            slTitle.SetBinding(IsVisibleProperty, "IsPopup");

            var btnSave = new MyButton { TextColor = Color.White, HeightRequest = 40, WidthRequest = 100, Text = AppResources.Payment, HorizontalOptions = LayoutOptions.End, BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"], Padding = 0, Margin = new Thickness(0, 2, 0, 1) };
            btnSave.SetBinding(IsVisibleProperty, "IsEditableBtn");
            // Payment is handled elsewhere, through the "PaymentClick" message with this control
            // as sender.
            btnSave.Clicked += (sd, er) =>
            {
                MessagingCenter.Send<object>(this, "PaymentClick");
            };

            var btnEdit = new MyButton { WidthRequest = 80, HeightRequest = 40, Text = AppResources.Edit, HorizontalOptions = LayoutOptions.End, TextColor = Color.White, BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"], Padding = 0, Margin = new Thickness(0, 2, 0, 1) };
            btnEdit.SetBinding(IsVisibleProperty, "IsEditableBtn", BindingMode.TwoWay, new Converters.InverseBoolConverter());
            // Closes the popup first, then opens the editing page for this voucher: menu index 3
            // for invtype "s", 4 for any other type.
            btnEdit.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                await RootPage.NavigateFromMenu(Data.invtype == "s" ? 3 : 4, Data, true);
            };

            var btnClosePopup = new MyButton { HorizontalOptions = LayoutOptions.End, Style = (Style)Application.Current.Resources["CloseButton"], Padding = 0, Margin = new Thickness(0, 2, 0, 1) };
            btnClosePopup.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            var slPopupTitle = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { btnClosePopup, btnSave, btnEdit }, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Padding = 5 };
            slPopupTitle.SetBinding(IsVisibleProperty, "IsPopup");

            var lbDate = new Label { FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"], HorizontalOptions = LayoutOptions.FillAndExpand };
            // The date is read-only and uses the format text taken from AppResources.Date.
            lbDate.SetBinding(Label.TextProperty, "Data.invdate", stringFormat: AppResources.Date + " : {0:MM/ dd/ yyyy}");
            lbDate.Focus();
            var slDate = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(5, 5, 5, 0), Children = { lbDate } };


            var ppCustomer = new Controls.CustomerPicker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            // SelectedCustomer is bound to Data.customer. The change handler still copies the
            // chosen customer and its id into Data and sends a Save. When the selection becomes
            // null, it clears both and saves.
            ppCustomer.SetBinding(CustomerPicker.SelectedCustomerProperty, "Data.customer");
            ppCustomer.SetBinding(CustomerPicker.IsEnableProperty, "IsEditable");
            ppCustomer.SelectedCustomerChanged += (sd, er) =>
            {
                var customer = ppCustomer.SelectedCustomer as CustomerSync;
                if (customer != null)
                {
                    Data.customer = customer;
                    Data.customerid = customer.customerid;
                    MessagingCenter.Send<object, MessageInfo>(this, "SaleVoucher", new MessageInfo { MsgType = "Save", Obj = Data });
                }
                else
                {
                    Data.customer = null;
                    Data.customerid = null;
                    MessagingCenter.Send<object, MessageInfo>(this, "SaleVoucher", new MessageInfo { MsgType = "Save", Obj = Data });
                }
            };

            // Padding differs per platform: Android pulls the bottom in by 5, iOS adds 5 and other
            // platforms use none.
            var slCustomer = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = Device.RuntimePlatform == Device.Android ? new Thickness(5, 0, 5, -5) : Device.RuntimePlatform == Device.iOS ? new Thickness(5, 0, 5, 5) : new Thickness(), Children = { new Label { Text = AppResources.Customer + " : ", FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"] }, ppCustomer } };
            slCustomer.SetBinding(IsVisibleProperty, "IsVisibleCustomer");

            // The sale person picker shows "id , name". Picking only updates the text; the choice
            // is written to Data and saved when the picker popup closes.
            var ppSalePerson = new Controls.PopupPicker() { DisplayMember = "salepersonid", ExtraDisplayMember = "name", ClearBtnVisible = true, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            ppSalePerson.SetBinding(PopupPicker.ItemsSourceProperty, "SalePerson");
            ppSalePerson.SetBinding(PopupPicker.SelectedItemProperty, "Data.salePerson");
            ppSalePerson.SetBinding(PopupPicker.IsEnableProperty, "IsEditable");
            ppSalePerson.SelectedItemChanged += (sd, er) =>
            {
                if (ppSalePerson.SelectedItem is SalePerson saleperson)
                {
                    ppSalePerson.Text = GenerateSaPerData(saleperson);
                }
            };
            ppSalePerson.PopupClosed += (sd, er) =>
            {
                if (ppSalePerson.SelectedItem is SalePerson saleperson)
                {
                    ppSalePerson.Text = GenerateSaPerData(saleperson);
                    Data.salePerson = saleperson;
                    Data.salepersonid = saleperson.salepersonid;
                    MessagingCenter.Send<object, MessageInfo>(this, "SaleVoucher", new MessageInfo { MsgType = "Save", Obj = Data });
                }
            };
            // Clearing writes a null sale person and id and saves, but only once the picker no
            // longer holds a SalePerson. A clear that leaves a selection changes nothing.
            ppSalePerson.ClearTapped += (sd, er) =>
            {
                if (!(ppSalePerson.SelectedItem is SalePerson))
                {
                    Data.salePerson = null;
                    Data.salepersonid = null;
                    MessagingCenter.Send<object, MessageInfo>(this, "SaleVoucher", new MessageInfo { MsgType = "Save", Obj = Data });
                }
            };

            var slSaleperson = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = Device.RuntimePlatform == Device.Android ? new Thickness(5, 0, 5, -5) : Device.RuntimePlatform == Device.iOS ? new Thickness(5, 0, 5, 5) : new Thickness(), Children = { new Label { Text = AppResources.SalePerson + " : ", FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"] }, ppSalePerson } };
            slSaleperson.SetBinding(IsVisibleProperty, "IsVisibleSalePerson");

            var lbnote = new Label { Text = AppResources.Note + " : ", FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"] };
            var etNote = new Entry { MaxLength = 50, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            // The note is bound two-way to Data.note, limited to 50 characters, and saved each
            // time the entry loses focus rather than on every keystroke.
            etNote.SetBinding(Entry.TextProperty, "Data.note", BindingMode.TwoWay);
            etNote.SetBinding(Entry.IsEnabledProperty, "IsEditable");
            etNote.Unfocused += (sd, er) =>
            {
                MessagingCenter.Send<object, MessageInfo>(this, "SaleVoucher", new MessageInfo { MsgType = "Save", Obj = Data });
            };
            var slNote = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = Device.RuntimePlatform == Device.Android ? new Thickness(5, 0, 5, 5) : Device.RuntimePlatform == Device.iOS ? new Thickness(5, 0, 5, 5) : new Thickness(), Children = { lbnote, etNote } };

            // Column header matching the row layout below: description on the left and a 150-wide
            // amount column on the right.
            var header1 = new Grid { RowSpacing = 0, Padding = new Thickness(10, 5), BackgroundColor = Color.Transparent };
            header1.RowDefinitions.Add(new RowDefinition { Height = 30 });
            header1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header1.ColumnDefinitions.Add(new ColumnDefinition { Width = 150 });
            var label011 = new Label { Text = AppResources.Description, Style = (Style)Application.Current.Resources["BoldTextStyle"], FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Start };
            var label021 = new Label { Text = AppResources.Amount, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            header1.Children.Add(label011, 0, 0);
            header1.Children.Add(label021, 1, 0);
            var header2 = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Margin = 5, Content = new StackLayout { Children = { header1 } } };


            // Detail line list. RecycleElement reuses cells, so everything a cell shows has to
            // come from bindings on the line.
            listview = new ListView(ListViewCachingStrategy.RecycleElement) { HasUnevenRows = true };
            // Each row shows the name and unit with the amount to the right. Below them come qty x
            // price and the discount and tax parts, which HideZeroLabel hides when they are zero.
            listview.ItemTemplate = new DataTemplate(() =>
            {
                var grid1 = new Grid { RowSpacing = 0, Padding = new Thickness(10, 5), HorizontalOptions = LayoutOptions.FillAndExpand };
                grid1.RowDefinitions.Add(new RowDefinition { Height = 25 });
                grid1.RowDefinitions.Add(new RowDefinition { Height = 25 });

                grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });

                var lbName = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.CenterAndExpand };
                lbName.SetBinding(Label.TextProperty, "item_name");

                var lbUnit = new HideEmptyLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, WidthRequest = 60 };
                lbUnit.SetBinding(Label.TextProperty, "item.unit", stringFormat: "/{0}");

                var lbNameUnit = new Grid { RowSpacing = 0, ColumnSpacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand };
                lbNameUnit.RowDefinitions.Add(new RowDefinition { Height = 25 });
                lbNameUnit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                lbNameUnit.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
                lbNameUnit.Children.Add(lbName, 0, 0);
                lbNameUnit.Children.Add(lbUnit, 1, 0);

                var lbQty = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
                lbQty.SetBinding(Label.TextProperty, "qty", stringFormat: Options.options.QtDecFormat);
                var lbx = new Label { Text = " x ", Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
                var lbPrice = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
                lbPrice.SetBinding(Label.TextProperty, "price", stringFormat: Options.options.SpDecFormat);
                // Read each time a cell is created, so the discount suffix follows
                // Data.discounttype at that moment: "a" marks a plain amount and any other value a
                // percent.
                var discformat = Data.discounttype == "a" ? "- (" + Options.options.DcDecFormat + "disc.)" : "- (" + Options.options.DcDecFormat + "%disc.)";
                var lbDiscount = new HideZeroLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
                lbDiscount.SetBinding(Label.TextProperty, "discount", stringFormat: discformat);
                var lbTax = new HideZeroLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
                lbTax.SetBinding(Label.TextProperty, "tax", stringFormat: "+ (" + Options.options.TxDecFormat + "%tax)");

                var lbAmount = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.CenterAndExpand };
                lbAmount.SetBinding(Label.TextProperty, "lineamount", stringFormat: Options.options.SpDecFormat);

                var detailGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = 25 });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                detailGrid.Children.Add(lbQty, 0, 0);
                detailGrid.Children.Add(lbx, 1, 0);
                detailGrid.Children.Add(lbPrice, 2, 0);
                detailGrid.Children.Add(lbDiscount, 3, 0);
                detailGrid.Children.Add(lbTax, 4, 0);

                grid1.Children.Add(lbNameUnit, 0, 0);
                grid1.Children.Add(lbAmount, 1, 0);
                grid1.Children.Add(detailGrid, 0, 1);
                Grid.SetColumnSpan(detailGrid, 2);
                var mainView = new StackLayout();
                mainView.Children.Add(grid1);

                // Row content follows the list's width.
                mainView.SetBinding(WidthRequestProperty, new Binding("Width", source: listview));

                var btnDelete = new MyButton
                {
                    WidthRequest = 60,
                    HeightRequest = 60,
                    BackgroundColor = Color.Red,
                    ImageSource = ImageSource.FromFile("delete.png"),
                    VerticalOptions = LayoutOptions.Center,
                    Command = new Command(OnDelButtonCommand),
                    CornerRadius = 0
                };
                btnDelete.SetBinding(Button.CommandParameterProperty, ".");
                // The source is the BindingContext at cell creation, which is this control, so the
                // delete button follows IsEditable rather than the line.
                btnDelete.SetBinding(IsVisibleProperty, new Binding("IsEditable", source: BindingContext, mode: BindingMode.TwoWay));


                // The delete button is supplied as the cell's ContextTemplate, and taps on the row
                // go to ViewCell_TappedItem.
                var cell = new BaseActionViewCell
                {
                    Content = mainView,
                    ContextTemplate = new DataTemplate(() =>
                    {
                        var template = new StackLayout
                        {
                            Spacing = 0,
                            HorizontalOptions = LayoutOptions.Start,
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                btnDelete
                            }
                        };

                        return template;
                    })
                };
                cell.TappedItem += ViewCell_TappedItem;
                return cell;
            });

            // Rows come from Data.voucherDetail.
            listview.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Data.voucherDetail");

            // Totals footer; both labels use the Options number formats.
            var lbTotalQty = new Label { FontSize = 16, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Start, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
            lbTotalQty.SetBinding(Label.TextProperty, "TotalQty", stringFormat: AppResources.TotalQty + " : " + Options.options.QtDecFormat);
            var lbTotalAmt = new Label { FontSize = 18, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.End, TextColor = (Color)Application.Current.Resources["ColorPrimary"], Style = (Style)Application.Current.Resources["BoldTextStyle"] };
            lbTotalAmt.SetBinding(Label.TextProperty, "TotalAmt", stringFormat: AppResources.Total + " : " + Options.options.SpDecFormat);

            var footer = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Margin = 5, Content = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 5, Children = { lbTotalQty, lbTotalAmt } } };

            // Top to bottom: red bar, title, date, customer, sale person, note, column header,
            // list, totals and the popup buttons.
            var mainPanel = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                Spacing = 0,
                Children = {
                    boxview,
                    slTitle,
                    bxLine1,
                    slDate,
                    slCustomer,
                    slSaleperson,
                    slNote,
                    header2,
                    listview,
                    footer,
                    bxLine2,
                    slPopupTitle
                }
            };

            Content = mainPanel;
        }

        /// <summary>
        /// Scrolls the list to its last line without animation. It does nothing when the list is
        /// not built yet or the items are null or empty.
        /// </summary>
        private void ScrollToBottom()
        {
            if (listview == null)
            {
                return;
            }
            var last = ((IEnumerable<object>)listview.ItemsSource)?.LastOrDefault();

            if (last != null)
            {
                listview.ScrollTo(last, ScrollToPosition.End, animated: false);
            }
        }

        /// <summary>
        /// Removes every line whose detailno matches the deleted row, then tells the owner and
        /// sends a Save. Nothing happens when the parameter is not a line or no line has that
        /// detailno.
        /// </summary>
        private void OnDelButtonCommand(object parameter)
        {
            var deletedRow = parameter as SaleVoucherDetail;

            if (deletedRow == null) { return; }

            var index = Data.voucherDetail.IndexOf(Data.voucherDetail.FirstOrDefault(d => d.detailno == deletedRow.detailno));

            if (index >= 0)
            {
                Data.voucherDetail = Data.voucherDetail.Where(d => d.detailno != deletedRow.detailno).ToArray();
                OnDataChanged?.Invoke("VoucherDetailDelete", Data);
                MessagingCenter.Send<object, MessageInfo>(this, "SaleVoucher", new MessageInfo { MsgType = "Save", Obj = Data });
            }
        }
        /// <summary>
        /// Opens the edit popup for a tapped line. The IsTappedListRow flag blocks a second tap
        /// while the popup is built. It also stops the price-type handler from replacing the line's
        /// stored price, discount and tax while the picker is filled. Nothing opens while
        /// IsEditable is false.
        /// </summary>
        private async void ViewCell_TappedItem(object obj)
        {
            if (IsTappedListRow)
            {
                return;
            }
            IsTappedListRow = true;

            if (!IsEditable)
            {
                IsTappedListRow = false;
                return;
            }

            IsVisibleWarningMsg = false;

            SelectedDetail = obj as SaleVoucherDetail;

            if (SelectedDetail == null)
            {
                return;
            }

            // The picker starts on the line's stored price type; it is null when PriceTypes has no
            // entry with that priceid.
            SelectedPriceType = PriceTypes.FirstOrDefault(pt => pt.priceid == SelectedDetail.priceid);

            // The popup edits clones of the line's expiry rows and product codes, so closing
            // discards changes and only Apply copies them back. The checks are given the line's
            // qty because Qty may still hold the previous line's value at this point.
            Expires = Functions.CloneObj(SelectedDetail.expires);

            TempExpire = Functions.CloneObj(Expires);
            CheckRequireForExpire(SelectedDetail.qty);

            ProductCodes = SelectedDetail.productCodes.Select(a => Functions.CloneObj(a)).ToArray();

            TempProductCodes = ProductCodes.Select(a => Functions.CloneObj(a)).ToArray();

            CheckRequireForProCode(SelectedDetail.qty);

            var bxLine1 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var bxLine2 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            // Only one of the two shows: Expire for items tracked by expiry, Product Code for the
            // rest. Page_SizeChanged later hides both on non-phone layouts.
            btnProCode = new MyButton { IsVisible = !SelectedDetail.item.expire, Style = (Style)Application.Current.Resources["ButtonStyle"], Text = "Product Code", WidthRequest = 150, HorizontalOptions = LayoutOptions.End, BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"] };
            btnProCode.Clicked += BtnProCode_Clicked;
            btnExpire = new MyButton { IsVisible = SelectedDetail.item.expire, Style = (Style)Application.Current.Resources["ButtonStyle"], Text = "Expire", WidthRequest = 150, HorizontalOptions = LayoutOptions.End, BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"] };
            btnExpire.Clicked += BtnExp_Clicked;

            var layout1 = new StackLayout { Padding = 10, Orientation = StackOrientation.Horizontal, Children = { new Label { Text = AppResources.Edit, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] }, new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center, Children = { btnProCode, btnExpire } } } };

            var lbNameTitle = new Label { Text = AppResources.Name, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
            FlexLayout.SetGrow(lbNameTitle, 0.3f);
            var etName = new Entry { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            FlexLayout.SetGrow(etName, 1f);
            // Name is set after binding so the entry shows the line's current item name.
            etName.SetBinding(Entry.TextProperty, nameof(Name), mode: BindingMode.TwoWay);
            Name = SelectedDetail.item_name;
            var flName = new FlexLayout { Margin = new Thickness(0, -5, 0, 0), Direction = FlexDirection.Row, Children = { lbNameTitle, etName } };

            var lbBarcodeTitle = new Label { Text = AppResources.Barcode, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
            FlexLayout.SetGrow(lbBarcodeTitle, 0.3f);
            var lbBarcode = new Label { Text = SelectedDetail.product_barcode, Style = (Style)Application.Current.Resources["TextStyle"], FontSize = 16 };
            FlexLayout.SetGrow(lbBarcode, 1f);
            var flBarcode = new FlexLayout { Padding = new Thickness(0, 5, 0, 5), Children = { lbBarcodeTitle, lbBarcode } };

            // Price is editable only when the current user has an "EditableSalePriceInVoucher"
            // permission with allow_to_edit. A missing permission list or entry means read-only.
            // This flag swaps the price label for the entry.
            var isPriceEditable = Variables.CurrentUser.permissions?.FirstOrDefault(p => p.formid == "EditableSalePriceInVoucher")?.allow_to_edit ?? false;

            var lbPriceTitle = new Label { Text = AppResources.Price, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
            FlexLayout.SetGrow(lbPriceTitle, 0.3f);
            var ppPriceType = new MyPicker
            {
                ItemsSource = PriceTypes,
                DisplayMember = "price_name",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End
            };
            ppPriceType.SetBinding(MyPicker.SelectedItemProperty, "SelectedPriceType");
            // Picking another price type looks up that item's price for the type and loads the
            // price, plus the discount and tax when Options enables them. A percent discount above
            // 100 is taken as 0. When no price is found, the fields stay as they are; clearing the
            // picker zeroes all three.
            ppPriceType.SelectedItemChanged += async (sd, er) =>
            {
                if (IsTappedListRow)
                {
                    return;
                }

                if (er.SelectedItem is PriceType pt && SelectedDetail != null)
                {
                    var item = await DataAccess.ItemPrice.GetAsync(SelectedDetail.item.itemid, pt.priceid);
                    if (item == null)
                    {
                        return;
                    }
                    Price = item.price;
                    Discount = Options.options.IsSpDis ? Data.discounttype == "p" && item.discount > 100 ? 0 : item.discount : 0;
                    Tax = Options.options.IsSpTax ? item.tax : 0;
                }
                else
                {
                    Price = 0;
                    Discount = 0;
                    Tax = 0;
                }
            };
            var lbPrice = new Label
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 18,
                IsVisible = !isPriceEditable
            };
            lbPrice.SetBinding(Label.TextProperty, "Price", stringFormat: Options.options.SpDecFormat, mode: BindingMode.TwoWay);
            ePrice = new NumericEntry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FormatString = Options.options.SpDecFormat,
                IsVisible = isPriceEditable
            };
            ePrice.SetBinding(NumericEntry.NumberValueProperty, "Price", mode: BindingMode.TwoWay);
            Price = SelectedDetail.price;
            // Each edit of price, qty, discount or tax recomputes Amount through AssignAmount.
            ePrice.NumberValueChanged += (sd, er) => { AssignAmount(); };
            var slPrice = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Children = { ppPriceType, lbPrice, ePrice } };
            FlexLayout.SetGrow(slPrice, 1f);
            var flPrice = new FlexLayout { Padding = new Thickness(0, 5, 0, 5), Children = { lbPriceTitle, slPrice } };

            var lbQtyTitle = new Label { Text = AppResources.Qty, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
            FlexLayout.SetGrow(lbQtyTitle, 0.3f);
            eQty = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FormatString = Options.options.QtDecFormat
            };
            eQty.SetBinding(NumericEntry.NumberValueProperty, "Qty", mode: BindingMode.TwoWay);
            Qty = SelectedDetail.qty;
            eQty.NumberValueChanged += (sd, er) => { AssignAmount(); };
            var btnQtyMinus = new Button
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Text = "-",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16
            };
            // Minus lowers qty by 1 and is ignored below 1, so this button never makes qty
            // negative; 0.5, for example, stays 0.5.
            btnQtyMinus.Clicked += (sd, er) =>
            {
                if (Qty < 1)
                {
                    return;
                }

                Qty--;
                AssignAmount();
            };
            var btnQtyPlus = new Button
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Text = "+",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16
            };
            btnQtyPlus.Clicked += (sd, er) =>
            {
                // Plus raises qty by 1 with no upper limit.
                Qty++;
                AssignAmount();
            };
            var slQty = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { btnQtyMinus, eQty, btnQtyPlus } };
            FlexLayout.SetGrow(slQty, 1f);
            var flQty = new FlexLayout { Children = { lbQtyTitle, slQty } };

            var lbDisTitle = new Label { Text = AppResources.Dis, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
            FlexLayout.SetGrow(lbDisTitle, 0.3f);
            var etDiscount = new NumericEntry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = Data.discounttype == "p" ? TextAlignment.Center : TextAlignment.End,
                FormatString = Options.options.DcDecFormat
            };
            etDiscount.SetBinding(NumericEntry.NumberValueProperty, "Discount", mode: BindingMode.TwoWay);
            Discount = SelectedDetail.discount;
            etDiscount.NumberValueChanged += (sd, er) => { AssignAmount(); };
            // For percent discounts, a value over 100 is cut to 100 when the entry loses focus,
            // and the amount is recomputed. Apply repeats this check.
            etDiscount.Unfocused += (sd, er) =>
            {
                if (Data.discounttype == "p" && Discount > 100)
                {
                    Discount = 100;
                    AssignAmount();
                }
            };
            var btnDisMinus = new Button
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Text = "-",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16,
                IsVisible = Data.discounttype == "p"
            };
            // Minus lowers the discount by 5 and floors it at 0: 12 becomes 7 and 3 becomes 0,
            // while values below 1 are left alone. The step buttons and % sign appear only for
            // percent discounts.
            btnDisMinus.Clicked += (sd, er) =>
            {
                if (Discount < 1)
                {
                    return;
                }

                Discount = Discount < 5 ? 0 : Discount - 5;
                AssignAmount();
            };
            var btnDisPlus = new Button
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Text = "+",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16,
                IsVisible = Data.discounttype == "p"
            };
            btnDisPlus.Clicked += (sd, er) =>
            {
                // Plus adds 5 with no cap here; the 100 limit is applied when the entry loses
                // focus and on Apply.
                Discount += 5;
                AssignAmount();
            };
            var lbDisPercent = new Label
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                Text = "%",
                IsVisible = Data.discounttype == "p"
            };
            var slDiscount = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { btnDisMinus, etDiscount, lbDisPercent, btnDisPlus } };
            FlexLayout.SetGrow(slDiscount, 1f);
            // The discount row appears only when Options.options.IsSpDis is on, just as the tax
            // row needs IsSpTax.
            var flDiscount = new FlexLayout { IsVisible = Options.options.IsSpDis, Children = { lbDisTitle, slDiscount } };

            var lbTaxTitle = new Label { Text = AppResources.Tax, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
            FlexLayout.SetGrow(lbTaxTitle, 0.3f);
            var etTax = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FormatString = Options.options.TxDecFormat
            };
            etTax.SetBinding(NumericEntry.NumberValueProperty, "Tax", mode: BindingMode.TwoWay);
            Tax = SelectedDetail.tax;
            etTax.NumberValueChanged += (sd, er) => { AssignAmount(); };
            var btnTaxMinus = new Button
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Text = "-",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16
            };
            // Tax minus works like discount minus: 7 becomes 2, 4 becomes 0, and values below 1
            // stay unchanged.
            btnTaxMinus.Clicked += (sd, er) =>
            {
                if (Tax < 1)
                {
                    return;
                }

                Tax = Tax < 5 ? 0 : Tax - 5;
                AssignAmount();
            };
            var btnTaxPlus = new Button
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Text = "+",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16
            };
            btnTaxPlus.Clicked += (sd, er) =>
            {
                // Plus adds 5 percent with no upper limit.
                Tax += 5;
                AssignAmount();
            };
            var lbTaxPercent = new Label
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                Text = "%",
                FontSize = 16
            };
            var slTax = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { btnTaxMinus, etTax, lbTaxPercent, btnTaxPlus } };
            FlexLayout.SetGrow(slTax, 1f);
            var flTax = new FlexLayout { Children = { lbTaxTitle, slTax }, IsVisible = Options.options.IsSpTax };

            var lbAmountTitle = new Label { Text = AppResources.Amount, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
            FlexLayout.SetGrow(lbAmountTitle, 0.3f);
            eAmount = new NumericEntry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FormatString = Options.options.SpDecFormat
            };
            FlexLayout.SetGrow(eAmount, 1f);
            eAmount.SetBinding(NumericEntry.NumberValueProperty, "Amount", mode: BindingMode.TwoWay);
            Amount = SelectedDetail.lineamount;
            // Typing an amount works qty backwards through AssignQty. Leaving the entry recomputes
            // the amount from that qty with IsAmtUnfocused set, so the minimum-amount rule in
            // AssignAmount runs only here.
            eAmount.NumberValueChanged += (sd, er) => { AssignQty(); };
            eAmount.Unfocused += (sd, er) =>
            {
                IsAmtUnfocused = true;
                AssignAmount();
                IsAmtUnfocused = false;
            };
            var flAmount = new FlexLayout { Children = { lbAmountTitle, eAmount } };

            // The left half holds the editable fields. The right half holds the expiry list for
            // expiry-tracked items and the product-code list for the rest.
            slBodyLeft = new ScrollView()
            {
                Content = new StackLayout
                {
                    Children = {
                        flName,
                        flBarcode,
                        flPrice,
                        flQty,
                        flDiscount,
                        flTax,
                        flAmount
                    },
                    Padding = 10
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            slBodyRight = new StackLayout
            {
                Children =
                {
                    new Label{ Style = (Style)Application.Current.Resources["BoldTextStyle"], Text = SelectedDetail.item.expire ? AppResources.ExpireDate : AppResources.ProductCodes }
                    ,SelectedDetail.item.expire ? InitExpireListview() : InitProCodeListView()
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 10
            };

            // Two equal columns. On phones, Page_SizeChanged stretches the left half over both and
            // hides the right.
            var slBodyGrid = new Grid { RowSpacing = 0, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } } };
            slBodyGrid.Children.Add(slBodyLeft, 0, 0);
            slBodyGrid.Children.Add(slBodyRight, 1, 0);

            // Stock balance appears only when the feature is on and the line has an item id. The
            // balance is awaited before the popup opens.
            if (Variables.IsStockBalanceOn && SelectedDetail?.itemid != null)
            {
                var lbTitle = new Label { Text = $"{AppResources.StockBalance} : ", Style = (Style)Application.Current.Resources["TextStyle"], HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0, 0, 5, 0) };
                lbTitle.SetBinding(Label.TextColorProperty, "IsValidStockBalance");
                var lbValue = new Controls.NumericLabel { TextColor = Color.Black, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Center };
                lbValue.SetBinding(Label.TextColorProperty, "IsValidStockBalance");
                lbValue.SetBinding(Label.TextProperty, "StockBalance", stringFormat: Options.options.QtDecFormat);
                slStockBalance = new StackLayout { Children = { lbTitle, lbValue }, Padding = 0, Spacing = 0, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center };

                StockBalance = await Functions.GetItemBalance(SelectedDetail.itemid.Value);
            }

            MyButton btnClose = new MyButton { Style = (Style)Application.Current.Resources["CancelButton"], HorizontalOptions = LayoutOptions.EndAndExpand };
            btnClose.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };

            MyButton btnApply = new MyButton { Style = (Style)Application.Current.Resources["SaveButton"], HorizontalOptions = LayoutOptions.End };
            btnApply.Clicked += async (sd, er) =>
            {
                // For expiry-tracked items, Apply first requires the expiry row quantities to add
                // up exactly to the qty field; qty 10 with rows of 4 and 3 is refused with an
                // alert and the popup stays open.
                if (SelectedDetail.item.expire)
                {
                    if (Qty != Expires.Sum(e => e.qty))
                    {
                        await Functions.DisplayAlert($"Please fill expiry date for {Qty} quantities.");
                        return;
                    }
                }

                // A qty of zero removes the line from the voucher instead of updating it.
                if (Qty == 0)
                {
                    var index = Data.voucherDetail.IndexOf(Data.voucherDetail.FirstOrDefault(s => s.detailno == SelectedDetail.detailno));

                    if (index >= 0)
                    {
                        Data.voucherDetail = Data.voucherDetail.Where(d => d.detailno != SelectedDetail.detailno).ToArray();
                        OnDataChanged?.Invoke("VoucherDetailDelete", Data);
                    }
                }
                else
                {
                    // The percent discount is cut to 100 before the product-code checks.
                    // ValidateBarcode re-validates the product-code entries built on non-phone
                    // layouts. Then the warning is refreshed, and a failed check or more codes
                    // than qty blocks the apply.
                    if (Data.discounttype == "p" && Discount > 100)
                    {
                        Discount = 100;
                        AssignAmount();
                    }
                    ValidateBarcode?.Invoke();

                    SetWarningVisible();
                    if (!IsProCodeValid || IsVisibleWarningMsg)
                    {
                        await Functions.DisplayAlert("Please fill product codes.");
                        return;
                    }

                    // Only after all checks pass are the popup values copied into the line. Blank
                    // product codes and undated expiry rows are dropped.
                    SelectedDetail.item_name = Name;
                    SelectedDetail.priceid = SelectedPriceType.priceid;
                    SelectedDetail.price = Price;
                    SelectedDetail.qty = Qty;
                    SelectedDetail.discount = Discount;
                    SelectedDetail.tax = Tax;
                    SelectedDetail.lineamount = Amount;

                    SelectedDetail.productCodes = ProductCodes.Where(pc => !string.IsNullOrWhiteSpace(pc.product_code)).ToArray();
                    SelectedDetail.expires = Expires.Where(ep => ep.expire.HasValue).ToArray();

                    // The line is put back at the position of its detailno, the totals are
                    // recomputed and the owner is told.
                    var index = Data.voucherDetail.IndexOf(Data.voucherDetail.FirstOrDefault(data => data.detailno == SelectedDetail.detailno));

                    if (index >= 0)
                    {
                        Data.voucherDetail[index] = SelectedDetail;
                    }
                    CalculateTotal();
                    OnDataChanged?.Invoke("ChangeDetail", null);
                }

                // Both branches save the whole voucher and close the popup; the failed checks
                // above returned earlier and left the popup open.
                MessagingCenter.Send<object, MessageInfo>(this, "SaleVoucher", new MessageInfo { MsgType = "Save", Obj = Data });
                await PopupNavigation.Instance.PopAsync(true);
            };

            var footer1 = new StackLayout { Padding = 10, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal, Children = { btnClose, btnApply } };

            // When stock balance is on, it goes first in the footer, before Close and Apply.
            if (Variables.IsStockBalanceOn)
            {
                footer1.Children.Insert(0, slStockBalance);
            }

            Frame frame = new Frame
            {
                Content = new StackLayout
                {
                    Children = {
                        layout1,
                        bxLine1,
                        slBodyGrid,
                        bxLine2,
                        footer1
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            // Tapping the background does not close the popup; from this code only Close and Apply
            // pop it.
            itemDetailPopup = new PopupPage { Content = frame, Padding = new Thickness(20), BindingContext = this, CloseWhenBackgroundIsClicked = false };
            itemDetailPopup.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };
            itemDetailPopup.Disappearing += (sd, er) =>
            {
            };
            // Page_SizeChanged applies the phone or wide arrangement each time the popup's size
            // changes.
            itemDetailPopup.SizeChanged += Page_SizeChanged;
            await PopupNavigation.Instance.PushAsync(itemDetailPopup, true);
            // The row selection is cleared and the tap guard released only after the popup has
            // been pushed, so the price-type handler stays inactive during setup.
            listview.SelectedItem = null;
            IsTappedListRow = false;
        }

        /// <summary>
        /// Adapts the open edit popup to the device class. On phones, the field column spans the
        /// whole width and the list column is hidden. The matching Product Code or Expire button
        /// then opens the list in a popup, and stock balance stacks vertically. Elsewhere both
        /// columns show, those buttons hide and stock balance runs horizontally.
        /// </summary>
        private void Page_SizeChanged(object sender, EventArgs e)
        {
            if (Variables.isPhone)
            {
                if (slBodyLeft != null)
                {
                    Grid.SetColumnSpan(slBodyLeft, 2);
                }
                if (slBodyRight != null)
                {
                    slBodyRight.IsVisible = false;
                }
                if (btnProCode != null)
                {
                    btnProCode.IsVisible = !SelectedDetail.item.expire;
                }
                if (btnExpire != null)
                {
                    btnExpire.IsVisible = SelectedDetail.item.expire;
                }

                if (Variables.IsStockBalanceOn)
                {
                    slStockBalance.Orientation = StackOrientation.Vertical;
                }
            }
            else
            {
                if (slBodyLeft != null)
                {
                    Grid.SetColumnSpan(slBodyLeft, 1);
                }
                if (slBodyRight != null)
                {
                    slBodyRight.IsVisible = true;
                }
                if (btnProCode != null)
                {
                    btnProCode.IsVisible = false;
                }
                if (btnExpire != null)
                {
                    btnExpire.IsVisible = false;
                }

                if (Variables.IsStockBalanceOn)
                {
                    slStockBalance.Orientation = StackOrientation.Horizontal;
                }
            }
        }

        #region Validation For Phone

        /// <summary>
        /// Works qty backwards from a typed amount. Discount and tax are computed with the current
        /// qty. If the amount differs from the computed one and price is not zero, qty becomes
        /// (amount + discount − tax) / price and any discount is set to zero. For example, price
        /// 10, qty 2 and no discount or tax with a typed amount of 35 give qty 3.5. A zero price
        /// leaves qty unchanged.
        /// </summary>
        private void AssignQty()
        {
            var disc = Data.discounttype == "p" ? Math.Floor(Price * (Discount / 100) * Qty) : Discount * Qty;
            var tax = (Price * Qty - disc) * (Tax / 100);
            var amt = Price * Qty + tax - disc;
            if (Amount != amt && Price != 0)
            {
                Qty = (Amount + disc - tax) / Price;

                if (Discount > 0)
                {
                    Discount = 0;
                }
            }
        }

        /// <summary>
        /// Computes the line amount. A percent discount is floor(price × percent / 100 × qty), and
        /// a plain one is discount × qty. Tax is a percent of the discounted subtotal. For example,
        /// price 100, qty 3, a 10 percent discount and 5 percent tax give discount 30, tax 13.5 and
        /// amount 283.5.
        /// </summary>
        private void AssignAmount()
        {
            var disc = Data.discounttype == "p" ? Math.Floor(Price * (Discount / 100) * Qty) : Discount * Qty;
            var tax = (Price * Qty - disc) * (Tax / 100);
            // With a whole-number qty format, the qty in the amount is rounded by Math.Round's
            // default to-even rule (2.5 gives 2). The discount and tax above still use the
            // unrounded qty.
            var qty = Options.options.QtDecFormat == "{0:N0}" ? Math.Round(Qty) : Qty;
            Amount = Price * qty + tax - disc;

            // Only when leaving the amount entry with a whole-number qty format, an amount below
            // one unit price is raised to the price. For example, typing 40 at price 100 gives qty
            // 0.4, which rounds to 0, so the amount ends at 100.
            if (IsAmtUnfocused)
                if (Options.options.QtDecFormat == "{0:N0}")
                    if (Amount < Price)
                    {
                        Amount = Price;
                    }
        }

        /// <summary>
        /// Builds the title from data.svlock: a lock symbol when locked, then the voucher id alone
        /// on phones, or VoucherType, " : " and the id elsewhere.
        /// </summary>
        private void AssignTitle()
        {
            if (data == null)
            {
                return;
            }
            VoucherId = (data.svlock ? "🔒" : "") + (Variables.isPhone ? data.voucherid : (VoucherType + " : " + data.voucherid));
        }

        /// <summary>
        /// Any invtype other than "s" gets the SRVoucherID label and shows the red bar on phones;
        /// "s" hides the bar and uses the SaleVoucherID label.
        /// </summary>
        private void ChangeVoucherType(string type)
        {
            if (type != "s")
            {
                if (Variables.isPhone)
                {
                    boxview.IsVisible = true;
                }
                VoucherType = AppResources.SRVoucherID;
            }
            else
            {
                boxview.IsVisible = false;
                VoucherType = AppResources.SaleVoucherID;
            }
        }

        /// <summary>
        /// Runs on every layout pass: hides the red bar on non-phone layouts and rebuilds the title
        /// before laying out the children.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (!Variables.isPhone)
            {
                boxview.IsVisible = false;
            }

            AssignTitle();
            base.LayoutChildren(x, y, width, height);
        }
        #endregion
        #region Product Codes&Expire

        /// <summary>
        /// Blank product code row for the open line, with detailno 1 when no line is selected.
        /// </summary>
        private SaleVoucherDetailProductCode GetNewObjProductCode() => new SaleVoucherDetailProductCode { voucherid = Data.voucherid, detailno = SelectedDetail != null ? SelectedDetail.detailno : 1, product_code = null };

        private SaleVoucherDetailExpire GetNewObjExpire()
        {
            var expireline = Expires.Length == 0 ? 1 : Expires.Max(e => e.expireline) + 1;
            return new SaleVoucherDetailExpire { voucherid = Data.voucherid, detailno = SelectedDetail != null ? SelectedDetail.detailno : 1, expireline = expireline, qty = Qty - (Expires.Sum(e => e.qty)), expire = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59) };
        }

        /// <summary>
        /// True when a non-blank code occurs more than once in ProductCodes. The entry's own row
        /// counts, so a single match is not a duplicate. With codes A, A, B, the check gives true
        /// for A and false for B.
        /// </summary>
        private bool CheckProCodeExist(string newTextValue)
        {
            if (string.IsNullOrWhiteSpace(newTextValue) == false)
                if (ProductCodes.Where(pc => pc.product_code == newTextValue).ToArray().Length > 1)
                {
                    return true;
                }

            return false;
        }

        /// <summary>
        /// Valid when there are no codes, or when every code is non-blank and occurs once.
        /// </summary>
        private void AssignIsProCodeValid(MyEntry entry) => IsProCodeValid = ProductCodes.Length == 0 || ProductCodes.All(pc => string.IsNullOrWhiteSpace(pc.product_code) == false && CheckProCodeExist(pc.product_code) == false);
        #endregion
        /// <summary>
        /// Opens a camera scanner popup for one product-code entry. The first result is written to
        /// the entry's text and closes the popup. Turning IsScanning off on the main thread makes
        /// later results from the same session return early.
        /// </summary>
        private async void InitializeProCodeScanner(MyEntry entry)
        {
            var scanner = new ZXingScannerView
            {
                IsScanning = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            scanner.OnScanResult += (result) => Device.BeginInvokeOnMainThread(async () =>
            {
                if (!scanner.IsScanning)
                {
                    return;
                }
                scanner.IsScanning = false;
                entry.Text = result.Text;
                await PopupNavigation.Instance.PopAsync(true);
            });

            var overlay = new ZXingDefaultOverlay();

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { scanner, overlay }
            };

            var btnClose = new MyButton { Style = (Style)Application.Current.Resources["CancelButton"] };
            btnClose.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            var footer = new StackLayout { Children = { btnClose }, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(10, 5, 10, 10) };
            PopupPage popupAmountChecking = new PopupPage();
            popupAmountChecking.Content = new StackLayout
            {
                Children = { grid, footer },
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            await PopupNavigation.Instance.PushAsync(popupAmountChecking, true);
        }
        #region ListViewDetail

        /// <summary>
        /// Deletes one occurrence of the tapped code. Entries with the same detailno and code are
        /// collected and one is dropped; the rest are added after the other codes of that detailno.
        /// Deleting A from A, A, B leaves B, A. Entries with a different detailno are not kept.
        /// </summary>
        private void OnProCodeDelButtonCommand(object obj)
        {
            var deletedRow = obj as SaleVoucherDetailProductCode;

            if (deletedRow == null) { return; }

            var tempList = ProductCodes.Where(pc => pc.detailno == deletedRow.detailno && pc.product_code == deletedRow.product_code).ToList();
            if (tempList.Count > 0)
            {
                tempList.RemoveAt(0);
                ProductCodes = ProductCodes.Where(pc => pc.detailno == deletedRow.detailno && pc.product_code != deletedRow.product_code).ToArray();
                ProductCodes = ProductCodes.Add(tempList.ToArray());
            }
            // After the change, the clone, the add button, the list height and the duplicate
            // warning are refreshed.
            TempProductCodes = ProductCodes.Select(a => Functions.CloneObj(a)).ToArray();

            CheckRequireForProCode(Qty);
            SetWarningVisible();

        }

        /// <summary>
        /// Removes every expiry row with the tapped row's expireline, then refreshes the clone, the
        /// add button and the list height.
        /// </summary>
        private void OnExpireDelButtonCommand(object obj)
        {

            var deletedRow = obj as SaleVoucherDetailExpire;

            if (deletedRow == null) { return; }

            Expires = Expires.Where(ex => ex.expireline != deletedRow.expireline).ToArray();

            TempExpire = Expires.Select(a => Functions.CloneObj(a)).ToArray();
            CheckRequireForExpire(Qty);
        }

        /// <summary>
        /// The add button stays visible while qty exceeds the number of codes, such as 3 against 2.
        /// A fractional qty such as 2.5 with 2 codes also keeps it visible.
        /// </summary>
        private void CheckRequireForProCode(decimal qty)
        {
            IsVisibleAddBtn = qty > ProductCodes.Length;

            CalcPcLvHeight();
        }

        /// <summary>
        /// Compares against the summed expiry quantities: qty 10 with rows of 4 and 3 still shows
        /// the add button.
        /// </summary>
        private void CheckRequireForExpire(decimal qty)
        {
            IsVisibleAddBtnExp = qty > Expires.Sum(e => e.qty);
            CalcPcLvHeightExpire();
        }

        /// <summary>
        /// Warns only when there are more codes than qty; an equal count is fine.
        /// </summary>
        private void SetWarningVisible()
        {
            if (Qty < ProductCodes.Length)
            {
                IsVisibleWarningMsg = true;
            }
            else
            {
                IsVisibleWarningMsg = false;
            }
        }

        /// <summary>
        /// 45 units per row, so 4 rows ask for 180.
        /// </summary>
        private void CalcPcLvHeightExpire()
        {
            LvExpHeight = 45 * Expires.Length;
        }

        private void CalcPcLvHeight()
        {
            LvHeight = 45 * ProductCodes.Length;
        }


        /// <summary>
        /// Phone popup showing the product-code list from InitProCodeListView, bound to the same
        /// ProductCodes working copy as the edit popup. The guard ignores double taps until the
        /// popup is pushed. Close recomputes the list height before popping.
        /// </summary>
        private async void BtnProCode_Clicked(object sender, EventArgs e)
        {
            if (IsTappedProCode)
            {
                return;
            }
            IsTappedProCode = true;

            var layout1 = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label { Text = "Product Codes", FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] }
                }
            };

            var bxLine1 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var bxLine2 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            var body = new StackLayout
            {
                Children = { InitProCodeListView(true) },
                Padding = 10
            };

            MyButton btnClose = new MyButton { Style = (Style)Application.Current.Resources["CancelButton"], Text = AppResources.Close };
            btnClose.Clicked += async (sd, er) =>
            {
                CalcPcLvHeight();
                await PopupNavigation.Instance.PopAsync(true);
            };

            var footer1 = new StackLayout { Padding = 10, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal, Children = { btnClose } };

            Frame frame = new Frame
            {
                Content = new StackLayout
                {
                    Children = {
                        layout1,
                        bxLine1,
                        body,
                        bxLine2,
                        footer1
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center

            };

            PopupPage popupAmountChecking = new PopupPage { Content = frame, Padding = new Thickness(20), BindingContext = this, CloseWhenBackgroundIsClicked = false };
            popupAmountChecking.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };
            popupAmountChecking.Disappearing += (sd, er) =>
            {
            };
            await PopupNavigation.Instance.PushAsync(popupAmountChecking, true);
            IsTappedProCode = false;
        }

        /// <summary>
        /// Expiry counterpart of BtnProCode_Clicked: a 350-wide popup bound to the same Expires
        /// working copy. Close recomputes the expiry list height.
        /// </summary>
        private async void BtnExp_Clicked(object sender, EventArgs e)
        {
            if (IsTappedExpCode)
            {
                return;
            }
            IsTappedExpCode = true;

            var layout1 = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label { Text = "Expires", FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] }
                }
            };

            var bxLine1 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var bxLine2 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            var body = new StackLayout
            {
                Children = { InitExpireListview(true) },
                Padding = 10
            };

            MyButton btnClose = new MyButton { Style = (Style)Application.Current.Resources["CancelButton"], Text = AppResources.Close };
            btnClose.Clicked += async (sd, er) =>
            {
                CalcPcLvHeightExpire();
                await PopupNavigation.Instance.PopAsync(true);
            };

            var footer1 = new StackLayout { Padding = 10, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal, Children = { btnClose } };

            Frame frame = new Frame
            {
                Content = new StackLayout
                {
                    Children = {
                        layout1,
                        bxLine1,
                        body,
                        bxLine2,
                        footer1
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 350

            };

            PopupPage popupAmountChecking = new PopupPage { Content = frame, Padding = new Thickness(20), BindingContext = this, CloseWhenBackgroundIsClicked = false };
            popupAmountChecking.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };
            popupAmountChecking.Disappearing += (sd, er) =>
            {
            };
            await PopupNavigation.Instance.PushAsync(popupAmountChecking, true);
            IsTappedExpCode = false;
        }

        /// <summary>
        /// Builds the expiry list, bound to Expires with its height from LvExpHeight, plus the
        /// warning label and the add button. Each row holds a date picker, a qty entry bound
        /// two-way to the row's qty and a delete button.
        /// </summary>
        private StackLayout InitExpireListview(bool IsFromPopup = false)
        {
            var lvProCode = new ListView { HasUnevenRows = true, SeparatorVisibility = SeparatorVisibility.None, RowHeight = 60 };
            lvProCode.ItemTemplate = new DataTemplate(() =>
            {
                var dtExpire = new DatePicker
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                dtExpire.SetBinding(DatePicker.DateProperty, "expire");
                var btnDelete = new MyButton
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    BackgroundColor = Color.Red,
                    ImageSource = ImageSource.FromFile("delete.png"),
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Command = new Command(OnExpireDelButtonCommand),
                    Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 0, 5) : 0
                };
                btnDelete.SetBinding(Button.CommandParameterProperty, ".");
                var enterBarcode = new NumericEntry
                {
                    FormatString = Options.options.QtDecFormat,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Each text change in a row's qty re-evaluates the add button against the summed
                // row quantities.
                enterBarcode.TextChanged += (s, e) =>
                {
                    CheckRequireForExpire(Qty);
                };
                enterBarcode.SetBinding(NumericEntry.NumberValueProperty, "qty", mode: BindingMode.TwoWay);

                var layout = new Grid { RowSpacing = 0, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = 40 } } };
                layout.Children.Add(dtExpire, 0, 0);
                layout.Children.Add(enterBarcode, 1, 0);
                layout.Children.Add(btnDelete, 2, 0);

                return new ViewCell { View = new StackLayout { Children = { layout } } };
            });
            lvProCode.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Expires");
            lvProCode.SetBinding(HeightRequestProperty, "LvExpHeight");
            // Tapped rows are deselected at once, so the list never keeps a selection.
            lvProCode.ItemTapped += (sd, er) =>
            {
                lvProCode.SelectedItem = null;
            };

            CalcPcLvHeightExpire();
            var lbWarning = new Label { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.Red, Text = AppResources.ProductCodeWarning };
            lbWarning.SetBinding(IsVisibleProperty, "IsVisibleWarningMsg");

            var btnAddNewExp = new MyButton { Text = AppResources.AddExpire, WidthRequest = 200, BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"], Style = (Style)Application.Current.Resources["ButtonStyle"], VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.CenterAndExpand };
            btnAddNewExp.SetBinding(IsVisibleProperty, "IsVisibleAddBtnExp");
            // Adds one expiry row for the uncovered qty, guarded against double taps, then
            // refreshes the clone and the add button.
            btnAddNewExp.Clicked += (sd, er) =>
            {
                if (IsTappedAddBtn)
                {
                    return;
                }
                IsTappedAddBtn = true;

                Expires = Expires.Add(new SaleVoucherDetailExpire[] { GetNewObjExpire() });
                TempExpire = Expires.Select(a => Functions.CloneObj(a)).ToArray();
                CheckRequireForExpire(Qty);
                IsTappedAddBtn = false;
            };

            var mainLayout = new StackLayout { Children = { lvProCode, lbWarning, btnAddNewExp }, Padding = 0 };

            return mainLayout;
        }

        /// <summary>
        /// Builds the product-code list, bound to ProductCodes with its height from LvHeight, plus
        /// the warning label and the add button. Each row holds a code entry, a scanner icon and a
        /// delete button.
        /// </summary>
        private StackLayout InitProCodeListView(bool IsFromPopup = false)
        {
            var lvProCode = new ListView { HasUnevenRows = true, SeparatorVisibility = SeparatorVisibility.None, RowHeight = 60 };
            lvProCode.ItemTemplate = new DataTemplate(() =>
            {
                var enProCode = new MyEntry { CustomWarning = AppResources.ProcuctCodeAlreadExist, WarningType = AppResources.WarningProductCode, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, Min = 1 };
                enProCode.SetBinding(MyEntry.TextProperty, "product_code");
                // Typing marks the entry as an error when its code is duplicated and sets
                // IsProCodeValid from this entry alone; null text is ignored.
                enProCode.TextChanged += (sd, er) =>
                {
                    if (er.NewTextValue == null) { return; }

                    enProCode.IsError = CheckProCodeExist(er.NewTextValue);

                    IsProCodeValid = enProCode.IsValid();

                };
                // Each row built adds its own check, so one invoke re-validates every row built so
                // far and recomputes IsProCodeValid from the whole list.
                if (Variables.isPhone)
                {
                    ValidateBarcode = null;
                    ValidateBarcodePopup += () =>
                   {
                       enProCode.IsValid();
                       AssignIsProCodeValid(enProCode);
                   };
                }
                if (!Variables.isPhone)
                {
                    ValidateBarcodePopup = null;
                    ValidateBarcode += () =>
                   {
                       enProCode.IsValid();
                       AssignIsProCodeValid(enProCode);
                   };
                }

                var imgBarcodeScanner = new Image { WidthRequest = 40, HeightRequest = 40, Source = "scanner.png", VerticalOptions = LayoutOptions.StartAndExpand };
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // Camera permission is checked first and requested only when it is missing; a
                // refusal ends the tap without opening the scanner.
                tapGestureRecognizer.Tapped += async (sd, er) =>
                {
                    if (await Functions.CheckPermissionStatus<Permissions.Camera>() == false)
                        if (await Functions.RequestPermission<Permissions.Camera>() == false)
                        {
                            return;
                        }
                    InitializeProCodeScanner(enProCode);
                };
                imgBarcodeScanner.GestureRecognizers.Add(tapGestureRecognizer);

                var btnDelete = new MyButton
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    BackgroundColor = Color.Red,
                    ImageSource = ImageSource.FromFile("delete.png"),
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Command = new Command(OnProCodeDelButtonCommand),
                    Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 0, 5) : 0
                };
                btnDelete.SetBinding(Button.CommandParameterProperty, ".");

                var layout = new Grid { RowSpacing = 0, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = 40 }, new ColumnDefinition { Width = 40 } } };
                layout.Children.Add(enProCode, 0, 0);
                layout.Children.Add(imgBarcodeScanner, 1, 0);
                layout.Children.Add(btnDelete, 2, 0);
                return new ViewCell { View = new StackLayout { Children = { layout } } };
            });
            lvProCode.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ProductCodes");
            lvProCode.SetBinding(HeightRequestProperty, "LvHeight");
            lvProCode.ItemTapped += (sd, er) =>
            {
                lvProCode.SelectedItem = null;
            };
            CalcPcLvHeight();
            var lbWarning = new Label { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.Red, Text = AppResources.ProductCodeWarning };
            lbWarning.SetBinding(IsVisibleProperty, "IsVisibleWarningMsg");

            var btnAddNew = new MyButton { Text = AppResources.AddProductCode, WidthRequest = 200, BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"], Style = (Style)Application.Current.Resources["ButtonStyle"], VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.CenterAndExpand };
            btnAddNew.SetBinding(IsVisibleProperty, "IsVisibleAddBtn");
            // Adds one blank code row, guarded against double taps, then refreshes the clone and
            // the add button. The button hides once the number of codes reaches qty.
            btnAddNew.Clicked += (sd, er) =>
            {
                if (IsTappedAddBtn)
                {
                    return;
                }
                IsTappedAddBtn = true;

                ProductCodes = ProductCodes.Add(new SaleVoucherDetailProductCode[] { GetNewObjProductCode() });
                TempProductCodes = ProductCodes.Select(a => Functions.CloneObj(a)).ToArray();
                CheckRequireForProCode(Qty);
                IsTappedAddBtn = false;
            };

            var mainLayout = new StackLayout { Children = { lvProCode, lbWarning, btnAddNew }, Padding = 0 };

            return mainLayout;
        }
        #endregion
    }
}
