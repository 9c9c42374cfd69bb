/*
 * Provides a customer selector made of an entry showing the chosen customer as "customerid, name".
 * Focusing the entry opens a popup page that holds a search bar, a header grid, a customer list, a
 * count label and Cancel/Add buttons. Customers are read from the local data access layer into
 * Customers, and FilterData copies the matching ones into DataList, which the list and the count
 * label are bound to. Row edit and delete actions, and Save/Delete messages on the
 * "Customer"/"CustomerPicker" channel, go through SubscribeMessageCenter. That subscription exists
 * only between the popup's Appearing and Disappearing events, where it updates the server, the
 * local store and both collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IxsaZa.Models;
using IxsaZa.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using IxsaZa.Globals;
using System.Diagnostics;
using IxsaZa.DataAccess;
using Newtonsoft.Json;
using IxsaZa.Services;
using IxsaZa.Views;

namespace IxsaZa.Controls
{
    public class CustomerPicker : StackLayout
    {
        /// <summary>
        /// The visible entry. Its text mirrors the selection as "customerid, name", and the edit
        /// and delete handlers compare a row against this exact string to see whether it is the
        /// current selection.
        /// </summary>
        public readonly ClearEntry clearEntry;
        /// <summary>
        /// One ColumnDefinition instance is added twice to the header grid and twice to every row
        /// grid. Changing its Width in OnSizeAllocated therefore resizes the address and phone
        /// columns everywhere at once: 0 hides them, and 1 star shows them.
        /// </summary>
        private ColumnDefinition cold = new ColumnDefinition();
        /// <summary>
        /// Shared second row of every row grid, holding the phone under the name. OnSizeAllocated
        /// toggles its height between Auto and 0 for all rows together.
        /// </summary>
        private RowDefinition rdPhone = new RowDefinition { Height = 35.0 };
        /// <summary>
        /// Re-entry guard for row taps and the edit button. It is set before the awaited work and
        /// cleared afterwards, so a second tap during that window is ignored.
        /// </summary>
        private bool IsTapped = false;
        /// <summary>
        /// Same kind of guard for the Add button, kept separate so it does not block row taps.
        /// </summary>
        private bool IsTappedAddData = false;
        /// <summary>
        /// Set by the edit handler when the edited customer is the one shown in the entry. The Save
        /// message handler then rewrites the entry text and the stored default customer, and resets
        /// the flag.
        /// </summary>
        private bool IsUpdatetext = false;
        private StackLayout headerLayout;
        private ListView listView;
        private string searchText;
        /// <summary>
        /// Prevents a second picker popup from being pushed while one is open. It is set just
        /// before the push and cleared in the popup's Disappearing handler.
        /// </summary>
        private bool isModalOpened;

        /// <summary>
        /// Filtered subset shown in the list and counted by the count label. It is only ever
        /// rebuilt from Customers, through ReplaceRange.
        /// </summary>
        public ObservableRangeCollection<CustomerSync> DataList { get; set; }
        /// <summary>
        /// Full customer set loaded from the local store. Save and Delete messages edit it
        /// directly, and each edit is followed by FilterData.
        /// </summary>
        public ObservableRangeCollection<CustomerSync> Customers { get; set; }
        /// <summary>
        /// Run when the popup appears. It is also the list's RefreshCommand, but pull-to-refresh is
        /// disabled there.
        /// </summary>
        public Command LoadItemsCommand { get; set; }

        public CustomerPicker()
        {
            clearEntry = new ClearEntry { IsPopupType = true, IsClearBtnVisible = true };
            Children.Add(clearEntry);
            // Focus actions open the picker popup, and Clear actions reset the selection. See
            // Entry_Tapped.
            clearEntry.TouchAction += Entry_Tapped;
            // On Android, any text change makes the entry read-only, so it can only be filled
            // programmatically. On UWP, focus is put back on the entry instead.
            clearEntry.TextChanged += (sd, er) =>
            {
                if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                {
                    clearEntry.IsReadOnly = true;
                    return;
                }

                if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
                {
                    clearEntry.Focus();
                }
            };
            DataList = new ObservableRangeCollection<CustomerSync>();
            Customers = new ObservableRangeCollection<CustomerSync>();
            // The lambda starts the load and the command does not wait for it, so callers of
            // Execute continue before the customers arrive.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        /// <summary>
        /// Every assignment re-runs FilterData, so setting this from the search bar is what drives
        /// filtering.
        /// </summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                OnPropertyChanged("SearchText");
                FilterData();
            }
        }

        /// <summary>
        /// Default true, one-way. Each change is forwarded straight to clearEntry.IsEnabled, which
        /// enables or disables the whole picker trigger.
        /// </summary>
        public static readonly BindableProperty IsEnableProperty =
            BindableProperty.Create("IsEnable",
                typeof(bool),
                typeof(CustomerPicker),
                true,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = bindable as CustomerPicker;
                    control.clearEntry.IsEnabled = (bool)newValue;
                }
            );

        public bool IsEnable
        {
            get { return (bool)GetValue(IsEnableProperty); }
            set { SetValue(IsEnableProperty, value); }
        }

        /// <summary>
        /// Two-way bindable selection. The change callback writes the entry text only when the new
        /// value is a Models.Customer, for example customerid "C01" and name "Ann" give "C01, Ann".
        /// Null or any other type clears the text.
        /// </summary>
        public static readonly BindableProperty SelectedCustomerProperty =
          BindableProperty.Create("SelectedCustomer",
              typeof(object),
              typeof(CustomerPicker),
              default(object),
              BindingMode.TwoWay,
              propertyChanged: (bindable, oldValue, newValue) =>
              {
                  var control = bindable as CustomerPicker;

                  if (newValue as Models.Customer != null)
                  {
                      var selectedCustomer = newValue as Models.Customer;
                      control.clearEntry.Text = selectedCustomer?.customerid + ", " + selectedCustomer?.name;
                  }
                  else
                  {
                      control.clearEntry.Text = "";
                  }
              }
          );

        /// <summary>
        /// The setter raises SelectedCustomerChanged after SetValue, so handlers already see the
        /// new value and the updated entry text.
        /// </summary>
        public object SelectedCustomer
        {
            get => GetValue(SelectedCustomerProperty);
            set
            {
                SetValue(SelectedCustomerProperty, value);
                SelectedCustomerChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Builds the column headings with the same column layout as each row: 0.5 star, 1 star,
        /// then the shared cold column twice. It is rebuilt each time the picker opens and kept in
        /// headerLayout.
        /// </summary>
        private void InitializeHeader()
        {
            Label labelId = new Label
            {
                Text = IxsaZa.Resources.AppResources.Id,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            Label labelName = new Label
            {
                Text = IxsaZa.Resources.AppResources.Name,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            Label labelAddress = new Label
            {
                Text = IxsaZa.Resources.AppResources.Address,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            Label labelPhone = new Label
            {
                Text = IxsaZa.Resources.AppResources.Phone,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            var gridHeader = new Grid { RowSpacing = 0, Padding = new Thickness(10, 5) };
            gridHeader.RowDefinitions.Add(new RowDefinition { Height = 35 });
            gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) });
            gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridHeader.ColumnDefinitions.Add(cold);
            gridHeader.ColumnDefinitions.Add(cold);
            gridHeader.Children.Add(labelId, 0, 0);
            gridHeader.Children.Add(labelName, 1, 0);
            gridHeader.Children.Add(labelAddress, 2, 0);
            gridHeader.Children.Add(labelPhone, 3, 0);

            var frame = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { gridHeader } } };
            headerLayout = new StackLayout { Children = { frame } };
        }

        /// <summary>
        /// Creates the ListView over DataList. Rows come from a DataTemplate whose lambda runs
        /// later, once per realized row, so each row gets its own labels and buttons but shares
        /// cold and rdPhone.
        /// </summary>
        private void InitializeBody()
        {
            var _listView = new ListView
            {
                ItemsSource = DataList,
                IsPullToRefreshEnabled = false,
                RefreshCommand = LoadItemsCommand,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label labelId = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    // Bindings are by property name against each row's CustomerSync, so these
                    // strings must match its member names exactly.
                    labelId.SetBinding(Label.TextProperty, "customerid");

                    Label labelNameUI = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    labelNameUI.SetBinding(Label.TextProperty, "name");

                    Label labelAddress = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    labelAddress.SetBinding(Label.TextProperty, "address");

                    Label labelPhoneUI = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    labelPhoneUI.SetBinding(Label.TextProperty, "phone");

                    // A second phone label placed in row 1 under the name. Row 1 uses rdPhone,
                    // whose height is Auto on phones and 0 otherwise, so this copy shows only in
                    // the phone layout where the phone column is collapsed.
                    var labelPhoneBrUI = new HideEmptyLabel
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    labelPhoneBrUI.SetBinding(Label.TextProperty, "phone");

                    var gridLine = new Grid { RowSpacing = 0, Padding = new Thickness(10, 5) };
                    gridLine.RowDefinitions.Add(new RowDefinition { Height = 35 });
                    gridLine.RowDefinitions.Add(rdPhone);
                    gridLine.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) });
                    gridLine.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    gridLine.ColumnDefinitions.Add(cold);
                    gridLine.ColumnDefinitions.Add(cold);
                    gridLine.Children.Add(labelId, 0, 0);
                    gridLine.Children.Add(labelNameUI, 1, 0);
                    gridLine.Children.Add(labelPhoneBrUI, 1, 1);
                    gridLine.Children.Add(labelAddress, 2, 0);
                    gridLine.Children.Add(labelPhoneUI, 3, 0);

                    StackLayout sl = new StackLayout { Children = { gridLine } };
                    // Binds the row width to the list's Width. The listView field is assigned only
                    // after this method builds the ListView, but it is set by the time the
                    // template lambda runs for the first row.
                    sl.SetBinding(WidthRequestProperty, new Binding("Width", BindingMode.Default, null, null, null, listView));

                    Button btnEdit = new Button
                    {
                        WidthRequest = 50,
                        HeightRequest = 50,
                        BackgroundColor = Color.DarkOrange,
                        ImageSource = ImageSource.FromFile("edit.png"),
                        VerticalOptions = LayoutOptions.Center,
                        Command = new Command(OnEditButtonCommand),
                        CornerRadius = 0
                    };

                    // The "." path binds the whole CustomerSync of the row, which is what
                    // OnEditButtonCommand casts its parameter to.
                    btnEdit.SetBinding(Button.CommandParameterProperty, ".");

                    Button btnDelete = new Button
                    {
                        WidthRequest = 50,
                        HeightRequest = 50,
                        BackgroundColor = Color.Red,
                        ImageSource = ImageSource.FromFile("delete.png"),
                        VerticalOptions = LayoutOptions.Center,
                        Command = new Command(OnDelButtonCommand),
                        CornerRadius = 0
                    };

                    btnDelete.SetBinding(Button.CommandParameterProperty, ".");

                    // The row shows sl as content, and its context template lays out the edit and
                    // delete buttons side by side. Tapping the row calls ViewCell_TappedItem with
                    // the row's item.
                    var viewCell = new BaseActionViewCell { Content = sl, ContextTemplate = new DataTemplate(() => new StackLayout { Children = { btnEdit, btnDelete }, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Start, Spacing = 4 }) };

                    viewCell.TappedItem += ViewCell_TappedItem;

                    return viewCell;
                })
            };

            // Stored in a field so the tap handlers, the Save handler and the row width binding
            // can reach the list.
            listView = _listView;
        }

        /// <summary>
        /// Re-applies the phone or wide layout on every size allocation by mutating the shared row
        /// and column definitions used by the header and all rows.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Variables.isPhone)
            {
                this.rdPhone.Height = GridLength.Auto;
                this.cold.Width = 0;
            }
            else
            {
                this.rdPhone.Height = 0;
                cold.Width = new GridLength(1, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Selects the tapped customer and closes the popup. The guard makes rapid double taps
        /// produce a single selection and pop.
        /// </summary>
        private async void ViewCell_TappedItem(object obj)
        {
            if (IsTapped)
            {
                return;
            }
            IsTapped = true;
            if (!(obj is Models.CustomerSync cs))
            {
                return;
            }

            SelectedCustomer = cs;
            // Clears the list selection so the row is not left highlighted.
            listView.SelectedItem = null;

            IsTapped = false;
            SelectedCustomerChanged?.Invoke(this, new EventArgs());
            // Pops the topmost popup, which at this point is the picker page.
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Case-insensitive substring filter, done by lowercasing both sides. Empty or whitespace
        /// text restores the full list. On phones only name and customerid are searched, and on
        /// wider screens address and phone are searched too. Null fields count as no match, so
        /// "ann" matches a name of "Joanne" but never a customer with a null name and id.
        /// </summary>
        void FilterData()
        {
            var filter = searchText?.ToLower();
            if (string.IsNullOrWhiteSpace(filter))
            {
                DataList.ReplaceRange(Customers);
                return;
            }
            if (Variables.isPhone)
            {
                DataList.ReplaceRange(Customers.Where(cus => (cus.name?.ToLower().Contains(filter) ?? false) || (cus.customerid?.ToLower().Contains(filter) ?? false)));
            }
            else
            {
                DataList.ReplaceRange(Customers.Where(cus => (cus.name?.ToLower().Contains(filter) ?? false) || (cus.customerid?.ToLower().Contains(filter) ?? false) || (cus.address?.ToLower().Contains(filter) ?? false) || (cus.phone?.ToLower().Contains(filter) ?? false)));
            }
        }

       /// <summary>
       /// Opens the detail popup for the row's customer, guarded by IsTapped against repeated
       /// presses.
       /// </summary>
       private async void OnEditButtonCommand(object parameter)
        {
            if (IsTapped)
            {
                return;
            }
            IsTapped = true;

            var data = parameter as Models.CustomerSync;
            if (data == null)
            {
                return;
            }

            // Builds the same "customerid, name" form the entry uses, to find out whether the
            // edited customer is the current selection.
            var selCus = data.customerid + ", " + data.name;
            IsUpdatetext = false;
            if (selCus == clearEntry.Text)
            {
                IsUpdatetext = true;
            }

            // The detail popup receives the result of Functions.CloneObj(data) rather than the
            // list item itself. Changes reach the list only through a later Save message.
            var detail = new CustomerDetail(Functions.CloneObj(data));
            await PopupNavigation.Instance.PushAsync(detail);
            // Cleared only after the detail popup has been pushed.
            IsTapped = false;
        }

        /// <summary>
        /// Asks for confirmation and then clears any selection state that refers to the customer.
        /// The actual removal is requested through a Delete message, which SubscribeMessageCenter
        /// handles.
        /// </summary>
        private async void OnDelButtonCommand(object parameter)
        {
            var ok = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(IxsaZa.Resources.AppResources.Confirmation, IxsaZa.Resources.AppResources.DeleteData + "?", IxsaZa.Resources.AppResources.OK, IxsaZa.Resources.AppResources.Cancel);
            if (!ok)
            {
                return;
            }

            var data = parameter as CustomerSync;
            var selCus = data.customerid + ", " + data.name;
            // Compared as text, so a different customer with the same id and name string would
            // also clear the entry.
            if (selCus == clearEntry.Text)
            {
                clearEntry.Text = "";
            }

            if (Variables.DefaultCustomer != null)
            {
                var defaultCus = Variables.DefaultCustomer.customerid + ", " + Variables.DefaultCustomer.name;
                if (selCus == defaultCus)
                {
                    // The in-memory default customer is cleared and its stored record is deleted.
                    // Wait blocks here until both are done, so the Delete message below is sent
                    // only afterwards.
                    var clrEntry = Task.Run(async () =>
                    {
                        Variables.DefaultCustomer = null;
                        await DataAccess.DataStore.DeleteAsync("DefaultCustomer");
                    });
                    clrEntry.Wait();
                }
            }

            var msgInfo = new Models.MessageInfo()
            {
                MsgType = "Delete",
                Obj = data
            };
            // Handled by the subscription registered when the popup appeared. The sender string
            // and message name must match that subscription exactly.
            MessagingCenter.Send<string, MessageInfo>("Customer", "CustomerPicker", msgInfo);
        }

        private void Entry_Tapped(ClearEntry.ActionType action)
        {
            switch (action)
            {
                case ClearEntry.ActionType.Focus:
                    // Resets the filter before the popup is built. FilterData then runs on
                    // whatever Customers already holds until the load on Appearing replaces it.
                    SearchText = "";
                    InitializePicker();
                    break;
                case ClearEntry.ActionType.Clear:
                    SelectedCustomer = null;
                    break;
            }
        }

        public event EventHandler<EventArgs> PopupClosed;
        /// <summary>
        /// Raises PopupClosed with the picker itself as sender. It is called from the popup's
        /// Disappearing handler.
        /// </summary>
        private void OnPopupClosed(BindableObject bindable)
        {
            (bindable as Controls.CustomerPicker)
                ?.PopupClosed?.Invoke(bindable, new EventArgs());
        }

        public event EventHandler<EventArgs> SelectedCustomerChanged;

        /// <summary>
        /// Builds a new popup page on every open, including new header and list instances, and
        /// pushes it unless one is already open.
        /// </summary>
        private async void InitializePicker()
        {
            if (isModalOpened)
            {
                return;
            }

            var searchBar = new SearchBar
            {
                Placeholder = IxsaZa.Resources.AppResources.Search
            };

            InitializeHeader();
            InitializeBody();

            var labelCount = new Label
            {
                Style = (Application.Current.Resources["BoldTextStyle"] as Style),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            // The path is resolved against the popup page's BindingContext, which is this control,
            // so it tracks DataList.Count. For example, a count of 1234 is shown as "1,234" after
            // the TotalCustomer label.
            labelCount.SetBinding(Label.TextProperty, "DataList.Count",
                stringFormat: IxsaZa.Resources.AppResources.TotalCustomer + " : {0:#,0}");

            var btnCancel = new Controls.MyButton
            {
                HorizontalOptions = LayoutOptions.End,
                Style = (Application.Current.Resources["CancelButton"] as Style)
            };

            var btnNew = new Controls.MyButton
            {
                HorizontalOptions = LayoutOptions.End,
                Text = IxsaZa.Resources.AppResources.Add,
                Style = (Application.Current.Resources["SaveButton"] as Style)
            };

            StackLayout layoutCancelClose = new StackLayout
            {
                Children = { labelCount, btnCancel, btnNew },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            // An empty string restores the full list directly. Null or whitespace-only text
            // matches neither branch, so the previous filter stays in place. Any other text goes
            // through SearchText and FilterData.
            searchBar.TextChanged += (sd, er) =>
            {
                if (searchBar.Text == "")
                {
                    DataList.ReplaceRange(Customers);
                }
                else if (!string.IsNullOrWhiteSpace(searchBar.Text))
                {
                    SearchText = searchBar.Text;
                }
            };

            btnCancel.Clicked += async (sd, er) =>
            {
                this.Unfocus();
                await PopupNavigation.Instance.PopAsync();
            };

            // Opens an empty detail popup for a new customer. The new record comes back as a Save
            // message whose id is not yet in Customers.
            btnNew.Clicked += async (sd, er) =>
            {
                if (IsTappedAddData)
                {
                    return;
                }
                IsTappedAddData = true;

                var detail = new CustomerDetail(null);
                await PopupNavigation.Instance.PushAsync(detail);
                IsTappedAddData = false;
            };

            Frame frame = new Frame
            {
                Content = new StackLayout
                {
                    Children = { searchBar, headerLayout, listView, layoutCancelClose }
                },
                Margin = new Thickness(10),
                Padding = new Thickness(10)
            };

            // Setting BindingContext to this is what lets the count label bind to DataList.
            var popupPage = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = frame,
                BindingContext = this
            };

            // Waits 80 ms before loading and then subscribes. Execute does not await the load, so
            // the subscription can be active while the load is still running.
            popupPage.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
                LoadItemsCommand.Execute(null);
                SubscribeMessageCenter();
            };

            // Unsubscribes first so Save/Delete messages are ignored while no picker is shown,
            // then re-allows opening and raises PopupClosed.
            popupPage.Disappearing += (sd, er) =>
            {
                MessagingCenter.Unsubscribe<string, MessageInfo>("Customer", "CustomerPicker");
                isModalOpened = false;
                OnPopupClosed(this);
            };
            isModalOpened = true;
            await PopupNavigation.Instance.PushAsync(popupPage);
        }

        /// <summary>
        /// Clears and reloads Customers from the local store, then rebuilds DataList with the
        /// current search text. Any exception is only written to debug output, which leaves
        /// Customers empty.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            try
            {
                Customers.Clear();
                var allData = await DataAccess.Customer.GetAsync();
                Customers.ReplaceRange(allData);

                FilterData();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Handles Save and Delete messages for CustomerSync payloads. Save inserts or updates,
        /// chosen by whether the id is already in Customers. Delete removes the customer from the
        /// local store and the list. Both end with FilterData.
        /// </summary>
        public void SubscribeMessageCenter()
        {
            MessagingCenter.Subscribe<string, MessageInfo>("Customer",
                "CustomerPicker", async (type, obj) =>
                {
                    if (!(obj.Obj is CustomerSync newData))
                    {
                        return;
                    }
                    // Null address and phone are normalised to empty strings before anything is
                    // stored or pushed.
                    newData.address = newData.address ?? "";
                    newData.phone = newData.phone ?? "";

                    // The sync flag is forced to false before the record is saved.
                    if (newData.sync == true)
                        newData.sync = false;

                    switch (obj.MsgType)
                    {
                        case "Save":
                            #region Save
                            // Looks up by id. When no customer has that id, FirstOrDefault yields
                            // null and IndexOf returns -1, which selects the insert branch.
                            var index = Customers.IndexOf(Customers.FirstOrDefault(data => data.id == newData.id));
                            if (index < 0)
                            {
                                Exception exCatch = null;
                                bool excatch = false;
                                try
                                {
                                    // The server push comes first. If it throws, the local insert,
                                    // list add and selection are all skipped, and the error is
                                    // shown after the try.
                                    await Functions.PushCustomerToServer(newData);

                                    await DataAccess.Customer.InsertAsync(newData);
                                    Customers.Add(newData);

                                    // A newly added customer becomes the selection, and the picker
                                    // popup is closed.
                                    SelectedCustomer = newData;
                                    listView.SelectedItem = null;

                                    SelectedCustomerChanged?.Invoke(this, new EventArgs());
                                    await PopupNavigation.Instance.PopAsync();
                                }
                                catch(Exception ex)
                                {
                                    exCatch = ex;
                                    excatch = true;
                                }

                                if (excatch)
                                {
                                    // Shows the innermost exception message obtained through
                                    // Logger.GetInnerMessage.
                                    await Functions.DisplayAlert(Logger.GetInnerMessage(exCatch));
                                }
                            }
                            else
                            {
                                Exception exCatch = null;
                                bool excatch = false;

                                try
                                {
                                    await Functions.PushCustomerToServer(newData);

                                    await DataAccess.Customer.UpdateAsync(newData);
                                    // Replaces the entry at the same position, so the list keeps
                                    // its order.
                                    Customers[index] = newData;

                                    // Only when the edited customer was the one displayed: the
                                    // entry text is refreshed, the customer becomes
                                    // Variables.DefaultCustomer, and it is persisted as indented
                                    // JSON under the "DefaultCustomer" key.
                                    if (IsUpdatetext==true)
                                    {
                                        string NewcustomerId = newData.customerid + ", " + newData.name;
                                        this.clearEntry.Text = NewcustomerId;
                                        Variables.DefaultCustomer = newData;
                                        await DataAccess.DataStore.SaveAsync(new Models.DataStore
                                        {
                                            dataId = "DefaultCustomer",
                                            data = JsonConvert.SerializeObject(Variables.DefaultCustomer, Formatting.Indented)
                                        });
                                        this.IsUpdatetext = false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    exCatch = ex;
                                    excatch = true;
                                }

                                if (excatch)
                                {
                                    await Functions.DisplayAlert(Logger.GetInnerMessage(exCatch));
                                }
                            }

                            // Runs whether or not the save succeeded, so DataList always reflects
                            // Customers with the current search text.
                            FilterData();
                            break;
                        #endregion

                        // Deletes by id in the local store and removes the match from Customers.
                        // This path makes no server call, and any error is shown as a long toast
                        // instead of an alert.
                        case "Delete":
                            try
                            {
                                await DataAccess.Customer.DeleteAsync(newData.id);

                                var idIndex = Customers.IndexOf(Customers.FirstOrDefault(data => data.id == newData.id));
                                if (idIndex >= 0)
                                {
                                    Customers.Remove(Customers[idIndex]);
                                }
                            }
                            catch (Exception ex)
                            {
                                DependencyService.Get<IToast>().LongAlert(ex.Message.ToString());
                            }
                            FilterData();
                            break;
                    }
                }
            );
        }
    }
}
