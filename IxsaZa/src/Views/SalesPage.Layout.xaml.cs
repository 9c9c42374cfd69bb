/*
 * Builds the sales page in code. Toolbar items bind their visibility to view-model flags and send
 * string parameters to SecondaryToolbarCommand. The page also adds its styles and a grid holding
 * the voucher detail, a divider and an item area with search, group filter, scanner and a flow
 * list of product cards. InitializeLayout must run afterwards to give the grid its rows and
 * columns.
 */
using DLToolkit.Forms.Controls;
using IxsaZa.Controls;
using IxsaZa.Globals;
using IxsaZa.Helpers;
using IxsaZa.Models;
using IxsaZa.Services;
using IxsaZa.ViewModels;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace IxsaZa.Views {
    public partial class SalesPage : ContentPage {
        /// <summary>
        /// Kept as fields because each item binds its IsVisibleProperty to a view-model flag; new
        /// voucher and voucher list are locals since they are always shown.
        /// </summary>
        HideableToolbarItem tbiPayment, tbiVouDetail, tbiPrevious, tbiNext, tbiUnlock, tbiLock, tbiPrint, tbiPreview, tbiDelete;
        /// <summary>
        /// Left without rows or columns here; InitializeLayout adds them and places the three
        /// panes.
        /// </summary>
        Grid gLayout;
        StackLayout fVdetail, slItems, slColView;
        VoucherDetail vd;
        BoxView bvline;
        ClearEntry sbSearch;
        PopupMultiPicker pmpGroup;
        Image imgScanner;
        MyPicker pPriceType;
        /// <summary>
        /// CalcColumnCount sets its column count from slColView's width on each size allocation.
        /// </summary>
        FlowListView flvItem;

        /// <summary>
        /// Builds the page in code; resources must be added before use.
        /// </summary>
        private void InitializeComponent() {
            SetBinding(TitleProperty, new Binding("Title"));
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            tbiPayment = new HideableToolbarItem();
            tbiPayment.Clicked += Payment_Clicked;
            tbiPayment.FormParent = this;
            tbiPayment.Icon = "payment.png";
            tbiPayment.SetBinding(HideableToolbarItem.IsVisibleProperty, new Binding("ShowPayment"));
            tbiPayment.Order = ToolbarItemOrder.Primary;
            tbiPayment.Priority = 0;
            tbiPayment.Text = "Payment";
            ToolbarItems.Add(tbiPayment);

            tbiVouDetail = new HideableToolbarItem();
            tbiVouDetail.Clicked += VouDetail_Clicked;
            tbiVouDetail.FormParent = this;
            tbiVouDetail.Icon = "list.png";
            tbiVouDetail.SetBinding(HideableToolbarItem.IsVisibleProperty, new Binding("ShowDetail"));
            tbiVouDetail.Order = ToolbarItemOrder.Primary;
            tbiVouDetail.Priority = 1;
            tbiVouDetail.Text = "Voucher Detail";
            ToolbarItems.Add(tbiVouDetail);

            tbiPrevious = new HideableToolbarItem();
            tbiPrevious.SetBinding(MenuItem.CommandProperty, new Binding("SecondaryToolbarCommand"));
            tbiPrevious.CommandParameter = "previous";
            tbiPrevious.FormParent = this;
            tbiPrevious.SetBinding(HideableToolbarItem.IsVisibleProperty, new Binding("ShowPrev"));
            tbiPrevious.Order = ToolbarItemOrder.Secondary;
            tbiPrevious.Priority = 2;
            tbiPrevious.Text = (string)new TranslateExtension { Text = "Previous" }.ProvideValue(null);
            ToolbarItems.Add(tbiPrevious);

            tbiNext = new HideableToolbarItem();
            tbiNext.SetBinding(MenuItem.CommandProperty, new Binding("SecondaryToolbarCommand"));
            tbiNext.CommandParameter = "next";
            tbiNext.FormParent = this;
            tbiNext.SetBinding(HideableToolbarItem.IsVisibleProperty, new Binding("ShowNext"));
            tbiNext.Order = ToolbarItemOrder.Secondary;
            tbiNext.Priority = 3;
            tbiNext.Text = (string)new TranslateExtension { Text = "Next" }.ProvideValue(null);
            ToolbarItems.Add(tbiNext);

            var tbiNewVoucher = new HideableToolbarItem();
            tbiNewVoucher.SetBinding(MenuItem.CommandProperty, new Binding("SecondaryToolbarCommand"));
            tbiNewVoucher.CommandParameter = "newvoucher";
            tbiNewVoucher.Order = ToolbarItemOrder.Secondary;
            tbiNewVoucher.Priority = 4;
            tbiNewVoucher.Text = (string)new TranslateExtension { Text = "NewVoucher" }.ProvideValue(null);
            ToolbarItems.Add(tbiNewVoucher);

            var tbiVoucherList = new HideableToolbarItem();
            tbiVoucherList.SetBinding(MenuItem.CommandProperty, new Binding("SecondaryToolbarCommand"));
            tbiVoucherList.CommandParameter = "voucherlist";
            tbiVoucherList.Order = ToolbarItemOrder.Secondary;
            tbiVoucherList.Priority = 5;
            tbiVoucherList.Text = (string)new TranslateExtension { Text = "VoucherList" }.ProvideValue(null);
            ToolbarItems.Add(tbiVoucherList);

            tbiPrint = new HideableToolbarItem();
            tbiPrint.SetBinding(MenuItem.CommandProperty, new Binding("SecondaryToolbarCommand"));
            tbiPrint.CommandParameter = "print";
            tbiPrint.FormParent = this;
            tbiPrint.SetBinding(HideableToolbarItem.IsVisibleProperty, new Binding("ShowPrint"));
            tbiPrint.Order = ToolbarItemOrder.Secondary;
            tbiPrint.Priority = 6;
            tbiPrint.Text = (string)new TranslateExtension { Text = "Print" }.ProvideValue(null);
            ToolbarItems.Add(tbiPrint);

            tbiPreview = new HideableToolbarItem();
            tbiPreview.SetBinding(MenuItem.CommandProperty, new Binding("SecondaryToolbarCommand"));
            tbiPreview.CommandParameter = "preview";
            tbiPreview.FormParent = this;
            tbiPreview.SetBinding(HideableToolbarItem.IsVisibleProperty, new Binding("ShowPreview"));
            tbiPreview.Order = ToolbarItemOrder.Secondary;
            tbiPreview.Priority = 7;
            tbiPreview.Text = (string)new TranslateExtension { Text = "PrintPreview" }.ProvideValue(null);
            ToolbarItems.Add(tbiPreview);

            tbiUnlock = new HideableToolbarItem();
            tbiUnlock.SetBinding(MenuItem.CommandProperty, new Binding("SecondaryToolbarCommand"));
            tbiUnlock.CommandParameter = "unlock";
            tbiUnlock.FormParent = this;
            tbiUnlock.SetBinding(HideableToolbarItem.IsVisibleProperty, new Binding("ShowUnlock"));
            tbiUnlock.Order = ToolbarItemOrder.Secondary;
            tbiUnlock.Priority = 8;
            tbiUnlock.Text = (string)new TranslateExtension { Text = "Unlock" }.ProvideValue(null);
            ToolbarItems.Add(tbiUnlock);

            tbiLock = new HideableToolbarItem();
            tbiLock.SetBinding(MenuItem.CommandProperty, new Binding("SecondaryToolbarCommand"));
            tbiLock.CommandParameter = "lock";
            tbiLock.FormParent = this;
            tbiLock.SetBinding(HideableToolbarItem.IsVisibleProperty, new Binding("ShowLock"));
            tbiLock.Order = ToolbarItemOrder.Secondary;
            tbiLock.Priority = 9;
            tbiLock.Text = (string)new TranslateExtension { Text = "Lock" }.ProvideValue(null);
            ToolbarItems.Add(tbiLock);

            tbiDelete = new HideableToolbarItem();
            tbiDelete.SetBinding(MenuItem.CommandProperty, new Binding("SecondaryToolbarCommand"));
            tbiDelete.CommandParameter = "delete";
            tbiDelete.FormParent = this;
            tbiDelete.SetBinding(HideableToolbarItem.IsVisibleProperty, new Binding("ShowDelete"));
            tbiDelete.Order = ToolbarItemOrder.Secondary;
            tbiDelete.Priority = 10;
            tbiDelete.Text = (string)new TranslateExtension { Text = "Delete" }.ProvideValue(null);
            ToolbarItems.Add(tbiDelete);

            var sndtoolbarPadding = new Style(typeof(Entry));
            sndtoolbarPadding.Setters.Add(new Setter {
                Property = View.MarginProperty,
                Value = Device.RuntimePlatform == Device.iOS ? (object)new Thickness(5, 0, 5, 0) : View.MarginProperty.DefaultValue
            });
            sndtoolbarPadding.Setters.Add(new Setter {
                Property = VisualElement.HeightRequestProperty,
                Value = Device.RuntimePlatform == Device.iOS ? (object)30d : VisualElement.HeightRequestProperty.DefaultValue
            });
            Resources.Add("sndtoolbarPadding", sndtoolbarPadding);

            var imgSize = new Style(typeof(Image));
            imgSize.Setters.Add(new Setter {
                Property = VisualElement.HeightRequestProperty,
                Value = Device.RuntimePlatform == Device.iOS ? (object)30d
                    : Device.RuntimePlatform == Device.Android ? (object)40d
                    : VisualElement.HeightRequestProperty.DefaultValue
            });
            imgSize.Setters.Add(new Setter {
                Property = VisualElement.WidthRequestProperty,
                Value = Device.RuntimePlatform == Device.iOS ? (object)30d
                    : Device.RuntimePlatform == Device.Android ? (object)40d
                    : VisualElement.WidthRequestProperty.DefaultValue
            });
            Resources.Add("imgSize", imgSize);

            var frame = new Style(typeof(Frame));
            frame.BasedOn = (Style)Application.Current.Resources["HFrame"];
            frame.Setters.Add(new Setter {
                Property = VisualElement.HeightRequestProperty,
                Value = Device.RuntimePlatform == Device.iOS ? (object)52d
                    : Device.RuntimePlatform == Device.Android ? (object)47d
                    : VisualElement.HeightRequestProperty.DefaultValue
            });
            Resources.Add("frame", frame);

            var line = new Style(typeof(BoxView));
            line.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            line.Setters.Add(new Setter { Property = BoxView.ColorProperty, Value = Color.DarkGray });
            line.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0) });
            Resources.Add("line", line);

            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
            commonStates.States.Add(selectedState);
            var stackLayoutStyle = new Style(typeof(StackLayout));
            stackLayoutStyle.Setters.Add(new Setter {
                Property = VisualStateManager.VisualStateGroupsProperty,
                Value = new VisualStateGroupList { commonStates }
            });
            Resources.Add(stackLayoutStyle);

            gLayout = new Grid {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };

            fVdetail = new StackLayout {
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            vd = new VoucherDetail {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEditable = true,
                IsPopup = false
            };
            fVdetail.Children.Add(vd);

            bvline = new BoxView {
                Margin = new Thickness(0),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex("#CFCFCF")
            };

            slItems = new StackLayout {
                Padding = new Thickness(5, 0, 5, 0),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var searchGrid = new Grid {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            sbSearch = new ClearEntry();
            Grid.SetColumn(sbSearch, 0);
            sbSearch.Completed += sbSearch_Completed;
            sbSearch.HorizontalOptions = LayoutOptions.FillAndExpand;
            sbSearch.SetValue(ClearEntry.IsClearBtnVisibleProperty, true);
            sbSearch.SetBinding(Entry.TextProperty, new Binding("SearchText"));
            sbSearch.VerticalOptions = LayoutOptions.Center;
            searchGrid.Children.Add(sbSearch);

            pmpGroup = new PopupMultiPicker();
            Grid.SetColumn(pmpGroup, 1);
            pmpGroup.SetValue(PopupMultiPicker.DisplayMemberProperty, "group_name");
            pmpGroup.HorizontalOptions = LayoutOptions.FillAndExpand;
            pmpGroup.SetBinding(PopupMultiPicker.ItemsSourceProperty, new Binding("DataItemGroupList"));
            pmpGroup.SetBinding(PopupMultiPicker.SelectedItemProperty, new Binding("SelectedItemGroup"));
            pmpGroup.SelectedItemChanged += PmpGroup_SelectedItemChanged;
            pmpGroup.SetBinding(PopupMultiPicker.SelectedSubItemProperty, new Binding("SelectedItemSubGroup"));
            pmpGroup.SetValue(PopupMultiPicker.SubDisplayMemberProperty, "subgroupname");
            pmpGroup.SetValue(PopupMultiPicker.SubFilterMemberProperty, "groupid");
            pmpGroup.SetBinding(PopupMultiPicker.SubItemsSourceProperty, new Binding("AllDataItemSubGroupList"));
            pmpGroup.SetValue(PopupMultiPicker.SubSelectedMemberProperty, "subgroupid");
            pmpGroup.VerticalOptions = LayoutOptions.Center;
            searchGrid.Children.Add(pmpGroup);

            imgScanner = new Image {
                Margin = new Thickness(0, 5, 0, 0),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Source = "scanner.png",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40
            };
            Grid.SetColumn(imgScanner, 2);
            var scannerTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            scannerTap.Tapped += BarcodeScanner_Tapped;
            imgScanner.GestureRecognizers.Add(scannerTap);
            searchGrid.Children.Add(imgScanner);

            slItems.Children.Add(searchGrid);

            var itemArea = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 2,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var priceFrame = new Frame { Style = frame };
            var priceRow = new StackLayout {
                Padding = new Thickness(7),
                Orientation = StackOrientation.Horizontal
            };
            var lblItem = new Label {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                Text = (string)new TranslateExtension { Text = "Item" }.ProvideValue(null)
            };
            priceRow.Children.Add(lblItem);

            pPriceType = new MyPicker();
            pPriceType.Margin = new Thickness(0, -5, 0, -5);
            pPriceType.SetValue(MyPicker.DisplayMemberProperty, "price_name");
            pPriceType.HorizontalOptions = LayoutOptions.EndAndExpand;
            pPriceType.SetValue(Entry.HorizontalTextAlignmentProperty, TextAlignment.End);
            pPriceType.SetBinding(MyPicker.ItemsSourceProperty, new Binding("DataPriceTypeList"));
            pPriceType.SetBinding(MyPicker.SelectedItemProperty, new Binding("SelectedPriceType"));
            pPriceType.SelectedItemChanged += Price_Changed;
            pPriceType.Style = (Style)Application.Current.Resources["EntryInFrame"];
            pPriceType.VerticalOptions = LayoutOptions.Center;
            pPriceType.WidthRequest = 120;
            priceRow.Children.Add(pPriceType);

            priceFrame.Content = priceRow;
            itemArea.Children.Add(priceFrame);

            slColView = new StackLayout {
                Margin = new Thickness(-5, 0, 0, 6),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            flvItem = new FlowListView();
            flvItem.BackgroundColor = Color.Transparent;
            flvItem.FlowItemTapped += Item_Tapped;
            flvItem.SetBinding(FlowListView.FlowItemsSourceProperty, new Binding("DataItemList"));
            flvItem.HasUnevenRows = true;
            flvItem.IsPullToRefreshEnabled = true;
            flvItem.SetBinding(ListView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.OneWay));
            flvItem.SetBinding(ListView.RefreshCommandProperty, new Binding("LoadItemsCommand"));
            flvItem.SeparatorColor = Color.White;
            flvItem.SetValue(FlowListView.FlowColumnTemplateProperty, CreateProductItemTemplate());
            slColView.Children.Add(flvItem);

            itemArea.Children.Add(slColView);
            // Swiping the items pages through the vouchers, as Previous and Next do.
            foreach (var direction in new[] { SwipeDirection.Left, SwipeDirection.Right })
            {
                var swipe = new SwipeGestureRecognizer { Direction = direction, CommandParameter = direction };
                swipe.SetBinding(SwipeGestureRecognizer.CommandProperty, new Binding("SwipeCommand"));
                itemArea.GestureRecognizers.Add(swipe);
            }
            slItems.Children.Add(itemArea);

            Content = gLayout;
        }
    }
}
