/*
 * Loads sale vouchers with their child records and filters them in memory by customer, sale
 * person, voucher type and date range. It then turns them into display rows with signed amounts
 * and totals. The load command fetches everything into AllData and calls FilterData, which narrows
 * AllData into DataList and then recomputes the four totals from DataList. FilterData is public,
 * so the view can rerun it after a selection changes without fetching again. The customer and sale
 * person pick lists are filled from the constructor without being awaited.
 */
using IxsaZa.DataAccess;
using IxsaZa.Helpers;
using IxsaZa.Models;
using IxsaZa.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SalePerson = IxsaZa.Models.SalePerson;

namespace IxsaZa.ViewModels
{
    public class VouchersViewModel : BaseViewModel
    {
        private decimal totalAmt;

        public decimal TotalAmt
        {
            get { return totalAmt; }
            set { SetProperty(ref totalAmt, value); }
        }

        private decimal totalDisAmt;

        public decimal TotalDisAmt
        {
            get { return totalDisAmt; }
            set { SetProperty(ref totalDisAmt, value); }
        }

        private decimal totalRecieve;

        public decimal TotalRecieve
        {
            get { return totalRecieve; }
            set { SetProperty(ref totalRecieve, value); }
        }

        private decimal totalBalance;

        public decimal TotalBalance
        {
            get { return totalBalance; }
            set { SetProperty(ref totalBalance, value); }
        }

        /// <summary>
        /// Both the start and end dates default to today, so the first load shows only vouchers
        /// dated today.
        /// </summary>
        private DateTime selectedsDate = DateTime.Today;

        public DateTime SelectedsDate
        {
            get { return selectedsDate; }
            set { SetProperty(ref selectedsDate, value); }
        }

        private DateTime selectedeDate = DateTime.Today;

        public DateTime SelectedeDate
        {
            get { return selectedeDate; }
            set { SetProperty(ref selectedeDate, value); }
        }

        private CustomerSync selectedCus;

        public CustomerSync SelectedCus
        {
            get { return selectedCus; }
            set { SetProperty(ref selectedCus, value); }
        }

        private string cusName;

        public string CusName
        {
            get { return cusName; }
            set { SetProperty(ref cusName, value); }
        }

        private SalePerson selectedSalePerson;

        public SalePerson SelectedSalePerson
        {
            get { return selectedSalePerson; }
            set { SetProperty(ref selectedSalePerson, value); }
        }

        private string salepersonName;

        public string SalePersonName
        {
            get { return salepersonName; }
            set { SetProperty(ref salepersonName, value); }
        }

        private string selectedType;

        public string SelectedType
        {
            get { return selectedType; }
            set { SetProperty(ref selectedType, value); }
        }

        /// <summary>
        /// DataList holds the filtered display rows, and AllData keeps the unfiltered load so the
        /// rows can be filtered again without another fetch.
        /// </summary>
        public ObservableRangeCollection<VoucherView> DataList { get; set; }
        public ObservableRangeCollection<SaleVoucherSync> AllData { get; set; }
        public ObservableRangeCollection<CustomerSync> DataCustomerList { get; set; }
        public ObservableRangeCollection<SalePerson> DataSalePersonList { get; set; }
        public ObservableRangeCollection<string> InvTypeList { get; set; }

        public Command LoadItemsCommand { get; set; }

        public VouchersViewModel()
        {
            Title = AppResources.VoucherList;

            DataList = new ObservableRangeCollection<VoucherView>();
            AllData = new ObservableRangeCollection<SaleVoucherSync>();
            DataCustomerList = new ObservableRangeCollection<CustomerSync>();
            DataSalePersonList = new ObservableRangeCollection<SalePerson>();
            // FilterData compares against these exact strings, so any change to this text must
            // also be made there; "All" matches neither branch and applies no type filter.
            InvTypeList = new ObservableRangeCollection<string>() { "All", "Sale Voucher", "Sale Return Voucher" };

            // FilterData reads only AllData, so this command must run at least once before
            // changing a selection shows any rows.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            GetCustomerData();
            GetSalePersonData();
        }

        private async Task ExecuteLoadItemsCommand()
        {
            // The IsBusy guard stops overlapping runs from clearing and refilling AllData while a
            // fetch is still in progress.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // AllData is cleared before the await, so if the fetch throws, AllData stays
                // empty, the exception is swallowed and DataList keeps its previous rows.
                AllData.Clear();
                var data = await SaleVoucher.GetWithChildAsync();
                AllData.ReplaceRange(data);
                FilterData();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void FilterData()
        {
            IEnumerable<SaleVoucherSync> search;

            // Each filter wraps the previous one lazily, and nothing is enumerated until the
            // ToList in the date step.
            if (SelectedCus == null)
                search = AllData;
            else
                search = AllData.Where(cus => cus.customerid == selectedCus.customerid);

            search = SelectedSalePerson != null
                ? search.Where(sp => sp.salepersonid == selectedSalePerson.salepersonid)
                : search;

            if (SelectedType == "Sale Voucher")
            {
                search = search.Where(type => type.invtype.ToLower() == "s");
            }
            else if (SelectedType == "Sale Return Voucher")
            {
                search = search.Where(type => type.invtype.ToLower() == "r");
            }

            // Both bounds are inclusive and taken at midnight, so if invdate carries a time of
            // day, a voucher after midnight on the end date falls outside the range.
            search = search.Where(date => date.invdate >= SelectedsDate.Date && date.invdate <= SelectedeDate.Date).ToList();

            // A row's amounts are negated when invtype is not exactly "s", so sales and returns
            // net against each other in the totals. For example, a return with lines of 100, a
            // discount of 5, a receipt of 120 and change of 20 gives vamt −100, discount_amount −5
            // and receive −100.
            var filterData = search.Select(d => new VoucherView
            {
                voucherid = d.voucherid,
                invdate = d.invdate,
                invtype = d.invtype,
                customer_name = d.customer != null ? d.customer.customerid + ", " + d.customer.name : "",
                saleperson_name = d.salePerson != null ? d.salePerson.salepersonid + ", " + d.salePerson.name : "",
                vamt = d.voucherDetail != null && d.voucherDetail.Length > 0 ? d.invtype == "s" ? d.voucherDetail.Sum(v => v.lineamount) : d.voucherDetail.Sum(v => v.lineamount) * -1 : 0,
                discount_amount = d.invtype == "s" ? d.discount_amount + (d.cashReceive?.Sum(v => v.discount) ?? 0) : (d.discount_amount + (d.cashReceive?.Sum(v => v.discount) ?? 0)) * -1,
                receive = d.cashReceive != null && d.cashReceive.Length > 0 ? d.invtype == "s" ? d.cashReceive.Sum(v => v.receive) - d.cashReceive.Sum(v => v.change_given) : (d.cashReceive.Sum(v => v.receive) - d.cashReceive.Sum(v => v.change_given)) * -1 : 0,
                balance = CalculateBalance(d),
                sync = d.sync
            }).ToList();

            DataList.ReplaceRange(filterData);

            InitializeRequiredData();
        }

        private decimal CalculateBalance(SaleVoucherSync d)
        {
            if (d.voucherDetail != null && d.cashReceive != null && d.voucherDetail.Length > 0 && d.cashReceive.Length > 0)
            {
                // The receive sum here is gross and does not subtract change_given, unlike the
                // receive column.
                var balance = d.voucherDetail.Sum(v => v.lineamount) - (d.discount_amount + d.cashReceive.Sum(v => v.discount)) - d.cashReceive.Sum(v => v.receive);
                if (balance > 0)
                {
                    return d.invtype == "s" ? balance : (balance * -1);
                }
                return 0;
            }
            else if (d.voucherDetail != null && d.voucherDetail.Length > 0)
            {
                return d.invtype == "s" ? d.voucherDetail.Sum(v => v.lineamount) - d.discount_amount : (d.voucherDetail.Sum(v => v.lineamount) - d.discount_amount) * -1;
            }

            return 0;
        }

        private void InitializeRequiredData()
        {
            // The type is set to "All" only the first time; the labels show "All" whenever no
            // customer or sale person is chosen.
            SelectedType = SelectedType == null ? InvTypeList.FirstOrDefault() : SelectedType;
            CusName = SelectedCus != null ? SelectedCus.name : "All";
            SalePersonName = SelectedSalePerson != null ? SelectedSalePerson.name : "All";

            // The totals restart at zero on every filter, and each += raises its own property
            // change as the loop runs.
            TotalAmt = 0; TotalBalance = 0; TotalDisAmt = 0; TotalRecieve = 0;

            foreach (var voucher in DataList)
            {
                TotalAmt += voucher.vamt;
                TotalDisAmt += voucher.discount_amount;
                TotalBalance += voucher.balance;
                TotalRecieve += voucher.receive;
            }
        }

        /// <summary>
        /// This method is started without being awaited from the constructor, so the list may still
        /// be empty when the view first binds and fills in later.
        /// </summary>
        private async void GetCustomerData()
        {
            DataCustomerList.Clear();
            var data = await DataAccess.Customer.GetAsync();
            DataCustomerList.ReplaceRange(data);
        }

        private async void GetSalePersonData()
        {
            DataSalePersonList.Clear();
            var data = await DataAccess.SalePerson.GetAsync();
            DataSalePersonList.ReplaceRange(data);
        }
    }
}
