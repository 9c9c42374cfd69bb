using SQLite;

namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for a price level; ItemPrice rows carry one price per item and price type.
    /// </summary>
    public class PriceType
    {
        [PrimaryKey]
        public int priceid { get; set; }
        public string price_name { get; set; }
    }
}
