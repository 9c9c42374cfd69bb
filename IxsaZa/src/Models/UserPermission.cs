namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for what a user may do on one form, e.g. formid "SaleVoucher".
    /// </summary>
    public class UserPermission
    {
        public string userid { get; set; }
        public string formid { get; set; }
        public bool allow_to_delete { get; set; }
        public bool allow_to_unlock { get; set; }
        public bool allow_to_edit { get; set; }
    }
}
