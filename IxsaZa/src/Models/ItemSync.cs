namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for an item; itemid is the key, so an item is stored once.
    /// </summary>
    public class ItemSync : Item
    {
    }
}
