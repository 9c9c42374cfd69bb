// Stand-in for Rg.Plugins.Popup's PopupNavigation (the stack of popup pages shown above the
// app's pages; Rg.Plugins.Popup is not served). Pushing shows a page (Appearing), popping hides it
// (Disappearing). As the library does, pages are added and removed on the main thread's next turn
// and the task completes then, never inside the event that called it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page) => Page = page;

        public PopupPage Page { get; }
    }

    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _stack.AsReadOnly();

        // Raised after a page is shown / hidden, so the platform host can attach or detach it.
        public event EventHandler<PopupNavigationEventArgs> Pushed;
        public event EventHandler<PopupNavigationEventArgs> Popped;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page))
                throw new InvalidOperationException("The page is already in the PopupStack.");
            return OnMainThread(() =>
            {
                if (_stack.Contains(page))
                    return;
                _stack.Add(page);
                // Shown above the app's pages: the app's resources and alerts reach it.
                page.Parent = Application.Current;
                page.IsPlatformEnabled = true;
                page.SendAppearing();
                Pushed?.Invoke(this, new PopupNavigationEventArgs(page));
            });
        }

        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                throw new IndexOutOfRangeException("No page in the PopupStack.");
            return OnMainThread(() =>
            {
                if (_stack.Count > 0)
                    RemovePage(_stack[_stack.Count - 1]);
            });
        }

        public Task PopAllAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                throw new IndexOutOfRangeException("No page in the PopupStack.");
            return OnMainThread(() =>
            {
                while (_stack.Count > 0)
                    RemovePage(_stack[_stack.Count - 1]);
            });
        }

        static Task OnMainThread(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                action();
                done.SetResult(true);
            });
            return done.Task;
        }

        internal void RemovePage(PopupPage page)
        {
            if (!_stack.Remove(page))
                return;
            page.SendDisappearing();
            page.Parent = null;
            Popped?.Invoke(this, new PopupNavigationEventArgs(page));
        }
    }
}
