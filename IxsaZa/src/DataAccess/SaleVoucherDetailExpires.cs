/*
 * Reads, inserts and deletes SaleVoucherDetailExpire rows in the shared SQLite connection, keyed
 * by voucher id.
 */
using IxsaZa.Globals;
using IxsaZa.Models;
using IxsaZa.Resources;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IxsaZa.DataAccess
{
	public class SaleVoucherDetailExpires
	{
		public static async Task<List<SaleVoucherDetailExpire>> GetByVoucherIdAsync(IEnumerable<string> voucherids)
		{
			// One placeholder per id keeps the values parameterised: ids "a" and "b" give IN
			// (?,?). voucherids is enumerated twice, so it must yield the same items both times.
			var sqlString = $"SELECT * FROM SaleVoucherDetailExpire WHERE voucherid IN ({string.Join(",", voucherids.Select(i => "?"))})";
			return await Variables.SQLiteConn.QueryAsync<SaleVoucherDetailExpire>(sqlString, voucherids.Cast<object>().ToArray());
		}

		public static async Task Insert(IEnumerable<SaleVoucherDetailExpire> expires)
		{
			await Variables.SQLiteConn.InsertAllAsync(expires);
		}
		public static async Task Delete(string voucherid)
		{
			// Removes every row for that voucher.
			await Variables.SQLiteConn.QueryAsync<SaleVoucherDetailExpire>("DELETE FROM SaleVoucherDetailExpire WHERE voucherid=?", voucherid);
		}
	}
}
