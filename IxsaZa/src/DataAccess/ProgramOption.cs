/*
 * Reads and bulk-inserts ProgramOption rows. GetAsync(optionid) returns the first row with that
 * optionid, or null when none exists.
 */
using static IxsaZa.Globals.Variables;
using System.Threading.Tasks;
using IxsaZa.Models;
using System.Collections.Generic;
using System.Linq;

namespace IxsaZa.DataAccess
{
    public class ProgramOption
    {
        public static async Task<List<Models.ProgramOption>> GetAsync()
        {
            return await SQLiteConn.Table<Models.ProgramOption>().ToListAsync();
        }
        public static async Task<Models.ProgramOption> GetAsync(string optionid) 
        {
            return (await SQLiteConn.QueryAsync<Models.ProgramOption>("SELECT * FROM ProgramOption WHERE optionid=?", optionid))?.FirstOrDefault();
        }
        public static async Task InsertAsync(IEnumerable<Models.ProgramOption> poptions)
        {
            await SQLiteConn.InsertAllAsync(poptions);
        }
    }
}
