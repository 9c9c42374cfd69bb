using SQLite;

namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for an item group.
    /// </summary>
    public class ItemGroup
    {
        [PrimaryKey]
        public int groupid { get; set; }
        public string group_name { get; set; }
    }
}
