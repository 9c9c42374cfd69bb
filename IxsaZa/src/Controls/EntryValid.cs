/*
 * Entry with a bindable IsValid flag, true by default, styled from the CustomEntryFont application
 * resource; MyEntry sets this flag and binds its error label to it.
 */
using IxsaZa.Behaviors;
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class EntryValid : Entry
    {

        public static readonly BindableProperty IsValidProperty = BindableProperty.Create("IsValid", typeof(bool), typeof(Entry), true);
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        public EntryValid()
        {
            Style = (Style)Application.Current.Resources["CustomEntryFont"];
        }
    }
}
