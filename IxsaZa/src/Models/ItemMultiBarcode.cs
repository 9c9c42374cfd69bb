using System;
using SQLite;

namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for an extra barcode of an item; product_barcode is the item's own barcode.
    /// </summary>
    public class ItemMultiBarcode
    {
        [PrimaryKey]
        public Guid rowid { get; set; }
        public string product_barcode { get; set; }
        public string barcode { get; set; }
    }
}
