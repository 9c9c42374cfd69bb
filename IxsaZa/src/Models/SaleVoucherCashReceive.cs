using System;

namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for one cash receipt of a voucher, numbered by detailno within the voucher.
    /// paytype and payref name the payment service and its transaction when it was not paid in
    /// cash.
    /// </summary>
    public class SaleVoucherCashReceive
    {
        /// <summary>
        /// Null for a receipt made on the device.
        /// </summary>
        public int? cash_receive_id { get; set; }
        public string voucherid { get; set; }
        public int detailno { get; set; }
        public DateTime date { get; set; }
        public decimal receive { get; set; }
        public decimal discount { get; set; }
        public decimal change_given { get; set; }
        public string paytype { get; set; }
        public string payref { get; set; }
    }
}
