/*
 * Reads and bulk-inserts ItemPrice rows, each linking an itemid to a priceid. The one-item
 * overload feeds Item.GetWithChildrenAsync and returns an empty list when the item has no prices.
 */
using static IxsaZa.Globals.Variables;
using System.Threading.Tasks;
using IxsaZa.Models;
using System.Collections.Generic;
using System.Linq;

namespace IxsaZa.DataAccess
{
    public class ItemPrice
    {
        public static async Task<Models.ItemPrice> GetAsync(int itemid, int priceid) 
        {
            // When several rows share this itemid and priceid, the first row the query returns
            // wins. When none matches, the result is null.
            return (await SQLiteConn.QueryAsync<Models.ItemPrice>("SELECT * FROM ItemPrice WHERE itemid=? AND priceid=?", itemid, priceid)).FirstOrDefault();
        }
        public static async Task<List<Models.ItemPrice>> GetAsync()
        {
            return await SQLiteConn.Table<Models.ItemPrice>().ToListAsync();
        }
        public static async Task<List<Models.ItemPrice>> GetAsync(int itemid)
        {
            return await SQLiteConn.QueryAsync<Models.ItemPrice>("SELECT * FROM ItemPrice WHERE itemid=?", itemid);
        }
        public static async Task InsertAsync(IEnumerable<Models.ItemPrice> itemPrices)
        {
            await SQLiteConn.InsertAllAsync(itemPrices);
        }
    }
}
