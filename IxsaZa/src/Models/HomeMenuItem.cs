/*
 * Entry data for a menu, in which only SelectedColor raises PropertyChanged. A bound view
 * therefore updates when the highlight colour changes, but not when the title, icon, id or flags
 * are reassigned after binding.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace IxsaZa.Models
{
    public class HomeMenuItem : INotifyPropertyChanged
    {
        public MenuItemType Id { get; set; }
        public string Title { get; set; }
        public string IconSource { get; set; }
        public bool IsVisibleIconSource { get; set; }
        public bool IsSubMenuItem { get; set; }

        private Color selectedColor;
        public Color SelectedColor
        {
            get => selectedColor;
            set
            {
                // The event is raised on every set, even if the same Color is assigned again.
                selectedColor =  value;
                OnPropertyChanged("SelectedColor");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
