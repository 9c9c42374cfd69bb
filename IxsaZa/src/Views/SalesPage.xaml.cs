/*
 * Runs the sales voucher screen. One shared page instance shows one voucher at a time, moves to
 * the previous or next stored voucher, starts new ones, and locks, unlocks, deletes, prints or
 * previews them, while the item catalogue beside it is filtered by search text, barcode, price
 * type and group. The VoucherObj setter is the hub: it hands the voucher to the detail control vd,
 * then refreshes the toolbar, colour band, title and quantity badge. Edits inside vd come back
 * through OnDetailDataChanged, and lock, unlock and delete go out to other listeners as
 * "SaleVoucher" MessagingCenter messages. Each size allocation switches between a phone layout
 * with the detail column collapsed and a wider layout with detail beside the items.
 */
using DLToolkit.Forms.Controls;
using IxsaZa.Controls;
using IxsaZa.DataAccess;
using IxsaZa.Globals;
using IxsaZa.Helpers;
using IxsaZa.Models;
using IxsaZa.Resources;
using IxsaZa.Services;
using IxsaZa.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static IxsaZa.Globals.Functions;
using SalePerson = IxsaZa.Models.SalePerson;
using SaleVoucherCashReceive = IxsaZa.Models.SaleVoucherCashReceive;
using SaleVoucherDetail = IxsaZa.Models.SaleVoucherDetail;
using PriceType = IxsaZa.Models.PriceType;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor and used as the BindingContext; it must exist before
        /// GetNewObj runs, because that method sets IsNewVoucher on it.
        /// </summary>
        SalesViewModel viewModel;

        /// <summary>
        /// Built only on iOS, where the secondary toolbar items are gathered into this single menu
        /// item.
        /// </summary>
        SecondaryToolbarMenu moreToolbarItem;

        MainPage RootPage => Application.Current.MainPage as MainPage;

        /// <summary>
        /// When set, AssignVoucherObj keeps its Data and IsEditable in step with the current
        /// voucher.
        /// </summary>
        VoucherDetail popup;

        /// <summary>
        /// Coloured band across all three columns of the top row; ChangeColorAndVoucherType hides
        /// it for type "s" and shows it for any other type.
        /// </summary>
        BoxView box;

        bool IsTappedPayment = false;

        bool IsTappedDetail = false;

        bool IsLockPermission = false;

        bool IsDeletePermission = false;

        /// <summary>
        /// Blocks a second preview from starting while the preview image is still being built.
        /// </summary>
        bool IsTappedPreview = false;

        /// <summary>
        /// Widths of the detail column and the divider column, which OnSizeAllocated changes per
        /// layout.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition bvcold = new ColumnDefinition();

        string InvType = string.Empty;
        /// <summary>
        /// Label placed before the voucher id in the title on non-phone layouts.
        /// </summary>
        string VoucherType = string.Empty;

        /// <summary>
        /// When true on a phone, OnAppearing opens the voucher detail straight away.
        /// </summary>
        bool IsFromVouList = false;

        public SaleVoucherSync VoucherObj
        {
            get { return vouobj; }
            // The value is dereferenced at once, so it must not be null. The voucher's own invtype
            // replaces InvType, so an existing voucher keeps its type whatever invtype GetInstance
            // was given.
            set
            {
                vouobj = value;
                vd.Data = VoucherObj;
                vd.IsLock = VoucherObj.svlock;
                InvType = VoucherObj.invtype;
                UpdateLockDeletePrintToolbarItemVisible(vouobj);
                ChangeColorAndVoucherType(InvType);
                AssignTitle();
                ShowVoucherQtyCount();
            }
        }
        SaleVoucherSync vouobj;

        /// <summary>
        /// Raises OnPropertyChanged so bindings see the change; set by
        /// SetDefaultCustomerAndSalePerson and copied into each new voucher by GetNewObj.
        /// </summary>
        public CustomerSync Customers
        {
            get { return customers; }
            set 
            {
                customers = value;
                OnPropertyChanged("Customers");
            } 
        }
        CustomerSync customers;

        public SalePerson SalePerson
        {
            get { return saleperson; }
            set 
            {
                saleperson = value;
                OnPropertyChanged("SalePerson");
            } 
        }
        SalePerson saleperson;

        /// <summary>
        /// Single page instance shared by every GetInstance call until ClearInstance resets it.
        /// </summary>
        static SalesPage salesPage;

        /// <summary>
        /// The first call constructs the page and hooks the detail events. Later calls reuse the
        /// page: they refresh permissions and flags and swap in the voucher, or a fresh one when
        /// voucher is null. IsNewVoucher is cleared only for a passed voucher, because GetNewObj
        /// sets it to true itself.
        /// </summary>
        public static SalesPage GetInstance(SaleVoucherSync voucher, string invtype, bool isFromVoucherList)
        {
            if (salesPage == null)
            {
                salesPage = new SalesPage(voucher, invtype);
                salesPage.IsFromVouList = isFromVoucherList;
                salesPage.vd.OnDataChanged -= (type, obj) => OnDetailDataChanged(salesPage, type, obj);
                // Detail-control events are routed to OnDetailDataChanged for this instance.
                // Hooking happens only when the instance is created.
                salesPage.vd.OnDataChanged += (type, obj) => OnDetailDataChanged(salesPage, type, obj);
            }
            else
            {
                salesPage.UpdateLockDeletePermission();
                salesPage.IsFromVouList = isFromVoucherList;
                salesPage.InvType = invtype;

                if (voucher != null)
                {
                    salesPage.viewModel.IsNewVoucher = false;
                }

                salesPage.VoucherObj = voucher ?? salesPage.GetNewObj();
            }
            return salesPage;
        }

        /// <summary>
        /// "ChangeDetail" refreshes the quantity badge, "VoucherDetailDelete" swaps in the voucher
        /// carried by obj, and "PrevNextClick" forwards its string as a toolbar command. Any other
        /// type is ignored.
        /// </summary>
        private static async void OnDetailDataChanged(SalesPage page, string type, object obj)
        {
            switch (type)
            {
                case "ChangeDetail":
                    page.ShowVoucherQtyCount();
                    break;
                case "VoucherDetailDelete":
                    var VoucherSync = obj as SaleVoucherSync;
                    page.AssignVoucherObj(VoucherSync);
                    break;
                case "PrevNextClick":
                    var command = obj as string;
                    if (command == null) return;
                    await page.InitializeCommand(command);
                    break;
            }
        }

        /// <summary>
        /// The next GetInstance call then builds a new page.
        /// </summary>
        public static void ClearInstance()
        {
            salesPage = null;
        }

        /// <summary>
        /// Marks the voucher as new, applies the default customer and salesperson, and builds an
        /// empty voucher dated today with the current InvType and no details or receipts. The id
        /// comes from SaleVoucher.GetNewVoucherId, and the method waits synchronously for the whole
        /// build.
        /// </summary>
        SaleVoucherSync GetNewObj()
        {
            // Data From DefaultCustomer table and DefaultSalePerson
            viewModel.IsNewVoucher = true;
            SetDefaultCustomerAndSalePerson();
            var newobj = Task.Run(async () =>
            {
                SaleVoucherSync SaleVouObj = new SaleVoucherSync()
                {
                    cashReceive = new SaleVoucherCashReceive[] { },
                    customer = Customers,
                    customerid = Customers?.customerid,
                    discounttype = Options.options.DisTy,
                    discount_amount = 0,
                    discount_percent = 0,
                    duedate = null,
                    invdate = DateTime.Today,
                    invtime = null,
                    invtype = InvType,
                    note = null,
                    priceid = 0,
                    printed_count = 0,
                    salepersonid = SalePerson?.salepersonid,
                    salePerson = SalePerson,
                    svlock = false,
                    sync = false,
                    userid = null,
                    voucherDetail = new SaleVoucherDetail[] { },
                    voucherid = await SaleVoucher.GetNewVoucherId()
                };
                return SaleVouObj;
            }).Result;

            return newobj;
        }

        private void SetDefaultCustomerAndSalePerson()
        {
            // A default is used only when it exists and its option is switched on. Otherwise the
            // property is set to null and the new voucher gets no customer or salesperson.
            if (Variables.DefaultCustomer != null &&  Options.options.IsSaCus)
                Customers = Variables.DefaultCustomer;
            else
                Customers = null;

            if (Variables.DefaultSalePerson != null && Options.options.IsSaPer)
                SalePerson = Variables.DefaultSalePerson;
            else
                SalePerson = null;
        }

        /// <summary>
        /// Shows the total quantity of the voucher's details as a badge on the voucher detail
        /// toolbar item. It does nothing on UWP, and it waits 300 ms before touching the toolbar.
        /// </summary>
        private async void ShowVoucherQtyCount()
        {
            if (VoucherObj == null) return;
            if (ToolbarItems == null) return;
            
            // Add delay when update on sales page ToolbarIetm(Qty) 
            if (Device.RuntimePlatform == Device.UWP) return;
            await Task.Delay(300);

            // Runs only on phones with a non-empty toolbar. The detail item is added when it is
            // missing and then found again by its text. For example, detail quantities of 2 and 3
            // give a badge of "5", and a null detail array gives an empty badge.
            if (ToolbarItems.Count > 0 && Variables.isPhone)
            {
                if (!ToolbarItems.Contains(tbiVouDetail))
                {
                    ToolbarItems.Add(tbiVouDetail);
                }

                int i = ToolbarItems.FindIndex(t => t.Text == "Voucher Detail");
                if (i >= 0)
                {
                    var qty = VoucherObj.voucherDetail?.Sum(v => v.qty).ToString() ?? "";

                    DependencyService.Get<IToolbarItemBadgeService>()?.SetBadge(this, ToolbarItems[i], qty, Color.Red, Color.White);
                }
            }
        }

        void AssignVoucherObj(SaleVoucherSync obj)
        {
            VoucherObj = obj;
            // Keeps an open detail popup showing the same voucher, editable only while the voucher
            // is unlocked.
            if (popup != null)
            {
                popup.Data = VoucherObj;
                popup.IsEditable = !VoucherObj.svlock;
            }
            
            AssignTitle();
            ShowVoucherQtyCount();
        }

        public SalesPage(SaleVoucherSync voucher, string invtype)
        {
            InvType = invtype;
            // The order matters. Components must load before InitializeLayout places them and
            // creates box, and both must come before AssignVoucherObj, whose setter uses box and
            // vd.
            InitializeComponent();
            InitializeLayout();
            BindingContext = viewModel = new SalesViewModel();

            viewModel.SecondaryToolbarCommand = new Command(async (parameter) => await InitializeCommand(parameter));
            viewModel.SwipeCommand = new Command<SwipeDirection>(SwipeEvent);

            if (Device.RuntimePlatform == Device.iOS)
            {
                InitializePrimaryToolbarItemForIOS();
            }

            UpdateLockDeletePermission();
            AssignVoucherObj(voucher ?? GetNewObj());

            // Clearing the search entry puts focus back into it so typing can continue.
            sbSearch.TouchAction += (action) =>
            {
                if (action == ClearEntry.ActionType.Clear)
                    sbSearch.Focus();
            };
        }

        private async Task InitializeCommand(object parameter)
        {
            // The parameter is one of the command strings below, from the toolbar or from the
            // detail control. An unknown string does nothing.
            var cmd = (string)parameter;
            switch (cmd)
            {
                case "previous":
                    GoPrevNext(true);
                    break;
                case "next":
                    GoPrevNext(false);
                    break;
                case "newvoucher":
                    AssignVoucherObj(GetNewObj());
                    break;
                case "voucherlist":
                    await RootPage.NavigateFromMenu(5);
                    break;
                case "print":
                    await Print();
                    break;
                case "preview":
                    InitComponentForPreview();
                    break;
                case "lock":
                    // The lock flag is set on both the control and the voucher, then a
                    // "LockUnLock" message carries the voucher to listeners.
                    vd.IsLock = VoucherObj.svlock = true;
                    UpdateLockDeletePrintToolbarItemVisible(VoucherObj);
                    ShowVoucherQtyCount();
                    MessagingCenter.Send<object, MessageInfo>(this, "SaleVoucher", new MessageInfo() { MsgType = "LockUnLock", Obj = VoucherObj });
                    break;
                case "unlock":
                    // An unlock is refused with an alert when the voucher id does not start with
                    // "@" and the voucher has at least one cash receipt; the voucher then stays
                    // locked.
                    if (!VoucherObj.voucherid.StartsWith("@") && VoucherObj.cashReceive.Length > 0)
                    {
                        await DisplayAlert("VALNOTEC Mobile", "Paid voucher on server can't be unlocked.", AppResources.OK);
                        break;
                    }

                    vd.IsLock = VoucherObj.svlock = false;

                    UpdateLockDeletePrintToolbarItemVisible(VoucherObj);
                    ShowVoucherQtyCount();
                    MessagingCenter.Send<object, MessageInfo>(this, "SaleVoucher", new MessageInfo() { MsgType = "LockUnLock", Obj = VoucherObj });
                    break;
                case "delete":
                    // The voucher is unlocked before confirmation is asked, and stays unlocked if
                    // the user cancels.
                    vd.IsLock = VoucherObj.svlock = false;

                    UpdateLockDeletePrintToolbarItemVisible(VoucherObj);
                    if (!await DisplayAlert(AppResources.Confirmation, AppResources.DeleteData + "?", AppResources.OK, AppResources.Cancel))
                        break;

                    MessagingCenter.Send<object, MessageInfo>(this, "SaleVoucher", new MessageInfo() { MsgType = "Delete", Obj = VoucherObj });
                    // After the delete message goes out, the page moves on to a fresh voucher.
                    AssignVoucherObj(GetNewObj());
                    break;
            }
        }

        /// <summary>
        /// A left swipe moves to the next voucher and a right swipe to the previous one.
        /// </summary>
        private void SwipeEvent(SwipeDirection direction)
        {
            if (direction == SwipeDirection.Left)
                GoPrevNext(false);

            if (direction == SwipeDirection.Right)
                GoPrevNext(true);
        }
        /// <summary>
        /// Looks up the neighbour of the current voucher id. When there is none in that direction,
        /// the page moves to a fresh voucher instead.
        /// </summary>
        private async void GoPrevNext(bool IsPrev)
        {
            SaleVoucherSync tempvou;

            if (IsPrev)
                tempvou = await SaleVoucher.GetPrevious(VoucherObj.voucherid);
            else
                tempvou = await SaleVoucher.GetNext(VoucherObj.voucherid);

            if (tempvou == null)
            {
                AssignVoucherObj(GetNewObj());
                return;
            }

            viewModel.IsNewVoucher = false;
            AssignVoucherObj(tempvou);
        }

        async Task Print(string path = null)
        {
            if (VoucherObj == null) return;

            // Subscribes before printing so that the synced voucher reported back refreshes vd and
            // the toolbar. The handler removes itself after the first message that carries a
            // voucher.
            MessagingCenter.Subscribe<string, MessageInfo>("SalePage", "SyncVoucher", (type, obj) =>
            {
                var eobj = obj.Obj as SaleVoucherSync;
                // A message without a voucher object is ignored.
                if (eobj == null) return;
                vd.IsLock = eobj.svlock;
                vd.Data = eobj;
                UpdateLockDeletePrintToolbarItemVisible(eobj);
                MessagingCenter.Unsubscribe<string, MessageInfo>("SalePage", "SyncVoucher");
            });

            // When path is null it is passed on unchanged to Functions.Print.
            await Functions.Print(VoucherObj, path);
        }

        private async void InitComponentForPreview()
        {
            // The flag is cleared when no image is produced and after the popup has been pushed,
            // so a failed build does not block later previews.
            if (IsTappedPreview) return;

            IsTappedPreview = true;
            await AlertDialog.ShowLoading(AppResources.Loading + "...");
            var imgPath = await PdfHelper.InitPrintImage(VoucherObj, Variables.Business);
            await AlertDialog.HideLoading();

            if (imgPath == null)
            {
                IsTappedPreview = false;
                return;
            }

            PopupPrintPreview page;

            page = new PopupPrintPreview(imgPath, VoucherObj);
            // Opening and closing the popup broadcast "PreviewOpenClose" as true or false before
            // the page's own handlers run.
            page.Appearing += (sender, e) => { MessagingCenter.Send("PreviewDetail", "PreviewOpenClose", true); PrintPreviewPopup_Appearing(page, sender, e); };
            page.Disappearing += (sender, e) => { MessagingCenter.Send("PreviewDetail", "PreviewOpenClose", false); PrintPreviewPopup_Disappearing(page, sender, e); };
            await PopupNavigation.Instance.PushAsync(page, true);
            IsTappedPreview = false;
        }
        private void InitializeLayout()
        {
            // Row 0 sizes to the colour band and row 1 takes the rest. The columns are detail
            // (cold), divider (bvcold) and items at 1.5 star. In the wide layout, 1 star against
            // 1.5 star splits the width left after the divider 40% to 60%.
            gLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            gLayout.ColumnDefinitions.Add(cold);
            gLayout.ColumnDefinitions.Add(bvcold);
            gLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });

            box = new BoxView() { Color = Color.IndianRed, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HeightRequest = 5 };

            gLayout.Children.Add(box, 0, 0);
            Grid.SetColumnSpan(box, 3);
            gLayout.Children.Add(fVdetail, 0, 1);
            gLayout.Children.Add(bvline, 1, 1);
            gLayout.Children.Add(slItems, 2, 1);
        }

        public void ChangeColorAndVoucherType(string type)
        {
            // "s" selects the sale voucher id label and hides the band; every other type uses the
            // SR label and shows the band.
            if (type == "s")
            {
                box.IsVisible = false;
                VoucherType = AppResources.SaleVoucherID;
            }
            else
            {
                box.IsVisible = true;
                VoucherType = AppResources.SRVoucherID;
            }
        }

        private void InitializePrimaryToolbarItemForIOS()
        {
            // On iOS each secondary item is moved into one SecondaryToolbarMenu and made visible.
            // An item that is not a HideableToolbarItem is replaced by a blank one.
            var items = ToolbarItems.Where(i => i.Order == ToolbarItemOrder.Secondary).ToList();

            var primaryItems = items.Select(t =>
            {
                var item = t as HideableToolbarItem;
                if (item == null) return new HideableToolbarItem();
                item.IsVisible = true;
                return item;
            }).ToList();

            items.ForEach(t => ToolbarItems.Remove(t));

            moreToolbarItem = new SecondaryToolbarMenu()
            {
                SecondaryItems = primaryItems
            };

            ToolbarItems.Add(moreToolbarItem);
        }

        private void CalcColumnCount()
        {
            if (slColView == null) return;

            // One flow column per 450 units of width, plus one for any width of 450 or more, and
            // at least one column. For example, 300 gives 1; 500 gives 1.11 + 1 and truncates to 2;
            // 900 gives 3.
            var d = slColView.Width / 450;
            var fcc = d < 1 ? 1 : System.Math.Abs(d) + 1;
            flvItem.FlowColumnCount = (int)(fcc);
        }

        private void VibrateDevice()
        {
            try
            {
                Vibration.Vibrate(100);
            }
            catch
            {
                //No need to do anything here, as it works only on mobile
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            ShowVoucherQtyCount();

            // Items are reloaded with group filters cleared when a refresh was requested elsewhere
            // or nothing has loaded yet.
            if (Variables.ShouldRefreshItemInSalePage || viewModel.DataItemList.Count == 0)
            {
                Variables.ShouldRefreshItemInSalePage = false;
                viewModel.SelectedItemGroup = null;
                viewModel.SelectedItemSubGroup = null;
                viewModel.LoadItemsCommand.Execute(null);
            }

            imgScanner.IsVisible = !Variables.IsScannerModeOn;
            pmpGroup.IsVisible = !Variables.IsScannerModeOn && Options.options.IsDisIg;

            // The search box spans three columns in scanner mode, two when neither groups nor
            // subgroups are shown, and one when the group picker takes a column.
            if (Variables.IsScannerModeOn)
            {
                Grid.SetColumnSpan(sbSearch, 3);
                sbSearch.Placeholder = AppResources.ScanBarcode;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    sbSearch.Margin = new Thickness(0, 5, 0, 0);
                }
            }

            else
            {
                sbSearch.Placeholder = AppResources.SearchItemNameAndBarcode;

                if (!Options.options.IsDisIg && !Options.options.IsDisSg)
                {
                    Grid.SetColumnSpan(sbSearch, 2);
                    pmpGroup.SubItemsSource = null;
                }
                else
                {
                    if (Options.options.IsDisSg)
                    {
                        pmpGroup.PlaceholderText = AppResources.SearchGroupAndSubGroup;
                        pmpGroup.SubItemsSource = viewModel.AllDataItemSubGroupList;
                    }
                    else
                    {
                        pmpGroup.PlaceholderText = AppResources.ItemGroup;
                    }

                    Grid.SetColumnSpan(sbSearch, 1);
                }
            }

            // In scanner mode the search box gets focus after a platform-specific wait of 200 ms
            // on Android and 300 ms on iOS.
            if (Variables.IsScannerModeOn)
            {
                if (Device.RuntimePlatform == Device.Android)
                    await Task.Delay(200);
                if (Device.RuntimePlatform == Device.iOS)
                    await Task.Delay(300);

                sbSearch.Focus();
            }

            if (Variables.isPhone)
            {
                if (IsFromVouList)
                {
                    // On phones, arriving from the voucher list opens the voucher detail directly.
                    VouDetail_Clicked(null, null);
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Leaving the page clears the search filter.
            viewModel.SearchText = "";
        }

        /// <summary>
        /// After a 100 ms wait, phones hide payment, next and previous, show the detail toolbar
        /// item and collapse the detail and divider columns to zero. Wider layouts do the reverse.
        /// Both then refresh the title and the item column count.
        /// </summary>
        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            await Task.Delay(100);
            if (Variables.isPhone)
            {
                if (viewModel.ShowPayment)
                    viewModel.ShowPayment = false;
                if (!viewModel.ShowDetail)
                    viewModel.ShowDetail = true;
                if (viewModel.ShowNext)
                    viewModel.ShowNext = false;
                if (viewModel.ShowPrev)
                    viewModel.ShowPrev = false;

                fVdetail.IsVisible = false;
                vd.IsVisible = false;
                cold.Width = new GridLength(0, GridUnitType.Absolute);
                bvcold.Width = new GridLength(0, GridUnitType.Absolute);
                if (viewModel.ShowDetail == true)
                {
                    ShowVoucherQtyCount();
                }
            }
            else
            {
                if (!viewModel.ShowPayment)
                    viewModel.ShowPayment = true;
                if (viewModel.ShowDetail)
                    viewModel.ShowDetail = false;
                if (!viewModel.ShowNext)
                    viewModel.ShowNext = true;
                if (!viewModel.ShowPrev)
                    viewModel.ShowPrev = true;

                fVdetail.IsVisible = true;
                vd.IsVisible = true;
                cold.Width = new GridLength(1, GridUnitType.Star);
                bvcold.Width = 1.5;
            }

            AssignTitle();
            CalcColumnCount();
        }

        void AssignTitle()
        {
            // A lock symbol is put first when the voucher is locked. Phones show only the id, and
            // wider layouts show VoucherType, " : " and the id.
            viewModel.Title = (VoucherObj.svlock ? "🔒" : "") + (Variables.isPhone ? VoucherObj.voucherid : VoucherType + " : " + VoucherObj.voucherid);
        }

        async void BarcodeScanner_Tapped(object sender, EventArgs args)
        {
            // The camera permission is checked first and requested only when missing; a refusal
            // stops the scan.
            if (!await CheckPermissionStatus<Permissions.Camera>())
            {
                if (!await RequestPermission<Permissions.Camera>())
                    return;
            }
            // A one-shot subscription puts the scanned code into SearchText and then removes
            // itself; a null result leaves it subscribed.
            MessagingCenter.Subscribe<object, string>(this, "BarcodeScanner", (type, obj) =>
            {
                if (obj == null)
                    return;
                viewModel.SearchText = obj.ToString();
                MessagingCenter.Unsubscribe<object, string>(this, "BarcodeScanner");
            });
            await Navigation.PushAsync(new BarcodeScanner());
        }

        private void Price_Changed(object sender, SelectedItemChangedEventArgs args)
        {
            var pri = args.SelectedItem as PriceType;
            if (pri != null && VoucherObj != null)
            {
                // The chosen price id is stored on the voucher, and the items are refiltered even
                // when nothing valid is selected.
                VoucherObj.priceid = pri.priceid;
            }

            viewModel.FilterData(false);
        }

        private void PmpGroup_SelectedItemChanged(object sender, SelectedItemChangedEventArgs args)
        {
            // Group and subgroup are taken from the picker; either becomes null when its selection
            // is not of the expected type.
            viewModel.SelectedItemGroup = pmpGroup.SelectedItem as Models.ItemGroup;
            viewModel.SelectedItemSubGroup = pmpGroup.SelectedSubItem as Models.ItemSubGroup;
            viewModel.FilterData(false);
        }

    }
}
