/*
 * Customer record in which only a change to customerid is announced to bindings through
 * INotifyPropertyChanged, while name, address and phone are plain auto-properties that change
 * silently.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IxsaZa.Models
{
    public class Customer : INotifyPropertyChanged
    {
        private string cusid;

        public string customerid
        { get => cusid;
            set
            {
                cusid = value; 
                // The event fires on every assignment, even when the new id equals the old one.
                OnPropertyChanged("customerid");
            }
        }
        public string name { get; set; }
        public string address { get; set; }
        public string phone { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Without an argument, CallerMemberName supplies the calling member's name, and the
        /// null-conditional invoke skips raising when nobody is subscribed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
