// Stand-in for Rg.Plugins.Popup.Popup (the package's platform entry points; Rg.Plugins.Popup is
// not served).
using System;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        // Called by the Android start with its activity; the stand-in's popups need no platform
        // set-up, as PopupNavigation shows them itself.
        public static void Init(object context)
        {
        }

        // The device's back button: the top popup handles it first; a popup that does not keep it
        // (OnBackButtonPressed returns false) is closed. Returns whether a popup took the press.
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count > 0)
            {
                var page = stack[stack.Count - 1];
                if (!page.SendBackButtonPressed())
                    PopupNavigation.Instance.RemovePage(page);
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
