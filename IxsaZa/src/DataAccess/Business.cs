/*
 * Reads and writes the Business table through the shared SQLite connection. GetAsync returns the
 * first row, or null when the table is empty, and InsertAsync adds one row.
 */
using System;
using static IxsaZa.Globals.Variables;
using System.Threading.Tasks;
using IxsaZa.Models;
using System.Linq;

namespace IxsaZa.DataAccess
{
    public class Business
    {
        public static async Task<Models.Business> GetAsync()
        {
            return await SQLiteConn.Table<Models.Business>().FirstOrDefaultAsync();
        }
        public static async Task InsertAsync(Models.Business business) 
        {
            await SQLiteConn.InsertAsync(business);
        }
    }
}
