/*
 * Holds one voucher's payment figures as bindable amounts. Each setter stores the value and
 * notifies without comparing it to the old one, so assigning an equal value still notifies.
 * Nothing here derives one amount from another: SmartPay.AddCashReceive computes receivable and
 * balance from the rest and assigns them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IxsaZa.Models
{
    /// <summary>
    /// The amounts shown in the payment popup for one voucher; it is not stored. Every amount
    /// raises PropertyChanged, because the popup recalculates receivable and balance while the
    /// user types.
    /// </summary>
    public class SaleVoucherPayment : INotifyPropertyChanged
    {
        /// <summary>
        /// A plain auto-property, so changing it raises no notification.
        /// </summary>
        public string voucherid { get; set; }

        private decimal _totalamt;
        public decimal totalamt
        {
            get => _totalamt;
            set
            {
                _totalamt = value;
                OnPropertyChanged("totalamt");
            }
        }

        private decimal _totalreceived;
        public decimal totalreceived
        {
            get => _totalreceived;
            set
            {
                _totalreceived = value;
                OnPropertyChanged("totalreceived");
            }
        }

        private decimal _totaldiscount;
        public decimal totaldiscount
        {
            get => _totaldiscount;
            set
            {
                _totaldiscount = value;
                OnPropertyChanged("totaldiscount");
            }
        }

        /// <summary>
        /// AddCashReceive sets this to total less discount less net received, less this discount.
        /// For example, total 100, discount 0, received 30 and no change at 10 percent gives 70
        /// owed, 7 off and 63 receivable.
        /// </summary>
        private decimal _receivable;
        public decimal receivable
        {
            get => _receivable;
            set
            {
                _receivable = value;
                OnPropertyChanged("receivable");
            }
        }

        private decimal _receive;
        public decimal receive
        {
            get => _receive;
            set
            {
                _receive = value;
                OnPropertyChanged("receive");
            }
        }

        /// <summary>
        /// receivable minus receive. A negative value is an overpayment, which AddCashReceive
        /// records as change. For example, receivable 63 and receive 70 give -7, so change_given on
        /// the new receipt is 7.
        /// </summary>
        private decimal _balance;
        public decimal balance
        {
            get => _balance;
            set
            {
                _balance = value;
                OnPropertyChanged("balance");
            }
        }

        /// <summary>
        /// AddCashReceive subtracts this from totalreceived, so what was received counts net of
        /// change.
        /// </summary>
        private decimal _change_given;
        public decimal change_given
        {
            get => _change_given;
            set
            {
                _change_given = value;
                OnPropertyChanged("change_given");
            }
        }

        private decimal _discount_amount;
        public decimal discount_amount
        {
            get => _discount_amount;
            set
            {
                _discount_amount = value;
                OnPropertyChanged("discount_amount");
            }
        }

        /// <summary>
        /// When above zero, AddCashReceive uses it instead of discount_amount.
        /// </summary>
        private decimal _discount_percent;
        public decimal discount_percent
        {
            get => _discount_percent;
            set
            {
                _discount_percent = value;
                OnPropertyChanged("discount_percent");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setters pass their names explicitly, so the caller-name default only serves other
        /// callers. With no subscriber, nothing is invoked.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
