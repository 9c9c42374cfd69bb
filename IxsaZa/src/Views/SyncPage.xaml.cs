/*
 * Runs a two-way sync between the local SQLite tables and a web API, and shows its progress on the
 * page. When the page appears, it loads the unsynced customers and sale vouchers, which fill the
 * counts and enable the sync button. The button handler first checks the server database name. It
 * then runs a fixed chain of steps: business info, customer upload and download, sale persons,
 * voucher upload, items, price types, program options, users and smart pay. Each step writes a
 * status and an error text to its row control and can raise the shared IsFail flag, which picks
 * the closing sound. Saving a new server address from the IP tap handler ends by starting a sync.
 */
using IxsaZa.Controls;
using IxsaZa.Globals;
using IxsaZa.Helpers;
using IxsaZa.Models;
using IxsaZa.Resources;
using IxsaZa.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncPage : ContentPage
    {
        /// <summary>
        /// Resolved through DependencyService in the constructor and used only at the end of a
        /// sync, to play the fail or success sound.
        /// </summary>
        IAudioPlayerService AudioPlayer;
        /// <summary>
        /// Holds the unsynced customers loaded by InitializeCustomer; after a sync, it holds only
        /// those whose upload was not accepted. It stays null until the first load finishes, and
        /// while it is null the sync button stays disabled.
        /// </summary>
        private List<CustomerSync> customers;
        private List<SaleVoucherSync> salevouchers;
        private List<Item> items;
        private bool isSyncing = false;
        private string cusCount;
        private string voucount;

        /// <summary>
        /// Each setter raises a change notification so the XAML bindings refresh. CusCount and
        /// SvouCount hold counts as text, and they are rewritten after each accepted upload.
        /// </summary>
        public List<CustomerSync> Customers { get { return customers; } set { customers = value; OnPropertyChanged(nameof(Customers)); } }
        public List<SaleVoucherSync> SaleVouchers { get { return salevouchers; } set { salevouchers = value; OnPropertyChanged(nameof(SaleVouchers)); } }
        public List<Item> Items { get { return items; } set { items = value; OnPropertyChanged(nameof(Items)); } }
        public bool IsSyncing { get { return isSyncing; } set { isSyncing = value; OnPropertyChanged(nameof(IsSyncing)); } }
        public string CusCount { get { return cusCount; } set { cusCount = value; OnPropertyChanged(nameof(CusCount)); } }
        public string SvouCount { get { return voucount; } set { voucount = value; OnPropertyChanged(nameof(SvouCount)); } }

        /// <summary>
        /// A cast of the application's main page, which is null when that page is not a MainPage.
        /// It is used only to open the settings page.
        /// </summary>
        private MainPage RootPage { get => Application.Current.MainPage as MainPage; }
        public SyncPage()
        {
            InitializeComponent();
            AudioPlayer = DependencyService.Get<IAudioPlayerService>();
            // The page is its own binding source, so the XAML binds straight to the properties
            // above.
            BindingContext = this;
        }

        /// <summary>
        /// IsTappedIp blocks a second address dialog while one is open. IsFail records whether any
        /// step of the current sync failed and is reset at the start of each run.
        /// </summary>
        bool IsTappedIp = false;
        bool IsFail = false;
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // While a sync is running, leaving and coming back keeps the rows and counts as they
            // are instead of reloading and resetting them.
            if (IsSyncing)
                return;

            // Both loaders are async void and are not awaited, so each runs to its first await and
            // returns. InitializeDatabase then runs before the lists arrive, and each loader
            // enables the button itself once its list is in.
            InitializeCustomer();
            InitializeSaleVoucher();
            InitializeDatabase();

            // Resets all nine rows to NotRunning but clears SyncCount on only five of them; the
            // customer, voucher, price level and smart pay rows keep theirs.
            fBusiness.Status = fCustomer.Status = fSalePerson.Status = fVoucher.Status = fItem.Status = fPriceLevel.Status = fOptions.Status = fUser.Status = fSmartPay.Status = Status.NotRunning;
            fSalePerson.SyncCount = fUser.SyncCount = fItem.SyncCount = fBusiness.SyncCount = fOptions.SyncCount = "";
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The same guard as on appearing: a running sync keeps its row states when the page is
            // left.
            if (IsSyncing)
                return;

            fBusiness.Status = fCustomer.Status = fSalePerson.Status = fVoucher.Status = fItem.Status = fPriceLevel.Status = fOptions.Status = fUser.Status = fSmartPay.Status = Status.NotRunning;
        }

        private void InitializeDatabase()
        {
            // Disabling and then enabling leaves the button off on a first visit, because the
            // enable step needs both lists. On a later visit, the lists kept from before can
            // re-enable it before the fresh loads have finished.
            SetTextAndDisableSyncBtn();
            SetTextAndEnableSyncBtn();
        }

        private async void InitializeSaleVoucher()
        {
            SetTextAndDisableSyncBtn();
            // Once the list arrives, the count text is updated, and the button is enabled only if
            // the customer list is loaded as well.
            SaleVouchers = await DataAccess.SaleVoucher.GetUnsync();
            SvouCount = SaleVouchers.Count.ToString();
            SetTextAndEnableSyncBtn();
        }

        private async void InitializeCustomer()
        {
            SetTextAndDisableSyncBtn();
            // The mirror of the voucher loader; CusCount later decides whether vouchers are
            // uploaded.
            Customers = await DataAccess.Customer.GetUnsync();
            CusCount = Customers.Count.ToString();
            SetTextAndEnableSyncBtn();
        }

        private void SetTextAndDisableSyncBtn()
        {
            // The text follows the load state: while either list is null the button reads Loading,
            // otherwise Synchronizing. Both cases disable it.
            if (SaleVouchers == null || Customers == null)
                btnSync.Text = $"{AppResources.Loading}...";
            else
                btnSync.Text = $"{AppResources.Synchronizing}...";

            btnSync.IsEnabled = false;
        }

        private void SetTextAndEnableSyncBtn()
        {
            // Acts only when both lists are loaded, so whichever loader finishes second turns the
            // button on. Otherwise it does nothing, and the button keeps its disabled text.
            if (SaleVouchers != null && Customers != null)
            {
                btnSync.Text = "Sync";
                btnSync.IsEnabled = true;
            }
        }

        private async void SynBtn_Clicked(object sender, EventArgs e)
        {
            // IsSyncing is set before the first await, so a second tap that arrives during the run
            // returns here.
            if (IsSyncing)
                return;

            IsSyncing = true;
            IsFail = false;
            SetTextAndDisableSyncBtn();

            #region GetDatabaseName
            string serverDbName = "";
            try
            {
                serverDbName = await DataAccess.WebAPI.GetDatabaseName(Variables.URL);
                // A null name or an exception aborts the sync, so the stored name is kept.
                if (serverDbName == null)
                {
                    await DisplayAlert($"VALNOTEC Mobile", $"{AppResources.DatabaseError}", AppResources.OK);
                    SetTextAndEnableSyncBtn();
                    IsSyncing = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert($"VALNOTEC Mobile", Logger.GetInnerMessage(ex), AppResources.OK);
                SetTextAndEnableSyncBtn();
                IsSyncing = false;
                return;
            }
            #endregion

            #region Compare DatabaseName
            // The database name saved by earlier runs. If it is blank, the user is offered the
            // settings page, and the run stops either way with the button re-enabled.
            var localDbName = await DataAccess.DataStore.GetDataAsync("DbName");
            if (string.IsNullOrWhiteSpace(localDbName))
            {
                if (await Application.Current.MainPage.DisplayAlert("VALNOTEC Mobile", AppResources.ReconnectLocalDb, AppResources.GoToSettings, AppResources.Cancel))
                {
                    await this.RootPage.NavigateFromMenu(7, null, false);
                }
                SetTextAndEnableSyncBtn();
                IsSyncing = false;
                return;
            }

            // When unsynced local data exists, the server must report the same database name as
            // the stored one, or the run stops and shows both names. When nothing is pending, the
            // server's name is saved, so later runs compare against it.
            if (await Functions.IsUnsyncDataExist())
            {
                if (serverDbName != localDbName)
                {
                    await DisplayAlert("VALNOTEC Mobile", $"{AppResources.SyncError}\n\n{AppResources.ServerDatabase} : {serverDbName}\n\n{AppResources.LocalDatabase} : {localDbName}", AppResources.OK);
                    SetTextAndEnableSyncBtn();
                    IsSyncing = false;
                    return;
                }
            }
            else await DataAccess.DataStore.SaveAsync(new DataStore() { dataId = "DbName", data = serverDbName });

            #endregion

            #region Business
            // The pattern shared by later steps: set Running, fetch, and on a non-null result
            // clear the local table, insert the rows and set Success. A null result or an
            // exception sets Fail and IsFail and records a coded error text.
            fBusiness.Status = Status.Running;
            string business_err = "";
            try
            {
                var business = await DataAccess.WebAPI.GetDataAsync<Business>("businessinfo");
                if (business != null)
                {
                    // The table is cleared only after the fetch has returned a value, so a fetch
                    // that yields nothing leaves the stored row in place. The in-memory
                    // Variables.Business is replaced as well.
                    await Variables.SQLiteConn.DeleteAllAsync<Business>();
                    await DataAccess.Business.InsertAsync(business);
                    Variables.Business = business;
                    fBusiness.Status = Status.Success;
                }
                else
                {
                    business_err = "E001 : We found no business informations.";
                    fBusiness.Status = Status.Fail;
                    IsFail = true;
                }
            }
            catch (Exception ex)
            {
                // Error texts are joined with a newline only when text is already present, e.g.
                // "E001 : x" plus an exception gives "E001 : x\nE002 : y".
                business_err += (string.IsNullOrWhiteSpace(business_err) ? "" : "\n") + "E002 : " + Logger.GetInnerMessage(ex);
                fBusiness.Status = Status.Fail;
                IsFail = true;
            }
            // After the error is recorded, the status goes back to NotRunning, so the next step's
            // guard is met whatever this step's outcome was.
            fBusiness.Error = business_err;
            fBusiness.Status = Status.NotRunning;
            #endregion

            #region CustomerSyncing
            if (fBusiness.Status == Status.NotRunning)
            {
                string customer_err = "";
                try
                {
                    fCustomer.Status = Status.Running;
                    if (Customers != null)
                    {
                        // The count starts at the list size and drops by one per accepted upload,
                        // updating CusCount as it goes; 5 pending with 2 accepted shows "3". A
                        // rejected upload overwrites customer_err with the last failing id instead
                        // of appending.
                        int customer_count = Customers.Count;
                        foreach (var cus in Customers)
                        {
                            if (await DataAccess.WebAPI.PostDataAsync<bool>("customer/single", cus))
                            {
                                // The in-memory sync flag is what the later FindAll uses to pick
                                // out the leftovers.
                                cus.sync = true;
                                customer_count--;
                                CusCount = customer_count.ToString();
                            }
                            else
                            {
                                customer_err = $"E001 : Cann't upload customer {cus.customerid}";
                                fCustomer.Status = Status.Fail;
                                IsFail = true;
                            }
                        }
                    }

                    // After the uploads, the full server customer list replaces the local table,
                    // with every row flagged as synced; this runs even when some uploads were
                    // rejected.
                    var custs = await DataAccess.WebAPI.GetDataAsync<IEnumerable<CustomerSync>>("customer");
                    if (custs != null)
                    {
                        await Variables.SQLiteConn.DeleteAllAsync<CustomerSync>();
                        custs.ForEach(c => c.sync = true);
                        await DataAccess.Customer.InsertAsync(custs ?? new List<CustomerSync>());
                        // The default customer is kept only if its id is still among the
                        // downloaded customers. It is then reloaded from the local table, so it
                        // refers to the newly inserted row.
                        if (custs.FirstOrDefault(c => c.customerid == Variables.DefaultCustomer?.customerid) == null)
                            Variables.DefaultCustomer = null;
                        else
                            Variables.DefaultCustomer = await DataAccess.Customer.GetAsync(Variables.DefaultCustomer?.customerid);

                        // The leftovers are the customers not marked as synced. If any remain, the
                        // error is E002 and CusCount is set to their number, which blocks the
                        // voucher upload below.
                        Customers = Customers.FindAll(c => !c.sync);
                        if (Customers.Count > 0)
                        {
                            customer_err += (string.IsNullOrWhiteSpace(customer_err) ? "" : "\n") + $"E002 : Some customers were not uploaded. ({Customers.Count})";
                            fCustomer.Status = Status.Fail;
                            CusCount = Customers.Count + "";
                            IsFail = true;
                        }
                        else fCustomer.Status = Status.Success;
                    }
                    else
                    {
                        customer_err += (string.IsNullOrWhiteSpace(customer_err) ? "" : "\n") + $"E003 : Didn't get customers.";
                        fCustomer.Status = Status.Fail;
                        IsFail = true;
                    }
                }
                catch (Exception ex)
                {
                    customer_err += (string.IsNullOrWhiteSpace(customer_err) ? "" : "\n") + "E004 : " + Logger.GetInnerMessage(ex);
                    fCustomer.Status = Status.Fail;
                    IsFail = true;
                }
                fCustomer.Error = customer_err;
                fCustomer.Status = Status.NotRunning;
            }
            #endregion

            #region SalePerson
            // Mirrors the customer download: the sale person table is replaced, and the default
            // sale person is kept only if still present. The variable named customer_err here
            // holds the sale person errors.
            if (fCustomer.Status == Status.NotRunning)
            {
                fSalePerson.Status = Status.Running;

                string customer_err = "";
                try
                {
                    var saleperson = await DataAccess.WebAPI.GetDataAsync<IEnumerable<SalePerson>>("saleperson");
                    if (saleperson != null)
                    {
                        await Variables.SQLiteConn.DeleteAllAsync<SalePerson>();
                        await DataAccess.SalePerson.InsertAsync(saleperson ?? new List<SalePerson>());

                        if (saleperson.FirstOrDefault(sp => sp.salepersonid == Variables.DefaultSalePerson?.salepersonid) == null)
                            Variables.DefaultSalePerson = null;
                        else
                            Variables.DefaultSalePerson = await DataAccess.SalePerson.GetAsync(Variables.DefaultSalePerson?.salepersonid);

                        fSalePerson.Status = Status.Success;
                    }
                    else
                    {
                        customer_err += (string.IsNullOrWhiteSpace(customer_err) ? "" : "\n") + $"E001 : Didn't get sale persons.";
                        fSalePerson.Status = Status.Fail;
                        IsFail = true;
                    }
                }
                catch (Exception ex)
                {
                    customer_err += (string.IsNullOrWhiteSpace(customer_err) ? "" : "\n") + "E002 : " + Logger.GetInnerMessage(ex);
                    fSalePerson.Status = Status.Fail;
                    IsFail = true;
                }
                fSalePerson.Error = customer_err;
                fSalePerson.Status = Status.NotRunning;
            }
            #endregion

            #region SaleVoucher
            // cuscount is the number left unsent after the customer step, and vouchers upload only
            // when it is 0. For example, "2" left gives E003 and no voucher is sent. Text that
            // cannot be parsed leaves TryParse's output at 0.
            decimal.TryParse(CusCount, out decimal cuscount);
            string vou_err = "";
            if (cuscount == 0)
            {
                try
                {
                    // The upload also needs the sale person guard and a loaded voucher list. If
                    // either is missing, nothing is sent and the error text stays empty.
                    if (fSalePerson.Status == Status.NotRunning && SaleVouchers != null)
                    {
                        fVoucher.Status = Status.Running;
                        int vouCount = SaleVouchers.Count;
                        foreach (var vou in SaleVouchers)
                        {
                            string voucherid = vou.voucherid;
                            // The server replies with the stored voucher id as text. A null reply
                            // leaves the voucher unsynced, so it counts among the leftovers.
                            var svoucherid = await DataAccess.WebAPI.PostDataAsync<string>("salevoucher/single", vou);
                            if (svoucherid != null)
                            {
                                // Trace: local id "@12" with reply "\"V5\"" makes voucherid "V5"
                                // and oldVid "12". The original contains '@' and "12" differs from
                                // the raw reply, so the note gains "{ OldVoucherId : @12 }",
                                // placed after "_" if a note already exists.
                                vou.voucherid = svoucherid.Trim('"');
                                string oldVid = voucherid.Trim('@');
                                vou.sync = true;
                                if (voucherid.Contains("@") && oldVid != svoucherid)
                                {
                                    string oldVJson = "{ OldVoucherId : " + voucherid + " }";
                                    vou.note = string.IsNullOrWhiteSpace(vou.note) ? oldVJson : vou.note + "_" + oldVJson;
                                }
                                vouCount--;
                                SvouCount = vouCount.ToString();

                                // The local row is deleted under its original id, captured before
                                // voucherid was replaced.
                                await DataAccess.SaleVoucher.DeleteAsync(voucherid);
                            }
                        }
                        await DataAccess.SaleVoucher.DeleteSyncVoucher();
                        // Leftovers are found the same way as for customers; if any remain, their
                        // number is written back to SvouCount along with E001.
                        SaleVouchers = SaleVouchers.FindAll(c => !c.sync);
                        if (SaleVouchers.Count > 0)
                        {
                            vou_err += (string.IsNullOrWhiteSpace(vou_err) ? "" : "\n") + $"E001 : Some sale invoices were failed to uploade. ({SaleVouchers.Count})";
                            fVoucher.Status = Status.Fail;
                            IsFail = true;
                            SvouCount = SaleVouchers.Count.ToString();
                        }
                        else fVoucher.Status = Status.Success;
                        // Success or Fail is replaced at once by NotRunning here, and again after
                        // the error is stored below.
                        fVoucher.Status = Status.NotRunning;
                    }
                }
                catch (Exception ex)
                {
                    vou_err = (string.IsNullOrWhiteSpace(vou_err) ? "" : "\n") + "E002 : " + Logger.GetInnerMessage(ex);
                    fVoucher.Status = Status.Fail;
                    IsFail = true;
                }
            }
            else
            {
                vou_err += (string.IsNullOrWhiteSpace(vou_err) ? "" : "\n") + $"E003 : Didn't upload vouchers because uploading customer was failed.";
                fVoucher.Status = Status.Fail;
                IsFail = true;
            }
            // The error and NotRunning are set on every path, so the item step's guard is met even
            // when vouchers were skipped.
            fVoucher.Error = vou_err;
            fVoucher.Status = Status.NotRunning;
            #endregion

            #region Item
            if (fVoucher.Status == Status.NotRunning)
            {
                fItem.Status = Status.Running;
                try
                {
                    // All four lists are fetched before any table is cleared, so an exception
                    // while fetching leaves the stored item data as it was.
                    var items = await DataAccess.WebAPI.GetDataAsync<IEnumerable<ItemSync>>("item");
                    var itemGroups = await DataAccess.WebAPI.GetDataAsync<IEnumerable<ItemGroup>>("itemgroup");
                    var itemSubGroups = await DataAccess.WebAPI.GetDataAsync<IEnumerable<ItemSubGroup>>("itemsubgroup");
                    var itemMultiBarcodes = await DataAccess.WebAPI.GetDataAsync<IEnumerable<ItemMultiBarcode>>("ItemMultiBarcode");

                    // Only the item list decides whether the tables are replaced. Null group,
                    // subgroup or barcode lists become empty lists, so those tables end up empty
                    // after the clear. The two refresh flags tell the item and sale pages to
                    // reload.
                    if (items != null)
                    {
                        Variables.ShouldRefreshItemInItemPage = Variables.ShouldRefreshItemInSalePage = true;
                        await Variables.SQLiteConn.DeleteAllAsync<ItemSync>();
                        await Variables.SQLiteConn.DeleteAllAsync<ItemPrice>();
                        await Variables.SQLiteConn.DeleteAllAsync<ItemGroup>();
                        await Variables.SQLiteConn.DeleteAllAsync<ItemSubGroup>();
                        await Variables.SQLiteConn.DeleteAllAsync<ItemMultiBarcode>();

                        await DataAccess.Item.InsertAsync(items ?? new List<ItemSync>());
                        // Prices are not fetched on their own; they come from flattening every
                        // item's itemPrices into one list.
                        await DataAccess.ItemPrice.InsertAsync(items.SelectMany(i => i.itemPrices) ?? new List<ItemPrice>());
                        await DataAccess.ItemGroup.InsertAsync(itemGroups ?? new List<ItemGroup>());
                        await DataAccess.ItemSubGroup.InsertAsync(itemSubGroups ?? new List<ItemSubGroup>());
                        await DataAccess.ItemMultiBarcode.InsertAsync(itemMultiBarcodes ?? new List<ItemMultiBarcode>());

                        fItem.Status = Status.Success;
                    }
                }
                catch (Exception ex)
                {
                    fItem.Error = "E001 : " + Logger.GetInnerMessage(ex);
                    fItem.Status = Status.Fail;
                    IsFail = true;
                }
                fItem.Status = Status.NotRunning;
            }
            #endregion

            #region PriceLevel
            if (fItem.Status == Status.NotRunning)
            {
                fPriceLevel.Status = Status.Running;
                try
                {
                    var priceTypes = await DataAccess.WebAPI.GetDataAsync<List<PriceType>>("pricetype");
                    // Price types are replaced only when the server sends at least one, so an
                    // empty list keeps the local table.
                    if (priceTypes.Count > 0)
                    {
                        await Variables.SQLiteConn.DeleteAllAsync<PriceType>();
                        await DataAccess.PriceType.InsertAsync(priceTypes ?? new List<PriceType>());
                        fPriceLevel.Status = Status.Success;
                    }
                }
                catch (Exception ex)
                {
                    fPriceLevel.Error = "E001 : " + Logger.GetInnerMessage(ex);
                    fPriceLevel.Status = Status.Fail;
                    IsFail = true;
                }
                fPriceLevel.Status = Status.NotRunning;
            }
            #endregion

            #region SystemOption
            if (fPriceLevel.Status == Status.NotRunning)
            {
                string syso_error = "";
                fOptions.Status = Status.Running;
                try
                {
                    var pOptions = await DataAccess.WebAPI.GetDataAsync<List<ProgramOption>>("programoption");
                    // As with price types, an empty options list keeps the local table and sets no
                    // status.
                    if (pOptions.Count > 0)
                    {
                        await Variables.SQLiteConn.DeleteAllAsync<ProgramOption>();
                        await DataAccess.ProgramOption.InsertAsync(pOptions ?? new List<ProgramOption>());

                        // Once the options are stored, InitializeSystemOption is run; a false
                        // result records E001 and fails this step.
                        if (await Functions.InitializeSystemOption())
                            fOptions.Status = Status.Success;
                        else
                        {
                            syso_error += (string.IsNullOrWhiteSpace(syso_error) ? "" : "\n") + "E001 : Initializing system options was failed.";
                            fOptions.Status = Status.Fail;
                            IsFail = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    syso_error = (string.IsNullOrWhiteSpace(syso_error) ? "" : "\n") + "E002 : " + Logger.GetInnerMessage(ex);
                    fOptions.Status = Status.Fail;
                    IsFail = true;
                }
                fOptions.Error = syso_error;
                fOptions.Status = Status.NotRunning;
            }
            #endregion

            #region User Info & User Permission
            if (fOptions.Status == Status.NotRunning)
            {
                fUser.Status = Status.Running;
                try
                {
                    var users = await DataAccess.WebAPI.GetDataAsync<IEnumerable<UserSync>>("user");
                    if (users != null)
                    {
                        await Variables.SQLiteConn.DeleteAllAsync<UserSync>();
                        await Variables.SQLiteConn.DeleteAllAsync<UserPermission>();
                        await Variables.SQLiteConn.DeleteAllAsync<UserForm>();

                        await DataAccess.User.InsertAsync(users ?? new List<UserSync>());
                        // Of all the users' permissions, only those for the two listed form ids
                        // are stored.
                        var upermissions = users.SelectMany(u => u.permissions)?.Where(p => p.formid == "SaleVoucher" || p.formid == "EditableSalePriceInVoucher");
                        await DataAccess.UserPermission.InsertAsync(upermissions ?? new List<UserPermission>());

                        // The logged-in user is checked against the fresh list by id and password.
                        // If the user is missing or the password differs, a message is shown, the
                        // user is logged out and the handler returns, so smart pay, the sound and
                        // the button reset are not reached.
                        var loguser = users.FirstOrDefault(ua => ua.userid == Variables.CurrentUser.userid);
                        if (loguser == null || loguser.password != Variables.CurrentUser.password)
                        {
                            fUser.Status = Status.NotRunning;
                            await DisplayAlert("VALNOTEC Mobile", AppResources.LoginChange, "Ok");
                            Functions.Logout();
                            return;
                        }
                        else
                        {
                            fUser.Status = Status.Running;
                            // The current user is reloaded from the local table and broadcast
                            // through MessagingCenter, so subscribers to "CurrentUser" can update.
                            Variables.CurrentUser = await DataAccess.User.GetAsync(Variables.CurrentUser.userid);
                            MessagingCenter.Send("User", "CurrentUser", new MessageInfo() { MsgType = "ChangeUserInfo", Obj = Variables.CurrentUser });
                            fUser.Status = Status.Success;
                        }
                    }
                }
                catch (Exception ex)
                {
                    fUser.Error = "E001 : " + Logger.GetInnerMessage(ex);
                    fUser.Status = Status.Fail;
                    IsFail = true;
                }
                fUser.Status = Status.NotRunning;
            }
            #endregion

            #region SmartPay
            if (fUser.Status == Status.NotRunning)
            {
                fSmartPay.Status = Status.Running;
                try
                {
                    // The last step follows the shared pattern: a non-null list replaces the smart
                    // pay table.
                    var smartPays = await DataAccess.WebAPI.GetDataAsync<IEnumerable<Models.SmartPay>>("smartpay");
                    if (smartPays != null)
                    {
                        await Variables.SQLiteConn.DeleteAllAsync<Models.SmartPay>();
                        await DataAccess.SmartPay.InsertAsync(smartPays ?? new List<Models.SmartPay>());

                        fSmartPay.Status = Status.Success;
                    }
                }
                catch (Exception ex)
                {
                    fSmartPay.Error = "E001 : " + Logger.GetInnerMessage(ex);
                    fSmartPay.Status = Status.Fail;
                    IsFail = true;
                }
                fSmartPay.Status = Status.NotRunning;
            }
            #endregion

            // IsFail is true if any step of this run set it, and it chooses the sound.
            if (IsFail)
                AudioPlayer.Play("fail.mp3");
            else
                AudioPlayer.Play("success.mp3");

            // The button is re-enabled and the flag cleared only after every step, so a new sync
            // can start only from here.
            SetTextAndEnableSyncBtn();
            IsSyncing = false;
        }

        private async void IpAddress_Click(object sender, EventArgs e)
        {
            // Ignored while a dialog is open or while the button is disabled, that is, during
            // loading or syncing.
            if (IsTappedIp || !btnSync.IsEnabled)
                return;
            IsTappedIp = true;
            try
            {
                // The dialog is prefilled with the short form of the current URL, and CheckValidIP
                // validates the input while the Connecting text is shown.
                var result = await AlertDialog.ShowInput(AppResources.ServerIPAddress, Functions.GetShortIP(Variables.URL), cancelable: true, validation: Functions.CheckValidIP, validateText: AppResources.Connecting + "...");

                // The flag is cleared as soon as the dialog closes. The finally block clears it
                // again for early returns and exceptions.
                IsTappedIp = false;
                if (result == null)
                    return;

                // The input is expanded to the long form and compared with the current URL; an
                // unchanged address does nothing.
                var longIp = Functions.GetLongIP(result);
                if (longIp == Variables.URL)
                    return;

                // The same database-name rule as the sync: with data pending, the names must match
                // or the address is not saved. With nothing pending, the new server's name becomes
                // the stored name.
                if (await Functions.IsUnsyncDataExist())
                {
                    var serverDbName = await DataAccess.WebAPI.GetDatabaseName(longIp);
                    var localDbName = await DataAccess.DataStore.GetDataAsync("DbName");
                    if (serverDbName != localDbName)
                    {
                        await DisplayAlert("VALNOTEC Mobile", $"{AppResources.SameServerName}\n\n{AppResources.ServerDatabase} : {serverDbName}\n\n{AppResources.LocalDatabase} : {localDbName}", AppResources.OK);
                        return;
                    }
                }
                else
                {
                    var serverDbName = await DataAccess.WebAPI.GetDatabaseName(longIp);
                    await DataAccess.DataStore.SaveAsync(new DataStore() { dataId = "DbName", data = serverDbName });
                }

                // The address is saved under ServerIP and applied globally before a sync starts
                // against it. SynBtn_Clicked is async void and not awaited, so this handler
                // returns once the sync reaches its first await.
                await DataAccess.DataStore.SaveAsync(new DataStore() { dataId = "ServerIP", data = longIp });
                Variables.URL = longIp;
                SynBtn_Clicked(btnSync, new EventArgs());
            }
            catch (Exception ex) { await DisplayAlert("VALNOTEC Mobile", Logger.GetInnerMessage(ex), AppResources.OK); }
            finally { IsTappedIp = false; }
        }
    }
}
