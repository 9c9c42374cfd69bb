/*
 * Lists and bulk-inserts ItemMultiBarcode rows. It also finds one row by matching its rowid column
 * against a Guid, returning the first match or null.
 */
using static IxsaZa.Globals.Variables;
using System.Threading.Tasks;
using IxsaZa.Models;
using System.Collections.Generic;
using System.Linq;
using System;

namespace IxsaZa.DataAccess
{
    public class ItemMultiBarcode
    {
        public static async Task<List<Models.ItemMultiBarcode>> GetAsync()
        {
            return await SQLiteConn.Table<Models.ItemMultiBarcode>().ToListAsync();
        }
        public static async Task<Models.ItemMultiBarcode> GetAsync(Guid rowid)
        {
            return (await SQLiteConn.QueryAsync<Models.ItemMultiBarcode>("SELECT * FROM ItemMultiBarcode WHERE rowid=?", rowid))?.FirstOrDefault();
        }
        public static async Task InsertAsync(IEnumerable<Models.ItemMultiBarcode> ItemMultiBarcode)
        {
            // InsertAllAsync runs the whole batch in one transaction by default.
            await SQLiteConn.InsertAllAsync(ItemMultiBarcode);
        }
    }
}
