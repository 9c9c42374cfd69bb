/*
 * Shows four sales figures: the voucher count, the total sales, the credit voucher count and the
 * total receivable. The page binds to itself, so each property setter raises a change notification
 * that refreshes its bound view. Every time the page appears, the figures are reloaded from
 * SaleVoucher. Each size change sets the orientation of the two row layouts by device type.
 */
using System;
using System.Threading.Tasks;
using IxsaZa.DataAccess;
using IxsaZa.Globals;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;


namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : ContentPage
    {
        /// <summary>
        /// Counts are stored as decimal beside the amounts.
        /// </summary>
        decimal vcount, tsAmt, cvouCount, recAmt;

        public decimal VoucherCount
        {
            get { return vcount; }
            set
            {
                vcount = value;
                // The string must match the property name, or bound views won't refresh.
                OnPropertyChanged("VoucherCount");
            }
        }

        public decimal TotalSalesAmt
        {
            get { return tsAmt; }
            set
            {
                tsAmt = value;
                OnPropertyChanged("TotalSalesAmt");
            }
        }

        public decimal CVoucherCount
        {
            get { return cvouCount; }
            set
            {
                cvouCount = value;
                OnPropertyChanged("CVoucherCount");
            }
        }

        public decimal RecAmt
        {
            get { return recAmt; }
            set
            {
                recAmt = value;
                OnPropertyChanged("RecAmt");
            }
        }

        public DashboardPage()
        {
            InitializeComponent();
            // Makes XAML bindings resolve against this page's properties.
            BindingContext = this;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Phones stack each row's items vertically; other devices lay them side by side.
            if (Variables.isPhone)
            {
                slFirstRow.Orientation = StackOrientation.Vertical;
                slSndRow.Orientation = StackOrientation.Vertical;
            }
            else
            {
                slFirstRow.Orientation = StackOrientation.Horizontal;
                slSndRow.Orientation = StackOrientation.Horizontal;
            }

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await InitializeData();
        }

        async Task InitializeData()
        {
            // Queries run one after another, and each figure updates as soon as its result
            // arrives; int counts widen implicitly to decimal.
            int count = await SaleVoucher.GetVoucherCount();
            VoucherCount = count;
            TotalSalesAmt = await SaleVoucher.GetTotalSales();
            count = await SaleVoucher.GetCreditVoucherCount();
            CVoucherCount = count;
            RecAmt = await SaleVoucher.GetTotalReceivable();
        }

        void InitializeStringFormat()
        {
            // Amounts use the configured decimal format, while the count uses plain conversion.
            lblTotalSalesAmt.Text = string.Format(Options.options.SpDecFormat, TotalSalesAmt);

            lblRecAmt.Text = string.Format(Options.options.SpDecFormat, RecAmt);

            lblVoucherCount.Text = Convert.ToString(VoucherCount);

        }
    }
}
