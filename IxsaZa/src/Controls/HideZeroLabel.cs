/*
 * Label that gets a HideZeroLabelBehavior when it has no behaviors yet, styled with
 * CustomLabelFont.
 */
using IxsaZa.Behaviors;
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class HideZeroLabel: Label
    {
        public HideZeroLabel()
        {
            if (Behaviors.Count == 0)
                Behaviors.Add(new HideZeroLabelBehavior());

            Style = (Style)Application.Current.Resources["CustomLabelFont"];
        }
    }
}
