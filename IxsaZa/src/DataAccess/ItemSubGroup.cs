/*
 * Lists, fetches and bulk-inserts ItemSubGroup rows. GetAsync(subgroupid) returns null instead of
 * throwing when the key is missing. The class is internal, so only code in this assembly, such as
 * Item, can call it.
 */
using static IxsaZa.Globals.Variables;
using System.Threading.Tasks;
using IxsaZa.Models;
using System.Collections.Generic;
using System.Linq;
using System;

namespace IxsaZa.DataAccess
{
    class ItemSubGroup
    {
        public static async Task<List<Models.ItemSubGroup>> GetAsync()
        {
            return await SQLiteConn.Table<Models.ItemSubGroup>().ToListAsync();
        }
        public static async Task<Models.ItemSubGroup> GetAsync(int subgroupid)
        {
            try
            {
                return await SQLiteConn.GetAsync<Models.ItemSubGroup>(subgroupid);
            }
            catch
            {
                return null;
            }
        }
        public static async Task InsertAsync(IEnumerable<Models.ItemSubGroup> isubgroups)
        {
            await SQLiteConn.InsertAllAsync(isubgroups);
        }
    }
}
