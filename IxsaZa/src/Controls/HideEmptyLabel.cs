/*
 * Label that gets a HideEmptyLabelBehavior when it has no behaviors yet, styled with
 * CustomLabelFont.
 */
using IxsaZa.Behaviors;
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class HideEmptyLabel: Label
    {
        public HideEmptyLabel()
        {
            if (Behaviors.Count == 0)
                Behaviors.Add(new HideEmptyLabelBehavior());

            Style = (Style)Application.Current.Resources["CustomLabelFont"];
        }
    }
}
