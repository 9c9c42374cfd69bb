using System;

namespace IxsaZa.Models
{
    /// <summary>
    /// One row of the voucher list; the amounts of a return ("r") are negative.
    /// </summary>
    public class VoucherView
    {
        public string voucherid { get; set; }
        public DateTime invdate { get; set; }
        public string invtype { get; set; }
        public string customer_name { get; set; }
        public string saleperson_name { get; set; }
        public decimal vamt { get; set; }
        public decimal discount_amount { get; set; }
        public decimal receive { get; set; }
        public decimal balance { get; set; }
        public bool sync { get; set; }
    }
}
