/*
 * A license screen with two modes switched by tabs: activation with a key split across four
 * entries, or transfer from another device with a code split across two. Every entry's TextChanged
 * handler keeps only letters or digits, uppercased, and then recomputes both button states. It
 * moves focus on when a group reaches four characters and hides the keyboard once the visible
 * mode's button is enabled. Each click handler blocks repeat taps with a flag, checks
 * connectivity, and sends the request through Licensing. A valid result is saved, and the app root
 * is replaced with the login or main page.
 */
using IxsaZa.Globals;
using IxsaZa.Helpers;
using IxsaZa.Models;
using IxsaZa.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensePage : ContentPage
    {
        /// <summary>
        /// Guards Activate_Clicked against a second run: set once the internet check passes,
        /// cleared after the outcome alert.
        /// </summary>
        private bool IsTappedActivate = false;
        private bool IsTappedTransfer = false;
        
        /// <summary>
        /// Public so bindings against this page can read them, because the constructor makes the
        /// page its own BindingContext.
        /// </summary>
        public string BusinessName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }

        public LicensePage()
        {
            InitializeComponent();

            Title = IxsaZa.Resources.AppResources.LicenseInfo;

            // Each key and transfer entry gets focus handlers that shift the layout on iOS.
            SetEntryFocusUnfocu(entryFirst);
            SetEntryFocusUnfocu(entrySec);            
            SetEntryFocusUnfocu(entryThird);
            SetEntryFocusUnfocu(entryFourth);

            SetEntryFocusUnfocu(enTransFirst);
            SetEntryFocusUnfocu(enTransSec);

            BindingContext = this;
            // The version label is filled from the platform's IAppVersion service, shown as "v"
            // plus that string.
            lblVersion.Text = $"v{DependencyService.Get<IAppVersion>().GetAppVersion()}";
        }

        protected override void OnAppearing()
        {
            slLicense.IsVisible = true;

            // Re-evaluates the activate button against the current entry text each time the page
            // shows. The transfer button is refreshed when its tab is opened.
            SetBtnActivate_Enabled();
            
            base.OnAppearing();
        }

        #region ================================================= SetEntryFocusUnfocu, SetLayoutPosition =================================================
        
        /// <summary>
        /// Subscribes new lambdas on each call, so it is called once per entry, from the
        /// constructor only.
        /// </summary>
        private void SetEntryFocusUnfocu(Entry entry)
        {
            entry.Focused += (s, e) =>
            {
                SetLayoutPosition(onFocus: true);
            };
            entry.Unfocused += (s, e) =>
            {
                SetLayoutPosition(onFocus: false);
            };
        }
              
        /// <summary>
        /// On iOS, focusing moves slLicense up 100 units over 50 ms and unfocusing moves it back to
        /// 0. Other platforms do nothing. Moving between entries fires unfocus then focus, so both
        /// animations run.
        /// </summary>
        private void SetLayoutPosition(bool onFocus)
        {
            if (onFocus)
            {
                if (Device.RuntimePlatform == "iOS")
                    slLicense.TranslateTo(0, -100, 50, null);
            }
            else
            {
                if (Device.RuntimePlatform == "iOS")
                    slLicense.TranslateTo(0, 0, 50, null);
            }
        }                

        #endregion

        #region =================================================== SetFocus, IsConpletedEntry ===================================================

        /// <summary>
        /// Example: current "AB12" with an empty next entry moves focus on. If the next entry
        /// already holds four characters, focus stays. nextEntry is null for the last entry of each
        /// group.
        /// </summary>
        private void SetFocus(Entry currentEntry, Entry nextEntry)
        {
            if (currentEntry != null && !string.IsNullOrWhiteSpace(currentEntry.Text))
            {
                if (currentEntry.Text.Length == 4 && nextEntry != null && nextEntry?.Text?.Length != 4)
                    nextEntry?.Focus();
            }
            // When the visible mode is complete, the page drops focus and the keyboard is hidden
            // through IKeyboardService, if one is registered.
            if (IsCompletedEntry())
            {
                Unfocus();
                DependencyService.Get<IKeyboardService>()?.HideKeyboard();
            }
        }
                
        /// <summary>
        /// Completeness is read from the button state, so the buttons must be recomputed (in
        /// SetEntryText) before SetFocus runs. Every handler keeps that order.
        /// </summary>
        private bool IsCompletedEntry()
        {
            if (slLicActivate.IsVisible)
                return btnAct.IsEnabled;
            else
                return btnLicTransfer.IsEnabled;
        }

        #endregion

        #region ===================================================== SetEntryText ======================================================
        /// <summary>
        /// Example: new "ab1" becomes "AB1". New "AB-" fails the filter, so the old value "AB" is
        /// restored. An empty string passes All and is kept. Assigning Text can re-enter this
        /// handler, but the uppercased value then passes the filter unchanged.
        /// </summary>
        private void SetEntryText(string newValue, string oldValue, Entry currentEntry)
        {
            if (newValue != null)
            {
                if (newValue.All(t => char.IsLetterOrDigit(t)))
                    currentEntry.Text = (newValue)?.ToUpper();
                else
                    currentEntry.Text = (oldValue)?.ToUpper();
            }

            // Both buttons are recomputed whichever entry changed, so the hidden mode's button
            // also stays current.
            SetBtnActivate_Enabled();
            SetBtnTransfer_Enabled();
        }
        #endregion

        #region ========================================================= Activate =========================================================      
        /// <summary>
        /// Enabled only when all four groups hold exactly four characters. The filter in
        /// SetEntryText already limits them to letters and digits.
        /// </summary>
        private void SetBtnActivate_Enabled()
        {
            btnAct.IsEnabled = !string.IsNullOrWhiteSpace(entryFirst.Text) 
                && entryFirst.Text.Length == 4 
                && !string.IsNullOrWhiteSpace(entrySec.Text) 
                && entrySec.Text.Length == 4
                && !string.IsNullOrWhiteSpace(entryThird.Text)
                && entryThird.Text.Length == 4
                && !string.IsNullOrWhiteSpace(entryFourth.Text)
                && entryFourth.Text.Length == 4;
        }

        private async void Activate_Clicked(object sender, EventArgs e)
        {
            // Returns without changes if a request is already running or the internet check fails;
            // that check shows its own alert.
            if (IsTappedActivate || !await Functions.IsInternetAvailableAndShowAlert())
                return;

            IsTappedActivate = true;

            // Disabled while the request is pending, as a second guard beside the flag.
            btnAct.IsEnabled = false;

            // The four groups are joined with hyphens, e.g. "AB12-CD34-EF56-GH78".
            AddLicense add = new AddLicense
            {
                deviceId = Variables.DeviceId,
                deviceType = Variables.DeviceType,
                licenseKey = entryFirst.Text + "-" + entrySec.Text + "-" + entryThird.Text + "-" + entryFourth.Text
            };
            // A null license in the returned pair means failure, and errorMessage is shown
            // instead.
            var (licenseValue, errorMessage) = await Licensing.AddLicenseDataAsync(add);          

            if (licenseValue != null)
            {
                // A non-null license that fails validation is not saved and only shows the
                // invalid-key alert.
                if (Licensing.IsLicenseValid(licenseValue))
                {
                    Licensing.SaveLicenseInfo(licenseValue);
                    await DisplayAlert("VALNOTEC Mobile", "Activation is successful.", "OK");

                    // Replaces the application root, so this page is left. The login page is used
                    // when no server IP is stored or no user is logged in.
                    if (!Functions.IsServerIPExist() || !Functions.IsUserLoggedIn())
                        Application.Current.MainPage = new LoginPage();
                    else                                            
                        Application.Current.MainPage = new MainPage();                    
                }
                else
                    await DisplayAlert("VALNOTEC Mobile", "License Key is invalid.", "OK");
            }
            else
                await DisplayAlert("VALNOTEC Mobile", errorMessage, "OK");

            // Restored after every completed outcome, so a failed attempt can be retried.
            btnAct.IsEnabled = true;
            IsTappedActivate = false;
        }

        #endregion

        #region ==================================================== License Key ========================================================        
        /// <summary>
        /// The key entries chain first to second to third to fourth. Each handler filters its own
        /// entry and then hands focus to the next.
        /// </summary>
        private void EntryFirst_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEntryText(e.NewTextValue, e.OldTextValue, entryFirst);
            SetFocus(entryFirst, entrySec);
        }
        private void EntrySec_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEntryText(e.NewTextValue, e.OldTextValue, entrySec);
            SetFocus(entrySec, entryThird);
        }
        private void EntryThird_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEntryText(e.NewTextValue, e.OldTextValue, entryThird);
            SetFocus(entryThird, entryFourth);
        }
        private void EntryFourth_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEntryText(e.NewTextValue, e.OldTextValue, entryFourth);
            // The last key entry has no successor. SetFocus only checks whether the key is
            // complete.
            SetFocus(entryFourth, null);
        }      

        #endregion

        #region ========================================================= Transfer =========================================================
        /// <summary>
        /// Follows the same guard, request, validate, save and navigate steps as Activate_Clicked,
        /// using the transfer flag and button.
        /// </summary>
        private async void LicTransfer_Clicked(object sender, EventArgs e)
        {
            if (IsTappedTransfer || !await Functions.IsInternetAvailableAndShowAlert())
                return;

            IsTappedTransfer = true;

            btnLicTransfer.IsEnabled = false;

            // The two groups of the old device's code are joined with one hyphen, e.g.
            // "AB12-CD34".
            LicenseTransfer transfer = new LicenseTransfer()
            {
                newDeviceId = Variables.DeviceId,
                newDeviceType = Variables.DeviceType,
                oldDeviceUninstalledCode = enTransFirst.Text + "-" + enTransSec.Text
            };
            var (licenseData, errorMessage) = await Licensing.LicenseTransferAsync(transfer);

            if (licenseData != null)
            {
                if (Licensing.IsLicenseValid(licenseData))
                {
                    Licensing.SaveLicenseInfo(licenseData);
                    await DisplayAlert("VALNOTEC Mobile", "Activation is successful.", "OK");                   

                    if (!Functions.IsServerIPExist() || !Functions.IsUserLoggedIn())
                        Application.Current.MainPage = new LoginPage();
                    else                        
                        Application.Current.MainPage = new MainPage();                    
                }
                else
                    await DisplayAlert("VALNOTEC Mobile", "License Key is invalid.", "OK");
            }
            else
                await DisplayAlert("VALNOTEC Mobile", errorMessage, "OK");

            // Cleared after the alert, in the reverse order from activation; both happen only once
            // the outcome has been shown.
            IsTappedTransfer = false;

            btnLicTransfer.IsEnabled = true;
        }
        #endregion

        #region ======================================================= LeftRightTab =======================================================
        /// <summary>
        /// Shows the activation panel and styles the left tab as selected. The activate button is
        /// not recomputed here because every text change already keeps it current.
        /// </summary>
        private void TabFrameLeft_Tapped(object sender, EventArgs e)
        {
            lblLeft.TextColor = Color.White;
            lblRight.TextColor = Color.Black;

            fLeft.BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"];
            fRight.BackgroundColor = Color.White;

            slLicActivate.IsVisible = true;
            slLicTransfer.IsVisible = false;
        }
        private void TabFrameRight_Tapped(object sender, EventArgs e)
        {
            lblLeft.TextColor = Color.Black;
            lblRight.TextColor = Color.White;

            fLeft.BackgroundColor = Color.White;
            fRight.BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"];

            slLicActivate.IsVisible = false;
            slLicTransfer.IsVisible = true;

            // Refreshes the transfer button when its panel appears. IsCompletedEntry reads this
            // button while the panel is visible.
            SetBtnTransfer_Enabled();
        }
        #endregion

        #region ======================================================= LicenseTransfer ====================================================        
        private void SetBtnTransfer_Enabled()
        {
            // Enabled only when both transfer groups hold exactly four characters.
            btnLicTransfer.IsEnabled = !string.IsNullOrWhiteSpace(enTransFirst.Text) && enTransFirst.Text.Length == 4 
                && !string.IsNullOrWhiteSpace(enTransSec.Text) && enTransSec.Text.Length == 4;
        }
        
        private void EntryTransFirst_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEntryText(e.NewTextValue, e.OldTextValue, enTransFirst);
            SetFocus(enTransFirst, enTransSec);
        }
        private void EntryTransSec_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEntryText(e.NewTextValue, e.OldTextValue, enTransSec);
            // The second transfer entry is last, so no focus moves; only the completion check
            // runs.
            SetFocus(enTransSec, null);
        }        
        #endregion

        protected override void OnDisappearing()
        {
            // Resets the shared Variables.IsTappedLicensePage flag whenever this page leaves view,
            // including after navigation away on success.
            Variables.IsTappedLicensePage = false;

            base.OnDisappearing();
        }
    }
}
