using SQLite;

namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for a sale person; sync records whether the row has been sent to the server.
    /// </summary>
    public class SalePerson
    {
        /// <summary>
        /// The local auto-increment key is separate from salepersonid.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string salepersonid { get; set; }
        public string name { get; set; }
        public bool sync { get; set; }
    }
}
