/*
 * Customer row for a SQLite table, adding an auto-incremented key and a sync flag.
 */
using SQLite;

namespace IxsaZa.Models
{
    public class CustomerSync : Customer
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        public bool sync { get; set; }
    }
}
