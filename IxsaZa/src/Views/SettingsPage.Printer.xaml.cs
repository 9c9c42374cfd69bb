/*
 * Builds a printer-settings popup in code and shows it with the Rg popup service. The page is the
 * popup's BindingContext, so every string path in the SetBinding calls below resolves against page
 * properties. The shared IsBluetoothPrinter property switches the popup between two panels: a
 * Bluetooth panel with printer, command, paper, copies, print options and the paired-device list,
 * and a server panel with paper size and copies. Stored values are copied from Variables into the
 * page properties as the controls are built. OK awaits SavePrinter before closing. IsTappedPopup
 * blocks a second popup until this one disappears.
 */
using System;
using System.Threading.Tasks;
using IxsaZa.Globals;
using IxsaZa.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxsaZa.Controls;
using IxsaZa.ViewModels;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using IxsaZa.Converters;

namespace IxsaZa.Views
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Handler that opens the printer popup; the action argument is not read anywhere in this
        /// body.
        /// </summary>
        public async void Tapped_Printer(ClearEntry.ActionType action)
        {
            // IsTappedPopup is set just before the push at the end and cleared by the popup's
            // Disappearing handler, so taps while the popup is open do nothing.
            if (IsTappedPopup) return;

            // Awaited before any control is built, so nothing below runs until it completes.
            await LoadPrinterInfo();

            // Two separate line views are needed because one view can only have one parent; a goes
            // under the title and b goes above the buttons.
            BoxView a = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            BoxView b = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            StackLayout slTitle = new StackLayout()
            {
                Padding = 10,
                Children =
                {
                    new Label{Text="Printer", Style = (Style)Application.Current.Resources["BoldTextStyle"],FontSize =18},
                },
            };

            // chkBlut is a page field, so other members can read it. The negative left margin
            // pulls the box to the popup's edge.
            chkBlut = new CheckBox() { Margin = new Thickness(-7, 0, 0, 0), WidthRequest = 30, HorizontalOptions = LayoutOptions.Start };
            chkBlut.CheckedChanged += ChkBlut_CheckedChanged;
            var Label1 = new Label()
            {
                Text = "Bluetooth Printer",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 7, 0),
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
            };
            TapGestureRecognizer tapBlue = new TapGestureRecognizer();
            // Tapping the label only ever checks the box and never unchecks it, so it acts as a
            // selector rather than a toggle. A disabled box ignores label taps.
            tapBlue.Tapped += (object s, EventArgs e) => { if (chkBlut.IsEnabled == false) return; else chkBlut.IsChecked = true; };
            Label1.GestureRecognizers.Add(tapBlue);

            // EndAndExpand on chkServer takes up the free space in the row and pushes the server
            // pair to the right-hand side.
            chkServer = new CheckBox { Margin = 0, WidthRequest = 30, HorizontalOptions = LayoutOptions.EndAndExpand };
            chkServer.CheckedChanged += ChkServer_CheckedChanged;
            var Label2 = new Label
            {
                Text = "Server Printer",
                HorizontalOptions = LayoutOptions.End,
                Margin = 0,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
            };
            TapGestureRecognizer tapServer = new TapGestureRecognizer();
            // Same select-only behaviour as the Bluetooth label: a tap sets IsChecked to true
            // unless the box is disabled.
            tapServer.Tapped += (object s, EventArgs e) => { if (chkServer.IsEnabled == false) return; else chkServer.IsChecked = true; };
            Label2.GestureRecognizers.Add(tapServer);

            // The negative bottom padding pulls the next row up by 5 units.
            StackLayout chkLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 5, 10, -5),
                Spacing = 0,
                Children =
                {
                    chkBlut,Label1,chkServer,Label2,
                },
            };

            // Read-only entry that shows SelectedBluetoothPrinter.Name. Because the list below
            // binds SelectedItem two-way to the same property, picking a device updates this text.
            // The cast after this block reaches the entry by index 1, so the label must stay
            // first.
            StackLayout slSelectedPrinter = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    new Label{Text=AppResources.SelectedPrinter,Margin = new Thickness(0,0,0,3),FontSize=18, Style = (Style)Application.Current.Resources["BoldTextStyle"]},
                    new Entry
                    {
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0,0,0,3),
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = Color.Green,
                        IsReadOnly = true
                    }
                }
            };

            ((Entry)((StackLayout)slSelectedPrinter).Children[1]).SetBinding(Entry.TextProperty, "SelectedBluetoothPrinter.Name");

            // The picker lists PrinterCommands. Its selected item is bound to
            // SelectedPrinterCommand, and the cast below depends on the picker being child 1.
            StackLayout slPrinterCommand = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    new Label{Text=AppResources.PrinterCommand, Style = (Style)Application.Current.Resources["BoldTextStyle"]},
                    new MyPicker
                    {
                        ItemsSource = PrinterCommands,
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0,3,0,3),
                    }
                }
            };

            // The stored command is converted to its description string. It shows as selected only
            // if that exact string is among the PrinterCommands items.
            SelectedPrinterCommand = Variables.PrinterCommand.GetDescription();
            ((MyPicker)((StackLayout)slPrinterCommand).Children[1]).SetBinding(MyPicker.SelectedItemProperty, "SelectedPrinterCommand");

            // The checkbox and the label tap both go through IsAutoCutter. The label flips the
            // property, not the checkbox, so the box follows only through the binding. Line
            // Number, Payment and Unit below use the same pattern.
            CheckBox chkIsAutoCut = new CheckBox();
            chkIsAutoCut.SetBinding(CheckBox.IsCheckedProperty, "IsAutoCutter");
            IsAutoCutter = Variables.AutoCutter;
            TapGestureRecognizer tapChkIsAutoCut = new TapGestureRecognizer();
            tapChkIsAutoCut.Tapped += (object sd, EventArgs er) => { IsAutoCutter = !IsAutoCutter; };
            Label lblChkIsAutoCut = new Label()
            {
                Text = "Auto Cutter",
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                Padding = new Thickness(0, 5, 0, 0)
            };
            ((Label)lblChkIsAutoCut).GestureRecognizers.Add(tapChkIsAutoCut);
            StackLayout slChkIsAutoCut = new StackLayout()
            {
                Padding = 0,
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 15, 0, 0),
                Children =
                {
                    chkIsAutoCut,lblChkIsAutoCut,
                }
            };



            // Bluetooth paper picker bound to SelectedBluetoothPaper. Its SelectedItemChanged
            // handler keeps Is80mm in step with the selection.
            StackLayout slPaperSize = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    new Label{Text=AppResources.PaperSize, Style = (Style)Application.Current.Resources["BoldTextStyle"],},
                    new MyPicker
                    {
                        ItemsSource = PaperSizes,
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0,3,0,3),
                    }
                }
            };
            ((MyPicker)((StackLayout)slPaperSize).Children[1]).SetBinding(MyPicker.SelectedItemProperty, "SelectedBluetoothPaper");
            ((MyPicker)((StackLayout)slPaperSize).Children[1]).SelectedItemChanged += (object sd, SelectedItemChangedEventArgs er) =>
            {
                // Is80mm is true only when the selected description equals the mm80 description.
                // Any other size hides the Line Number option and turns it off. For example,
                // picking a non-80mm size gives Is80mm false, so IsShowNoInPrint becomes false.
                Is80mm = SelectedBluetoothPaper == Variables.BluetoothPaperSize.mm80.GetDescription();
                if (!Is80mm)
                    IsShowNoInPrint = false;
            };

            // Sets the stored paper width as the starting selection. Is80mm is then computed
            // directly on the next line, so it is correct even if the picker event does not fire
            // for this assignment.
            SelectedBluetoothPaper = Variables.PrintPaperWidth.GetDescription();
            Is80mm = SelectedBluetoothPaper == Variables.BluetoothPaperSize.mm80.GetDescription();
            // The paper picker and its label are enabled only in Bluetooth mode.
            slPaperSize.SetBinding(VisualElement.IsEnabledProperty, "IsBluetoothPrinter");

            Label lblCopyCount = new Label
            {
                Text = AppResources.CopyCount,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
            };

            SelectedBluetoothPaper = Variables.PrintPaperWidth.GetDescription();
            // Numeric entry for the Bluetooth copy count, shown with decrement and increment
            // buttons beside it.
            NumericEntry copyEntry = new NumericEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Numeric,
                Margin = new Thickness(0, 3, 0, 3)
            };

            // NumberValue is bound to CopyCount.
            copyEntry.SetBinding(NumericEntry.NumberValueProperty, "CopyCount");
            copyEntry.NumberValueChanged += (object s, decimal v) =>
            {
                // Keeps 1 as the lowest count: any value below 1, such as 0 or a negative number,
                // resets the entry text to "1".
                if (v < 1) copyEntry.Text = "1";
            };

            Button BtnDecrementCopy = new Button
            {
                Text = "-",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                Margin = new Thickness(2, 0, 5, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                FontSize = 16
            };
            // Decrement stops at 1, so the buttons can never push CopyCount below the floor
            // enforced on typed input. For example, at 2 one press gives 1, and a second press
            // does nothing.
            BtnDecrementCopy.Clicked += (object sd, EventArgs er) => { if (CopyCount <= 1) return; CopyCount -= 1; };

            Button BtnIncrementCopy = new Button
            {
                Text = "+",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                FontSize = 16
            };
            // Increment has no upper limit in this code.
            BtnIncrementCopy.Clicked += (object sd, EventArgs er) => CopyCount += 1;

            StackLayout slCopy = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    copyEntry,BtnDecrementCopy,BtnIncrementCopy,
                },
            };

            StackLayout slManyCopy = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    lblCopyCount,slCopy,
                },
            };

            // The Bluetooth copy controls are enabled only when IsBluetoothPrinter is true.
            slManyCopy.SetBinding(VisualElement.IsEnabledProperty, "IsBluetoothPrinter");

            CheckBox chkIsShowNo = new CheckBox();
            chkIsShowNo.SetBinding(CheckBox.IsCheckedProperty, "IsShowNoInPrint");
            // The stored Line Number flag is loaded after Is80mm has already been set from the
            // stored paper width.
            IsShowNoInPrint = Variables.IsShowNoColumnInPrintOn;
            TapGestureRecognizer tapChkIsShowNo = new TapGestureRecognizer();
            tapChkIsShowNo.Tapped += (object sd, EventArgs er) => { IsShowNoInPrint = !IsShowNoInPrint; };
            Label lblChkIsShowNo = new Label()
            {
                Text = "Line Number",
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                Padding = new Thickness(0, 5, 0, 0)
            };
            ((Label)lblChkIsShowNo).GestureRecognizers.Add(tapChkIsShowNo);
            StackLayout slChkIsShowNo = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    chkIsShowNo,lblChkIsShowNo,
                }
            };

            // The Line Number option is visible only for 80mm paper; see the paper picker handler
            // above.
            slChkIsShowNo.SetBinding(VisualElement.IsVisibleProperty, "Is80mm");

            CheckBox chkIsShowPayment = new CheckBox();
            chkIsShowPayment.SetBinding(CheckBox.IsCheckedProperty, "IsShowPaymentInPrint");
            // Loads the stored payment flag. The label tap below flips IsShowPaymentInPrint.
            IsShowPaymentInPrint = Variables.IsShowPaymentColumnInPrintOn;
            TapGestureRecognizer tapChkIsShowPayment = new TapGestureRecognizer();
            tapChkIsShowPayment.Tapped += (object sd, EventArgs er) => { IsShowPaymentInPrint = !IsShowPaymentInPrint; };
            Label lblChkIsShowPayment = new Label()
            {
                Text = "Payment",
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                Padding = new Thickness(0, 5, 0, 0)
            };
            ((Label)lblChkIsShowPayment).GestureRecognizers.Add(tapChkIsShowPayment);
            StackLayout slChkIsShowPayment = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    chkIsShowPayment,lblChkIsShowPayment,
                }
            };

            CheckBox chkIsShowUnit = new CheckBox();
            chkIsShowUnit.SetBinding(CheckBox.IsCheckedProperty, "IsShowUnit");
            // Loads the stored unit flag. The negative left margin on this row lines it up with
            // the option row above, which uses the same offset.
            IsShowUnit = Variables.IsShowUnit;
            TapGestureRecognizer tapChkIsShowUnit = new TapGestureRecognizer();
            tapChkIsShowUnit.Tapped += (object sd, EventArgs er) => { IsShowUnit = !IsShowUnit; };
            Label lblChkIsShowUnit = new Label()
            {
                Text = "Unit",
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                Padding = new Thickness(0, 5, 0, 0)
            };
            ((Label)lblChkIsShowUnit).GestureRecognizers.Add(tapChkIsShowUnit);
            StackLayout slChkIsShowUnit = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0,
                Margin = new Thickness(-5, 0, 0, 0),
                Children =
                {
                    chkIsShowUnit,lblChkIsShowUnit,
                }
            };

            Label lblServerCopyCount = new Label
            {
                Text = AppResources.CopyCount,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
            };

            // Server copy count, separate from the Bluetooth one but built the same way and bound
            // to ServerCopyCount.
            NumericEntry serverCopyEntry = new NumericEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Numeric,
                Margin = new Thickness(0, 3, 0, 3)
            };

            serverCopyEntry.SetBinding(NumericEntry.NumberValueProperty, "ServerCopyCount");
            serverCopyEntry.NumberValueChanged += (object s, decimal v) =>
            {
                // Same floor as the Bluetooth entry: any value below 1 is rewritten as "1".
                if (v < 1) serverCopyEntry.Text = "1";
            };

            Button serverBtnDecrementCopy = new Button
            {
                Text = "-",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                Margin = new Thickness(2, 0, 5, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                FontSize = 16
            };
            // Decrement stops at 1, and increment is unbounded, as with the Bluetooth buttons.
            serverBtnDecrementCopy.Clicked += (object sd, EventArgs er) => { if (ServerCopyCount <= 1) return; ServerCopyCount -= 1; };

            Button serverBtnIncrementCopy = new Button
            {
                Text = "+",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                FontSize = 16
            };
            serverBtnIncrementCopy.Clicked += (object sd, EventArgs er) => ServerCopyCount += 1;

            StackLayout serverSlCopy = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    serverCopyEntry,serverBtnDecrementCopy,serverBtnIncrementCopy,
                },
            };

            StackLayout serverSlManyCopy = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    lblServerCopyCount,serverSlCopy,
                },
            };

            // InverseBoolConverter enables the server copy controls only when IsBluetoothPrinter
            // is false.
            serverSlManyCopy.SetBinding(VisualElement.IsEnabledProperty, "IsBluetoothPrinter", converter: new InverseBoolConverter());



            //Printing Paper Size
            StackLayout slServerPaperSize = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = 10,
                Spacing = 0,
                Children =
                {
                    new Label{Text=AppResources.PrintPaper, Style = (Style)Application.Current.Resources["BoldTextStyle"],},
                    new MyPicker
                    {
                        ItemsSource = ServerPaperSizes,
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0,3,0,3),
                    },
                    serverSlManyCopy,
                }
            };
            ((MyPicker)((StackLayout)slServerPaperSize).Children[1]).SetBinding(MyPicker.SelectedItemProperty, "SelectedServerPaper");
            // Loads the stored server paper as its description string. It appears selected only if
            // it matches an item in ServerPaperSizes.
            SelectedServerPaper = Variables.ServerPaper.GetDescription();
            // The whole server panel is visible only in server mode. svBluetooth uses the same
            // property without inversion, so only one of the two panels is shown at a time.
            slServerPaperSize.SetBinding(VisualElement.IsVisibleProperty, "IsBluetoothPrinter", converter: new InverseBoolConverter());

            Label LblDeviceNamesTitle = new Label() { Text = AppResources.PairedDevices, Margin = new Thickness(0, 0, 0, 3), Style = (Style)Application.Current.Resources["BoldTextStyle"] };
            // listView is a page field filled from DeviceList. Each row template binds a Name
            // property on the item, matching the SelectedBluetoothPrinter.Name path used above.
            listView = new ListView
            {
                ItemsSource = DeviceList,
                RowHeight = 40,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each row is a single star-width grid cell 20 units high with a label, inside
                    // the 40-unit row height set above.
                    Label listLabel = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    listLabel.SetBinding(Label.TextProperty, "Name");

                    var listLayout = new Grid { Padding = new Thickness(10, 5, 10, 5), RowSpacing = 0 };
                    listLayout.RowDefinitions.Add(new RowDefinition { Height = 20 });
                    listLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    listLayout.Children.Add(listLabel, 0, 0);

                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Children = { listLayout }
                        }
                    };
                })
            };

            // Bind ListView's SelectedItem property to the page's SelectedBluetoothPrinter property
            listView.SetBinding(ListView.SelectedItemProperty, "SelectedBluetoothPrinter", BindingMode.TwoWay);


            // The paired-device list sits at the bottom of the scrollable Bluetooth panel.
            StackLayout DeviceLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    LblDeviceNamesTitle,listView,
                }
            };


            // The first column takes all remaining width for the command picker, and the Auto
            // column fits the auto-cutter checkbox beside it.
            Grid grid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            // The command picker goes in column 0 of row 0.
            grid.Children.Add(slPrinterCommand, 0, 0);
            // The auto-cutter checkbox goes in column 1 of row 0.
            grid.Children.Add(slChkIsAutoCut, 1, 0);

            // Puts Line Number and Payment side by side. When Line Number is hidden for non-80mm
            // paper, Payment moves left.
            StackLayout slShowHideParam = new StackLayout()
            {
                Children =
                {
                    slChkIsShowNo,slChkIsShowPayment
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(-5, 0, 0, 0),
                Spacing = 5
            };

            // The Bluetooth settings sit in a ScrollView so the device list and options can scroll
            // within the popup.
            ScrollView svBluetooth = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        slSelectedPrinter,
                        grid,
                        slPaperSize,
                        slManyCopy,
                        slShowHideParam,
                        slChkIsShowUnit,
                        DeviceLayout
                    },
                    Padding = new Thickness(10, 5, 10, 5),
                },
            };
            // Visible only when IsBluetoothPrinter is true.
            svBluetooth.SetBinding(VisualElement.IsVisibleProperty, "IsBluetoothPrinter");

            // Cancel only removes focus and closes the popup. It does not restore the page
            // properties, so the next opening loads them again from Variables.
            MyButton btnCancel = new MyButton
            {
                Style = (Style)Application.Current.Resources["CancelButton"],
            };
            btnCancel.Clicked += async (sd, er) =>
            {
                Unfocus();
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            };

            // OK button that saves and then closes.
            MyButton btnOk = new MyButton
            {
                Text = AppResources.OK,
                Style = (Style)Application.Current.Resources["OkButton"],
            };
            // The popup closes only after SavePrinter completes.
            btnOk.Clicked += async (sd, er) =>
            {
                await SavePrinter();
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            };

            // Vertical order: title, line, mode selectors, server panel, Bluetooth panel, line,
            // buttons. Only one of the two panels is visible at a time.
            StackLayout layout = new StackLayout
            {
                Children =
                {
                    slTitle,
                    a,
                    chkLayout,
                    slServerPaperSize,
                    svBluetooth,
                    b,
                    new StackLayout
                    {
                        HorizontalOptions=LayoutOptions.End,
                        Orientation=StackOrientation.Horizontal,
                        Padding=10,
                        Children=
                        {
                            btnCancel,
                            btnOk,
                        }
                    },
                }
            };

            // Setting BindingContext to this makes every string binding above resolve against the
            // page. CloseWhenBackgroundIsClicked is false, so tapping outside the popup does not
            // close it.
            PopupPage popup = new PopupPage
            {
                Content = new Frame
                {
                    Content = layout,
                    BackgroundColor = Color.White,
                    WidthRequest = 360,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 0,
                    CornerRadius = 5
                },
                Padding = new Thickness(20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };

            // After the popup appears, the handler waits 80 ms and then calls CheckedOption with
            // the stored Variables.PrintByBluetooth setting.
            popup.Appearing += async (object sd, EventArgs er) =>
            {
                await Task.Delay(80);
                CheckedOption(Variables.PrintByBluetooth);
            };
            // Any way the popup closes, whether Cancel, OK or another route, clears the flag so
            // the popup can be opened again.
            popup.Disappearing += (sd, er) =>
            {
                IsTappedPopup = false;
            };

            // The flag is set just before the push and stays set until the Disappearing handler
            // clears it.
            IsTappedPopup = true;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
        }
    }
}
