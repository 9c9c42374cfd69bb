namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for a form that permissions are given on.
    /// </summary>
    public class UserForm
    {
        public string formid { get; set; }
    }
}
