/*
 * Builds a license-information screen entirely in code. It shows a two-column grid of captions and
 * business details taken from a shared DeviceInfo, plus Activate, Edit and Uninstall buttons whose
 * visibility depends on Variables.LicenseType. Edit opens a popup hosting a BusinessInfo view, and
 * its ChangedDeviceInfo event replaces the page's DeviceInfo, which refreshes the bound labels.
 * Uninstall runs through an internet check, a confirmation, a password prompt and
 * Licensing.UninstallLicenseAsync. On success it deletes the local license file and shows a popup
 * with the returned code, whose close button shuts the application.
 */
using IxsaZa.Resources;
using DLToolkit.Forms;
using IxsaZa.Globals;
using IxsaZa.Helpers;
using IxsaZa.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxsaZa.Services;
using Rg.Plugins.Popup.Services;
using IxsaZa.Controls;
using Rg.Plugins.Popup.Pages;
using System.IO;
using System.Threading.Tasks;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicenseInfoPage : ContentPage
    {
        /// <summary>
        /// Guard against opening the edit popup twice: ShowBusinessInfoPage sets it, and the
        /// popup's Disappearing handler clears it, so repeated taps while the popup is showing
        /// return early.
        /// </summary>
        bool IsTappedEdit = false;

        DeviceInfo deviceInfo;
        /// <summary>
        /// Replacing the whole object raises PropertyChanged for "DeviceInfo", which makes every
        /// binding path starting with "DeviceInfo." re-read its value; changing fields inside the
        /// existing object does not notify through this setter.
        /// </summary>
        public DeviceInfo DeviceInfo
        {
            get => deviceInfo;
            set
            {
                deviceInfo = value;
                OnPropertyChanged("DeviceInfo");
            }
        }
        /// <summary>
        /// DeviceInfo is assigned before InitializeLicenseView because the date labels read it
        /// directly while being built. InitializeComponent runs first so the page's Resources
        /// dictionary is populated before the keyed style lookups; a missing key would throw.
        /// BindingContext is set last, after all bindings have been declared.
        /// </summary>
        public LicenseInfoPage()
        {
            DeviceInfo = Variables.DeviceInfo;
            InitializeComponent();
            InitializeLicenseView();
            BindingContext = this;
        }
        /// <summary>
        /// Creates seven caption/value rows, the button footer and the page layout, then assigns
        /// Title and Content, replacing any content set by XAML.
        /// </summary>
        void InitializeLicenseView()
        {
            #region Labels 
            Label lblBusinessName = new Label {
                Style = (Style)Resources["lblTextStyle"],
                Text = AppResources.BusinessName + " : "
            };
            Label lblAddress = new Label {
                Style = (Style)Resources["lblTextStyle"],
                Text =  AppResources.Address + " : "
            };
            Label lblCity = new Label {
                Style = (Style)Resources["lblTextStyle"],
                Text =  AppResources.City + " : "
            };
            Label lblPhone = new Label {
                Style = (Style)Resources["lblTextStyle"],
                Text =  AppResources.Phone + " : "
            };
            Label lblEmail = new Label {
                Style = (Style)Resources["lblTextStyle"],
                Text =  AppResources.EmailAddress + " : "
            };
            Label lblInstallDate = new Label {
                Style = (Style)Resources["lblTextStyle"],
                Text =  AppResources.InstallationDate + " : "
            };
            // The expire-date caption, its value and its grid row are all shown only for a Trial
            // license.
            Label lblExpireDate = new Label
            {
                Style = (Style)Resources["lblTextStyle"],
                Text =  AppResources.ExpireDate + " : ",
                IsVisible = Variables.LicenseType == Variables.LicType.Trial
            };

            Label txtBusinessName = new Label
            {
                Style = (Style)Resources["lblTextInfo"],
            };
            // Binding paths resolve against the page itself, since BindingContext is this; the
            // value labels follow later DeviceInfo replacements.
            txtBusinessName.SetBinding(Label.TextProperty,"DeviceInfo.businessName");
            Label txtAddress = new Label
            {
                Style = (Style)Resources["lblTextInfo"],
            };
            txtAddress.SetBinding(Label.TextProperty,"DeviceInfo.address");
            Label txtCity = new Label
            {
                Style = (Style)Resources["lblTextInfo"],
            };
            txtCity.SetBinding(Label.TextProperty,"DeviceInfo.city");
            Label txtPhone = new Label
            {
                Style = (Style)Resources["lblTextInfo"],
            };
            txtPhone.SetBinding(Label.TextProperty,"DeviceInfo.phone");
            Label txtEmail = new Label
            {
                Style = (Style)Resources["lblTextInfo"],
            };
            txtEmail.SetBinding(Label.TextProperty,"DeviceInfo.email");
            // Unlike the bound labels, the date text is computed once here. If DeviceInfo is null,
            // the null-conditional yields null and the label falls back to "-".
            Label txtInstallDate = new Label
            {
                Style = (Style)Resources["lblTextInfo"],
                Text = DeviceInfo?.installedDate.ToShortDateString() ?? "-"
            };
            // The expiry shown is today plus the day count from Licensing.CalcRemainDays. For
            // example, a result of 5 shows the date five days from now, and a negative result
            // yields a date in the past. It is also fixed at build time and shows "-" when
            // DeviceInfo is null.
            Label txtExpireDate = new Label
            {
                Style = (Style)Resources["lblTextInfo"],
                Text = DeviceInfo != null ? DateTime.Now.AddDays(Licensing.CalcRemainDays(DeviceInfo.installedDate, DeviceInfo.licenseDays)).ToShortDateString() : "-",
                IsVisible = Variables.LicenseType == Variables.LicType.Trial
            };
            #endregion

            Grid infoBox = new Grid()
            {
                Padding = 0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // Six auto-height rows hold the always-visible fields; the seventh row belongs to the
            // expire date.
            infoBox.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1,GridUnitType.Auto) });
            infoBox.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1,GridUnitType.Auto) });
            infoBox.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1,GridUnitType.Auto) });
            infoBox.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1,GridUnitType.Auto) });
            infoBox.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1,GridUnitType.Auto) });
            infoBox.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1,GridUnitType.Auto) });
            // For non-trial licenses the seventh row gets zero height, so the hidden expire-date
            // labels leave no empty gap.
            infoBox.RowDefinitions.Add(new RowDefinition() { Height = Variables.LicenseType == Variables.LicType.Trial ?  new GridLength(1,GridUnitType.Auto) : new GridLength(0) });
            // Two equal star columns: captions go in column 0 and values in column 1.
            infoBox.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            infoBox.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Children.Add takes (view, column, row), so each field pairs column 0 and column 1 on
            // the same row index.
            infoBox.Children.Add(lblBusinessName,0,0);
            infoBox.Children.Add(txtBusinessName, 1, 0);
            infoBox.Children.Add(lblAddress,0,1);
            infoBox.Children.Add(txtAddress, 1, 1);
            infoBox.Children.Add(lblCity,0,2);
            infoBox.Children.Add(txtCity, 1, 2);
            infoBox.Children.Add(lblPhone,0,3);
            infoBox.Children.Add(txtPhone, 1, 3);
            infoBox.Children.Add(lblEmail,0,4);
            infoBox.Children.Add(txtEmail, 1, 4);
            infoBox.Children.Add(lblInstallDate,0,5);
            infoBox.Children.Add(txtInstallDate, 1, 5);
            infoBox.Children.Add(lblExpireDate,0,6);
            infoBox.Children.Add(txtExpireDate, 1, 6);

            // Only shown for a full License; Activate is only shown for Trial, and Edit is always
            // visible.
            MyButton btnUninstall = new MyButton
            {
                Text =  AppResources.Uninstall,
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                Padding = 0,
                WidthRequest = 110,
                BackgroundColor = Color.IndianRed,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = Variables.LicenseType == Variables.LicType.License
            };
            // Each step can end the flow early. It stops if there is no connection, if the
            // confirmation is declined, or if the password dialog returns null.
            // CheckUninstallPassword is passed to the dialog as its validator.
            btnUninstall.Clicked += async (sd, er) =>
            {
                if (await Functions.IsInternetAvailableAndShowAlert() == false)
                    return;
                if (await DisplayAlert("VALNOTEC Mobile",  AppResources.UninstallLicense, AppResources.OK,  AppResources.Cancel) == false)
                    return;

                var curPassword = await AlertDialog.ShowInput(AppResources.Password, null, true, CheckUninstallPassword, AppResources.Checking + "...");
                if (curPassword == null)
                    return;
                // Disabled during the network call so the uninstall cannot be started twice; it is
                // re-enabled after either outcome.
                btnUninstall.IsEnabled = false;
                (DeviceInfo licInfo, string err) = await Licensing.UninstallLicenseAsync(Licensing.ReadLicenseFile());
                if (licInfo != null)
                {
                    // The local license file is removed after a successful uninstall. Delete
                    // failures are swallowed so the uninstall code is still displayed.
                    if (File.Exists(Variables.LicFilePath))
                    {
                        try
                        {
                            File.Delete(Variables.LicFilePath);
                        }
                        catch { }
                    }
                    // The returned uninstalledCode is shown in a popup that can only be left by
                    // closing the app.
                    ShowUninstallLicCode(licInfo.uninstalledCode);
                }
                else
                    await DisplayAlert("VALNOTEC Mobile", err, "OK");

                btnUninstall.IsEnabled = true;
            };

            MyButton btnEdit = new MyButton
            {
                Text =  AppResources.Edit,
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"],
                Padding = 0,
                WidthRequest = 110,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            btnEdit.Clicked += (sd, er) =>
            {
                ShowBusinessInfoPage();
            };

            MyButton btnActivate = new MyButton
            {
                Text = "Activate",
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                BackgroundColor = (Color)Application.Current.Resources["ActiveColor"],
                Padding = 0,
                WidthRequest = 110,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = Variables.LicenseType == Variables.LicType.Trial
            };
            // Variables.IsTappedLicensePage is a shared flag checked and set before the push, so a
            // second tap during navigation does not push another LicensePage.
            btnActivate.Clicked += async (sd, er) =>
            {
                if (Variables.IsTappedLicensePage == true)
                    return;
                Variables.IsTappedLicensePage = true;
                await Navigation.PushAsync(new LicensePage());
            };

            // Buttons are laid out side by side; the hidden ones take no space.
            StackLayout footerLayout = new StackLayout
            {
                Children = { btnActivate, btnEdit, btnUninstall },
                Margin = new Thickness(17),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            StackLayout mainLayout = new StackLayout
            {
                Padding = 0,
                Margin = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { infoBox, footerLayout }
            };
            Title =  AppResources.SoftwareLicense;
            Content = mainLayout;
        }
        /// <summary>
        /// async void because it is started from a click handler without awaiting. The popup embeds
        /// a BusinessInfo view seeded with the current DeviceInfo, and its ChangedDeviceInfo
        /// callback writes back through the property setter so the grid's bound labels update.
        /// </summary>
        async void ShowBusinessInfoPage()
        {
            if (IsTappedEdit == true)
                return;
            IsTappedEdit = true;

            var lblTitle = new Label
            {
                Text =  AppResources.BusinessInfo,
                FontSize = 18,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                Margin = 5
            };
            var line = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"]
            };
            var businessInfoPage = new BusinessInfo()
            {
                DeviceInfo = this.DeviceInfo,
                IsPopup = true
            };
            // Assigning through the property, not the field, is what raises the change
            // notification for the bindings.
            businessInfoPage.ChangedDeviceInfo += (deviceinfo) =>
            {
                DeviceInfo = deviceinfo;
            };
            var infoStackLayout = new StackLayout
            {
                Children = { businessInfoPage }
            };
            var popuFrame = new Frame
            {
                Content = new StackLayout
                {
                     Children = { lblTitle, line, infoStackLayout}
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // CloseWhenBackgroundIsClicked is false, so tapping outside the frame does not dismiss
            // the popup.
            PopupPage PopupPage = new PopupPage
            {
                Content = popuFrame,
                WidthRequest = 300,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            PopupPage.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };
            // Clearing the guard here lets Edit open the popup again once it has been dismissed.
            PopupPage.Disappearing += (sd, er) =>
            {
                IsTappedEdit = false;
            };

            await PopupNavigation.Instance.PushAsync(PopupPage, true);
        }
        /// <summary>
        /// Builds a popup that shows the uninstall code with a note to keep it. Its only action is
        /// the close button, which exits the application; background taps do not dismiss it.
        /// </summary>
        async void ShowUninstallLicCode(string uninstalledCode)
        {
            var lblTitle = new Label
            {
                Text = "Uninstalled Code",
                FontSize = 18,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                Margin = 5
            };
            var line = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"]
            };
            var line2 = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"]
            };
            var lblUninstalledCode = new Label
            {
                Text = uninstalledCode,
                FontSize = 35,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Black
            };
            var lblNote = new Label
            {
                Text = "Note: Keep this code for device activation.",
                FontSize = 18,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Black,
                Margin = new Thickness(0,0,0,10)
            };
            var layoutUninstalledCode = new StackLayout
            {
                Children = {
                    lblNote,
                    lblUninstalledCode
                },
                Padding = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var closeButton = new MyButton
            {
                Style = (Style)Application.Current.Resources["OkButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 5
            };
            closeButton.Clicked += (sd, er) =>
            {
                // Resolves the platform implementation of ICloseApplicationService registered with
                // DependencyService and asks it to close the app.
                DependencyService.Get<ICloseApplicationService>().CloseApplication();
            };
            var layoutFrame = new Frame
            {
                Content = new StackLayout {
                     Children = {
                        lblTitle,
                        line,
                        layoutUninstalledCode,
                        line2,
                        closeButton
                     }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            PopupPage pupupPage = new PopupPage
            {
                Content = layoutFrame,
                WidthRequest = 300,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            pupupPage.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };
            pupupPage.Disappearing += (sd, er) =>
            {

            };

            await PopupNavigation.Instance.PushAsync(pupupPage, true);
        }
        /// <summary>
        /// Validator used by the password dialog, returning a Validity with a flag and a message.
        /// Blank or whitespace input gets the EnterPassword message, and any value other than the
        /// fixed literal gets InvalidPassword. A match returns isValid true with an empty message.
        /// </summary>
        Validity CheckUninstallPassword(string password)
        {
            if(string.IsNullOrWhiteSpace(password))
                return new Validity { isValid = false, errMsg =  AppResources.EnterPassword + "!"};
            if (password != "0000")
                return new Validity { isValid = false, errMsg = AppResources.InvalidPassword };
            
            return new Validity { isValid = true, errMsg = "" };
        }
        /// <summary>
        /// Clears the shared Variables.IsTappedPage flag whenever this page leaves the screen,
        /// before running the base implementation.
        /// </summary>
        protected override void OnDisappearing()
        {
            Variables.IsTappedPage = false;
            base.OnDisappearing();
        }
    }
}
