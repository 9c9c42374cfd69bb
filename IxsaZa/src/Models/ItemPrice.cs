namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for the price of one item at one price type; discount and tax are the defaults
    /// for a sale line.
    /// </summary>
    public class ItemPrice
    {
        public int itemid { get; set; }
        public int priceid { get; set; }
        public decimal price { get; set; }
        public decimal discount { get; set; }
        public decimal tax { get; set; }
    }
}
