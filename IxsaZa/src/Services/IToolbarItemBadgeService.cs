/*
 * Contract that sets a badge's text and colors on a page's toolbar item.
 */
using Xamarin.Forms;

namespace IxsaZa.Services
{
    public interface IToolbarItemBadgeService
    {
        void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor);
    }
}
