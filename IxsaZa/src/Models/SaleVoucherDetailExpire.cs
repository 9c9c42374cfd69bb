using System;

namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for the quantity of a voucher line (voucherid, detailno) sold with one expiry
    /// date, numbered by expireline within the line.
    /// </summary>
    public class SaleVoucherDetailExpire
    {
        public string voucherid { get; set; }
        public int detailno { get; set; }
        public int expireline { get; set; }
        public decimal qty { get; set; }
        /// <summary>
        /// Null until a date is picked; such rows are dropped when the line is saved.
        /// </summary>
        public DateTime? expire { get; set; }
    }
}
