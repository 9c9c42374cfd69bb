/*
 * Lists the kinds of menu item, such as Dashboard, Sales and Settings.
 */
namespace IxsaZa.Models
{
    public enum MenuItemType
    {
        Dashboard,
        Items,
        VoucherEntry,
        Sales,
        SalesReturn,
        Vouchers,
        Sync,
        Settings,
        Customers
    }
}
