/*
 * Builds the app's slide-out side menu, with one row for each MenuItemType value; each row's
 * title, icon and highlight colour are looked up in three dictionaries keyed by that value. The
 * constructor also sizes the pane for the platform, shows the licence days left on trial installs,
 * and sends row taps to RootPage.NavigateFromMenu. Two MessagingCenter subscriptions update state
 * afterwards: one takes a changed user name, the other recolours rows so that only the item
 * navigated to is highlighted. The rows live in the static menuItems list, which each new MenuPage
 * replaces.
 */
using IxsaZa.Globals;
using IxsaZa.Services;
using IxsaZa.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using IxsaZa.Resources;
using IxsaZa.Helpers;

namespace IxsaZa.Views
{
    [DesignTimeVisible(true)]

    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// This is null when the application's main page is not a MainPage, and the tap and
        /// pane-closing handlers rely on it.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// VoucherEntry has no icon, and its row ignores taps because IsVisibleIconSource is false
        /// for it below.
        /// </summary>
        Dictionary<MenuItemType, string> imgDict = new Dictionary<MenuItemType, string>
        {
            { MenuItemType.Dashboard, "dashboard.png" },
            { MenuItemType.Items, "items.png" },
            { MenuItemType.VoucherEntry, null },
            { MenuItemType.Sales, "sales.png" },
            { MenuItemType.SalesReturn, "salesreturn.png" },
            { MenuItemType.Settings, "settings.png"},
            { MenuItemType.Sync, "sync.png"},
            { MenuItemType.Vouchers, "vouchers.png"},
            { MenuItemType.Customers, "customers.png"},
        };

        /// <summary>
        /// Every MenuItemType value needs a key here and in imgDict and colorDict, because the
        /// constructor builds rows from Enum.GetValues and a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        Dictionary<MenuItemType, string> lblDict = new Dictionary<MenuItemType, string>
        {
            { MenuItemType.Dashboard, AppResources.DashboardPage },
            { MenuItemType.Items, AppResources.ItemList },
            { MenuItemType.VoucherEntry, AppResources.VoucherEntry },
            { MenuItemType.Sales, AppResources.SaleVoucher },
            { MenuItemType.SalesReturn, AppResources.SaleReturnVoucher },
            { MenuItemType.Vouchers, AppResources.VoucherList },
            { MenuItemType.Sync, AppResources.Sync},
            { MenuItemType.Settings, AppResources.Settings},
            { MenuItemType.Customers, AppResources.Customer},
        };

        /// <summary>
        /// Only Dashboard starts with the grey highlight, the same colour the NavigateFromMenu
        /// handler gives the current item.
        /// </summary>
        Dictionary<MenuItemType, Color> colorDict = new Dictionary<MenuItemType, Color>
        {
            { MenuItemType.Dashboard, Color.FromHex("#e5e5e5") },
            { MenuItemType.Items, Color.FromHex("#ffffff") },
            { MenuItemType.VoucherEntry, Color.FromHex("#ffffff") },
            { MenuItemType.Sales, Color.FromHex("#ffffff") },
            { MenuItemType.SalesReturn, Color.FromHex("#ffffff") },
            { MenuItemType.Settings, Color.FromHex("#ffffff")},
            { MenuItemType.Sync, Color.FromHex("#ffffff")},
            { MenuItemType.Vouchers, Color.FromHex("#ffffff")},
            { MenuItemType.Customers, Color.FromHex("#ffffff")},
        };
        public static List<HomeMenuItem> menuItems;

        public string UserName { get; set; }

        public decimal RemainDays { get; set; }

        public MenuPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the pane is 280 units wide for English and 300 for any other
                // language; the number converts implicitly to an absolute GridLength for the
                // column.
                this.gridContent.WidthRequest = Variables.Language == Variables.Lang.English ? 280 : 300;
                colMaster.Width = Variables.Language == Variables.Lang.English ? 280 : 300;
                InitializeGestureRecognizer();
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                this.gridContent.WidthRequest = 280;
                // On iOS the content stays 280 wide, but the column takes all the remaining width.
                colMaster.Width = new GridLength(1, GridUnitType.Star);
            }

            lblVersionNo.Text =  "v " + DependencyService.Get<IAppVersion>().GetAppVersion();
            UserName = Variables.CurrentUser.username;
            if (Variables.DeviceInfo != null) 
            {
                RemainDays = (decimal)Licensing.CalcRemainDays(Variables.DeviceInfo.installedDate, Variables.DeviceInfo.licenseDays);
                // A licence of exactly 30 days counts as a trial and any other length as a full
                // licence; only trials show the remaining-days labels.
                Variables.LicenseType = Variables.DeviceInfo.licenseDays == 30 ? Variables.LicType.Trial : Variables.LicType.License;
                if (Variables.LicenseType == Variables.LicType.Trial)
                {
                    lblRemainDays.IsVisible = true;
                    lblDaysRemain.IsVisible = true;
                    // RemainDays of 2 gives " days remaining", while 1, 0 or a negative value
                    // gives " day remaining".
                    if (RemainDays > 1)
                        lblDaysRemain.Text = " days remaining";
                    else
                        lblDaysRemain.Text = " day remaining";
                }
            }

            // Rows come out in enum declaration order, and Sales and SalesReturn are marked as
            // sub-items.
            menuItems = Enum.GetValues(typeof(MenuItemType))
            .Cast<MenuItemType>()
            .Select(t => new HomeMenuItem
            {
                Id = t,
                Title = lblDict[t],
                IconSource = imgDict[t],
                SelectedColor = colorDict[t],
                IsSubMenuItem = (t == MenuItemType.Sales || t == MenuItemType.SalesReturn),
                IsVisibleIconSource = !(t == MenuItemType.VoucherEntry),
            })
            .ToList();

            ListViewMenu.ItemsSource = menuItems;
            ListViewMenu.SelectedItem = null;

            ListViewMenu.ItemTapped += async (sender, e) =>
            {

                if (e.Item == null)
                {
                    return;
                }

                var item = (HomeMenuItem)e.Item;

                // Rows without a visible icon, which here means only VoucherEntry, do nothing when
                // tapped.
                if (!item.IsVisibleIconSource)
                {
                    return;
                }

                // Navigation
                await RootPage.NavigateFromMenu((int)item.Id, null, false);
                return;
            };

            BindingContext = this;

            MessagingCenter.Subscribe<string, MessageInfo>("User", "CurrentUser", (type, obj) =>
            {
                var user = obj.Obj as UserSync;
                if (user == null) return;

                if (obj.MsgType == "ChangeUserInfo")
                {
                    UserName = user.username;
                }
            });

            // The payload is the menu item as an int; the matching row turns grey and every other
            // row turns white, so at most one row is highlighted.
            MessagingCenter.Subscribe<object, int>(this, "NavigateFromMenu", (type, obj) =>
            {
                foreach (var itm in menuItems)
                {
                    if (itm.Id == (MenuItemType)obj)
                    {
                        itm.SelectedColor = Color.FromHex("#e5e5e5");
                    }
                    else
                    {
                        itm.SelectedColor = Color.FromHex("#ffffff");
                    }
                }
            });
        }

        private void LogOut_Clicked(object sender, EventArgs e)
        {
            Functions.Logout();
        }

        void InitializeGestureRecognizer()
        {
            TapGestureRecognizer gridTapGestureRecognizer = new TapGestureRecognizer();
            // On Android, tapping the menu's outer grid closes the slide-out pane.
            gridTapGestureRecognizer.Tapped += (s, e) => {
                RootPage.IsPresented = false;
            };

            gridContent.GestureRecognizers.Add(gridTapGestureRecognizer);

            TapGestureRecognizer slTapGestureRecognizer = new TapGestureRecognizer();
            slTapGestureRecognizer.Tapped += (s, e) => {              
            };

            slContent.GestureRecognizers.Add(slTapGestureRecognizer);          
        }
    }
}
