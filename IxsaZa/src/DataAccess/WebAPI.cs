/*
 * Wraps one shared HttpClient with a 30-minute timeout for REST calls to Variables.URL plus /api/.
 * Get and Post deserialize JSON into T with Newtonsoft, while Put and Delete report only success.
 * A failed status becomes default(T) or false rather than an exception. The database-name and
 * stock-balance helpers instead use GetStringAsync, which throws on a failed status; only the
 * WithError variant catches it.
 */
using IxsaZa.Globals;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace IxsaZa.DataAccess
{
	public class WebAPI
	{
		public static HttpClient client = new HttpClient() { Timeout = TimeSpan.FromMinutes(30) };
		public static async Task<T> GetDataAsync<T>(string apiName, object id = null)
		{
			// For apiName "item" and id 5 the URL is {URL}/api/item/5; without an id, no trailing
			// slash is added.
			var url = (Variables.URL + "/api/" + apiName) + (id != null ? "/" + id?.ToString() : "");
			var response = await client.GetAsync(url);
			if (response.IsSuccessStatusCode)
			{
				// A string T gets the raw body; any other T is deserialized from the response
				// stream.
				if (typeof(T) == typeof(string))
				{
					return (T)(object)await response.Content.ReadAsStringAsync();
				}
				else
				{
					var serilizer = new JsonSerializer();
					using (var s = await response.Content.ReadAsStreamAsync())
					using (var sr = new StreamReader(s))
					using (var reader = new JsonTextReader(sr))
						return serilizer.Deserialize<T>(reader);
				}
			}
			return default(T);
		}
		public static async Task<string> GetDatabaseName(string ip)
		{
			var url = $"{ip}/api/database";
			return await client.GetStringAsync(url);
		}
		/// <summary>
		/// Takes a base address instead of Variables.URL, and returns the error message rather than
		/// throwing.
		/// </summary>
		public static async Task<(string dbname, string err)> GetDatabaseNameWithError(string ip)
		{
			var url = $"{ip}/api/database";
			try
			{
				var dbname = await client.GetStringAsync(url);
				return (dbname, null);
			}
			catch (Exception e) { return (null, Helpers.Logger.GetInnerMessage(e)); }
		}
		public static async Task<decimal?> GetStockBalance(int itemid)
		{
			var url = $"{Variables.URL}/api/item/getstockbalance/{itemid}";
			var response = await client.GetStringAsync(url);
			// decimal.Parse uses the current culture and throws on a non-numeric body, so the
			// nullable result is never null here.
			return decimal.Parse(response);
		}
		public static async Task<T> PostDataAsync<T>(string apiName, object data)
		{
			var url = $"{Variables.URL}/api/{apiName}";
			StringContent content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
			var response = await client.PostAsync(url, content);
			// For a bool T the success flag is the result; otherwise a successful body is
			// deserialized and a failure gives default(T).
			if (typeof(T) != typeof(bool))
			{
				if (response.IsSuccessStatusCode)
				{
					var serilizer = new JsonSerializer();
					using (var s = await response.Content.ReadAsStreamAsync())
					using (var sr = new StreamReader(s))
					using (var reader = new JsonTextReader(sr))
						return serilizer.Deserialize<T>(reader);
				}
			}
			else if (typeof(T) == typeof(bool))
			{
				return (T)(object)(response.IsSuccessStatusCode);
			}
			return default(T);
		}
		public static async Task<bool> PutDataAsync(string apiName, object data)
		{
			var url = $"{Variables.URL}/api/{apiName}";
			StringContent content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
			var response = await client.PutAsync(url, content);
			return response.IsSuccessStatusCode;
		}
		public static async Task<bool> DeleteDataAsync(string apiName, object id)
		{
			var url = $"{Variables.URL}/api/{apiName}/{id?.ToString()}";
			var response = await client.DeleteAsync(url);
			return response.IsSuccessStatusCode;
		}
	}
}
