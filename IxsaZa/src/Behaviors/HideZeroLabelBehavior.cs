/*
 * Label behavior that hides its label when the first run of digits in its text is below one, and
 * shows it otherwise. It rechecks each time Text changes after the behavior is attached.
 */
using System.Text.RegularExpressions;

using Xamarin.Forms;

namespace IxsaZa.Behaviors
{
    public class HideZeroLabelBehavior : Behavior<Label>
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

        private void Label_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text")
            {
                UpdateVisibility(sender as Label);
            }
        }

        private void UpdateVisibility(Label label)
        {
            if (label != null && label.Text != null)
            {
                // Only the first digit run is parsed, so signs and decimals are ignored: "Qty 0"
                // hides, "-5" shows as 5, and "0.75" parses as 0 and hides. Text with no digits
                // fails the parse and leaves visibility unchanged.
                if (decimal.TryParse(Regex.Match(label.Text, @"\d+").Value, out decimal value))
                {
                    if (value < 1)
                    {
                        label.IsVisible = false;
                    }
                    else
                    {
                        label.IsVisible = true;
                    }
                }
            }
        }
    }
}
