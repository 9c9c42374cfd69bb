/*
 * Builds an item list page in code: a header row of column titles with a price-type picker, and a
 * pull-to-refresh ListView whose cells show each item's name, barcode, subgroup and price, all
 * bound to an ItemsViewModel. The header grid and every cell grid share the same ColumnDefinition
 * and RowDefinition objects, so OnSizeAllocated can resize them once to switch every row between a
 * phone layout and a wider layout. On phones, barcode and subgroup are stacked under the name;
 * otherwise they sit in their own columns. Changes in the price-type picker or the group picker
 * write the selection into the view model and call FilterData. OnAppearing reloads data when a
 * shared flag asks for it or the list is empty, and sets up the group picker and search bar from
 * the options.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxsaZa.Controls;
using IxsaZa.Helpers;
using IxsaZa.Models;
using IxsaZa.Resources;
using Rg.Plugins.Popup.Extensions;
using IxsaZa.Globals;
using Plugin.Messaging;
using SmartPay;
using IxsaZa.Services;
using IxsaZa.ViewModels;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsPage : ContentPage
    {
        ItemsViewModel viewModel;
        /// <summary>
        /// Set while a row's detail popup is being opened, so further selection events are ignored
        /// until it is shown.
        /// </summary>
        bool IsTappedListView = false;
        /// <summary>
        /// Width of the barcode column, shared by the header and every cell.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition coldSubGroup = new ColumnDefinition();
        /// <summary>
        /// Heights of the stacked subgroup and barcode rows inside each cell; both are 0 outside
        /// phone layout.
        /// </summary>
        RowDefinition rdSubGroup = new RowDefinition { Height = 35 };
        RowDefinition rdBarcode = new RowDefinition { Height = 35 };
        ListView listView;
        MyPicker pPriceType;
        public ItemsPage()
        {
            InitializeComponent();
            InitializeHeader();
            InitializeBody();
            // The bindings created above are set by path strings and resolve once the context is
            // assigned here. nameof(viewModel.X) is evaluated at compile time, so viewModel still
            // being null above is harmless.
            BindingContext = viewModel = new ItemsViewModel();
        }
        void InitializeHeader()
        {
            Grid headerGrid = new Grid { RowSpacing = 0, BackgroundColor = Color.Transparent, Padding = new Thickness(10, 7, 10, 7) };
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = 37 });
            // Four columns: name (2*), barcode, subgroup and price (1*). The middle two get their
            // widths in OnSizeAllocated.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(cold);
            headerGrid.ColumnDefinitions.Add(coldSubGroup);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            //Header
            Label lItemName = new Label { Text = AppResources.ItemNameUnit, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            Label lBarcode = new Label { Text = AppResources.Barcode, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            Label lSubGroup = new Label { Text = AppResources.SubGroup, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            pPriceType = new MyPicker { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, -5, 0, -5), WidthRequest = 120, Style = (Style)Xamarin.Forms.Application.Current.Resources["EntryInFrame"], DisplayMember = "price_name" };
            pPriceType.HorizontalTextAlignment = TextAlignment.End;
            pPriceType.SetBinding(MyPicker.SelectedItemProperty, nameof(viewModel.SelectedPriceType));
            pPriceType.SetBinding(MyPicker.ItemsSourceProperty, nameof(viewModel.DataPriceTypeList));
            // The handler copies a non-null choice into the view model and refilters the list.
            pPriceType.SelectedItemChanged += ChangedItemPriceType;
            //Add Header
            headerGrid.Children.Add(lItemName, 0, 0);
            headerGrid.Children.Add(lBarcode, 1, 0);
            headerGrid.Children.Add(lSubGroup, 2, 0);
            headerGrid.Children.Add(pPriceType, 3, 0);
            Frame f = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { headerGrid } } };
            headerLayout.Children.Add(f);
        }
        void InitializeBody()
        {
            listView = new ListView
            {
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label ltItemName = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    ltItemName.SetBinding(Label.TextProperty, nameof(ItemListVir.item_name));
                    Label ltBarcode = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    ltBarcode.SetBinding(Label.TextProperty, nameof(ItemListVir.product_barcode));
                    // This second barcode label and the subgroup label below fill rows 1 and 2 of
                    // the name column, which only have height in phone layout.
                    Label ltBarcode2 = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    ltBarcode2.SetBinding(Label.TextProperty, nameof(ItemListVir.product_barcode));
                    Label ltSubGroup = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    // Dotted path into the item's nested subgroup object.
                    ltSubGroup.SetBinding(Label.TextProperty, "itemSubGroup.subgroupname");
                    HideEmptyLabel ltSubGroup2 = new HideEmptyLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    ltSubGroup2.SetBinding(Label.TextProperty, "itemSubGroup.subgroupname");
                    Label ltPrice = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    // The price is formatted with the decimal format string held in the global
                    // options.
                    ltPrice.SetBinding(Label.TextProperty, new Binding(nameof(ItemListVir.price), BindingMode.Default, null, null, Globals.Options.options.SpDecFormat));
                    Grid g = new Grid { RowSpacing = 0, Padding = new Thickness(10, 5, 10, 5) };
                    g.RowDefinitions.Add(new RowDefinition { Height = 35 });
                    // The same RowDefinition instances are added to every cell's grid, so one
                    // height change in OnSizeAllocated applies to all cells.
                    g.RowDefinitions.Add(rdBarcode);
                    g.RowDefinitions.Add(rdSubGroup);
                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    // Reusing the header's column objects keeps cell columns aligned with the
                    // header titles.
                    g.ColumnDefinitions.Add(cold);
                    g.ColumnDefinitions.Add(coldSubGroup);
                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    g.Children.Add(ltItemName, 0, 0);
                    g.Children.Add(ltBarcode2, 0, 1);
                    g.Children.Add(ltSubGroup2, 0, 2);
                    g.Children.Add(ltBarcode, 1, 0);
                    g.Children.Add(ltSubGroup, 2, 0);
                    g.Children.Add(ltPrice, 3, 0);
                    ViewCell vc = new ViewCell
                    {
                        View = new StackLayout
                        {
                            Children = { g }
                        }
                    };
                    return vc;
                })
            };
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(viewModel.DataItemList));
            listView.SetBinding(ListView.RefreshCommandProperty, nameof(viewModel.LoadItemsCommand));
            // IsRefreshing follows IsBusy one way, so the refresh spinner stops when the view
            // model finishes loading.
            listView.SetBinding(ListView.IsRefreshingProperty, nameof(viewModel.IsBusy), BindingMode.OneWay);
            listView.ItemSelected += ListRow_Clicked;
            bodyLayout.Children.Add(listView);
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Phone example with IsDisSg false: the barcode and subgroup columns collapse to 0,
            // the barcode row becomes Auto and the subgroup row 0. Each row then shows the name
            // with the barcode beneath it and the price on the right.
            if (Variables.isPhone)
            {
                cold.Width = 0;
                coldSubGroup.Width = 0;
                rdBarcode.Height = GridLength.Auto;
                if (Options.options.IsDisSg)
                {
                    rdSubGroup.Height = GridLength.Auto;
                }
                else
                {
                    rdSubGroup.Height = 0;
                }
            }
            else
            {
                // Example with IsDisSg true: widths are 2*, 1*, 0.5* and 1*, so the name takes
                // 2/4.5 of the row. The stacked rows are hidden because these columns show the
                // same data.
                cold.Width = new GridLength(1, GridUnitType.Star);
                rdBarcode.Height = rdSubGroup.Height = 0;
                if (Options.options.IsDisSg)
                {
                    coldSubGroup.Width = new GridLength(0.5, GridUnitType.Star);
                }
                else
                {
                    coldSubGroup.Width = 0;
                }
            }
            // Whenever the size changes, the current search-bar text is passed to the view model
            // again; blank text is not passed.
            if (!string.IsNullOrWhiteSpace(sbSearch.Text))
            {
                viewModel.SearchText = sbSearch.Text;
            }
        }
        void PmpGroup_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // The as-casts give null when nothing of that type is selected, and that null is
            // written to the view model before filtering.
            viewModel.SelectedItemGroup = pmpGroup.SelectedItem as ItemGroup;
            viewModel.SelectedItemSubGroup = pmpGroup.SelectedSubItem as ItemSubGroup;
            viewModel.FilterData();
        }
        void ChangedItemPriceType(object sender, EventArgs args)
        {
            var picker = pPriceType.SelectedItem as PriceType;
            // A null selection, such as while the items source is being replaced, is ignored, so
            // no filter runs with no price type.
            if (picker == null)
            {
                return;
            }
            viewModel.SelectedPriceType = picker;
            viewModel.FilterData();
        }
        async void ListRow_Clicked(object sender, SelectedItemChangedEventArgs args)
        {
            if (IsTappedListView)
            {
                return;
            }
            IsTappedListView = true;
            ItemListVir item = args.SelectedItem as ItemListVir;
            if (item == null)
            {
                return;
            }
            // PushAsync completes once the popup is shown, not when the user closes it.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ItemDetail(item), true);
            // Clearing the selection lets the same row be tapped again. It raises ItemSelected
            // once more while the flag is still true, so the guard above ignores that event.
            listView.SelectedItem = null;
            IsTappedListView = false;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The flag is set elsewhere and cleared here before loading. The group and subgroup
            // filters are reset so a reload starts unfiltered.
            if (Variables.ShouldRefreshItemInItemPage || viewModel.DataItemList.Count == 0)
            {
                Variables.ShouldRefreshItemInItemPage = false;
                viewModel.SelectedItemGroup = null;
                viewModel.SelectedItemSubGroup = null;
                viewModel.LoadItemsCommand.Execute(null);
            }
            // With both group options off, the search bar spans the group picker's column, the
            // subgroup source is cleared, and the rest of the setup is skipped.
            if (Options.options.IsDisIg == false && Options.options.IsDisSg == false)
            {
                Grid.SetColumnSpan(sbSearch, 2);
                pmpGroup.SubItemsSource = null;
                return;
            }
            //Try load 2 group
            if (Options.options.IsDisSg)
            {
                pmpGroup.PlaceholderText = AppResources.SearchGroupAndSubGroup;
                pmpGroup.SubItemsSource = viewModel.AllDataItemSubGroupList;
            }
            else
            {
                pmpGroup.PlaceholderText = AppResources.SearchItemGroup;
            }
            // Gives the group picker back its column, next to a one-column search bar.
            Grid.SetColumnSpan(sbSearch, 1);
        }
    }
}
