/*
 * Reads, inserts and deletes the cash-receive rows attached to sale vouchers through the shared
 * SQLite connection. SaleVoucher uses it to load receipts for one voucher, all vouchers or a set
 * of voucher ids, and to replace them when a voucher is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxsaZa.Globals;
using IxsaZa.Models;

namespace IxsaZa.DataAccess
{
    public class SaleVoucherCashReceive
    {
        public static async Task<List<Models.SaleVoucherCashReceive>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.SaleVoucherCashReceive>().ToListAsync();
        }

        public static async Task<List<Models.SaleVoucherCashReceive>> GetAsync(string voucherid)
        {
            return await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherCashReceive>("SELECT * FROM SaleVoucherCashReceive WHERE voucherid=?", voucherid);
        }

        public static async Task<List<Models.SaleVoucherCashReceive>> GetByVoucherIdAsync(IEnumerable<string> voucherids)
        {
            // One placeholder per id, so three ids give IN (?,?,?), with the ids bound in order.
            var ids = voucherids.Cast<object>().ToArray();
            var query = $"SELECT * FROM SaleVoucherCashReceive WHERE voucherid IN ({string.Join(",", ids.Select(i => "?"))})";
            return await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherCashReceive>(query, ids);
        }

        public static async Task Insert(IEnumerable<Models.SaleVoucherCashReceive> cashReceives)
        {
            await Variables.SQLiteConn.InsertAllAsync(cashReceives);
        }

        public static async Task Delete(string voucherid)
        {
            // Runs the DELETE through a query call and ignores the empty result list.
            await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherCashReceive>("DELETE FROM SaleVoucherCashReceive WHERE voucherid=?", voucherid);
        }
    }
}
