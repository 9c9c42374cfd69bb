/*
 * Builds the app's master-detail shell. Before its XAML loads, it blocks while persisted settings
 * are read from DataStore into the static Variables. It then swaps its Detail among menu pages
 * cached by id in MenuPages. NavigateFromMenu creates a NavigationPage the first time an id is
 * requested, rebuilding id 8 on every request, sets it as Detail, broadcasts the id and closes the
 * menu. Opening or closing the menu hides the keyboard, and each size allocation sets
 * Variables.isPhone from the width.
 */
using IxsaZa.DataAccess;
using IxsaZa.Globals;
using IxsaZa.Models;
using IxsaZa.Services;
using SmartPay;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Variables = IxsaZa.Globals.Variables;
using DataStore = IxsaZa.DataAccess.DataStore;
using SalePerson = IxsaZa.Models.SalePerson;
using Business = IxsaZa.DataAccess.Business;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxsaZa.Views
{
    [DesignTimeVisible(true)]

    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Menu pages keyed by menu id. Id 0 is seeded with the Detail declared in XAML, so the
        /// first dashboard request reuses it instead of creating a new DashboardPage.
        /// </summary>
        public Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

        public MainPage()
        {
            // Runs before InitializeComponent and blocks until every setting is loaded, so pages
            // built from the XAML already see filled Variables.
            InitializeRequiredData();

            InitializeComponent();

            IsPresentedChanged += MainPage_IsPresentedChanged;

            if (Device.RuntimePlatform == Device.Android)
                MasterMenu.BackgroundColor = Color.Transparent;

            MasterBehavior = MasterBehavior.SplitOnPortrait;

            // The cast requires the XAML Detail to be a NavigationPage, or the constructor throws
            // InvalidCastException.
            MenuPages.Add(0, (NavigationPage)Detail);

        }

        private void MainPage_IsPresentedChanged(object sender, EventArgs e)
        {
            // Get returns null when the platform registers no IKeyboardService, and the
            // null-conditional call below then does nothing.
            var KeyBoardService = DependencyService.Get<IKeyboardService>();
            KeyBoardService?.HideKeyboard();
        }

        public async Task NavigateFromMenu(int id, SaleVoucherSync saleVoucher = null, bool IsFromVoucherList = false)
        {
            SalesPage salesPage = null;
            // GetInstance is called on every request for ids 3 and 4, but its result is only
            // wrapped when that id has no cached page yet.
            if (id == 3)
                salesPage = SalesPage.GetInstance(saleVoucher, "s", IsFromVoucherList);
            if (id == 4)
                salesPage = SalesPage.GetInstance(saleVoucher, "r", IsFromVoucherList);

            // The customers page drops its view model's messages when it disappears, so it is
            // built anew each time.
            if (id == 8)
                MenuPages.Remove(id);

            // An id matched by no case adds no entry, so the MenuPages[id] lookup below throws
            // KeyNotFoundException for it, for example id 2.
            if (!MenuPages.ContainsKey(id))
            {
                switch (id)
                {
                    case 0:
                        MenuPages.Add(id, new NavigationPage(new DashboardPage()));
                        break;
                    case 1:
                        MenuPages.Add(id, new NavigationPage(new ItemsPage()));
                        break;
                    case 3:
                        MenuPages.Add(id, new NavigationPage(salesPage));
                        break;
                    case 4:
                        MenuPages.Add(id, new NavigationPage(salesPage));
                        break;
                    case 5:
                        MenuPages.Add(id, new NavigationPage(new VouchersPage()));
                        break;
                    case 6:
                        MenuPages.Add(id, new NavigationPage(new SyncPage()));
                        break;
                    case 7:
                        MenuPages.Add(id, new NavigationPage(new SettingsPage()));
                        break;
                    case 8:
                        MenuPages.Add(id, new NavigationPage(new CustomersPage()));
                        break;
                    default:
                        break;
                }
            }

            var newPage = MenuPages[id];

            if (newPage != null)
            {
                Detail = newPage;

                // Subscribers get the id only after Detail has already been replaced.
                MessagingCenter.Send<object, int>(this, "NavigateFromMenu", id);

                // On Android the menu is closed only after a 100 ms pause that follows the Detail
                // swap.
                if (Device.RuntimePlatform == Device.Android)
                    await Task.Delay(100);

                IsPresented = false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The 768 boundary counts as tablet. A width of 600 sets isPhone true, while 768 or
            // 1024 set it false.
            if (width < 768)
            {
                Variables.isPhone = true;
            }
            else
            {
                Variables.isPhone = false;
            }
        }

        void InitializeRequiredData()
        {
            // The async loads run on a thread-pool thread and the constructor waits on them. Their
            // continuations therefore do not need the UI thread that Wait is blocking.
            Task.Run(async () =>
            {
                Variables.CounterId = await DataStore.GetDataAsync("CounterId");
                string strCust = await DataStore.GetDataAsync("DefaultCustomer");
                // A missing stored value leaves the default customer null instead of
                // deserializing.
                Variables.DefaultCustomer = strCust == null ? null : Functions.ConvertObj<CustomerSync>(strCust);
                string strSP = await DataStore.GetDataAsync("DefaultSalePerson");
                Variables.DefaultSalePerson = strSP == null ? null : Functions.ConvertObj<SalePerson>(strSP);

                string strBTDevice = await DataStore.GetDataAsync("BluetoothPrinter");
                Variables.BluetoothPrinter = strBTDevice == null ? null : Functions.ConvertObj<BDevice>(strBTDevice);
                // If the stored text is missing or not an enum name, TryParse fails and the enum's
                // default value is used. The same holds for the next two enum settings.
                Enum.TryParse(await DataStore.GetDataAsync("BluetoothPaperWidth"), out Variables.BluetoothPaperSize btPaperSize);
                Variables.PrintPaperWidth = btPaperSize;
                Enum.TryParse(await DataStore.GetDataAsync("PrinterCommand"), out Variables.PrintCommand printCommand);
                Variables.PrinterCommand = printCommand;

                Enum.TryParse(await DataStore.GetDataAsync("ServerPaperSize"), out Variables.ServerPaperSize serverPaperSize);
                Variables.ServerPaper = serverPaperSize;

                // A null stored string converts to false. Text other than "True" or "False" (any
                // case) makes Convert.ToBoolean throw FormatException, which Wait surfaces wrapped
                // in an AggregateException.
                Variables.PrintByBluetooth = Convert.ToBoolean(await DataStore.GetDataAsync("PrinterOption"));
                Variables.IsCustomerSmsOn = Convert.ToBoolean(await DataStore.GetDataAsync("IsCustomerSmsOn"));
                Variables.IsScannerModeOn = Convert.ToBoolean(await DataStore.GetDataAsync("IsScannerModeOn"));
                Variables.IsStockBalanceOn = Convert.ToBoolean(await DataStore.GetDataAsync("IsStockBalanceOn"));
                Variables.IsShowNoColumnInPrintOn = Convert.ToBoolean(await DataStore.GetDataAsync("IsShowNoColumnInPrintOn"));
                Variables.IsShowUnit = Convert.ToBoolean(await DataStore.GetDataAsync("IsShowUnit"));
                Variables.IsShowPaymentColumnInPrintOn = Convert.ToBoolean(await DataStore.GetDataAsync("IsShowPaymentColumnInPrintOn"));
                Variables.AutoCutter = Convert.ToBoolean(await DataStore.GetDataAsync("AutoCutter"));

                Variables.Business = await Business.GetAsync();

                int.TryParse(await DataStore.GetDataAsync("CopyCount"), out int copyCount);
                // A missing, unparsable, zero or negative value falls back to one copy. For
                // example, "3" gives 3 and "0" gives 1. ServerCopyCount below follows the same
                // rule.
                Variables.CopyCount = copyCount > 0 ? copyCount : 1;

                int.TryParse(await DataStore.GetDataAsync("ServerCopyCount"), out int serverCopyCount);
                Variables.ServerCopyCount = serverCopyCount > 0 ? serverCopyCount : 1;

                // Called last, after every setting above is in Variables.
                await Functions.InitializeSystemOption();


            }).Wait();

        }
    }
}
