using System;
using SQLite;

namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for a sale ("s") or sale return ("r") voucher; sync records whether the row has
    /// been sent to the server. The customer, sale person, lines and receipts are loaded separately
    /// and are not stored in this row.
    /// </summary>
    public class SaleVoucherSync
    {
        /// <summary>
        /// Ids made on the device start with '@' until the server gives the voucher its own id.
        /// </summary>
        [PrimaryKey]
        public string voucherid { get; set; }
        public DateTime invdate { get; set; }
        public string invtime { get; set; }
        public string invtype { get; set; }
        public DateTime? duedate { get; set; }
        public string customerid { get; set; }
        public string salepersonid { get; set; }
        public string userid { get; set; }
        public int priceid { get; set; }
        /// <summary>
        /// "p" for a percent discount, anything else for an amount.
        /// </summary>
        public string discounttype { get; set; }
        public decimal discount_amount { get; set; }
        public decimal discount_percent { get; set; }
        public string note { get; set; }
        public int printed_count { get; set; }
        public bool svlock { get; set; }
        public bool sync { get; set; }

        [Ignore]
        public CustomerSync customer { get; set; }
        [Ignore]
        public SalePerson salePerson { get; set; }
        [Ignore]
        public SaleVoucherDetail[] voucherDetail { get; set; }
        [Ignore]
        public SaleVoucherCashReceive[] cashReceive { get; set; }
    }
}
