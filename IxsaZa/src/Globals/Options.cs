/*
 * Holds a set of settings as properties that report changes. Each setter stores its value in a
 * private field and then raises PropertyChanged with the property's name, so listeners such as
 * data bindings see the new value. The notification fires on every assignment, even when the value
 * is unchanged. The static options field gives one shared instance, created when the type is first
 * used. Other instances can still be made, but they notify only their own listeners.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static IxsaZa.Globals.Variables;

namespace IxsaZa.Globals
{
    public class Options : INotifyPropertyChanged
    {
        private string disTy;
        /// <summary>
        /// Strings start as null and flags as false until something assigns them. Nothing here
        /// checks or converts the assigned values.
        /// </summary>
        public string DisTy 
        {
            get { return disTy; }
            set 
            {
                disTy = value;
                OnPropertyChanged(nameof(DisTy));
            }
        }
        private bool isSpDis;
        public bool IsSpDis
        {
            get { return isSpDis; }
            set 
            {
                isSpDis = value;
                OnPropertyChanged(nameof(IsSpDis));
            }
        }
        private bool isSpTax;
        public bool IsSpTax
        {
            get { return isSpTax; }
            set 
            {
                isSpTax = value;
                OnPropertyChanged(nameof(IsSpTax));
            }
        }
        private bool isSaCus;
        public bool IsSaCus
        {
            get { return isSaCus; }
            set 
            {
                isSaCus = value;
                OnPropertyChanged(nameof(IsSaCus));
            }
        }
        private bool isSaIqd;
        public bool IsSaIqd
        {
            get { return isSaIqd; }
            set 
            {
                isSaIqd = value;
                OnPropertyChanged(nameof(IsSaIqd));
            }
        }
        private bool isSvPl;
        public bool IsSvPl
        {
            get { return isSvPl; }
            set 
            {
                isSvPl = value;
                OnPropertyChanged(nameof(IsSvPl));
            }
        }
        private bool isSvPs;
        public bool IsSvPs
        {
            get { return isSvPs; }
            set 
            {
                isSvPs = value;
                OnPropertyChanged(nameof(IsSvPs));
            }
        }
        private bool isSaDis;
        public bool IsSaDis
        {
            get { return isSaDis; }
            set
            {
                isSaDis = value;
                OnPropertyChanged(nameof(IsSaDis));
            }
        }
        private bool isDisIg;
        public bool IsDisIg
        {
            get { return isDisIg; }
            set
            {
                isDisIg = value;
                OnPropertyChanged(nameof(IsDisIg));
            }
        }
        private bool isDisSg;
        public bool IsDisSg
        {
            get { return isDisSg; }
            set
            {
                isDisSg = value;
                OnPropertyChanged(nameof(IsDisSg));
            }
        }
        private bool isSaPer;
        public bool IsSaPer
        {
            get { return isSaPer; }
            set 
            {
                isSaPer = value;
                OnPropertyChanged(nameof(IsSaPer));
            }
        }

        private string dcDecFormat;
        /// <summary>
        /// The four format strings are stored as given, so whatever applies them must cope with
        /// null or malformed text.
        /// </summary>
        public string DcDecFormat
        {
            get { return dcDecFormat; }
            set 
            { 
                dcDecFormat = value;
                OnPropertyChanged(nameof(DcDecFormat));
            }
        }
        private string qtDecFormat;
        public string QtDecFormat
        {
            get { return qtDecFormat; }
            set 
            { 
                qtDecFormat = value;
                OnPropertyChanged(nameof(QtDecFormat));
            }
        }
        private string spDecFormat;
        public string SpDecFormat
        {
            get { return spDecFormat; }
            set 
            { 
                spDecFormat = value;
                OnPropertyChanged(nameof(SpDecFormat));
            }
        }
        private string txDecFormat;
        public string TxDecFormat
        {
            get { return txDecFormat; }
            set 
            { 
                txDecFormat = value;
                OnPropertyChanged(nameof(TxDecFormat));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setters pass nameof explicitly. When the argument is left out, CallerMemberName
        /// fills in the calling member's name. The ?. skips the call when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Created once by the static initializer and never replaced in this class, so handlers
        /// attached to it keep receiving changes for the life of the process.
        /// </summary>
        public static Options options = new Options();
    }
}
