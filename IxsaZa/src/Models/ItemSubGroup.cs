using SQLite;

namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for an item subgroup; groupid is the group it belongs to.
    /// </summary>
    public class ItemSubGroup
    {
        [PrimaryKey]
        public int subgroupid { get; set; }
        public string subgroupname { get; set; }
        public int groupid { get; set; }
    }
}
