/*
 * Runs the login screen and the first-run setup that fills the local database from a server. When
 * the page appears, a missing "SyncedAt" entry in the data store triggers a prompt for the server
 * address and a full sync. The sync downloads every dataset from the web API, resets local data,
 * inserts everything, then records ServerIP, DbName, SyncedAt and two default options. Tapping the
 * server address repeats the prompt and sync, but only when Functions.IsUnsyncDataExist reports
 * nothing pending. Login checks the hashed password against the local user table, stores the user
 * and server address, then replaces the application's main page.
 */
using IxsaZa.Controls;
using IxsaZa.DataAccess;
using IxsaZa.Globals;
using IxsaZa.Helpers;
using IxsaZa.Models;
using IxsaZa.Resources;
using IxsaZa.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Set while the tap-triggered address dialog is open so repeated taps don't stack a second
        /// dialog; it is cleared as soon as the dialog returns, before any sync starts.
        /// </summary>
        private bool IsTappedIp = false;
        /// <summary>
        /// Stays set through the whole first-run prompt and sync, so a repeated OnAppearing in the
        /// meantime skips CheckServerIPAsync's body instead of reopening the prompt.
        /// </summary>
        private bool IsOpenAlertDialog = false;

        public LoginPage()
        {
            InitializeComponent();
            ShowServerIdAndDeviceId();
        }

        private void ShowServerIdAndDeviceId()
        {
            lblVersion.Text = "v" + DependencyService.Get<IAppVersion>().GetAppVersion();
            if (Variables.DeviceId != null)
            {
                lbldeviceId.Text = Variables.DeviceId;
            }
            lblConnectedIp.Text = GetCurrentIPAddress();
        }

        /// <summary>
        /// Returns the first IPv4 address on a Wi-Fi or Ethernet interface, in the order the system
        /// lists interfaces, skipping 169.254.x.x addresses. Returns an empty string when none
        /// qualifies, for example when only loopback is up.
        /// </summary>
        public string GetCurrentIPAddress()
        {
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
            
                // The "wlan"/"eth" name prefixes also admit interfaces whose reported type is
                // neither of the two listed types.
                if (
                     item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                     item.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                     item.Name.StartsWith("wlan") ||
                     item.Name.StartsWith("eth"))
                {
                    foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                    {
                        // IsDnsEligible means "not link-local (169.254.x.x)"; .NET on Linux doesn't
                        // implement it, so the address is tested directly.
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork && !ip.Address.ToString().StartsWith("169.254."))
                        {
                            return ip.Address.ToString();
                        }
                    }
                }
            }
            return string.Empty;
        }

        private async Task CheckServerIPAsync()
        {
            // Among the sync's own entries, "SyncedAt" is written only after every insert has
            // succeeded. If a sync throws before that point, the key stays missing, and the prompt
            // opens again the next time the page appears.
            if (await DataAccess.DataStore.GetDataAsync("SyncedAt") == null && !IsOpenAlertDialog)
            {
                IsOpenAlertDialog = true;
                // The typed address is checked by Functions.CheckValidIP, and its long form is put
                // in Variables.URL before syncing. SynchronizeDataAsync reads Variables.URL for
                // the database-name request and for the saved ServerIP entry.
                Variables.URL = Functions.GetLongIP(await AlertDialog.ShowInput(AppResources.ServerIPAddress, "", false, Functions.CheckValidIP, AppResources.Connecting + "...", false));
                //Update message to user
                await AlertDialog.ShowLoading("Synchronizing data...");
                // The sync runs on a thread-pool thread while the loading indicator is shown on
                // this page.
                await Task.Run(async () =>
                {
                    await SynchronizeDataAsync();
                });

                await AlertDialog.HideLoading();
                IsOpenAlertDialog = false;
            }
        }

        /// <summary>
        /// All downloads finish before DbAccess.ResetAllDataAsync runs, so an exception while
        /// downloading leaves existing local data as it was. An exception after the reset stops the
        /// remaining inserts and skips every DataStore entry below.
        /// </summary>
        private async Task SynchronizeDataAsync()
        {
            try
            {
                //START GET DATA FROM SERVER

                string dbName = await WebAPI.GetDatabaseName(Variables.URL);
                IEnumerable<UserSync> users = await WebAPI.GetDataAsync<IEnumerable<UserSync>>("user", null);

                IEnumerable<Models.ItemGroup> itemGroups = await WebAPI.GetDataAsync<IEnumerable<Models.ItemGroup>>("itemgroup", null);
                IEnumerable<Models.ItemSubGroup> itemSubGroups = await WebAPI.GetDataAsync<IEnumerable<Models.ItemSubGroup>>("itemsubgroup", null);
                IEnumerable<Models.PriceType> priceTypes = await WebAPI.GetDataAsync<IEnumerable<Models.PriceType>>("pricetype", null);
                IEnumerable<ItemSync> items = await WebAPI.GetDataAsync<IEnumerable<ItemSync>>("item", null);

                //Multibarcode
                IEnumerable<Models.ItemMultiBarcode> itemMultiBarcodes = await WebAPI.GetDataAsync<IEnumerable<Models.ItemMultiBarcode>>("ItemMultiBarcode", null);

                IEnumerable<CustomerSync> custs = await WebAPI.GetDataAsync<IEnumerable<CustomerSync>>("customer", null);
                List<Models.ProgramOption> pOptions = await WebAPI.GetDataAsync<List<Models.ProgramOption>>("programoption", null);

                Models.Business business = await WebAPI.GetDataAsync<Models.Business>("businessinfo", null);
                IEnumerable<Models.SalePerson> salePerson = await WebAPI.GetDataAsync<IEnumerable<Models.SalePerson>>("saleperson", null);
                List<Models.SmartPay> smartPays = await WebAPI.GetDataAsync<List<Models.SmartPay>>("smartpay", null);

                // This loop runs before any null fallback, so a null customer list throws here.
                // The catch then reports it before anything local is reset.
                foreach (CustomerSync item in custs)
                {
                    item.sync = true;
                }

                //DELETE OLD DATA IN DATABASE
                await DbAccess.ResetAllDataAsync();

                //SAVE GET DATA
                await DataAccess.User.InsertAsync(users ?? new List<UserSync>());

                // Only these two form permissions are kept locally. A missing user list is treated
                // as empty, as on the line above.
                await DataAccess.UserPermission.InsertAsync((users ?? new List<UserSync>()).SelectMany(u => u.permissions)
                    .Where(p => p.formid == "SaleVoucher" || p.formid == "EditableSalePriceInVoucher"));

                await DataAccess.ItemGroup.InsertAsync(itemGroups ?? new List<Models.ItemGroup>());
                await DataAccess.ItemSubGroup.InsertAsync(itemSubGroups ?? new List<Models.ItemSubGroup>());
                await DataAccess.PriceType.InsertAsync(priceTypes ?? new List<Models.PriceType>());
                await DataAccess.Item.InsertAsync(items ?? new List<ItemSync>());
                // Prices are flattened from each item's nested itemPrices. For example, two items
                // with 3 and 1 prices insert 4 price rows.
                await DataAccess.ItemPrice.InsertAsync((items ?? new List<ItemSync>()).SelectMany(i => i.itemPrices));

                //ADD multibarcode items
                await DataAccess.ItemMultiBarcode.InsertAsync(itemMultiBarcodes ?? new List<Models.ItemMultiBarcode>());

                await DataAccess.Customer.InsertAsync(custs ?? new List<CustomerSync>());
                await DataAccess.ProgramOption.InsertAsync(pOptions ?? new List<Models.ProgramOption>());
                // Unlike the lists around it, the business record has no fallback, so whatever the
                // API returned is passed on, including null.
                await DataAccess.Business.InsertAsync(business);
                await DataAccess.SalePerson.InsertAsync(salePerson ?? new List<Models.SalePerson>());
                await DataAccess.SmartPay.InsertAsync(smartPays ?? new List<Models.SmartPay>());

                // Stores the same long-form address that is held in Variables.URL.
                await DataAccess.DataStore.SaveAsync(new Models.DataStore
                {
                    dataId = "ServerIP",
                    data = Variables.URL
                });

                await DataAccess.DataStore.SaveAsync(new Models.DataStore
                {
                    dataId = "DbName",
                    data = dbName
                });
                //SAVE SYNCED AT
                await DataAccess.DataStore.SaveAsync(new Models.DataStore
                {
                    dataId = "SyncedAt",
                    data = DateTime.Now.ToString()
                });
                // CounterId and PrinterOption are reset to these fixed values on every sync,
                // replacing any earlier values.
                await DataAccess.DataStore.SaveAsync(new Models.DataStore
                {
                    dataId = "CounterId",
                    data = "A"
                });

                await DataAccess.DataStore.SaveAsync(new Models.DataStore
                {
                    dataId = "PrinterOption",
                    data = "true"
                });
            }
            catch (Exception ex)
            {
                // The error is shown and not rethrown, so callers continue to hide the loading
                // indicator and refresh their labels.
                await Functions.DisplayAlert(Logger.GetInnerMessage(ex));
            }
        }

        /// <summary>
        /// A null password is hashed as an empty string. On a match, the user is kept in
        /// Variables.CurrentUser for use after navigation.
        /// </summary>
        async Task<bool> IsUserValidAsync()
        {
            string userId = entUserId.Text;
            string pwdHash = Functions.GenerateHash(entPassword.Text ?? "");
            UserSync user = await DataAccess.User.GetAsync(userId, pwdHash);

            //Display error message if userId and pwd are not matched
            if (user == null)
            {
                await DisplayAlert("VALNOTEC Mobile", AppResources.InValidUserandPass, AppResources.OK);
                return false;
            }
            else
            {
                Variables.CurrentUser = user;
                return true;
            }
        }

        /// <summary>
        /// The first-run check is awaited first, so the server and database labels reflect a sync
        /// finished inside the prompt.
        /// </summary>
        protected override async void OnAppearing()
        {
            await CheckServerIPAsync();
            lblServerIp.Text = Functions.GetShortIP(Variables.URL);
            lblDbName.Text = await DataAccess.DataStore.GetDataAsync("DbName");

            base.OnAppearing();
        }

        /// <summary>
        /// The layout is picked by comparing height with width; a square size falls into the
        /// landscape branch.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (height > width)
            {
                //Portrait Mode
                slMain.Orientation = StackOrientation.Vertical;
                lblTitle.HorizontalOptions = LayoutOptions.Center;
                bvwSeparator.IsVisible = false;
            }
            else //Landscape
            {
                slMain.Orientation = StackOrientation.Horizontal;
                lblTitle.HorizontalOptions = LayoutOptions.Start;
                bvwSeparator.IsVisible = false;
            }
        }

        /// <summary>
        /// The pending-data check runs before the dialog opens. When it refuses, the dialog never
        /// appears.
        /// </summary>
        private async void IpAddress_Tapped(object sender, EventArgs e)
        {
            if (await Functions.IsUnsyncDataExist())
            {
                await DisplayAlert("VALNOTEC Mobile", AppResources.ChangeServerIpAddress, AppResources.OK);
                return;
            }


            if (!IsTappedIp)
            {
                IsTappedIp = true;
                string ip = await AlertDialog.ShowInput(AppResources.ServerIPAddress, lblServerIp.Text, true, Functions.CheckValidIP, AppResources.Connecting + "...", false);
                IsTappedIp = false;
                // A cancelled dialog (null) or an address whose long form equals the current
                // Variables.URL does nothing. This means that confirming the address already shown
                // does not start a resync.
                if (ip != null && Functions.GetLongIP(ip) != Variables.URL)
                {
                    Variables.URL = Functions.GetLongIP(ip);

                    //Update Message to user
                    await AlertDialog.ShowLoading("Synchronizing data...");
                    await Task.Run(async () =>
                    {
                        await SynchronizeDataAsync();
                    });

                    await AlertDialog.HideLoading();

                    // The label is taken from the typed input and updated even if the sync failed,
                    // because SynchronizeDataAsync catches its own errors.
                    lblServerIp.Text = Functions.GetShortIP(ip);
                    lblDbName.Text = await DataAccess.DataStore.GetDataAsync("DbName");
                }
            }

        }

        /// <summary>
        /// On invalid credentials, the method returns before the button is touched, so it keeps its
        /// text and stays enabled.
        /// </summary>
        private async void btnLogin_Clicked(object sender, EventArgs e)
        {
            bool isValid = await IsUserValidAsync();
            if (!isValid)
            {
                return;
            }

            // The button is disabled during the saves below so that a second click can't start
            // another login.
            btnLogin.Text = AppResources.Processing + "...";
            btnLogin.IsEnabled = false;
            //Workaround for iOS Quirk above UI Display processing after button Login showed!
            if (Device.RuntimePlatform == Device.iOS)
            {
                await Task.Delay(300);
            }

            // UserId and ServerIP are saved before the main page is swapped in.
            await DataAccess.DataStore.SaveAsync(new Models.DataStore
            {
                dataId = "UserId",
                data = entUserId.Text
            });
            await DataAccess.DataStore.SaveAsync(new Models.DataStore
            {
                dataId = "ServerIP",
                data = Variables.URL

            });

            //Go To MainPage
            Application.Current.MainPage = new MainPage();

            // This reset runs after Application.Current.MainPage has already been replaced.
            btnLogin.Text = AppResources.Loading + "...";
            btnLogin.IsEnabled = true;
        }
    }
}
