/*
 * A XAML view for entering business details (name, address, city, phone, email) and then either
 * registering a new device or saving edits to the current one. Assigning DeviceInfo copies its
 * fields into the bound properties. Register builds a new DeviceInfo, registers it, requests a
 * trial license and replaces the main page. Save clones Variables.DeviceInfo, posts the edits and,
 * on success, stores them, raises ChangedDeviceInfo and pops any open popup. Both actions first
 * run IsValidData, which checks the three entries set up in SetupValidation.
 */
using System;

using IxsaZa.Controls;
using IxsaZa.Globals;
using IxsaZa.Helpers;
using IxsaZa.Models;
using IxsaZa.Resources;
using IxsaZa.Services;

using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessInfo : ContentView
    {
        private string businessName, address, city, phone, email, phonewarning, emailwarning;
        /// <summary>
        /// Guards against repeated taps while a register or save call is awaiting the server. Each
        /// is set only after validation and the internet check pass.
        /// </summary>
        private bool IsTappedRegister, IsTappedSave;
        
        public string BusinessName { get => businessName; set { businessName = value; OnPropertyChanged("BusinessName"); } }

        public string Address { get => address; set { address = value; OnPropertyChanged("Address"); } }

        public string City { get => city; set { city = value; OnPropertyChanged("City"); } }

        public string Phone { get => phone; set { phone = value; OnPropertyChanged("Phone"); } }

        public string Email { get => email; set { email = value; OnPropertyChanged("Email"); } }

        public string PhoneWarning { get => phonewarning; set { phonewarning = value; OnPropertyChanged("PhoneWarning"); } }

        public string EmailWarning { get => emailwarning; set { emailwarning = value; OnPropertyChanged("EmailWarning"); } }

        private DeviceInfo deviceInfo;
        public DeviceInfo DeviceInfo 
        { 
            get => deviceInfo; 
            // Copies the device's fields into the bound properties so the entries display them. A
            // null value leaves the current entries unchanged but still raises the change
            // notification.
            set 
            { 
                deviceInfo = value; 
                if (DeviceInfo != null)
                {
                    BusinessName = DeviceInfo.businessName;
                    Address = DeviceInfo.address;
                    City = DeviceInfo.city;
                    Phone = DeviceInfo.phone;
                    Email = DeviceInfo.email;
                }
                OnPropertyChanged("DeviceInfo"); 
            } 
        }

        /// <summary>
        /// Invoked by Save with the edited device after the server has accepted it and it has been
        /// stored locally.
        /// </summary>
        public System.Action<DeviceInfo> ChangedDeviceInfo;

        private bool isPopup;
        public bool IsPopup
        {
            get => isPopup;
            set
            {
                isPopup = value;
                
                // Popup mode shows the footer and hides the header and register button; the
                // standalone mode does the opposite. These named elements exist only after
                // InitializeComponent has run.
                slFooter.IsVisible = IsPopup;
                slHeader.IsVisible = btnRegister.IsVisible = !IsPopup;

                OnPropertyChanged("IsPopup");
            }
        }

        public BusinessInfo()
        {
            InitializeComponent();
            SetupValidation();

            // Binds the XAML to this view's own properties, including the warning texts that the
            // validators fill in.
            BindingContext = this;

            lblVersion.Text = "v" + DependencyService.Get<IAppVersion>().GetAppVersion();
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            // IsValidData returns true when any entry fails, so invalid input ends the handler
            // here, as does a repeat tap or a failed internet check.
            if (IsTappedSave || IsValidData() || !await Functions.IsInternetAvailableAndShowAlert())
            {
                return;
            }
            IsTappedSave = true;

            if (Variables.DeviceInfo != null)
            {
                // The form values are written onto the clone from CloneObj, not onto
                // Variables.DeviceInfo itself.
                var newDevice = Functions.CloneObj<DeviceInfo>(Variables.DeviceInfo);
                newDevice.businessName = BusinessName;
                newDevice.address = Address;
                newDevice.city = City;
                newDevice.phone = Phone;
                newDevice.email = Email;

                if (await Licensing.PostEditedDevice(newDevice))
                {
                    // The edits are stored locally and the listener is notified only after
                    // PostEditedDevice reports success.
                    Licensing.SaveLicenseInfo(newDevice);
                    ChangedDeviceInfo.Invoke(newDevice);

                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("VALNOTEC Mobile", AppResources.ErrorSaveBusInfo, AppResources.OK);
                }
                IsTappedSave = false;
            }
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
        }

        private async void Register_Clicked(object sender, EventArgs e)
        {
            if (IsTappedRegister || IsValidData() || !await Functions.IsInternetAvailableAndShowAlert())
            {
                return;
            }
            IsTappedRegister = true;

            // Null form fields are sent as empty strings, and the install date is the current
            // local time.
            var device = new DeviceInfo
            {
                deviceId = Variables.DeviceId,
                deviceType = Variables.DeviceType,
                businessName = BusinessName ?? "",
                address = Address ?? "",
                city = City ?? "",
                phone = Phone ?? "",
                email = Email ?? "",
                installedDate = DateTime.Now
            };
            
            if (await Licensing.RegisterDeviceAsync(device))
            {
                var license = await Functions.RequestTrialLicenseAndShowErrMsg(device);
                // When no trial license comes back, the user goes to LicensePage. Otherwise the
                // license is saved and the app continues to LoginPage.
                if (license == null)
                {
                    Application.Current.MainPage = new LicensePage();
                }
                else
                {
                    Licensing.SaveLicenseInfo(license);
                    Application.Current.MainPage = new LoginPage();
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("VALNOTEC Mobile", AppResources.ErrorRegisterDevice, AppResources.OK);
            }
            IsTappedRegister = false;
        }

        private void SetupValidation()
        {
            myenName.Rules.Add(new ValidationRule
            {
                Rule = t => !string.IsNullOrWhiteSpace(t)
            });

            myenPhone.Rules.Add(new ValidationRule
            {
                Rule = t => IsValidMobileNo(t)
            });

            myenEmail.Rules.Add(new ValidationRule
            {
                Rule = t => IsValidEmail(t)
            });
        }

        public bool IsValidMobileNo(string number)
        {
            // Checks only emptiness and length. For example, "12345" has length 5 and gets
            // WarningMaxPhone, while "1234567" passes, with no check on digits.
            if (string.IsNullOrEmpty(number))
            {
                PhoneWarning = AppResources.WarningPhone;
                return false;
            }
            else if (number.Length < 7)
            {
                PhoneWarning = AppResources.WarningMaxPhone;
                return false;
            }
            return true;
        }

        public bool IsValidEmail(string email)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(email))
                {
                    EmailWarning = AppResources.WarningEmail;
                    return false;
                }
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                EmailWarning = AppResources.WarningValidEmail;
                return false;
            }
        }

        private bool IsValidData()
        {
            // All three validators run before any result is tested, so every failing entry gets
            // its error at once.
            bool b1 = !myenName.Validate(), b2 = !myenPhone.Validate(), b3 = !myenEmail.Validate();
            if (b1)
            {
                // The scroll calls are not awaited. Each failing entry issues its own scroll
                // request, in name, phone, email order.
                scroll.ScrollToAsync(myenName, ScrollToPosition.Center, true);
            }
            if (b2)
            {
                scroll.ScrollToAsync(myenPhone, ScrollToPosition.Center, true);
            }
            if (b3)
            {
                scroll.ScrollToAsync(myenEmail, ScrollToPosition.Center, true);
            }

            return (b1 || b2 || b3);
        }
    }
}
