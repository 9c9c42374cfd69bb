/*
 * Reads and writes SmartPay records in the shared SQLite connection: all rows, one by payname,
 * inserts, an update and a delete by key.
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
	public class SmartPay
	{
		public static async Task<List<Models.SmartPay>> GetAsync()
		{
			return await Variables.SQLiteConn.Table<Models.SmartPay>().ToListAsync();
		}
		public static async Task<Models.SmartPay> GetAsync(string payname)
		{
			// Queries the table SmartPaySync by name and returns the first match, or null when no
			// row has this payname.
			return (await Variables.SQLiteConn.QueryAsync<Models.SmartPay>("SELECT * FROM SmartPaySync WHERE payname=?", payname))?.FirstOrDefault();
		}
		public static async Task InsertAsync(Models.SmartPay smartPay)
		{
			await Variables.SQLiteConn.InsertAsync(smartPay);
		}
		public static async Task InsertAsync(IEnumerable<Models.SmartPay> smartPays)
		{
			await Variables.SQLiteConn.InsertAllAsync(smartPays);
		}
		public static async Task UpdateAsync(Models.SmartPay smartPay)
		{
			await Variables.SQLiteConn.UpdateAsync(smartPay);
		}
		public static async Task DeleteAsync(string payname)
		{
			// The value is used as the primary key of the SmartPay mapping.
			await Variables.SQLiteConn.DeleteAsync<Models.SmartPay>(payname);
		}
	}
}
