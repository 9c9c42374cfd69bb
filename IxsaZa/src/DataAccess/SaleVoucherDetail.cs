/*
 * Reads and writes voucher detail rows in the shared SQLite connection. On reads it attaches each
 * row's item, product codes and expiry records, loaded with one query per table for the requested
 * vouchers and matched in memory. Insert writes the details, then replaces the product code and
 * expiry rows of the first detail's voucher with those the details carry.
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
	public class SaleVoucherDetail
	{
		public static async Task<List<Models.SaleVoucherDetail>> GetAsync()
		{
			return await Variables.SQLiteConn.Table<Models.SaleVoucherDetail>().ToListAsync();
		}
		public static async Task<List<Models.SaleVoucherDetail>> GetAsync(string voucherid)
		{
			var details = await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherDetail>("SELECT * FROM SaleVoucherDetail WHERE voucherid=?", voucherid);
			var items = await DataAccess.Item.GetByVoucherIdAsync(new string[] { voucherid });
			var proCodes = await DataAccess.SaleVoucherDetailProductCode.GetByVoucherIdAsync(new string[] { voucherid });
			var expires = await DataAccess.SaleVoucherDetailExpires.GetByVoucherIdAsync(new string[] { voucherid });
			foreach (var detail in details)
			{
				// Rows without an itemid get no item, product codes or expires attached.
				if (detail.itemid != null)
				{
					detail.item = items.Find(i => i.itemid == detail.itemid);
					// Product codes and expires belong to a detail by the pair voucherid and
					// detailno; a detail with none gets an empty array.
					detail.productCodes = proCodes.FindAll(i => i.voucherid == detail.voucherid && i.detailno == detail.detailno).ToArray();
					detail.expires = expires.FindAll(i => i.voucherid == detail.voucherid && i.detailno == detail.detailno).ToArray();
				}
			}
			return details;
		}
		public static async Task<List<Models.SaleVoucherDetail>> GetByVoucherIdAsync(IEnumerable<string> voucherids)
		{
			// One ? placeholder per id, e.g. three ids give IN (?,?,?); the ids are passed as
			// parameters in the same order.
			var sqlString = $"SELECT * FROM SaleVoucherDetail WHERE voucherid IN ({string.Join(",", voucherids.Select(i => "?"))})";
			var details = await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherDetail>(sqlString, voucherids.Cast<object>().ToArray());
			var items = await DataAccess.Item.GetByVoucherIdAsync(voucherids);
			var proCodes = await DataAccess.SaleVoucherDetailProductCode.GetByVoucherIdAsync(voucherids);
			var expires = await DataAccess.SaleVoucherDetailExpires.GetByVoucherIdAsync(voucherids);
			foreach (var detail in details)
			{
				if (detail.itemid != null)
				{
					detail.item = items.Find(i => i.itemid == detail.itemid);
					detail.productCodes = proCodes.FindAll(i => i.voucherid == detail.voucherid && i.detailno == detail.detailno).ToArray();
					detail.expires = expires.FindAll(i => i.voucherid == detail.voucherid && i.detailno == detail.detailno).ToArray();
				}
			}
			return details;
		}
		public static async Task Insert(IEnumerable<Models.SaleVoucherDetail> details)
		{
			try
			{
				// An empty list writes nothing and leaves existing product codes and expires
				// untouched.
				if (details.Count() == 0)
					return;
				await Variables.SQLiteConn.InsertAllAsync(details);
				var voucherid = details.FirstOrDefault()?.voucherid;
				// Only the first detail's voucher has its old product codes and expires cleared
				// before the new ones are written.
				await DataAccess.SaleVoucherDetailProductCode.Delete(voucherid);
				await DataAccess.SaleVoucherDetailExpires.Delete(voucherid);
				foreach (var detail in details)
				{
					await DataAccess.SaleVoucherDetailProductCode.Insert(detail.productCodes);
					await DataAccess.SaleVoucherDetailExpires.Insert(detail.expires);
				}
			}
			catch
			{
			}
		}
		public static async Task Delete(string voucherid)
		{
			// Removes only the detail rows; the voucher's product codes and expires are left for
			// their own Delete.
			await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherDetail>("DELETE FROM SaleVoucherDetail WHERE voucherid=?", voucherid);
		}
	}
}
