/*
 * Reads and writes ItemSync rows and attaches their group, subgroup and price rows. Plain GetAsync
 * returns bare rows. The WithChildren variants fill itemGroup, itemSubGroup and itemPrices through
 * the ItemGroup, ItemSubGroup and ItemPrice accessors, either for all items at once or for one
 * item by itemid.
 */
using static IxsaZa.Globals.Variables;
using System.Threading.Tasks;
using IxsaZa.Models;
using System.Collections.Generic;
using System.Linq;
using System;

namespace IxsaZa.DataAccess
{
    public class Item
    {
        public static async Task<List<ItemSync>> GetAsync() 
        {
            return await SQLiteConn.Table<ItemSync>().ToListAsync();
        }
        public static async Task<ItemSync> GetAsync(int itemid) 
        {
            try { 
                return await SQLiteConn.GetAsync<ItemSync>(itemid);
            }
            catch
            {
                return null;
            }
        }
        public static async Task<List<ItemSync>> GetWithChildrenAsync() 
        { 
            // Runs four full-table reads, then joins in memory. Find and FindAll scan the lists
            // once per item, so the work grows with the number of items times the number of
            // groups, subgroups and prices.
            var items = await GetAsync();
            var groups = await ItemGroup.GetAsync();
            var subGroups = await ItemSubGroup.GetAsync();
            var prices = await ItemPrice.GetAsync();

            items.ForEach(i => {
                // itemGroup stays null when no group matches the item's groupid.
                i.itemGroup = groups.Find(g => g.groupid == i.groupid);
                // A missing subgroup becomes an empty-named placeholder, so itemSubGroup is never
                // null here. itemPrices is an empty array when the item has no prices.
                i.itemSubGroup = subGroups.Find(g => g.subgroupid == i.subgroupid) ?? new Models.ItemSubGroup() { subgroupname="" };
                i.itemPrices = prices.FindAll(p => p.itemid == i.itemid).ToArray();
            });

            return items; 
        }
        public static async Task<ItemSync> GetWithChildrenAsync(int itemid) 
        {
            try
            {
                // GetAsync throws when no item has this key, so the outer catch returns null for a
                // missing item or a failed price query. Unlike the list version, a missing
                // subgroup leaves itemSubGroup null here.
                var item = await SQLiteConn.GetAsync<ItemSync>(itemid);
                if (item == null)
                {
                    return null;
                }
                item.itemGroup = await ItemGroup.GetAsync(item.groupid);
                item.itemSubGroup = await ItemSubGroup.GetAsync(item.subgroupid);
                var prices = await ItemPrice.GetAsync(item.itemid);
                item.itemPrices = prices.ToArray();
                return item;
            }
            catch { }
            return null;
        }
        public static async Task<List<ItemSync>> GetByVoucherIdAsync(IEnumerable<string> voucherids)
        {
            // Uses the same quoting as the customer query. The subquery yields each item once even
            // when several detail lines hold it.
            var sql = $"SELECT * FROM ItemSync WHERE itemid IN (SELECT itemid FROM SaleVoucherDetail WHERE voucherid IN ({string.Join(",", voucherids.Select(i => $"'{i?.Replace("'", "''")}'"))}))";

            var items = await SQLiteConn.QueryAsync<ItemSync>(sql);

            return items;
        }
        public static async Task InsertAsync(IEnumerable<ItemSync> items)
        {
            await SQLiteConn.InsertAllAsync(items);
        }
        public static async Task UpdateAsync(ItemSync item) 
        {
            await SQLiteConn.UpdateAsync(item);
        }
        public static async Task DeleteAsync(int itemid)
        {
            await SQLiteConn.DeleteAsync<ItemSync>(itemid);
        }
    }
}
