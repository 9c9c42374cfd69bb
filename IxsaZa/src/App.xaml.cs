/*
 * Sets up shared app state when the App is constructed and, on start, chooses the first page from
 * the device identity and the license state. The constructor creates the global semaphore, opens
 * SQLite and creates tables, loads the language and font settings, and builds font-based styles.
 * It also creates the HTTP clients used by the web API and licensing helpers. OnStart checks the
 * phone permission, then reads or fetches license data and routes to the business-info, license,
 * main or login page. Construction order matters because the styles depend on the font setting
 * loaded just before them.
 */
using IxsaZa.DataAccess;
using IxsaZa.Globals;
using IxsaZa.Helpers;
using IxsaZa.Services;
using IxsaZa.Views;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static IxsaZa.Globals.Functions;
using static IxsaZa.Resources.AppResources;

namespace IxsaZa
{
    public partial class App : Application
    {
        public App()
        {
            // A count of one with a maximum of one lets only a single caller hold the semaphore at
            // a time.
            Variables.semaphore = new SemaphoreSlim(1, 1);           

            InitializeSQLite();

            // InitializeControls looks up font entries in the application's resource dictionary,
            // so the XAML resources are loaded first.
            InitializeComponent();

            InitializeLanguageCulture();

            // Runs after InitializeLanguageCulture because it reads Variables.SystemFont to pick
            // the font family.
            InitializeControls();

            // The callback accepts a certificate only when the platform reports no policy errors,
            // so a name mismatch or chain error rejects the connection; both clients below share
            // this one handler.
            var sslValidation = new HttpClientHandler { ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; } };

            // A 30-minute timeout lets long requests finish instead of failing at the default
            // limit.
            DataAccess.WebAPI.client = new HttpClient(sslValidation) { Timeout = TimeSpan.FromMinutes(30)};
            Helpers.Licensing.LicenseClient = new HttpClient(sslValidation) { Timeout = TimeSpan.FromMinutes(30) };         
            DLToolkit.Forms.Controls.FlowListView.Init();         
        }

        protected async override void OnStart()
        {
            // A blank placeholder page gives the DisplayAlert calls below a page to show on before
            // real navigation happens.
            MainPage = new ContentPage();

            // The phone permission is required only on Android with a major version below 10; if
            // it is denied, the app closes.
            if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major < 10)
            {
                if (!await Functions.CheckPermissionStatus<Permissions.Phone>())
                {
                    if (!await Functions.RequestPermission<Permissions.Phone>())
                    {
                        DependencyService.Get<ICloseApplicationService>().CloseApplication();
                        return;
                    }
                }
            }

            Variables.LicFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "License.dat");
            Variables.DeviceId = DependencyService.Get<IDeviceService>().GetDeviceId();

            // Licensing is keyed by the device ID, so a null, empty or whitespace ID stops the
            // app.
            if (string.IsNullOrWhiteSpace(Variables.DeviceId))
            {
                await Application.Current.MainPage.DisplayAlert("VALNOTEC Mobile", "Could not find device identifier.", OK);
                DependencyService.Get<ICloseApplicationService>().CloseApplication();
                return;
            }

            bool unreachableLicenseServer = false;

            // The local license file is tried first, and the server is queried only when it yields
            // null; if the file read succeeds, unreachableLicenseServer stays false.
            var deviceInfo = Licensing.ReadLicenseFile();

            if(deviceInfo == null)
            {
                (deviceInfo, unreachableLicenseServer) = await Licensing.GetLicenseDataAsync(Variables.DeviceId, Variables.DeviceType);
            }

            // The OS and app versions are shown in the alert before the app closes.
            if(unreachableLicenseServer)
            {
                var osVersion = DependencyService.Get<IDeviceService>().GetOsVersion();
                var appVersion = DependencyService.Get<IAppVersion>().GetAppVersion();
                await Application.Current.MainPage.DisplayAlert("VALNOTEC Mobile v" + appVersion, NotConnectServer + "\nOS Version: " + osVersion, OK);
                DependencyService.Get<ICloseApplicationService>().CloseApplication();
                return;
            }

            // The server was reachable but returned no record for this device, so business details
            // are collected instead.
            if (deviceInfo == null)
            {
                Device.BeginInvokeOnMainThread(() => MainPage = new ContentPage { Content = new BusinessInfo() });
                return;
            }

            // For an invalid license, a trial is requested; a null result sends the user to
            // LicensePage, otherwise the trial data replaces deviceInfo.
            if (!Licensing.IsLicenseValid(deviceInfo))
            {
                var device = await Functions.RequestTrialLicenseAndShowErrMsg(deviceInfo);
                if (device == null)
                {
                    Device.BeginInvokeOnMainThread(() => MainPage = new LicensePage());
                    return;
                }
                deviceInfo = device;
            }

            // Saves whatever data survived the checks above, whether it came from the file, the
            // server or a trial request.
            Licensing.SaveLicenseInfo(deviceInfo);
            
            // MainPage opens only when both a server IP and a logged-in user exist; otherwise the
            // user goes to the login page.
            if (IsServerIPExist() && IsUserLoggedIn())
            {
                Device.BeginInvokeOnMainThread(() => MainPage = new MainPage());
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => MainPage = new LoginPage());
            }
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        void InitializeLanguageCulture()
        {
            // The async reads run on the thread pool and are waited on, so their continuations do
            // not need the UI thread that this call blocks.
            Task.Run(async () =>
            {
                // If the stored text is missing or matches no member, TryParse leaves lang at the
                // enum's zero value.
                Enum.TryParse<Variables.Lang>(await DataStore.GetDataAsync("SystemLanguage"), out var lang);
                Variables.Language = lang;
                Enum.TryParse<Variables.Font>(await DataStore.GetDataAsync("SystemFont"), out var font);
                Variables.SystemFont = font;                
            }).Wait();

            // The resource culture is replaced only on iOS and Android; other platforms keep the
            // current one.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                IxsaZa.Resources.AppResources.Culture = TranslateExtension.GetCurrentCultureInfo();
        }

        void InitializeSQLite()
        {
            // The true argument tells sqlite-net to store DateTime values as ticks.
            Variables.SQLiteConn = new SQLite.SQLiteAsyncConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IxsaZa.db3"), true);

            // Blocks until the tables exist, so later startup code can query them.
            Task.Run(async () => await DbAccess.CreateRequiredTablesAsync()).Wait();
        }

        public void InitializeControls()
        {
            object fontFamily = null;
            // Only Pyidaungsu selects UniCodeFont; any other value, including the default, selects
            // ZawGyiFont.
            if (Variables.SystemFont == Variables.Font.Pyidaungsu)
            {
                fontFamily = App.Current.Resources["UniCodeFont"];
            }
            else
            {
                fontFamily = App.Current.Resources["ZawGyiFont"];
            }

            if (fontFamily != null)
            {
                var label_Style = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontFamilyProperty, Value = fontFamily } } };
                var button_Style = new Style(typeof(Button)) { Setters = { new Setter { Property = Button.FontFamilyProperty, Value = fontFamily } } };
                var myButton_Style = new Style(typeof(Controls.MyButton)) { Setters = { new Setter { Property = Button.FontFamilyProperty, Value = fontFamily } } };
                // Entries get a white background on iOS and the platform default elsewhere, with
                // black text and light-gray placeholders.
                var entry_Style = new Style(typeof(Entry)) { Setters = { new Setter { Property = Entry.FontFamilyProperty, Value = fontFamily }, new Setter { Property = Entry.FontSizeProperty, Value = 15 },
                    new Setter { Property = Entry.BackgroundColorProperty, Value = Device.RuntimePlatform == Device.iOS ? Color.White:Color.Default },
                    new Setter { Property = Entry.TextColorProperty, Value = Color.Black }, new Setter { Property = Entry.PlaceholderColorProperty, Value = Color.LightGray }} };

                var picker_Style = new Style(typeof(Picker)) { Setters = { new Setter { Property = Picker.FontFamilyProperty, Value = fontFamily } } };

                var serachBar_Style = new Style(typeof(SearchBar))
                {
                    Setters = { new Setter { Property = SearchBar.FontFamilyProperty, Value = fontFamily },
                    new Setter { Property = SearchBar.BackgroundColorProperty, Value = Device.RuntimePlatform == Device.iOS ? Color.White : Color.Default },
                    new Setter { Property = SearchBar.TextColorProperty, Value = Color.Black } }
                };

                var editor_Style = new Style(typeof(Editor))
                {
                    Setters = { new Setter { Property = Editor.FontFamilyProperty, Value = fontFamily },
                    new Setter { Property = Editor.BackgroundColorProperty, Value = Device.RuntimePlatform == Device.iOS ? Color.White : Color.Default },
                    new Setter { Property = Editor.TextColorProperty, Value = Color.Black } }
                };

                var customEntry_Style = new Style(typeof(Entry)) { Setters = { new Setter { Property = Entry.FontFamilyProperty, Value = fontFamily }, new Setter { Property = Entry.FontSizeProperty, Value = 15 },
                    new Setter { Property = Entry.BackgroundColorProperty, Value = Device.RuntimePlatform == Device.iOS ? Color.White:Color.Default },
                    new Setter { Property = Entry.TextColorProperty, Value = Color.Black }, new Setter { Property = Entry.PlaceholderColorProperty, Value = Color.LightGray } } };

                var customLabel_Style = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontFamilyProperty, Value = fontFamily } } };


                // Styles added without a key are implicit and apply to every control of their
                // target type; Add requires each key to be new, so this block can run only once
                // per App.
                Resources.Add(label_Style);
                Resources.Add(button_Style);
                Resources.Add(myButton_Style);
                Resources.Add(entry_Style);
                Resources.Add(picker_Style);
                Resources.Add(serachBar_Style);
                Resources.Add(editor_Style);
                // The keyed styles apply only where a view references CustomEntryFont or
                // CustomLabelFont explicitly.
                Resources.Add("CustomEntryFont", customEntry_Style);
                Resources.Add("CustomLabelFont", customLabel_Style);

                // These captions come from AppResources after the culture was set, so they are
                // localized; they are set only when a font family was found.
                Resources["Close"] = Close;
                Resources["Cancel"] = Cancel;
                Resources["Ok"] = OK;
                Resources["Save"] = Save;
            }
        }
    }
}
