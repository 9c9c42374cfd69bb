/*
 * Wraps access to the CustomerSync table on the shared SQLite connection in static async methods.
 * Lookups by numeric id or by customerid return the first matching row or null. GetUnsync picks
 * rows whose sync flag is 0, and UpdateSyncAsync writes only that flag back by customerid.
 * UpdateAsync and DeleteAsync(int) go through the row's primary key.
 */
using static IxsaZa.Globals.Variables;
using System.Threading.Tasks;
using IxsaZa.Models;
using System.Collections.Generic;
using System.Linq;

namespace IxsaZa.DataAccess
{
    public class Customer
    {
        public static async Task<List<CustomerSync>> GetAsync() 
        {
            return await SQLiteConn.Table<CustomerSync>().ToListAsync();
        }
        public static async Task<CustomerSync> GetAsync(int id)
        {
            return (await SQLiteConn.QueryAsync<CustomerSync>("SELECT * FROM CustomerSync WHERE id=?", id))?.FirstOrDefault();
        }
        public static async Task<CustomerSync> GetAsync(string customerid)
        {
            return (await SQLiteConn.QueryAsync<CustomerSync>("SELECT * FROM CustomerSync WHERE customerid=?", customerid))?.FirstOrDefault();
        }
        public static async Task<List<CustomerSync>> GetByVoucherIdAsync(IEnumerable<string> voucherids)
        {
            // Inlines the IDs as quoted literals, doubling each single quote so O'B becomes
            // 'O''B', and a null ID becomes ''. The subquery returns each customer once even when
            // several vouchers share it. An empty collection gives IN (), which SQLite treats as
            // matching nothing.
            var sql = $"SELECT * FROM CustomerSync WHERE customerid IN (SELECT customerid FROM SaleVoucherSync WHERE voucherid IN ({string.Join(",", voucherids.Select(i => $"'{i?.Replace("'", "''")}'"))}))";

            var customers = await SQLiteConn.QueryAsync<CustomerSync>(sql);

            return customers;
        }
        public static async Task<List<CustomerSync>> GetUnsync() 
        {
            return await SQLiteConn.QueryAsync<CustomerSync>("SELECT * FROM CustomerSync WHERE sync=0");
        }
        public static async Task InsertAsync(CustomerSync customer)
        {
            await SQLiteConn.InsertAsync(customer);
        }
        public static async Task InsertAsync(IEnumerable<CustomerSync> customers)
        {
            await SQLiteConn.InsertAllAsync(customers);
        }
        public static async Task UpdateAsync(CustomerSync customer)
        {
            await SQLiteConn.UpdateAsync(customer);
        }
        public static async Task UpdateSyncAsync(CustomerSync customer)
        {
            // Only the sync column changes. Every row with this customerid gets the value, and
            // nothing changes when no row matches.
            await SQLiteConn.ExecuteAsync("UPDATE CustomerSync SET sync=? WHERE customerid=?", customer.sync, customer.customerid);
        }
        public static async Task DeleteAsync(int id)
        {
            await SQLiteConn.DeleteAsync<CustomerSync>(id);
        }
        public static async Task DeleteAsync(string customerid)
        {
            await SQLiteConn.ExecuteAsync("DELETE FROM CustomerSync WHERE customerid=?", customerid);
        }
    }
}
