namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for one product code sold on a voucher line (voucherid, detailno).
    /// </summary>
    public class SaleVoucherDetailProductCode
    {
        public string voucherid { get; set; }
        public int detailno { get; set; }
        public string product_code { get; set; }
    }
}
