/*
 * Label behavior that hides its label when the text becomes null, empty, whitespace or a lone
 * slash, and shows it otherwise. It listens to PropertyChanged between attach and detach, so
 * visibility is set only after Text changes, not when the behavior is first attached.
 */
using System.ComponentModel;

using Xamarin.Forms;

namespace IxsaZa.Behaviors
{
    public class HideEmptyLabelBehavior : Behavior<Label>
    {
        protected override void OnAttachedTo(Label label)
        {
            base.OnAttachedTo(label);
            label.PropertyChanged += Label_OnPropertyChanged;
        }

        protected override void OnDetachingFrom(Label label)
        {
            base.OnDetachingFrom(label);
            label.PropertyChanged -= Label_OnPropertyChanged;
        }

        private void Label_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text")
            {
                UpdateVisibility(sender as Label);
            }
        }

        private void UpdateVisibility(Label label)
        {
            if (label != null)
            {
                // Example: "/" or "  " hides the label, while "A/B" stays visible, because only
                // the exact string "/" counts as empty.
                label.IsVisible = !string.IsNullOrWhiteSpace(label.Text) && label.Text != "/";
            }
        }
    }
}
