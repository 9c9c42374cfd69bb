/*
 * Static helpers shared across the app: JSON copying and parsing, loading program options into
 * Options.options, logout, server address handling, permission checks, alerts, SMS and the print
 * flow. Printing is the main path. Print either sends a locally rendered image to a Bluetooth
 * printer, or first pushes the voucher through SyncVoucherToServer and then asks the server to
 * print it. SyncVoucherToServer moves the voucher and all its child rows to the id the server
 * returns, rewrites local rows while holding Variables.semaphore, and broadcasts the updated
 * voucher through MessagingCenter. The login and server checks block on Task.Run(...).Result so
 * they can return a plain bool, and they store what they find in Variables.
 */
using IxsaZa.DataAccess;
using IxsaZa.Models;
using IxsaZa.Services;
using IxsaZa.Resources;
using Plugin.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Timers;
using Xamarin.Essentials;
using IxsaZa.Helpers;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using IxsaZa.Views;
using DeviceInfo = IxsaZa.Models.DeviceInfo;

namespace IxsaZa.Globals { 
    public class Functions
    {
        // Get Root Page
        public static MainPage RootPage => Application.Current.MainPage as MainPage;

        // ===================== Clone Object ==========================

        public static T CloneObj<T>(T obj)
        {
            // Copies by a JSON round trip, so nested objects are rebuilt rather than shared. Only
            // what Json.NET serializes is carried over, and members it skips come back at their
            // defaults.
            string json = JsonConvert.SerializeObject(obj);
            return JsonConvert.DeserializeObject<T>(json);
        }

        // ===================== Convert Object ==========================

        public static T ConvertObj<T>(string data)
        {
            // Malformed JSON makes Json.NET throw, and nothing here catches it, so the exception
            // reaches the caller.
            return JsonConvert.DeserializeObject<T>(data);
        }

        // =================== Generate Hash Code ========================

        public static string GenerateHash(string source)
        {
            // The UTF-8 bytes are hashed with MD5, and the 16-byte digest is returned as Base64.
            // The result is therefore always 24 characters long and ends in "==".
            byte[] source_bytes = Encoding.UTF8.GetBytes(source);
            byte[] hash_code = new MD5CryptoServiceProvider().ComputeHash(source_bytes);
            return Convert.ToBase64String(hash_code);
        }

        // =================== System Option Initialized Process ========================

        #region
        public static async Task<bool> InitializeSystemOption()
        {
            // Init program option
            try
            {
                List<Models.ProgramOption> programOptions = await DataAccess.ProgramOption.GetAsync();
                // When the store holds no option rows, false is returned and Options.options is
                // left untouched. Any exception is swallowed and also gives false.
                if (programOptions == null || programOptions.Count < 1)
                    return false;
                // DisTy falls back to "p" when its row is missing or its value is null.
                Options.options.DisTy = programOptions.Find(x => x.optionid == "DISTY")?.value ?? "p";
                // Each flag is true only when its row exists and its value reads "true" in any
                // letter case. A missing row, a null value or any other text gives false.
                Options.options.IsSpDis = programOptions.Find(x => x.optionid == "SPDIS")?.value?.ToLower() == "true" ? true : false;
                Options.options.IsSpTax = programOptions.Find(x => x.optionid == "SPTAX")?.value?.ToLower() == "true" ? true : false;
                Options.options.IsSaCus = programOptions.Find(x => x.optionid == "SACUS")?.value?.ToLower() == "true" ? true : false;
                Options.options.IsSaIqd = programOptions.Find(x => x.optionid == "SAIQD")?.value?.ToLower() == "true" ? true : false;
                Options.options.IsSvPl = programOptions.Find(x => x.optionid == "SVPL")?.value?.ToLower() == "true" ? true : false;
                Options.options.IsSvPs = programOptions.Find(x => x.optionid == "SVPS")?.value?.ToLower() == "true" ? true : false;
                Options.options.IsSaDis = programOptions.Find(x => x.optionid == "SADIS")?.value?.ToLower() == "true" ? true : false;
                Options.options.IsDisIg = programOptions.Find(x => x.optionid == "DISIG")?.value?.ToLower() == "true" ? true : false;
                Options.options.IsDisSg = programOptions.Find(x => x.optionid == "DISSG")?.value?.ToLower() == "true" ? true : false;
                Options.options.IsSaPer = programOptions.Find(x => x.optionid == "SAPER")?.value?.ToLower() == "true" ? true : false;
                // Each decimal-place option becomes a composite format string. For example, a
                // stored "2.5" rounds to 3 and gives "{0:N3}", while a missing row gives "{0:N0}".
                // A non-numeric value throws in RoundDecplace, so the method returns false even
                // though the earlier options are already assigned.
                Options.options.DcDecFormat = "{0:N" + RoundDecplace(programOptions.Find(x => x.optionid == "DCDEC")?.value ?? "0").ToString() + "}";
                Options.options.QtDecFormat = "{0:N" + RoundDecplace(programOptions.Find(x => x.optionid == "QTDEC")?.value ?? "0").ToString() + "}";
                Options.options.SpDecFormat = "{0:N" + RoundDecplace(programOptions.Find(x => x.optionid == "SPDEC")?.value ?? "0").ToString() + "}";
                Options.options.TxDecFormat = "{0:N" + RoundDecplace(programOptions.Find(x => x.optionid == "TXDEC")?.value ?? "0").ToString() + "}";

                return true;
            }
            catch { }
            return false;
        }

        public static decimal RoundDecplace(string value)
        {
            // Convert.ToDecimal parses with the current culture. The value is then rounded to a
            // whole number with halves going away from zero: "1.5" gives 2 and "-2.5" gives -3.
            return Math.Round(Convert.ToDecimal(value), MidpointRounding.AwayFromZero);
        }

        #endregion

        // ========================= Logout Process =======================================

        #region
        public static async void Logout()
        {
            try
            {
                // Removing the stored UserId makes IsUserLoggedIn return false afterwards. A
                // failed delete is ignored so that logout still completes.
                await DataAccess.DataStore.DeleteAsync("UserId");
            }
            catch { }

            // Logout is async void, so callers cannot await it. The user is cleared and the sales
            // page reset before the main page is replaced with a new LoginPage.
            Variables.CurrentUser = null;

            SalesPage.ClearInstance();
            Application.Current.MainPage = new LoginPage();
        }

        #endregion


        // =================== Add Padding to Eeach Page on iOS Devices ==========================
        public static void AddLeftPadForIOS(ContentPage page)
        {
            // The iOS safe-area insets are kept for the top, right and bottom, but the left
            // padding is always set to 24 whatever the device reports.
            Thickness safeArea = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(page.On<Xamarin.Forms.PlatformConfiguration.iOS>());
            safeArea.Left = 24;
            page.Padding = safeArea;
        }

        // ===========================Check Valid Server IP Address=====================================
        #region
        public static Validity CheckValidIP(string ip)
        {
            try
            {
                // Blank input is rejected before any network call is made.
                if (string.IsNullOrWhiteSpace(ip))
                    return new Validity { isValid = false, errMsg = AppResources.ServerIPBlank };

                // The address is expanded to the long http form and the server is asked for its
                // database name. The call runs on the thread pool and this method waits on .Result
                // until the request finishes.
                var (database, errMsg) = Task.Run(async () => await WebAPI.GetDatabaseNameWithError(GetLongIP(ip))).Result;
                // The result is valid only when a database name came back. errMsg is filled either
                // way, with the server's error after a line break, so callers should check isValid
                // before showing it.
                return new Validity { isValid = !string.IsNullOrWhiteSpace(database), errMsg = AppResources.InvalidServerIP + "\n" + errMsg };
            }
            catch (Exception e)
            {
                // The alert is not awaited, and null is returned instead of a Validity, so callers
                // must handle null as well.
                Application.Current.MainPage.DisplayAlert("Error", Logger.GetInnerMessage(e), "OK");
            }

            return null;
        }


        public static async Task<bool> ShouldCustomerSaveToServer()
        {
            try
            {
                // With Bluetooth printing the server is not consulted and the customer is not
                // sent.
                if (Variables.PrintByBluetooth) return false;

                // The server counts as usable only when it reports a non-blank database name for
                // Variables.URL. An exception shows an alert and gives false.
                string database = await WebAPI.GetDatabaseName(Variables.URL);

                if (string.IsNullOrWhiteSpace(database))
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                await DisplayAlert(Logger.GetInnerMessage(e));
            }

            return false;
        }

        /// <summary>
        /// Sends a saved customer to the server when it should go there and marks it synced when
        /// the server takes it. A failed or throwing post leaves it unsynced, for Sync to send later.
        /// </summary>
        public static async Task PushCustomerToServer(CustomerSync customer)
        {
            try
            {
                // Because && short-circuits, nothing is posted when the server should not be used.
                // Only the passed object's sync flag changes; nothing is written to the local
                // store here.
                if (await ShouldCustomerSaveToServer() && await WebAPI.PostDataAsync<bool>("customer/single", customer))
                {
                    customer.sync = true;
                }
            }
            catch (Exception e)
            {
                // Exceptions go only to debug output, so the user sees nothing when a push fails.
                System.Diagnostics.Debug.WriteLine(e);
            }
        }

        // ===================== Get Long IP Address http://<Ip Address>:7100 ======================
        public static string GetLongIP(string ip)
        {
            // Blank input gives an empty string rather than a partly built address.
            if (string.IsNullOrWhiteSpace(ip))
                return "";

            if (!ip.StartsWith("http://"))
                ip = "http://" + ip;

            if (!ip.EndsWith(":7100"))
                ip += ":7100";

            return ip;
        }


        // ===================== Get Short IP Address only ip address =======================
        public static string GetShortIP(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip))
                return "";

            if (ip.StartsWith("http://"))
                ip = ip.Replace("http://", "");

            if (ip.EndsWith(":7100"))
                ip = ip.Replace(":7100", "");

            return ip;
        }

        #endregion

        // =========================== Check Unsync Data Exists =======================

        #region
        public static async Task<bool> IsUnsyncDataExist()
        {
            // Customers are checked first, and the voucher query is skipped when any unsynced
            // customer exists. A null list counts as empty.
            var unsyncCustomers = await DataAccess.Customer.GetUnsync();
            if (unsyncCustomers != null && unsyncCustomers.Count > 0)
                return true;

            var unsyncVoucher = await SaleVoucher.GetUnsync();
            if (unsyncVoucher != null && unsyncVoucher.Count > 0)
                return true;

            return false;
        }

        #endregion

        // ===============================  Request Permission ==========================================
        public static async Task<bool> CheckPermissionStatus<TPermission>()
            where TPermission : Permissions.BasePermission, new()
        {
            // CheckStatusAsync does not prompt the user. Only Granted gives true; Denied,
            // Disabled, Restricted and Unknown all give false.
            var status = await Permissions.CheckStatusAsync<TPermission>();

            if (status != PermissionStatus.Granted)
            {
                return false;
            }

            return true;
        }

        public static async Task<bool> RequestPermission<TPermission>()
            where TPermission : Permissions.BasePermission, new()
        {
            // RequestAsync may show the system prompt. The result is true only when the permission
            // ends up Granted.
            var response = await Permissions.RequestAsync<TPermission>();

            if (response != PermissionStatus.Granted)
            {
                return false;
            }

            return true;
        }
        // ================================= Request Trial License =====================================

        public static async Task<DeviceInfo> RequestTrialLicenseAndShowErrMsg(DeviceInfo device)
        {
            (DeviceInfo devInfo, string err) = await Licensing.RequestTrialLicenseAsync(device);

            // The licensing error is shown when present, but devInfo is returned either way, so
            // callers may receive null together with the alert.
            if (!string.IsNullOrWhiteSpace(err))
                await Application.Current.MainPage.DisplayAlert("VALNOTEC Mobile", err, "OK");

            return devInfo;
        }

        // =============================== Check Saved User =============================
        #region
        public static bool IsUserLoggedIn()
        {
            // The async lookups run on the thread pool and this method blocks for the result. It
            // returns true only when a stored UserId exists and User.GetAsync finds that user. In
            // that case it also sets Variables.CurrentUser.
            return Task.Run(async () =>
            {
                string userid = await DataAccess.DataStore.GetDataAsync("UserId");

                if (string.IsNullOrWhiteSpace(userid)) return false;

                var user = await User.GetAsync(userid);

                if (user == null) return false;

                Variables.CurrentUser = user;
                return true;
            }).Result;
        }

        public static bool IsServerIPExist()
        {
            // This uses the same blocking pattern. A stored ServerIP is copied into Variables.URL
            // before true is returned, so later readers of Variables.URL see it.
            return Task.Run(async () =>
            {
                string serverIp = await DataAccess.DataStore.GetDataAsync("ServerIP");

                if (string.IsNullOrWhiteSpace(serverIp))
                    return false;

                Variables.URL = serverIp;
                return true;
            }).Result;
        }
        #endregion

        // =================== Check Print Paper ==========================
        private static string CheckPrintPaper(string psize)
        {
            // Maps a paper label to a server print route. Any label not listed, including null,
            // falls back to the slip route.
            switch (psize)
            {
                case "Slip Paper":
                    return "print/slip";
                case "A5 Paper":
                    return "print/a5";
                case "A4 Paper":
                    return "print/a4";
                case "A5 With Cash Receipt":
                    return "print/a5withoutcashreceiveinfo";
                case "A4 With Cash Receipt":
                    return "print/a4withoutcashreceiveinfo";
                default:
                    return "print/slip";
            }
        }


        // ================================ Assign Server Paper Name ==============================
        public static string AssignServerPaperName()
        {
            // Returns the same labels that CheckPrintPaper switches on, or null for a value not
            // listed here.
            switch (Variables.ServerPaper)
            {
                case Variables.ServerPaperSize.SlipPaper:
                    return "Slip Paper";
                case Variables.ServerPaperSize.A5Paper:
                    return "A5 Paper";
                case Variables.ServerPaperSize.A4Paper:
                    return "A4 Paper";
                case Variables.ServerPaperSize.A5WithCashReceipt:
                    return "A5 With Cash Receipt";
                case Variables.ServerPaperSize.A4WithCashReceipt:
                    return "A4 With Cash Receipt";
                default:
                    return null;
            }
        }

        // ================================= Print Process ================================

        #region

        public static async Task<bool> Print(SaleVoucherSync saleVoucher, string path = null)
        {
            // Two paths. Bluetooth prints an image rendered on the device; otherwise the server
            // prints by a route chosen from Variables.ServerPaper.
            if (Variables.PrintByBluetooth)
            {
                // Null BluetoothPrinter will take to setting screen
                if (Variables.BluetoothPrinter == null)
                {
                    // With no printer chosen, the user may go to Settings, and open popups are
                    // closed first so the settings page is visible. Either answer returns false
                    // without printing.
                    bool isAccept = await Application.Current.MainPage.DisplayAlert("Print", AppResources.PrinterSetUp, AppResources.GoToSettings, AppResources.Cancel);
                    if (isAccept)
                    {
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                            await PopupNavigation.Instance.PopAllAsync(true);

                        await RootPage.NavigateFromMenu((int)MenuItemType.Settings, null, false);
                    }
                    return false;
                }

                // Print Bill LockUnlock Printcount Process
                if (Variables.IsStockBalanceOn)
                {
                    // With stock balance on, the voucher must reach the server before printing.
                    // SyncVoucherToServer also raises the print count and may lock the voucher. A
                    // null result aborts the print.
                    if (await SyncVoucherToServer(saleVoucher) == null)
                    {
                        DependencyService.Get<IToast>().LongAlert(AppResources.DatabaseError);
                        return false;
                    }
                }
                else
                {
                    // Otherwise the count and lock change only locally and the voucher is marked
                    // unsynced. The count is raised before printing, so it stays raised even if
                    // printing fails below. The "UpdateVoucher" message hands the changed voucher
                    // to "SyncVoucher" subscribers.
                    saleVoucher.sync = false;
                    saleVoucher.printed_count++;

                    if (Options.options.IsSvPl)
                        saleVoucher.svlock = true;
                                      
                    await SaleVoucher.UpdateLockUnLockAndPrintCount(saleVoucher);
                    MessagingCenter.Send("SalePage", "SyncVoucher", new MessageInfo() { MsgType = "UpdateVoucher", Obj = saleVoucher });
                }
                // End

                try
                {
                    // A path from the caller skips rendering; otherwise PdfHelper renders the
                    // voucher with Variables.Business. A blank result returns false after the
                    // count has already been raised.
                    string output = path ?? await PdfHelper.InitPrintImage(saleVoucher, Variables.Business);

                    if (string.IsNullOrWhiteSpace(output)) return false;

                    // The same file is sent CopyCount times. With a CopyCount of 0 nothing prints,
                    // yet true is still returned.
                    for (int i = 0; i < Variables.CopyCount; i++)
                    {
                        DependencyService.Get<IPrintService>().Print(Variables.BluetoothPrinter.Address, output, false);
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // A printing error shows a toast and falls through to the final false.
                    DependencyService.Get<IToast>().LongAlert(AppResources.NotPrintVoucher + "\n" + e.Message);
                }
            }
            else
            {
                try
                {
                    // The server path always syncs first, so the print request below uses the
                    // voucher id returned by the sync.
                    if (await SyncVoucherToServer(saleVoucher) != null)
                    {
                        string PrintPaper = CheckPrintPaper(Variables.ServerPaper.GetDescription());

                        var printResults = new List<string>();
                        // One request is made per copy. For example, with ServerCopyCount 2 and a
                        // null second response, the method reports failure even though the first
                        // copy may have printed.
                        for (int i = 0; i < Variables.ServerCopyCount; i++)
                        {
                            string printResult = await WebAPI.GetDataAsync<string>(PrintPaper, saleVoucher.voucherid);
                            printResults.Add(printResult); //Null result
                        }

                        if (!printResults.Contains(null))
                        {
                            return true;
                        }
                        else
                        {
                            DependencyService.Get<IToast>().LongAlert(AppResources.NotPrintVoucher);
                            return false;
                        }
                    }
                    else
                    {
                        DependencyService.Get<IToast>().LongAlert(AppResources.DatabaseError);
                    }

                }
                catch (Exception e)
                {
                    await DisplayAlert(Logger.GetInnerMessage(e));
                }

            }
            return false;
        }

        // ========
        public static async Task<string> SyncVoucherToServer(SaleVoucherSync saleVoucher)
        {
            try
            {
                // The old id is kept to find the stored rows that must be renamed. The old count
                // and lock are kept so they can be restored if the server refuses.
                string oldVoucherId = saleVoucher.voucherid;
                int oldPrintCount = saleVoucher.printed_count;
                bool oldSvLock = saleVoucher.svlock;

                // The count is raised and the lock possibly set before posting, so the server
                // receives the values as they will be after this print. A voucher with any cash
                // receipt is always locked.
                ++saleVoucher.printed_count;
                
                if (Options.options.IsSvPl || saleVoucher.cashReceive.Length != 0)
                    saleVoucher.svlock = true;

                string response = await WebAPI.PostDataAsync<string>("salevoucher/singlewithoutoldvoucherid", saleVoucher);
                if (response != null)
                {
                    // The voucher's own save (the "SaleVoucher" message) may be writing the same
                    // rows meanwhile; the renaming waits for it, so each row ends up once, under
                    // the new id.
                    await Variables.semaphore.WaitAsync();
                    try
                    {
                        // The server returns the new voucher id as a JSON string, so the surrounding
                        // quotes are trimmed. Every detail, product code, expiry row and cash receipt
                        // is then given the new id so that local rows stay linked.
                        saleVoucher.voucherid = response.Trim('"');
                        saleVoucher.sync = true;

                        foreach (var cash in saleVoucher.cashReceive)
                            cash.voucherid = saleVoucher.voucherid;

                        foreach (var voucherDetail in saleVoucher.voucherDetail)
                        {
                            voucherDetail.voucherid = saleVoucher.voucherid;

                            foreach (var product in voucherDetail.productCodes)
                                product.voucherid = saleVoucher.voucherid;

                            foreach (var exp in voucherDetail.expires)
                                exp.voucherid = saleVoucher.voucherid;
                        }

                        // The old id is passed separately because the voucher object now carries
                        // only the new id, and the stored rows are still filed under the old one.
                        await SaleVoucher.UpdateDataAfterSyncAsync(oldVoucherId, saleVoucher);
                    }
                    finally { Variables.semaphore.Release(); }
                    // Subscribers receive the voucher already carrying the new id and sync set to
                    // true.
                    MessagingCenter.Send("SalePage", "SyncVoucher", new MessageInfo() { MsgType = "UpdateVoucher", Obj = saleVoucher });

                    return saleVoucher.voucherid;
                }
                else
                {
                    // A null response restores the count and lock. The id and sync flag were never
                    // changed, so the voucher is left as it was before the call.
                    saleVoucher.printed_count = oldPrintCount;
                    saleVoucher.svlock = oldSvLock;
                    return null;
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the local update, shows an alert and returns
                // null.
                await DisplayAlert(Logger.GetInnerMessage(e));
            }
            return null;
        }

        #endregion

        // =============================== Check Stock Balance =====================
        public static async Task<decimal?> GetItemBalance(int itemId)
        {
            try
            {
                var stockBalance = await WebAPI.GetStockBalance(itemId);
                // A null balance and an exception both give null. Only the alert shown for an
                // exception tells the two cases apart.
                if (stockBalance == null)
                    return null;

                return stockBalance;
            }
            catch (Exception e)
            {
                await DisplayAlert(Logger.GetInnerMessage(e));
            }
            return null;
        }

        // ==================================== Display Alert =================

        #region
        public static async Task DisplayAlert(string message)
        {
            await Application.Current.MainPage.DisplayAlert("VALNOTEC Mobile", message, AppResources.OK);
        }

        public static async Task<bool> IsInternetAvailableAndShowAlert()
        {
            if (IsInternetAvailable())
                return true;

            await Application.Current.MainPage.DisplayAlert("VALNOTEC Mobile", AppResources.RequireInternet + "\n" + AppResources.CheckConnection, AppResources.OK);
            return false;
        }

        public static bool IsInternetAvailable()
        {
            // Only full internet access counts. Unknown, None, Local and ConstrainedInternet all
            // give false.
            if (NetworkAccess.Internet == Connectivity.NetworkAccess)
                return true;
            return false;
        }
        #endregion

        // ================================ Send SMS =======================

        public static void SendSms(string recipient, string messageText)
        {
            try
            {
                // Start Function 

                var smsMessenger = CrossMessaging.Current.SmsMessenger;
                // On Android the message is sent in the background when possible, and only that
                // path shows the sent toast. Otherwise the phone's SMS app opens for the user to
                // send. On other platforms nothing happens and no message is shown.
                if (smsMessenger.CanSendSms)
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        //Send in backgournd without composing message
                        if (smsMessenger.CanSendSmsInBackground)
                        {
                            smsMessenger.SendSmsInBackground(recipient, messageText);
                            DependencyService.Get<IToast>().LongAlert(AppResources.SmsSendToCustomer);
                        }
                        else
                        {
                            //Launch Phone sms app with prepopulated numbers
                            //and message for user to send manually
                            smsMessenger.SendSms(recipient, messageText);
                        }
                    }
                    else if (Device.RuntimePlatform == Device.iOS)
                    {
                        //Launch Phone sms app with prepopulated numbers
                        //and message for user to send manually
                        smsMessenger.SendSms(recipient, messageText);
                    }
                }
                else
                {
                    DependencyService.Get<IToast>().LongAlert(AppResources.NotSendSms);
                }

                // End Function
            }
            catch
            {
                // Any exception from the messaging plugin shows one generic failure toast.
                DependencyService.Get<IToast>().LongAlert(AppResources.SmsFailed);
            }
        }

        // ================================== C# Enum (To used in xaml)=====================

        public static List<string> GetEnumString<T>()
            where T : Enum
        {
            List<string> c = new List<string>();
            // Descriptions come in the order Enum.GetValues returns them, which is sorted by
            // underlying value rather than by declaration order.
            foreach (Enum z in Enum.GetValues(typeof(T)))
                c.Add(z.GetDescription());

            return c;
        }

        public static T GetEnumValueFromDescription<T>(string description)
            where T : Enum
        {
            var type = typeof(T);
            if (!type.IsEnum) return default(T);
            // A member with a DescriptionAttribute matches only its description; a member without
            // one matches its name. Comparison is case-sensitive, and no match gives default(T),
            // the value whose underlying number is 0.
            foreach (var field in type.GetFields())
                if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    if (attribute.Description == description)
                        return (T)field.GetValue(null);
                }
                else
                {
                    if (field.Name == description)
                        return (T)field.GetValue(null);
                }
            return default(T);
        }
    }
}
