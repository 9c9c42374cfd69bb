/*
 * Device registration and licensing data. DeviceInfo notifies bindings only when the business
 * name, address, city, phone or email change. Its ids, install and uninstall dates, codes and
 * license days are plain auto-properties that change silently. A DeviceInfo may carry an array of
 * DeviceLicense entries, each linking a device id and type to a license key and a License object.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IxsaZa.Models
{
    public class DeviceInfo : INotifyPropertyChanged
    {
       
        public string deviceId { get; set; }
        public string deviceType { get; set; }
        public string refUninstalledCode { get; set; }

        private string _businessName;
        public string businessName 
        {
            get => _businessName;
            // Like the other notifying setters here, this raises PropertyChanged on every
            // assignment, even when the value is unchanged.
            set
            {
                _businessName = value;
                OnPropertyChanged("businessName");
            }
        }

        private string _address;
        public string address 
        { 
            get => _address;
            set
            {
                _address = value;
                OnPropertyChanged("address");
            }
        }

        private string _city;
        public string city
        {
            get => _city;
            set
            {
                _city = value;
                OnPropertyChanged("city");
            }
        }

        private string _phone;
        public string phone
        {
            get => _phone;
            set
            {
                _phone = value;
                OnPropertyChanged("phone");
            }
        }

        private string _email;
        public string email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged("email");
            }
        }

        public DateTime installedDate { get; set; }
        /// <summary>
        /// Both are nullable, so null can mark an absent uninstall date or license length, separate
        /// from DateTime.MinValue or zero.
        /// </summary>
        public DateTime? uninstalledDate { get; set; }
        public string uninstalledCode { get; set; }
        public int? licenseDays { get; set; }

        /// <summary>
        /// Remains null until assigned, since an array-typed auto-property starts as null, so
        /// callers must check before iterating.
        /// </summary>
        public DeviceLicense[] deviceLicenses { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class DeviceLicense
    {
        public string deviceId { get; set; }
        public string deviceType { get; set; }
        public string licenseKey { get; set; }

        public License license { get; set; }
    }
}
