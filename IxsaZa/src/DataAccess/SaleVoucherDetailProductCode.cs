/*
 * Reads product code rows of sale voucher details from the shared SQLite connection, either all of
 * them or by voucher, and inserts or deletes them. SaleVoucherDetail loads them with
 * GetByVoucherIdAsync and replaces them with Delete followed by Insert.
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
	public class SaleVoucherDetailProductCode
	{
		public static async Task<List<Models.SaleVoucherDetailProductCode>> GetAsync()
		{
			return await Variables.SQLiteConn.Table<Models.SaleVoucherDetailProductCode>().ToListAsync();
		}
		public static async Task<List<Models.SaleVoucherDetailProductCode>> GetAsync(string voucherid)
		{
			return await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherDetailProductCode>("SELECT * FROM SaleVoucherDetailProductCode WHERE voucherid=?", voucherid);
		}
		public static async Task<List<Models.SaleVoucherDetailProductCode>> GetByVoucherIdAsync(IEnumerable<string> voucherids)
		{
			// Builds one ? per voucher id so the ids travel as bound parameters, e.g. two ids give
			// IN (?,?).
			var sqlString = $"SELECT * FROM SaleVoucherDetailProductCode WHERE voucherid IN ({string.Join(",", voucherids.Select(i => "?"))})";
			return await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherDetailProductCode>(sqlString, voucherids.Cast<object>().ToArray());
		}
		public static async Task Insert(IEnumerable<Models.SaleVoucherDetailProductCode> productCodes)
		{
			await Variables.SQLiteConn.InsertAllAsync(productCodes);
		}
		public static async Task Delete(string voucherid)
		{
			// Deletes every code of the voucher, whatever its detailno.
			await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherDetailProductCode>("DELETE FROM SaleVoucherDetailProductCode WHERE voucherid=?", voucherid);
		}
	}
}
