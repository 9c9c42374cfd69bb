using SQLite;

namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for one line of a voucher, numbered by detailno within the voucher. lineamount is
    /// price times qty, less the discount, plus the tax.
    /// </summary>
    public class SaleVoucherDetail
    {
        public string voucherid { get; set; }
        public int detailno { get; set; }
        /// <summary>
        /// Null when the line has no item.
        /// </summary>
        public int? itemid { get; set; }
        public int priceid { get; set; }
        public string item_name { get; set; }
        public string product_barcode { get; set; }
        public decimal price { get; set; }
        public decimal qty { get; set; }
        public decimal discount { get; set; }
        public decimal tax { get; set; }
        public decimal lineamount { get; set; }
        public decimal cost { get; set; }

        [Ignore]
        public Item item { get; set; }
        [Ignore]
        public SaleVoucherDetailProductCode[] productCodes { get; set; }
        [Ignore]
        public SaleVoucherDetailExpire[] expires { get; set; }
    }
}
