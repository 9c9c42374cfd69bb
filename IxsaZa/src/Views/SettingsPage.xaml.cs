/*
 * Settings screen that loads and saves app preferences: Bluetooth or server printer and print
 * options, counter letter, default customer and salesperson, language and font, customer SMS, and
 * the local database name. The constructor loads paired printers and decimal-place labels once.
 * OnAppearing reloads the customer and salesperson lists, switch states and database status each
 * time the page is shown. Most settings are written to a static field on Variables and then to
 * DataAccess.DataStore under a string key, as ToString text, enum integers or JSON. The page is
 * its own BindingContext, so the property setters raise PropertyChanged for the XAML bindings.
 */
using IxsaZa.Globals;
using IxsaZa.Helpers;
using IxsaZa.Models;
using IxsaZa.Resources;
using IxsaZa.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public ListView listView;
        public Picker psPicker;
        public CheckBox chkBlut;
        public CheckBox chkServer;

        /// <summary>
        /// Paired Bluetooth printers sorted by name, filled by LoadPrinterInfo; a "None"
        /// placeholder is put at index 0 unless a saved printer is being matched.
        /// </summary>
        public List<BDevice> DeviceList { set; get; } = new List<BDevice>();
        public Command LoadItemsCommand { get; set; }

        private bool IsTappedPopup = false;
        private string counterId;
        /// <summary>
        /// A single letter from A to Z naming this counter, taken from Variables.CounterId or
        /// defaulting to "A", and changed by PAlpha_SelectedItemChanged.
        /// </summary>
        public string CounterId { set { counterId = value; OnPropertyChanged(nameof(CounterId)); } get { return counterId; } }
        private string selectedBluetoothPaper; 
        public string SelectedBluetoothPaper
        {
            set
            {
                selectedBluetoothPaper = value;
                OnPropertyChanged(nameof(SelectedBluetoothPaper));
            }
            get { return selectedBluetoothPaper; }
        }
        private string selectedServerPaper;
        public string SelectedServerPaper
        {
            set
            {
                selectedServerPaper = value;
                OnPropertyChanged(nameof(SelectedServerPaper));
            }
            get { return selectedServerPaper; }
        }
        private string selectedPrinterCommand;
        public string SelectedPrinterCommand
        {
            set
            {
                selectedPrinterCommand = value;
                OnPropertyChanged(nameof(SelectedPrinterCommand));
            }
            get { return selectedPrinterCommand; }
        }
        private string selectedPrinter;
        public string SelectedPrinter
        {
            set { selectedPrinter = value; OnPropertyChanged(nameof(SelectedPrinter)); }
            get { return selectedPrinter; }
        }
        private BDevice selectedblutprinter;
        public BDevice SelectedBluetoothPrinter
        {
            set
            {
                selectedblutprinter = value;
                OnPropertyChanged(nameof(SelectedBluetoothPrinter));
            }
            get { return selectedblutprinter; }
        }
        private CustomerSync selectedCustomer;
        public CustomerSync SelectedCustomer
        {
            set
            {
                selectedCustomer = value;
                OnPropertyChanged(nameof(SelectedCustomer));
            }
            get { return selectedCustomer; }
        }
        private SalePerson selectedSalePerson;
        public SalePerson SelectedSalePerson
        {
            set
            {
                selectedSalePerson = value;
                OnPropertyChanged(nameof(SelectedSalePerson));
            }
            get { return selectedSalePerson; }
        }
        private bool isBluetoothPrinter;
        public bool IsBluetoothPrinter
        {
            // Setting this also shows the test-print button only in Bluetooth mode, so the button
            // follows the mode; the checkbox handlers and CheckedOption set it.
            set
            {
                isBluetoothPrinter = value;
                btnPrintTest.IsVisible = isBluetoothPrinter ;
                OnPropertyChanged(nameof(IsBluetoothPrinter));
            }
            get { return isBluetoothPrinter; }
        }
        private bool isShowNoInPrint;
        public bool IsShowNoInPrint
        {
            set
            {
                isShowNoInPrint = value;
                OnPropertyChanged(nameof(IsShowNoInPrint));
            }
            get { return isShowNoInPrint; }
        }
        private bool isShowPaymentInPrint;
        public bool IsShowPaymentInPrint
        {
            set
            {
                isShowPaymentInPrint = value;
                OnPropertyChanged(nameof(IsShowPaymentInPrint));
            }
            get { return isShowPaymentInPrint; }
        }
        private bool isShowUnit;
        public bool IsShowUnit
        {
            set
            {
                isShowUnit = value;
                OnPropertyChanged(nameof(IsShowUnit));
            }
            get { return isShowUnit; }
        }
        private bool isAutoCutter;
        public bool IsAutoCutter
        {
            set
            {
                isAutoCutter = value;
                OnPropertyChanged(nameof(IsAutoCutter));
            }
            get { return isAutoCutter; }
        }
        private bool is80mm;
        public bool Is80mm
        {
            set
            {
                is80mm = value;
                OnPropertyChanged(nameof(Is80mm));
            }
            get { return is80mm; }
        }
        private string selectedLanguage;
        public string SelectedLanguage
        {
            set
            {
                selectedLanguage = value;
                OnPropertyChanged(nameof(SelectedLanguage));
            }
            get { return selectedLanguage; }
        }
        private string selectedFont;
        public string SelectedFont
        {
            set
            {
                selectedFont = value;
                OnPropertyChanged(nameof(SelectedFont));
            }
            get { return selectedFont; }
        }
        private int copycount;
        public int CopyCount
        {
            set
            {
                copycount = value;
                OnPropertyChanged(nameof(CopyCount));
            }
            get { return copycount; }
        }
        private int serverCopyCount;
        public int ServerCopyCount
        {
            set
            {
                serverCopyCount = value;
                OnPropertyChanged(nameof(ServerCopyCount));
            }
            get { return serverCopyCount; }
        }

        /// <summary>
        /// Display strings for the discount type and decimal places, filled once in
        /// InitializeBinding; as plain auto-properties they raise no PropertyChanged.
        /// </summary>
        public string DisType { set; get; }
        public string DisDecPlace { set; get; }
        public string QtyDecPlace { set; get; }
        public string SpDecPlace { set; get; }
        public string TaxDecPlace { set; get; }

        /// <summary>
        /// Counter letters A to Z, filled by InitializeBinding and used as the items of pAlpha.
        /// </summary>
        public List<string> AlphaList = new List<string>();
        /// <summary>
        /// Replaced by LoadCustomers each time the page appears, with a "None" placeholder added
        /// first.
        /// </summary>
        public List<CustomerSync> Customers = new List<CustomerSync>();
        public List<SalePerson> SalePerson = new List<SalePerson>();
        /// <summary>
        /// String forms of Variables enums; SavePrinter and SaveLanguageAndFont turn a chosen
        /// string back into the enum with GetEnumValueFromDescription.
        /// </summary>
        public List<string> PaperSizes = Functions.GetEnumString<Variables.BluetoothPaperSize>();
        public List<string> Languages = Functions.GetEnumString<Variables.Lang>();
        public List<string> SystemFont = Functions.GetEnumString<Variables.Font>();
        public List<string> PrinterCommands = Functions.GetEnumString<Variables.PrintCommand>();
        public SettingsPage()
        {
            InitializeComponent();
            // InitializeBinding is async void and is not awaited, so the constructor goes on at
            // its first await inside LoadPrinterInfo; values it sets later reach the UI through
            // the PropertyChanged-raising setters.
            InitializeBinding();
            BindingContext = this;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so lists and switches show changes made elsewhere since
            // the page was last shown; the three loaders are async void and can finish in any
            // order.
            InitializeRequireData();
            LoadCustomers();
            LoadSalePerson();
            LoadLocalDatabase();
        }

        private async void InitializeBinding()
        {
            // The printer entry's tap handler is attached only after the paired-device list and
            // selected printer are loaded.
            await LoadPrinterInfo();
            epPrinter.TouchAction += Tapped_Printer;
            // DisTy "p" shows as a percentage; any other value, null included, shows as an amount.
            DisType = Options.options.DisTy == "p" ? "Percent(%)" : "Amount";
            DisDecPlace = GetDecimalValue(Options.options.DcDecFormat);
            QtyDecPlace = GetDecimalValue(Options.options.QtDecFormat);
            SpDecPlace = GetDecimalValue(Options.options.SpDecFormat);
            TaxDecPlace = GetDecimalValue(Options.options.TxDecFormat);

            for (char c = 'A'; c <= 'Z'; c++)
            {
                AlphaList.Add(c.ToString());
            }
            pAlpha.ItemsSource = AlphaList;
            // AlphaList holds 26 letters at this point, so the counter falls back to "A" when no
            // counter id is stored.
            if (AlphaList?.Count > 0)
                CounterId = Variables.CounterId ?? AlphaList[0];
        }
        /// <summary>
        /// Reads the decimal-place count from the fifth character (index 4) of a format string. A
        /// digit above zero is returned as text; a zero, a non-digit or a null string gives "0".
        /// For example, a string whose fifth character is '3' yields "3". A non-null string shorter
        /// than five characters throws IndexOutOfRangeException, because the index is read without
        /// a length check.
        /// </summary>
        private string GetDecimalValue(string formatString)
        {
            if (formatString != null)
            {
                if (decimal.TryParse(formatString[4].ToString(), out decimal decimalNumber))
                {
                    if (decimalNumber > decimal.Zero)
                        return decimalNumber.ToString();
                    else
                        return "0";
                }
                else
                {
                    return "0";
                }
            }
            else
            {
                return "0";
            }
        }
        public async void LoadCustomers()
        {
            Customers = await DataAccess.Customer.GetAsync();
            // The "None" placeholder goes to index 0 so the picker always offers a way to clear
            // the default customer.
            Customers.Insert(0, new CustomerSync { customerid = "None" });
            pDfCustomer.ItemsSource = Customers;
            if (Variables.DefaultCustomer == null)
            {
                SelectedCustomer = Customers.Find(c => c.customerid == "None");
            }
            else
            {
                // Matched by customerid, not by reference. If no loaded customer matches,
                // SelectedCustomer becomes null and the picker text is left as it was.
                SelectedCustomer = Customers.FirstOrDefault(c => c.customerid == Variables.DefaultCustomer.customerid);
                if (SelectedCustomer != null)
                    pDfCustomer.Text = string.Join(", ", SelectedCustomer.customerid, SelectedCustomer.name);
            }
        }
        public async void LoadSalePerson()
        {
            SalePerson = await DataAccess.SalePerson.GetAsync();
            // Same pattern as the customers: a "None" placeholder first, then a match on
            // salepersonid, which leaves null when the saved salesperson is no longer in the list.
            SalePerson.Insert(0, new SalePerson { salepersonid = "None" });
            pDfSalePerson.ItemsSource = SalePerson;
            if (Variables.DefaultSalePerson == null)
            {
                SelectedSalePerson = SalePerson.Find(s => s.salepersonid == "None");
            }
            else
            {
                SelectedSalePerson = SalePerson.FirstOrDefault(s => s.salepersonid == Variables.DefaultSalePerson.salepersonid);
                if (SelectedSalePerson != null)
                    pDfSalePerson.Text = string.Join(", ", SelectedSalePerson.salepersonid, SelectedSalePerson.name);
            }
        }
        public async void LoadLocalDatabase()
        {
            string data = await DataAccess.DataStore.GetDataAsync("DbName");
            // A missing or blank stored database name shows the reconnect section and
            // bvStockBalance. After ReconnectBtn_Clicked saves a name, the next call hides them.
            slReconnectLocalDb.IsVisible = bvStockBalance.IsVisible = string.IsNullOrWhiteSpace(data);
        }
        public async Task LoadPrinterInfo()
        {
            // On Android 12 or later the Bluetooth permission must be granted before paired
            // devices are read. If it is refused, the method returns early, leaving DeviceList
            // empty and CopyCount and ServerCopyCount at their earlier values.
            if (Device.RuntimePlatform == "Android" && Xamarin.Essentials.DeviceInfo.Version.Major >= 12 && !await DependencyService.Get<ISystemService>().RequestBluetoothPermission())
                return;

            var list = DependencyService.Get<IPrintService>().GetPairedDeviceList();
            if (list != null)
            {
                DeviceList = list.OrderBy(d => d.Name).ToList();
            }
            else
            {
                DeviceList.Clear();
            }

            // With a saved printer, the match is by Name only and no "None" entry is added, so a
            // saved printer that is no longer paired leaves SelectedBluetoothPrinter null.
            // Otherwise "None" is inserted first and selected; this branch also runs when a
            // printer is saved but nothing is paired.
            if (Variables.BluetoothPrinter != null && DeviceList.Count > 0)
                SelectedBluetoothPrinter = DeviceList.Find(p => p.Name == Variables.BluetoothPrinter.Name);
            else
            {
                DeviceList.Insert(0, new BDevice { Name = "None" });
                SelectedBluetoothPrinter = DeviceList?.FirstOrDefault();
            }
            // Shows the Bluetooth device name (null if none matched) when printing by Bluetooth;
            // otherwise it shows the fixed label "Server Printer".
            SelectedPrinter = Variables.PrintByBluetooth ? SelectedBluetoothPrinter?.Name : SelectedPrinter = "Server Printer";
            CopyCount = Variables.CopyCount;
            ServerCopyCount = Variables.ServerCopyCount;
        }
        /// <summary>
        /// Saves the settings of the mode IsBluetoothPrinter picks, then the printer command and
        /// the mode itself; each value goes to Variables first and then to its DataStore key.
        /// Settings of the other mode keep their old values. The show-number, show-payment,
        /// auto-cutter and show-unit flags are saved only in Bluetooth mode.
        /// </summary>
        public async Task SavePrinter()
        {
            if (!IsBluetoothPrinter)
            {
                SelectedPrinter = "Server Printer";
                Variables.ServerPaper = Functions.GetEnumValueFromDescription<Variables.ServerPaperSize>(SelectedServerPaper);
                // The paper size is stored as the enum's integer value in text, so a member whose
                // value is 2 is saved as "2".
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "ServerPaperSize", data = ((int)Variables.ServerPaper).ToString() });

                Variables.ServerCopyCount = ServerCopyCount;
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "ServerCopyCount", data = Variables.ServerCopyCount.ToString() });
            }
            else
            {
                SelectedPrinter = SelectedBluetoothPrinter?.Name;
                // The "None" placeholder and a null selection both leave
                // Variables.BluetoothPrinter null and store null data instead of JSON.
                Variables.BluetoothPrinter = SelectedBluetoothPrinter == null || SelectedBluetoothPrinter.Name == "None" ? null : SelectedBluetoothPrinter;
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "BluetoothPrinter", data = Variables.BluetoothPrinter == null ? null : JsonConvert.SerializeObject(SelectedBluetoothPrinter, Formatting.Indented) });

                // A blank paper choice keeps the earlier width instead of overwriting it.
                if (!string.IsNullOrWhiteSpace(SelectedBluetoothPaper))
                {
                    Variables.PrintPaperWidth = Functions.GetEnumValueFromDescription<Variables.BluetoothPaperSize>(SelectedBluetoothPaper);
                    await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "BluetoothPaperWidth", data = ((int)Variables.PrintPaperWidth).ToString() });
                }

                Variables.CopyCount = CopyCount;
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "CopyCount", data = Variables.CopyCount.ToString() });

                Variables.IsShowNoColumnInPrintOn = IsShowNoInPrint;
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "IsShowNoColumnInPrintOn", data = Variables.IsShowNoColumnInPrintOn.ToString() });

                Variables.IsShowPaymentColumnInPrintOn = IsShowPaymentInPrint;
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "IsShowPaymentColumnInPrintOn", data = Variables.IsShowPaymentColumnInPrintOn.ToString() });

                Variables.AutoCutter = IsAutoCutter;
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "AutoCutter", data = Variables.AutoCutter.ToString() });

                Variables.IsShowUnit = isShowUnit;
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "IsShowUnit", data = Variables.IsShowUnit.ToString() });
            }
            // A blank command choice likewise keeps the stored printer command.
            if (!string.IsNullOrWhiteSpace(SelectedPrinterCommand))
            {
                Variables.PrinterCommand = Functions.GetEnumValueFromDescription<Variables.PrintCommand>(SelectedPrinterCommand);
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "PrinterCommand", data = ((int)Variables.PrinterCommand).ToString() });
            }
            Variables.PrintByBluetooth = IsBluetoothPrinter;
            // Booleans are stored as "True" or "False" through ToString; LoadPrinterInfo and
            // InitializeRequireData read Variables.PrintByBluetooth.
            await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "PrinterOption", data = Variables.PrintByBluetooth.ToString() });
        }
        /// <summary>
        /// Saves language and font as enum integers only after the user confirms. It then clears
        /// the cached SalesPage and closes the app through ICloseApplicationService. Cancelling
        /// saves nothing and leaves the app running; a blank language or font choice keeps its
        /// earlier value.
        /// </summary>
        private async Task SaveLanguageAndFont()
        {
            if (await DisplayAlert(AppResources.Confirmation, AppResources.LanguageChange, AppResources.OK, AppResources.Cancel))
            {
                if (!string.IsNullOrWhiteSpace(SelectedLanguage))
                {
                    Variables.Language = Functions.GetEnumValueFromDescription<Variables.Lang>(SelectedLanguage);
                    await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "SystemLanguage", data = ((int)Variables.Language).ToString() });
                }
                if (!string.IsNullOrWhiteSpace(SelectedFont))
                {
                    Variables.SystemFont = Functions.GetEnumValueFromDescription<Variables.Font>(SelectedFont);
                    await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "SystemFont", data = ((int)Variables.SystemFont).ToString() });
                }
                SalesPage.ClearInstance();
                DependencyService.Get<ICloseApplicationService>().CloseApplication();
            }
        }
        /// <summary>
        /// Steps a numeric string up when v is true or down when false, and returns null when s is
        /// not an integer. Values below 1 come back unchanged, and an empty string with v true
        /// starts at 1. Examples: ("5", true) gives 6, ("5", false) gives 4, ("1", false) gives 0,
        /// ("0", true) gives 0, ("", true) gives 1, and ("", false) or ("x", true) give null.
        /// </summary>
        public int? ConvertMinOrMax(bool v, string s)
        {
            if (string.IsNullOrEmpty(s) && v)
                return 1;
            else if (int.TryParse(s, out int i))
            {
                if (i < 1)
                    return i;
                return v ? ++i : --i;
            }
            return null;
        }
        private async void ReconnectBtn_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Asks the server at Variables.URL for the database name; a null result shows a
                // database error and stores nothing.
                var name = await DataAccess.WebAPI.GetDatabaseName(Variables.URL);
                if (name == null)
                {
                    await Functions.DisplayAlert(AppResources.DatabaseError);
                    return;
                }
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "DbName", data = name });
                // Reads the stored name again so the reconnect section hides now that a name is
                // set.
                LoadLocalDatabase();
            }
            catch (Exception ex)
            {
                // A failure in the request or the save is shown to the user through
                // Logger.GetInnerMessage instead of leaving this async void handler.
                await Functions.DisplayAlert(Logger.GetInnerMessage(ex));
            }
        }
        public void InitializeRequireData()
        {
            // The default customer and salesperson controls appear only when Options.options
            // enables them; the switches are reset from Variables on each appearance.
            lblDefaultCustomer.IsVisible = pDfCustomer.IsVisible = bvwDfCustomer.IsVisible = Options.options.IsSaCus;
            lblDefaultSalePerson.IsVisible = pDfSalePerson.IsVisible = bvwDfSalePerson.IsVisible = Options.options.IsSaPer;
            swCustomerSms.IsToggled = Variables.IsCustomerSmsOn;
            swScannerMode.IsToggled = Variables.IsScannerModeOn;
            swStockBalance.IsToggled = Variables.IsStockBalanceOn;
            btnPrintTest.IsVisible = Variables.PrintByBluetooth;
        }
        /// <summary>
        /// Sets IsBluetoothPrinter first and then checks only the box for the chosen mode; the
        /// other box is not changed here.
        /// </summary>
        public void CheckedOption(bool check)
        {
            IsBluetoothPrinter = check;
            if (check)
            {
                chkBlut.IsChecked = true;
            }
            else
            {
                chkServer.IsChecked = true;
            }
        }

        private async void PAlpha_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Null or non-string selections are ignored. The letter goes to the page property, to
            // Variables.CounterId and to the "CounterId" store key.
            if (!(e.SelectedItem is string item))
                return;
            CounterId = Variables.CounterId = item;
            await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "CounterId", data = CounterId });
        }

        private async void PDfCustomer_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is CustomerSync item))
                return;
            SelectedCustomer = item;
            // The "None" placeholder clears the default customer and stores null; a real customer
            // is stored as indented JSON.
            if (item.customerid == "None")
            {
                Variables.DefaultCustomer = null;
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "DefaultCustomer", data = null });
            }
            else
            {
                Variables.DefaultCustomer = SelectedCustomer;
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "DefaultCustomer", data = JsonConvert.SerializeObject(SelectedCustomer, Formatting.Indented) });
            }
        }

        private void pDfCustomer_PopupClosed(object sender, EventArgs e)
        {
            // After the popup closes, the text shows "id, name" for a real customer; for "None" it
            // is left as is.
            if (SelectedCustomer != null && SelectedCustomer.customerid != "None")
            {
                pDfCustomer.Text = string.Join(", ", SelectedCustomer.customerid, SelectedCustomer.name);
            }
        }

        private async void PDfSalePerson_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is SalePerson item))
                return;
            SelectedSalePerson = item;
            // The "None" placeholder clears the default salesperson and stores null.
            if (item.salepersonid == "None")
            {
                Variables.DefaultSalePerson = null;
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "DefaultSalePerson", data = null });
            }
            else
            {
                Variables.DefaultSalePerson = SelectedSalePerson;
                // Stored as JSON without indentation, unlike the default customer.
                await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "DefaultSalePerson", data = JsonConvert.SerializeObject(SelectedSalePerson) });
            }
        }

        private void pDfSalePerson_PopupClosed(object sender, EventArgs e)
        {
            // Same as the customer popup: the text shows "id, name" only for a real salesperson.
            if (SelectedSalePerson != null && SelectedSalePerson.salepersonid != "None")
            {
                pDfSalePerson.Text = string.Join(", ", SelectedSalePerson.salepersonid, SelectedSalePerson.name);
            }
        }

        private void ChkBlut_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // When this box becomes checked, it unchecks the server box, disables itself and
            // enables the server box, so the mode can then be changed only from the server box.
            if (e.Value)
            {
                chkServer.IsChecked = !e.Value;
                chkBlut.IsEnabled = !e.Value;
                chkServer.IsEnabled = e.Value;
            }
            // Runs after the if block, so any handler raised by unchecking chkServer above has
            // already run. IsBluetoothPrinter therefore ends true whatever that handler set. This
            // line also runs when the box is unchecked.
            IsBluetoothPrinter = true;
        }

        private void ChkServer_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Mirror of the Bluetooth box: it unchecks and enables the Bluetooth box and disables
            // itself.
            if (e.Value)
            {
                chkBlut.IsChecked = !e.Value;
                chkServer.IsEnabled = !e.Value;
                chkBlut.IsEnabled = e.Value;
            }
            // Like the Bluetooth handler, this runs last, so it overrides whatever a handler
            // raised by unchecking chkBlut set.
            IsBluetoothPrinter = false;
        }

        private async void SwCustomerSms_Toggled(object sender, ToggledEventArgs e)
        {
            // Runs on every toggle and saves "True" or "False" under "IsCustomerSmsOn".
            Variables.IsCustomerSmsOn = e.Value;
            await DataAccess.DataStore.SaveAsync(new DataStore { dataId = "IsCustomerSmsOn", data = Variables.IsCustomerSmsOn.ToString() });
        }
    }
}
