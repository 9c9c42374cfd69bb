using SQLite;

namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for a user who may log in on the device. password holds the hash the server
    /// sends, Base64 of the MD5 of the UTF-8 password, and is compared as it is.
    /// </summary>
    public class UserSync
    {
        [PrimaryKey]
        public string userid { get; set; }
        public string username { get; set; }
        public string password { get; set; }

        /// <summary>
        /// Sent nested in the user by the server and stored in the UserPermission table.
        /// </summary>
        [Ignore]
        public UserPermission[] permissions { get; set; }
    }
}
