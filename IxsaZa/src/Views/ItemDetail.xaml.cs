/*
 * Shows one item's details in a popup bound to itself: the constructor stores the row, loads its
 * stock balance when the global stock setting is on, then sets the binding context so bindings
 * read the loaded values.
 */
using IxsaZa.Globals;
using IxsaZa.Models;
using Rg.Plugins.Popup.Services;
using System;
using System.Drawing;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = System.Drawing.Color;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetail : Rg.Plugins.Popup.Pages.PopupPage
    {
		public ItemListVir data { get; set; }
		private decimal? stockbalance;
		private Color isvalidstockbalance;
        public decimal? StockBalance
        {
			get => stockbalance;
            set
            {
				stockbalance = value;
				// A missing balance shows red, any value black.
				IsValidStockBalance = stockbalance.HasValue ? Color.Black : Color.Red;
				// Passing null notifies every bound property.
				OnPropertyChanged(null);
			}
        }
		public Color IsValidStockBalance
        {
            get => isvalidstockbalance;
            set
            {
				isvalidstockbalance = value;
				OnPropertyChanged(null);
			}
        }
		public ItemDetail(ItemListVir rowData)
        {
			InitializeComponent();
			// A null row becomes an empty item with id 0.
			data = rowData ?? new ItemListVir() { itemid = 0 };
			InitializeStockBalance();
			BindingContext = this;
        }
		async void OnClose(object sender, EventArgs e)
        {
			await PopupNavigation.Instance.PopAsync();
        }
		private void InitializeStockBalance()
        {
			flStockQty.IsVisible = Variables.IsStockBalanceOn ? true : false;
			if (!Variables.IsStockBalanceOn)
				return;
			// Blocks the constructor on a thread-pool task until the balance arrives.
			Task.Run(async () => StockBalance = await Functions.GetItemBalance(data.itemid)).Wait();
        }
    }
}
