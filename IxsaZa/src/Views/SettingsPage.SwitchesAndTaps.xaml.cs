/*
 * Handles the settings page's two toggle switches and three tappable rows. Each toggle copies its
 * new value into a global flag and saves it as a string record keyed by the flag's name. The tap
 * handlers share the global IsTappedPage flag, so only the first tap acts while it is set. That
 * tap briefly flashes its row gray, then opens a view or pushes a page.
 */
using System;
using IxsaZa.Globals;
using IxsaZa.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxsaZa.DataAccess;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace IxsaZa.Views
{
    public partial class SettingsPage : ContentPage
    {

        private async void SwScannerMode_Toggled(object sender, ToggledEventArgs e)
        {
            Variables.IsScannerModeOn = e.Value;
            // The value is saved as the text of a bool, such as "True" or "False".
            await DataAccess.DataStore.SaveAsync(new Models.DataStore() { dataId = "IsScannerModeOn", data = Variables.IsScannerModeOn.ToString() });
        }

        private async void swStockBalance_Toggled(object sender, ToggledEventArgs e)
        {
            Variables.IsStockBalanceOn = e.Value;
            await DataAccess.DataStore.SaveAsync(new Models.DataStore() { dataId = "IsStockBalanceOn", data = Variables.IsStockBalanceOn.ToString() });
        }

        private async void Tapped_Option(object sender, EventArgs e)
        {
            // None of these handlers clears the flag, so later taps stay ignored until other code
            // resets it.
            if (Variables.IsTappedPage) { return; }
            Variables.IsTappedPage = true;

            slSysOption.BackgroundColor = Color.FromHex("#dbdbdb");
            // This 80 ms pause keeps the gray highlight visible before the row turns white again.
            await Task.Delay(80);
            slSysOption.BackgroundColor = Color.White;
            InitializeSystemOptionView();
        }


        private async void Tapped_License(object sender, EventArgs e)
        {
            if (Variables.IsTappedPage) { return; }
            Variables.IsTappedPage = true;

            slLicense.BackgroundColor = Color.FromHex("#dbdbdb");
            await Task.Delay(80);
            slLicense.BackgroundColor = Color.White;

            // The flag is already set before this await, so taps made during navigation cannot
            // push a second page.
            await Navigation.PushAsync(new LicenseInfoPage());
        }

        private async void Tapped_SysLanguage(object sender, EventArgs e)
        {
            if (Variables.IsTappedPage) { return; }
            Variables.IsTappedPage = true;

            slSysLanguage.BackgroundColor = Color.FromHex("#dbdbdb");
            await Task.Delay(80);
            slSysLanguage.BackgroundColor = Color.White;
            InitializeSystemLanguageView();
        }
    }
}
