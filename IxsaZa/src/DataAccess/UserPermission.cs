/*
 * Reads user permission rows from the shared SQLite connection, either all of them or those of one
 * userid, and inserts a batch of them.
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
	public class UserPermission
	{
		public static async Task<List<Models.UserPermission>> GetAsync()
		{
			return await Variables.SQLiteConn.Table<Models.UserPermission>().ToListAsync();
		}
		public static async Task<List<Models.UserPermission>> GetAsync(string userid)
		{
			// Returns every permission row of the user; an unknown userid gives an empty list.
			return await Variables.SQLiteConn.QueryAsync<Models.UserPermission>("SELECT * FROM UserPermission WHERE userid=?", userid);
		}
		public static async Task InsertAsync(IEnumerable<Models.UserPermission> userPermissions)
		{
			await Variables.SQLiteConn.InsertAllAsync(userPermissions);
		}
	}
}
