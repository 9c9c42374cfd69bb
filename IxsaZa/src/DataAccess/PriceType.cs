/*
 * Lists all PriceType rows or inserts a batch of them through the shared SQLite connection.
 */
using static IxsaZa.Globals.Variables;
using System.Threading.Tasks;
using IxsaZa.Models;
using System.Collections.Generic;

namespace IxsaZa.DataAccess
{
    public class PriceType
    {
        public static async Task<List<Models.PriceType>> GetAsync()
        {
            return await SQLiteConn.Table<Models.PriceType>().ToListAsync();
        }
        public static async Task InsertAsync(IEnumerable<Models.PriceType> pricetypes)
        {
            await SQLiteConn.InsertAllAsync(pricetypes);
        }
    }
}
