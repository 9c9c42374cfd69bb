/*
 * A popup page that, when cancelable, completes AlertDialog's pending task with null and closes on
 * the back button, and otherwise swallows the back press.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace IxsaZa.Controls
{
    public class Popup : PopupPage
    {
        bool _cancelable;
        public Popup(bool cancelabel)
        {
            _cancelable = cancelabel;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the popup stays open.
            if (_cancelable)
            {
                AlertDialog.tcs.TrySetResult(null);
                return base.OnBackButtonPressed();
            }
            else
                return true;
        }
    }
}
