/*
 * Lists, fetches and bulk-inserts ItemGroup rows. GetAsync(groupid) turns sqlite-net's exception
 * for a missing key into null. InsertAsync hands the whole batch to InsertAllAsync, which runs it
 * in one transaction.
 */
using static IxsaZa.Globals.Variables;
using System.Threading.Tasks;
using IxsaZa.Models;
using System.Collections.Generic;
using System.Linq;
using System;

namespace IxsaZa.DataAccess
{
    public class ItemGroup
    {
        public static async Task<List<Models.ItemGroup>> GetAsync()
        {
            return await SQLiteConn.Table<Models.ItemGroup>().ToListAsync();
        }
        public static async Task<Models.ItemGroup> GetAsync(int groupid)
        {
            try
            {
                return await SQLiteConn.GetAsync<Models.ItemGroup>(groupid);
            }
            catch
            {
                return null;
            }
        }
        public static async Task InsertAsync(IEnumerable<Models.ItemGroup> igroups)
        {
            await SQLiteConn.InsertAllAsync(igroups);
        }
    }
}
