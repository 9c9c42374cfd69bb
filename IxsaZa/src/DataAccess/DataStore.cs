/*
 * Keeps keyed string data in the DataStore table. SaveAsync inserts or replaces by primary key,
 * GetDataAsync returns the row's data or null, and DeleteAsync removes the row.
 */
using static IxsaZa.Globals.Variables;
using System.Threading.Tasks;
using IxsaZa.Models;

namespace IxsaZa.DataAccess
{
    public class DataStore
    {
        public static async Task<string> GetDataAsync(string dataId)
        {
            try
            {
                // sqlite-net's GetAsync throws when no row has the key, so the catch turns a
                // missing key, or any other failure, into null.
                return (await SQLiteConn.GetAsync<Models.DataStore>(dataId))?.data;
            }
            catch
            {
                return null;
            }
        }
        public static async Task SaveAsync(Models.DataStore data)
        {
            await SQLiteConn.InsertOrReplaceAsync(data);
        }
        public static async Task DeleteAsync(string dataId)
        {
            await SQLiteConn.DeleteAsync<Models.DataStore>(dataId);
        }
    }
}
