/*
 * Loads and stores UserSync rows in the shared SQLite connection. Both single-user lookups fetch
 * the user's permissions from UserPermission and attach them as an array before returning.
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
	public class User
	{
		public static async Task<List<UserSync>> GetAsync()
		{
			return await Variables.SQLiteConn.Table<UserSync>().ToListAsync();
		}
		/// <summary>
		/// Looks up by primary key; any exception from the lookup or from the permission load is
		/// swallowed and yields null.
		/// </summary>
		public static async Task<UserSync> GetAsync(string userid)
		{
			try
			{
				UserSync user = await Variables.SQLiteConn.GetAsync<UserSync>(userid);
				if (user != null)
				{
					var permissions = await DataAccess.UserPermission.GetAsync(user.userid);
					user.permissions = permissions.ToArray();
				}
				return user;
			}
			catch
			{

			}
			return null;
		}
		/// <summary>
		/// Matches both userid and password; with no match it returns null and loads no
		/// permissions.
		/// </summary>
		public static async Task<UserSync> GetAsync(string userid, string password)
		{
			var users = await Variables.SQLiteConn.QueryAsync<UserSync>("SELECT * FROM UserSync WHERE userid=? AND password=?", userid, password);
			var user = users.FirstOrDefault();
			if (user != null)
			{
				var permissions = await DataAccess.UserPermission.GetAsync(user.userid);
				user.permissions = permissions.ToArray();
			}
			return user;
		}
		public static async Task InsertAsync(IEnumerable<UserSync> users)
		{
			await Variables.SQLiteConn.InsertAllAsync(users);
		}
		public static async Task DeleteAsync(string userid)
		{
			await Variables.SQLiteConn.DeleteAsync<UserSync>(userid);
		}
	}
}
