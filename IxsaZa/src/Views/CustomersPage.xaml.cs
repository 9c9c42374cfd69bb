/*
 * Builds a customer list page in code, with a four-column header (Id, Name, Address, Phone) and a
 * ListView whose rows use the same grid layout and bind to each item's customerid, name, address
 * and phone. The view model is the page's binding context, so its DataList, LoadItemsCommand and
 * IsBusy drive the list, its loading and its refresh indicator. One ColumnDefinition instance is
 * shared by the header and every row as their last two columns, so OnSizeAllocated can hide or
 * show Address and Phone everywhere by changing one width. Selecting a row or adding data opens a
 * CustomerDetail popup, and a flag for each action ignores repeat taps while the popup is being
 * pushed.
 */
using System;
using IxsaZa.ViewModels;
using IxsaZa.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxsaZa.Controls;
using IxsaZa.Converters;
using IxsaZa.Models;
using IxsaZa.Globals;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomersPage : ContentPage
    {
        private CustomersViewModel viewModel;
        /// <summary>
        /// Set while a row's popup is pushed; it also makes the ItemSelected call caused by
        /// clearing the selection return at once.
        /// </summary>
        bool IsTappedListView = false;
        bool IsTappedAddData = false;
        /// <summary>
        /// The same object is both the third and fourth column of the header and of every row grid,
        /// so one Width change resizes all of them together.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        private ListView listView;
	    	
        public CustomersPage()
        {
            InitializeComponent();

            // Rows get their own items as binding context, so "customerid" and the other paths
            // resolve against list items, while "IsBusy" on the ListView resolves against this
            // view model.
            BindingContext = viewModel = new CustomersViewModel();
            InitializeHeader();
            InitializeBody();
        }

        private void InitializeHeader()
        {
            // The label order matches the column indexes used in both the header and the row
            // template, so header text lines up with the row values.
            Label[] t = new Label[]
            {
                new Label {
                    Text = "Id",
                    Style = (Style)Application.Current.Resources["BoldTextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                },
                new Label {
                    Text = "Name",
                    Style = (Style)Application.Current.Resources["BoldTextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                },
                new Label {
                    Text = "Address",
                    Style = (Style)Application.Current.Resources["BoldTextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                },
                new Label {
                    Text = "Phone",
                    Style = (Style)Application.Current.Resources["BoldTextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                }
            };
            // The row height and padding match the row grid in InitializeBody, so header and row
            // columns get the same widths.
            var gridHeader = new Grid
            {
                RowSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = 35 } },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    cold,
                    cold
                },
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                Padding = new Thickness(10,5,10,5)
            };
            gridHeader.Children.Add(t[0], 0, 0);
            gridHeader.Children.Add(t[1], 1, 0);
            gridHeader.Children.Add(t[2], 2, 0);
            gridHeader.Children.Add(t[3], 3, 0);
            var separator = new MyFrame { Padding=0, Content=new StackLayout{Children={gridHeader}} };
            headerLayout.Children.Add(separator);
        }

        private void InitializeBody()
        {
            
            // Pulling the list down runs LoadItemsCommand, and HasUnevenRows lets each cell take
            // the height of its content.
            listView = new ListView
    	    {
    	    	ItemsSource=viewModel.DataList,
            	IsPullToRefreshEnabled=true,
    	    	RefreshCommand=viewModel.LoadItemsCommand,
    	    	HasUnevenRows=true,
    	    	ItemTemplate = new DataTemplate(() =>
    	    	{
    	    		// Create views with bindings for displaying each property.
    			    var lblId = new Label { HorizontalTextAlignment = TextAlignment.Start, Style = (Style)Application.Current.Resources["TextStyle"]};
                    lblId.SetBinding(Label.TextProperty, "customerid");
                    // Each of the four labels takes its text color from the item's sync value
                    // through SyncColorConverter.
                    lblId.SetBinding(Label.TextColorProperty,"sync",mode:BindingMode.OneWay,converter:new SyncColorConverter());

    			    var lblName = new Label { HorizontalTextAlignment = TextAlignment.Start, Style = (Style)Application.Current.Resources["TextStyle"]};
                    lblName.SetBinding(Label.TextProperty, "name");
                    lblName.SetBinding(Label.TextColorProperty,"sync",mode:BindingMode.OneWay,converter:new SyncColorConverter());

    			    var lblAddress = new Label { HorizontalTextAlignment = TextAlignment.Start, Style = (Style)Application.Current.Resources["TextStyle"]};
    			    lblAddress.SetBinding(Label.TextProperty, "address");
                    lblAddress.SetBinding(Label.TextColorProperty,"sync",mode:BindingMode.OneWay,converter:new SyncColorConverter());

    			    var lblPhone = new Label { HorizontalTextAlignment = TextAlignment.Start, Style = (Style)Application.Current.Resources["TextStyle"]};
                    lblPhone.SetBinding(Label.TextProperty, "phone");
                    lblPhone.SetBinding(Label.TextColorProperty,"sync",mode:BindingMode.OneWay,converter:new SyncColorConverter());

                    var grid = new Grid
                    {
                        RowSpacing = 0,
                        RowDefinitions = { new RowDefinition { Height = 35 } },
                        ColumnDefinitions = {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            cold,
                            cold
                        },
                        Padding = new Thickness(10,5,10,5)
                    };
                    grid.Children.Add(lblId, 0, 0);
                    grid.Children.Add(lblName, 1, 0);
                    grid.Children.Add(lblAddress, 2, 0);
                    grid.Children.Add(lblPhone, 3, 0);

                    return new ViewCell { View = new StackLayout {Children={grid} } };
    	    	})
    	    };
            
            // TwoWay lets a pull gesture set IsBusy, and lets the view model clear IsBusy to hide
            // the refresh indicator when loading ends.
            listView.SetBinding(ListView.IsRefreshingProperty, "IsBusy", mode: BindingMode.TwoWay);
            listView.ItemSelected +=ListRow_Clicked;

            bodyLayout.Children.Add(listView);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // Items load only while DataList is empty, so returning to the page keeps the current
            // list; pull-to-refresh reloads it.
            if(viewModel.DataList.Count == 0)
            {
    	    	viewModel.LoadItemsCommand.Execute(null);
            }
        }

        private async void AddData_Clicked(object sender, EventArgs args){
            // The flag is set before the await, so taps made while the popup is being pushed are
            // ignored.
            if(IsTappedAddData)return;
            IsTappedAddData =true;
            // The popup gets null instead of an existing customer.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new CustomerDetail(null), true);
            IsTappedAddData =false;
        }

        async void ListRow_Clicked(object sender, SelectedItemChangedEventArgs args){
            if(IsTappedListView)return;
            IsTappedListView =true;
            // Only a CustomerSync selection opens the detail popup.
            if(!(args.SelectedItem is CustomerSync item))return;

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new CustomerDetail(Functions.CloneObj<CustomerSync>(item)), true);
    	    // Clearing the selection raises ItemSelected again with a null item; IsTappedListView
    	    // is still true then, so that call returns at the first check, and a later tap on the
    	    // same row selects it again.
    	    listView.SelectedItem = null;
            IsTappedListView =false;
	    }

        /// <summary>
        /// This runs on each layout pass. On a tablet 800 wide, the 20 units of horizontal padding
        /// leave 780, so the four star columns get 195 each. On a phone the shared column is set to
        /// 0, so Id and Name get 390 each and Address and Phone are hidden in the header and in
        /// every row.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        { 
            base.OnSizeAllocated( width, height );
            if(Variables.isPhone){
                cold.Width = 0;
                return;
            }
            cold.Width = new GridLength(1, GridUnitType.Star);
        }

	    protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Messages sent while the page is hidden are no longer delivered to the view model,
            // because its "CustomerPicker" subscription is removed here.
            MessagingCenter.Unsubscribe<string,MessageInfo>(viewModel, "CustomerPicker");
        }

    }
}
