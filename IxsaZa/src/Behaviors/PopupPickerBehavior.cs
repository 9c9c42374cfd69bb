/*
 * Behavior that revalidates a PopupPicker whenever its selected item changes, marking it valid
 * exactly when an item is selected.
 */
using Xamarin.Forms;
using IxsaZa.Controls;

namespace IxsaZa.Behaviors
{
    public class PopupPickerBehavior : Behavior<PopupPicker>
    {
        protected override void OnAttachedTo(PopupPicker bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.SelectedItemChanged += Bindable_SelectedItemChanged;
        }

        protected override void OnDetachingFrom(PopupPicker bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.SelectedItemChanged -= Bindable_SelectedItemChanged;
        }

        private void Bindable_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            PopupPicker control = sender as PopupPicker;
            // Validation is opt-in per picker: with CheckValid off, IsValid is left untouched by
            // selection changes.
            if (!control.CheckValid)
            {
                return;
            }

            control.IsValid = control.SelectedItem != null;
        }
    }
}
