/*
 * Reads and writes SalePerson rows through the shared async SQLite connection in
 * Variables.SQLiteConn. Whole-table reads, inserts, updates and key deletes go through the table
 * mapping. Lookups by salepersonid, by unsynced state (sync=0) and by voucher use raw SQL.
 * SaleVoucher calls these lookups to attach a sales person to each voucher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxsaZa.Globals;
using IxsaZa.Models;

namespace IxsaZa.DataAccess
{
    public class SalePerson
    {
        public static async Task<List<Models.SalePerson>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.SalePerson>().ToListAsync();
        }

        /// <summary>
        /// Returns the first row whose salepersonid equals id, or null when none matches; the
        /// string overload below runs the same SQL with a string parameter.
        /// </summary>
        public static async Task<Models.SalePerson> GetAsync(int id)
        {
            return (await Variables.SQLiteConn.QueryAsync<Models.SalePerson>("SELECT * FROM SalePerson WHERE salepersonid=?", id))?.FirstOrDefault();
        }

        public static async Task<Models.SalePerson> GetAsync(string salePersonid)
        {
            return (await Variables.SQLiteConn.QueryAsync<Models.SalePerson>("SELECT * FROM SalePerson WHERE salepersonid=?", salePersonid))?.FirstOrDefault();
        }

        /// <summary>
        /// Emits one placeholder per voucher id, so two ids give IN (?,?), and passes the object
        /// array as the parameter list; the subquery picks the sales persons named on those
        /// vouchers in SaleVoucherSync.
        /// </summary>
        public static async Task<List<Models.SalePerson>> GetByVoucherIdAsync(IEnumerable<string> voucherids)
        {
            var ids = voucherids.Cast<object>().ToArray();
            var query = $"SELECT * FROM SalePerson WHERE salepersonid IN (SELECT salepersonid FROM SaleVoucherSync WHERE voucherid IN ({string.Join(",", ids.Select(i => "?"))}))";
            return await Variables.SQLiteConn.QueryAsync<Models.SalePerson>(query, ids);
        }

        public static async Task<List<Models.SalePerson>> GetUnsync()
        {
            return await Variables.SQLiteConn.QueryAsync<Models.SalePerson>("SELECT * FROM SalePerson WHERE sync=0");
        }

        public static async Task InsertAsync(Models.SalePerson salePerson)
        {
            await Variables.SQLiteConn.InsertAsync(salePerson);
        }

        public static async Task InsertAsync(IEnumerable<Models.SalePerson> salePerson)
        {
            await Variables.SQLiteConn.InsertAllAsync(salePerson);
        }

        public static async Task UpdateAsync(Models.SalePerson salePerson)
        {
            await Variables.SQLiteConn.UpdateAsync(salePerson);
        }

        /// <summary>
        /// Deletes by the mapped primary key, whereas the string overload matches the salepersonid
        /// column with SQL.
        /// </summary>
        public static async Task DeleteAsync(int id)
        {
            await Variables.SQLiteConn.DeleteAsync<Models.SalePerson>(id);
        }

        public static async Task DeleteAsync(string salePersonid)
        {
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM SalePerson WHERE salepersonid=?", salePersonid);
        }
    }
}
