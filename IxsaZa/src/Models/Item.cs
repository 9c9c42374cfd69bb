using SQLite;

namespace IxsaZa.Models
{
    /// <summary>
    /// An item as the server sends it; the names are the serialized names. The group, subgroup and
    /// prices are filled after loading and are not stored with the item.
    /// </summary>
    public class Item
    {
        /// <summary>
        /// The key of the ItemSync table.
        /// </summary>
        [PrimaryKey]
        public int itemid { get; set; }
        public string item_name { get; set; }
        public string product_barcode { get; set; }
        public string unit { get; set; }
        public string item_type { get; set; }
        public int groupid { get; set; }
        public int subgroupid { get; set; }
        /// <summary>
        /// True when the item is sold by expiry date instead of by product code.
        /// </summary>
        public bool expire { get; set; }
        public decimal minimumqty { get; set; }
        public bool? lock_ { get; set; }
        public bool? is_selected_to_print { get; set; }
        public int? parent_itemid { get; set; }
        public decimal? parent_require_qty { get; set; }
        public int? costing_itemid { get; set; }
        public decimal? costing_require_qty { get; set; }
        public int? costing_sorting_no { get; set; }

        [Ignore]
        public ItemGroup itemGroup { get; set; }
        [Ignore]
        public ItemSubGroup itemSubGroup { get; set; }
        [Ignore]
        public ItemPrice[] itemPrices { get; set; }
    }
}
