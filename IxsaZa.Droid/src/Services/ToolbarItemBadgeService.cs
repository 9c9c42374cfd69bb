/*
 * Shows a text badge on a toolbar item from shared code. On the UI thread it finds the current
 * activity's toolbar by a fixed view id, maps the Forms ToolbarItem to a native menu item by
 * position, and passes that item with the text and converted colours to
 * BadgeDrawable.SetBadgeText.
 */
using System;
using System.Linq;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Plugin.CurrentActivity;
using IxsaZa.Services;
using IxsaZa.Droid.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(ToolbarItemBadgeService))]
namespace IxsaZa.Droid.Services
{
    public class ToolbarItemBadgeService : IToolbarItemBadgeService
    {
        public void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Toolbar toolbar = CrossCurrentActivity.Current.Activity.FindViewById(2131689688) as Toolbar;

                // A missing toolbar or a null or empty value leaves the toolbar untouched, so this
                // path never clears a badge.
                if (toolbar != null && !string.IsNullOrEmpty(value))
                {
                    // The position is taken after sorting by Priority, and the native menu item at
                    // the same position is treated as its match; an item not on the page gives -1
                    // and is skipped.
                    int itemIndex = page.ToolbarItems.OrderBy(t => t.Priority).ToList().IndexOf(item);

                    if (itemIndex >= 0 && toolbar.Menu.Size() > itemIndex)
                    {
                        IMenuItem target = toolbar.Menu.GetItem(itemIndex);

                        BadgeDrawable.SetBadgeText(CrossCurrentActivity.Current.Activity, target, value, backgroundColor.ToAndroid(), textColor.ToAndroid());
                    }
                }

            });
        }
    }
}
