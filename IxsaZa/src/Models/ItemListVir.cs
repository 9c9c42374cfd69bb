namespace IxsaZa.Models
{
    /// <summary>
    /// An item as listed for sale: price is the price of the selected price type, and itemname is
    /// the name with its unit, e.g. "Soap/pcs".
    /// </summary>
    public class ItemListVir : Item
    {
        public decimal price { get; set; }
        public string itemname { get; set; }
    }
}
