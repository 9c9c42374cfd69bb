/*
 * Shows vouchers as a table with a header row, one grid per voucher and a totals footer, all built
 * in code and bound by property name to VouchersViewModel through the page's BindingContext. The
 * three grids reuse the same ColumnDefinition and RowDefinition fields, so OnSizeAllocated can
 * resize a column in one place and the header, rows and footer stay aligned on phone and tablet
 * widths. Tapping a row loads the full voucher and shows it read-only in a popup. The search
 * button opens a filter popup that edits copies of the view model's filter values and writes them
 * back only on Search. Two flags stop either popup from opening while the other is being opened.
 */
using IxsaZa.Controls;
using IxsaZa.DataAccess;
using IxsaZa.Globals;
using IxsaZa.Helpers;
using IxsaZa.Resources;
using IxsaZa.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VouchersPage : ContentPage
    {
        /// <summary>
        /// Assigned at the end of the constructor, after the three Initialize methods have run, so
        /// it is still null while they build the layout.
        /// </summary>
        readonly VouchersViewModel viewModel;
        /// <summary>
        /// Busy flags shared by the two handlers. While either is true, both the row tap and the
        /// search button return at once.
        /// </summary>
        bool IsTappedbtnSearch = false;
        bool IsTappedListRow = false;

        /// <summary>
        /// Height of the second row in each list row, which holds the date under the voucher id.
        /// OnSizeAllocated sets it to Auto only on tablets up to 768 wide and to zero otherwise.
        /// </summary>
        RowDefinition daterow = new RowDefinition();
        /// <summary>
        /// Column definitions shared by the header, the row template and the footer grids. The same
        /// instance is added to several grids, and sometimes more than once to one grid, so setting
        /// its Width in OnSizeAllocated changes every column that uses it. cold is used for
        /// discount, payment and balance, and cusandspcold for customer and sale person.
        /// </summary>
        ColumnDefinition svcold = new ColumnDefinition();
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition cusandspcold = new ColumnDefinition();
        ColumnDefinition totalvouchercold = new ColumnDefinition();
        ColumnDefinition datecold = new ColumnDefinition();
        /// <summary>
        /// Kept as a field so ListRow_Clicked can clear its selection after opening the detail
        /// popup.
        /// </summary>
        ListView listView;

        /// <summary>
        /// Working copies of the filter values. The search popup's controls edit only these, and
        /// they reach the view model only when Search is pressed.
        /// </summary>
        private Models.CustomerSync tempSelectedCus;
        private Models.SalePerson tempSelectedSalePerson;
        private string tempSelectedType;
        private DateTime tempSelectedsDate = DateTime.Today;
        private DateTime tempSelectedeDate = DateTime.Today;

        public VouchersPage()
        {
            InitializeComponent();
            InitializeHeader();
            InitializeBody();
            InitializeFooter();
            // The header, body and footer are built before this line, but their bindings use
            // string paths, so they resolve once the view model becomes the BindingContext here.
            BindingContext = viewModel = new VouchersViewModel();
        }

        /// <summary>
        /// Builds the column titles as eight bold labels in one 35-high row. The grid has no
        /// daterow, so the date title is only ever shown in column 1 and disappears when datecold
        /// is zero.
        /// </summary>
        private void InitializeHeader()
        {
            var voucherid = new Label { Text = AppResources.VoucherId, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var invdate = new Label { Text = AppResources.Date, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var customer_name = new Label { Text = AppResources.Customer, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var saleperson_name = new Label { Text = AppResources.SalePerson, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var amount = new Label { Text = AppResources.Amount, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            var discount = new Label { Text = AppResources.Discount, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            var payment = new Label { Text = AppResources.Payment, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            var balance = new Label { Text = AppResources.Balance, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };

            var header = new Grid { RowSpacing = 0, ColumnSpacing = 0, Padding = new Thickness(10, 5, 10, 5) };
            header.RowDefinitions.Add(new RowDefinition() { Height = 35 });
            header.ColumnDefinitions.Add(svcold);
            header.ColumnDefinitions.Add(datecold);
            header.ColumnDefinitions.Add(cusandspcold);
            // cusandspcold fills both the customer and the sale person columns, and cold fills the
            // last three, so the columns in each group always have equal widths. Column 4, the
            // amount, has its own fixed 1 star width.
            header.ColumnDefinitions.Add(cusandspcold);
            header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(cold);
            header.ColumnDefinitions.Add(cold);
            header.ColumnDefinitions.Add(cold);

            header.Children.Add(voucherid, 0, 0);
            header.Children.Add(invdate, 1, 0);
            header.Children.Add(customer_name, 2, 0);
            header.Children.Add(saleperson_name, 3, 0);
            header.Children.Add(amount, 4, 0);
            header.Children.Add(discount, 5, 0);
            header.Children.Add(payment, 6, 0);
            header.Children.Add(balance, 7, 0);
            // headerLayout comes from the page's XAML. The grid is wrapped in a Frame styled by
            // the HFrame resource.
            headerLayout.Children.Add(new Frame()
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout()
                {
                    Children = { header }
                }
            });
        }

        private void InitializeBody()
        {
            // Items are read by property name (voucherid, invdate, customer_name and so on).
            // ListRow_Clicked expects each item to be a Models.VoucherView.
            listView = new ListView
            {
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Every cell label takes its text color from the item's sync value through
                    // SyncColorConverter.
                    var voucherId = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    voucherId.SetBinding(Label.TextProperty, "voucherid");
                    voucherId.SetBinding(Label.TextColorProperty, "sync", mode: BindingMode.TwoWay, converter: new Converters.SyncColorConverter());

                    // The date appears twice: voucherDate sits under the id in row 1, and
                    // voucherDate2 is in column 1. In every branch of OnSizeAllocated, either
                    // daterow or datecold is zero, so only one of the two is visible.
                    var voucherDate = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    // The format prints month, day and year with a space after each slash.
                    voucherDate.SetBinding(Label.TextProperty, path: "invdate", stringFormat: "{0:MM/ dd/ yyyy}");
                    voucherDate.SetBinding(Label.TextColorProperty, "sync", mode: BindingMode.TwoWay, converter: new Converters.SyncColorConverter());

                    var voucherDate2 = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    voucherDate2.SetBinding(Label.TextProperty, path: "invdate", stringFormat: "{0:MM/ dd/ yyyy}");
                    voucherDate2.SetBinding(Label.TextColorProperty, "sync", mode: BindingMode.TwoWay, converter: new Converters.SyncColorConverter());

                    var customerName = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    customerName.SetBinding(Label.TextProperty, "customer_name");
                    customerName.SetBinding(Label.TextColorProperty, "sync", mode: BindingMode.TwoWay, converter: new Converters.SyncColorConverter());

                    var spName = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    spName.SetBinding(Label.TextProperty, "saleperson_name");
                    spName.SetBinding(Label.TextColorProperty, "sync", mode: BindingMode.TwoWay, converter: new Converters.SyncColorConverter());

                    var voucherAmt = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    // Amount, payment and balance use the SpDecFormat option, and the discount
                    // uses DcDecFormat, so the two kinds of value can be formatted differently.
                    voucherAmt.SetBinding(Label.TextProperty, "vamt", stringFormat: Options.options.SpDecFormat);
                    voucherAmt.SetBinding(Label.TextColorProperty, "sync", mode: BindingMode.TwoWay, converter: new Converters.SyncColorConverter());

                    var discountAmt = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    discountAmt.SetBinding(Label.TextProperty, "discount_amount", stringFormat: Options.options.DcDecFormat);
                    discountAmt.SetBinding(Label.TextColorProperty, "sync", mode: BindingMode.TwoWay, converter: new Converters.SyncColorConverter());

                    var receiveAmt = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    receiveAmt.SetBinding(Label.TextProperty, "receive", stringFormat: Options.options.SpDecFormat);
                    receiveAmt.SetBinding(Label.TextColorProperty, "sync", mode: BindingMode.TwoWay, converter: new Converters.SyncColorConverter());

                    var balanceAmt = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    balanceAmt.SetBinding(Label.TextProperty, "balance", stringFormat: Options.options.SpDecFormat);
                    balanceAmt.SetBinding(Label.TextColorProperty, "sync", mode: BindingMode.TwoWay, converter: new Converters.SyncColorConverter());

                    // Grid for one voucher. Its column list mirrors the page header, so each cell
                    // lines up under its title. The background color comes from the item's invtype
                    // through InvTypeColorConverter.
                    var header = new Grid { RowSpacing = 0, ColumnSpacing = 0, Padding = new Thickness(10, 5, 10, 5), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                    header.SetBinding(BackgroundColorProperty, path: "invtype", converter: new Converters.InvTypeColorConverter());
                    header.RowDefinitions.Add(new RowDefinition() { Height = 35 });
                    // The second row uses the shared daterow height, so it collapses to zero
                    // except on tablets up to 768 wide.
                    header.RowDefinitions.Add(daterow);
                    header.ColumnDefinitions.Add(svcold);
                    header.ColumnDefinitions.Add(datecold);
                    header.ColumnDefinitions.Add(cusandspcold);
                    header.ColumnDefinitions.Add(cusandspcold);
                    header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    header.ColumnDefinitions.Add(cold);
                    header.ColumnDefinitions.Add(cold);
                    header.ColumnDefinitions.Add(cold);

                    header.Children.Add(voucherId, 0, 0);
                    header.Children.Add(voucherDate, 0, 1);
                    header.Children.Add(voucherDate2, 1, 0);
                    header.Children.Add(customerName, 2, 0);
                    header.Children.Add(spName, 3, 0);
                    header.Children.Add(voucherAmt, 4, 0);
                    header.Children.Add(discountAmt, 5, 0);
                    header.Children.Add(receiveAmt, 6, 0);
                    header.Children.Add(balanceAmt, 7, 0);

                    // HasUnevenRows lets the cell grow when daterow is Auto and the extra date
                    // line is shown.
                    return new ViewCell { View = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { header } } };
                })
            };

            // DataList supplies the rows. Pulling down runs LoadItemsCommand, and the refresh
            // spinner follows IsBusy one way, so the view model decides when refreshing ends.
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "DataList");
            listView.SetBinding(ListView.RefreshCommandProperty, "LoadItemsCommand");
            listView.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);
            listView.ItemSelected += ListRow_Clicked;

            bodyLayout.Children.Add(listView);
        }

        /// <summary>
        /// Builds the totals row: the voucher count, then the sums of amount, discount, payment and
        /// balance read from the view model.
        /// </summary>
        private void InitializeFooter()
        {
            var totalCount = new Label { Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // The count is read straight from DataList.Count with digit grouping. For example,
            // 1234 items show as "1,234" after the TotalCount text in a culture that groups digits
            // with commas.
            totalCount.SetBinding(Label.TextProperty, path: "DataList.Count", stringFormat: AppResources.TotalCount + " : {0:#,0}");

            // viewModel is still null here, so the ?. gives a null initial Text. The binding on
            // the next line supplies the value once BindingContext is set.
            var totalAmt = new Label { Text = viewModel?.TotalAmt.ToString(), Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End, LineBreakMode = LineBreakMode.TailTruncation };
            totalAmt.SetBinding(Label.TextProperty, path: "TotalAmt", stringFormat: Options.options.SpDecFormat);

            var totalDisAmt = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End, LineBreakMode = LineBreakMode.TailTruncation };
            totalDisAmt.SetBinding(Label.TextProperty, path: "TotalDisAmt", stringFormat: Options.options.DcDecFormat);

            var totalReceive = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End, LineBreakMode = LineBreakMode.TailTruncation };
            totalReceive.SetBinding(Label.TextProperty, path: "TotalRecieve", stringFormat: Options.options.SpDecFormat);

            var totalBalance = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End, LineBreakMode = LineBreakMode.TailTruncation };
            totalBalance.SetBinding(Label.TextProperty, path: "TotalBalance", stringFormat: Options.options.SpDecFormat);

            // The footer has seven columns laid out differently from the header. The count spans
            // columns 0 and 1, and the four totals sit in columns 3 to 6. Column 3 has a fixed 1
            // star width, while columns 2, 4, 5 and 6 use cold. On a phone, where cold is zero,
            // only the count and the total amount stay visible.
            var footer = new Grid { RowSpacing = 0, ColumnSpacing = 0, Padding = new Thickness(10, 5, 10, 5) };
            footer.RowDefinitions.Add(new RowDefinition() { Height = 35 });
            footer.ColumnDefinitions.Add(totalvouchercold);
            footer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            footer.ColumnDefinitions.Add(cold);
            footer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            footer.ColumnDefinitions.Add(cold);
            footer.ColumnDefinitions.Add(cold);
            footer.ColumnDefinitions.Add(cold);

            footer.Children.Add(totalCount, 0, 0);
            Grid.SetColumnSpan(totalCount, 2);
            footer.Children.Add(totalAmt, 3, 0);
            footer.Children.Add(totalDisAmt, 4, 0);
            footer.Children.Add(totalReceive, 5, 0);
            footer.Children.Add(totalBalance, 6, 0);

            footerLayout.Children.Add(new Frame()
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout()
                {
                    Children = { footer }
                }
            });
        }

        /// <summary>
        /// Runs LoadItemsCommand every time the page appears, not only the first time it is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.LoadItemsCommand.Execute(null);
        }

        /// <summary>
        /// Sets the widths of the shared definitions for the device type and the allotted width.
        /// Every path assigns daterow, svcold, datecold, cold, cusandspcold and totalvouchercold. A
        /// later call, for example after a rotation, therefore fully replaces the earlier layout
        /// instead of mixing with it.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // On a phone, the customer, sale person, discount, payment and balance columns
            // collapse to zero. That leaves the voucher id (2 star), the date (1 star) and the
            // amount (its fixed 1 star column). The toolbar lays out its items in a row.
            if (Variables.isPhone)
            {
                daterow.Height = new GridLength(0);
                svcold.Width = new GridLength(2, GridUnitType.Star);
                datecold.Width = new GridLength(1, GridUnitType.Star);
                cold.Width = new GridLength(0);
                cusandspcold.Width = new GridLength(0);
                flToolbar.Direction = FlexDirection.Row;

                sloCustomer.Padding = new Thickness(0, 10, 0, 0);
                sloSalePerson.Padding = new Thickness(0, 10, 0, 0);
                sloType.Padding = new Thickness(0, 10, 0, 0);

                totalvouchercold.Width = new GridLength(2, GridUnitType.Star);
            }
            else
            {
                // On a tablet, the id column is 130 units wide and the customer and sale person
                // columns are 120 units each. The remaining columns share what is left as stars.
                svcold.Width = new GridLength(130, GridUnitType.Absolute);
                cold.Width = new GridLength(1, GridUnitType.Star);
                cusandspcold.Width = new GridLength(120, GridUnitType.Absolute);
                flToolbar.Direction = FlexDirection.Column;

                sloCustomer.Padding = new Thickness(20, 0, 0, 0);
                sloSalePerson.Padding = new Thickness(20, 0, 0, 0);
                sloType.Padding = new Thickness(20, 0, 0, 0);

                // Up to 768 wide, the date column is dropped and the date moves under the voucher
                // id through daterow. Above 768 it gets its own column.
                if (width <= 768)
                {
                    daterow.Height = GridLength.Auto;
                    datecold.Width = new GridLength(0);
                    totalvouchercold.Width = new GridLength(2, GridUnitType.Star);
                }
                else
                {
                    daterow.Height = new GridLength(0);
                    datecold.Width = new GridLength(1, GridUnitType.Star);
                    // The footer has totalvouchercold plus six 1 star columns. At 1024 and above,
                    // the count spans (2+1)/8 of the width, about 37 percent. Between 769 and 1023
                    // it spans (3.5+1)/9.5, about 47 percent, giving the count more room on that
                    // middle width.
                    if (width >= 1024)
                    {
                        totalvouchercold.Width = new GridLength(2, GridUnitType.Star);
                    }
                    else
                    {
                        totalvouchercold.Width = new GridLength(3.5, GridUnitType.Star);
                    }
                }


            }
        }

        /// <summary>
        /// Opens a read-only detail popup for the tapped voucher, loading it with its children
        /// through SaleVoucher.GetWithChildAsync by its voucherid. If the selection is not a
        /// VoucherView or nothing is loaded, the handler releases its flag and returns without a
        /// popup.
        /// </summary>
        private async void ListRow_Clicked(object sender, SelectedItemChangedEventArgs args)
        {
            // Ignores taps while this handler or the search handler is still opening its popup.
            if (IsTappedListRow || IsTappedbtnSearch)
            {
                return;
            }

            IsTappedListRow = true;
            var temp = args.SelectedItem as Models.VoucherView;
            // A null selection also arrives when the selection is cleared, so it is not treated as
            // a tap.
            if (temp == null)
            {
                IsTappedListRow = false;
                return;
            }

            var svc = await SaleVoucher.GetWithChildAsync(temp.voucherid);
            if (svc == null)
            {
                IsTappedListRow = false;
                return;
            }

            // The voucher is shown in a VoucherDetail with editing and its edit button turned off.
            // Tapping the dimmed background does not close the popup.
            var popup = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = new Frame()
                {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 0,
                    CornerRadius = 5,
                    Content = new StackLayout()
                    {
                        Children = { new VoucherDetail(svc) { IsEditable = false, IsPopup = true, IsEditableBtn = false } }
                    }
                },
                CloseWhenBackgroundIsClicked = false,
                Padding = new Thickness(20)
            };

            await PopupNavigation.Instance.PushAsync(popup);

            // Clearing the selection lets the same row be tapped again, since ItemSelected only
            // fires when the selection changes. This runs while IsTappedListRow is still true, so
            // the event it raises stops at the guard.
            listView.SelectedItem = null;
            IsTappedListRow = false;
        }

        /// <summary>
        /// Opens the filter popup. The current filter is first copied from the view model into the
        /// temp fields, and the popup's controls change only those copies. Search writes all five
        /// back and calls FilterData. Cancel closes without writing, so the view model keeps its
        /// filter and the next opening starts from it again.
        /// </summary>
        private async void SearchBtn_Clicked(object sender, EventArgs args)
        {
            if (IsTappedbtnSearch || IsTappedListRow)
            {
                return;
            }

            IsTappedbtnSearch = true;

            tempSelectedCus = viewModel.SelectedCus;
            tempSelectedSalePerson = viewModel.SelectedSalePerson;
            tempSelectedType = viewModel.SelectedType;
            tempSelectedsDate = viewModel.SelectedsDate;
            tempSelectedeDate = viewModel.SelectedeDate;

            // Two thin grey separators. The negative vertical margin pulls each one closer to the
            // items above and below it.
            BoxView boxfil1 = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };

            BoxView boxfil2 = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };

            var titleLayout = new StackLayout()
            {
                Padding = 10,
                Children = {
                    new Label(){
                        Text = AppResources.VoucherFilter,
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                        FontSize = 18
                    }
                }
            };

            // Customer picker over DataCustomerList, showing customerid with name and offering a
            // clear button. Its text is set by hand to "id , name" when it opens with a selection
            // and again after each choice.
            var ppcustomer = new PopupPicker()
            {
                DisplayMember = "customerid",
                ExtraDisplayMember = "name",
                ClearBtnVisible = true,
                ItemsSource = viewModel.DataCustomerList,
                SelectedItem = viewModel.SelectedCus,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            if (viewModel.SelectedCus != null)
            {
                ppcustomer.Text = viewModel.SelectedCus.customerid + " , " + viewModel.SelectedCus.name;
            }
            // When the selected item becomes null, the customer is removed from the working filter
            // right away. A non-null choice is only taken in PopupClosed below.
            ppcustomer.SelectedItemChanged += (sd, er) =>
            {
                if (ppcustomer.SelectedItem == null)
                {
                    tempSelectedCus = null;
                }
            };
            // If the closed picker holds an item that is not a CustomerSync, the as cast yields
            // null. The working customer then becomes null and the text is left unchanged.
            ppcustomer.PopupClosed += (sd, er) =>
            {
                if (ppcustomer.SelectedItem != null)
                {
                    var sel = ppcustomer.SelectedItem as Models.CustomerSync;
                    tempSelectedCus = sel;
                    if (sel != null)
                    {
                        ppcustomer.Text = sel.customerid + " , " + sel.name;
                    }
                }
                else
                {
                    tempSelectedCus = null;
                }
            };

            var customerLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children = {
                    new Label(){Text = AppResources.Customer ,Style = (Style)Application.Current.Resources["TextStyle"]},
                    ppcustomer
                }
            };

            // Same pattern as the customer picker, for sale persons, showing salepersonid with
            // name.
            var ppsaleperson = new PopupPicker()
            {
                DisplayMember = "salepersonid",
                ExtraDisplayMember = "name",
                ClearBtnVisible = true,
                ItemsSource = viewModel.DataSalePersonList,
                SelectedItem = viewModel.SelectedSalePerson,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            if (viewModel.SelectedSalePerson != null)
            {
                ppsaleperson.Text = viewModel.SelectedSalePerson.salepersonid + " , " + viewModel.SelectedSalePerson.name;
            }
            ppsaleperson.SelectedItemChanged += (sd, er) =>
            {
                if (ppsaleperson.SelectedItem == null)
                {
                    tempSelectedSalePerson = null;
                }
            };
            ppsaleperson.PopupClosed += (sd, er) =>
            {
                if (ppsaleperson.SelectedItem != null)
                {
                    var sel = ppsaleperson.SelectedItem as Models.SalePerson;
                    tempSelectedSalePerson = sel;
                    if (sel != null)
                    {
                        ppsaleperson.Text = sel.salepersonid + " , " + sel.name;
                    }
                }
                else
                {
                    tempSelectedSalePerson = null;
                }
            };

            var salePersonLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children = {
                    new Label(){Text = AppResources.SalePerson ,Style = (Style)Application.Current.Resources["TextStyle"]},
                    ppsaleperson
                }
            };

            var typePicker = new MyPicker()
            {
                ItemsSource = viewModel.InvTypeList,
                SelectedItem = viewModel.SelectedType,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0
            };
            // A null item or an index of -1 is ignored. The type can be changed but never cleared
            // from this picker, and the snapshot value stays until another type is picked.
            typePicker.SelectedItemChanged += (object sd, SelectedItemChangedEventArgs er) =>
            {
                var sel = er.SelectedItem as string;
                if (sel == null)
                {
                    return;
                }
                if (er.SelectedItemIndex != -1)
                    tempSelectedType = sel;
            };

            var typeLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children = {
                    new Label(){Text = AppResources.InvoiceType ,Style = (Style)Application.Current.Resources["TextStyle"]},
                    typePicker
                }
            };

            var fromLabel = new Label() { Text = AppResources.From, Style = (Style)Application.Current.Resources["TextStyle"] };
            var toLabel = new Label() { Text = AppResources.To, Style = (Style)Application.Current.Resources["TextStyle"] };

            // Each date picker starts at the view model's date. DateSelected stores only the date
            // part and fires only when the date actually changes, so an untouched picker leaves
            // the snapshot value in place.
            var fromDatePicker = new DatePicker()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedsDate
            };
            fromDatePicker.SetBinding(Entry.TextProperty, nameof(viewModel.SelectedsDate));
            fromDatePicker.DateSelected += (object sd, DateChangedEventArgs er) =>
            {
                tempSelectedsDate = er.NewDate.Date;
            };

            var toDatePicker = new DatePicker()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedeDate
            };
            toDatePicker.SetBinding(Entry.TextProperty, nameof(viewModel.SelectedeDate));
            toDatePicker.DateSelected += (object sd, DateChangedEventArgs er) =>
            {
                tempSelectedeDate = er.NewDate.Date;
            };

            var fromLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children = { fromLabel, fromDatePicker }
            };

            var toLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children = { toLabel, toDatePicker }
            };

            // Only the filter fields scroll. The title, separators and buttons sit outside the
            // ScrollView and stay in view.
            var scrollView = new ScrollView()
            {
                Content = new StackLayout()
                {
                    Children = { customerLayout, salePersonLayout, typeLayout, fromLayout, toLayout },
                    Padding = 10
                }
            };

            var cancelButton = new MyButton()
            {
                Text = AppResources.Cancel,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                BackgroundColor = Color.DarkGray
            };
            // Cancel removes focus and closes the top popup without touching the view model, so
            // edits to the working copies are dropped.
            cancelButton.Clicked += async (sd, er) =>
            {
                Unfocus();
                await PopupNavigation.Instance.PopAsync();
            };

            var searchButton = new MyButton()
            {
                Text = AppResources.Search,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"]
            };
            // Search copies all five working values back, including ones left unchanged. It then
            // runs FilterData, and only after that closes the popup.
            searchButton.Clicked += async (sd, er) =>
            {
                viewModel.SelectedCus = tempSelectedCus;
                viewModel.SelectedSalePerson = tempSelectedSalePerson;
                viewModel.SelectedType = tempSelectedType;
                viewModel.SelectedsDate = tempSelectedsDate;
                viewModel.SelectedeDate = tempSelectedeDate;
                viewModel.FilterData();
                Unfocus();
                await PopupNavigation.Instance.PopAsync();
            };

            var buttonLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children = { cancelButton, searchButton }
            };

            // The popup is 350 wide and centered. Tapping outside it does not close it, so Cancel
            // and Search are the buttons that close it.
            var popup = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = new Frame()
                {
                    BackgroundColor = Color.White,
                    WidthRequest = 350,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 0,
                    CornerRadius = 5,
                    Content = new StackLayout()
                    {
                        Children = { titleLayout, boxfil1, scrollView, boxfil2, buttonLayout }
                    }
                },
                CloseWhenBackgroundIsClicked = false,
            };

            // The busy flag is cleared once the push completes, so the search button can open the
            // filter again.
            await PopupNavigation.Instance.PushAsync(popup);

            IsTappedbtnSearch = false;
        }
    }
}
