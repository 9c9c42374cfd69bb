/*
 * Manages sale vouchers in local SQLite: a SaleVoucherSync header row plus detail, cash-receive
 * and product-code rows tied to it by voucherid. Readers load headers and then attach the
 * customer, sales person, details and cash receipts through the sibling data-access classes,
 * either per voucher or in bulk with in-memory matching. Id changes are repeated in every child
 * table, and deletes remove children before the header. A sync column marks vouchers as unsynced
 * (0) or synced (1), and reporting queries total sales and outstanding balances for invtype 's'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxsaZa.Models;
using IxsaZa.Globals;

namespace IxsaZa.DataAccess
{
    public class SaleVoucher
    {
        public static async Task<List<SaleVoucherSync>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<SaleVoucherSync>().ToListAsync();
        }

        /// <summary>
        /// Looks the header up by primary key; any exception from that lookup, such as no row
        /// having the key, is turned into null.
        /// </summary>
        public static async Task<SaleVoucherSync> GetAsync(string voucherid)
        {
            try
            {
                return await Variables.SQLiteConn.GetAsync<SaleVoucherSync>(voucherid);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Loads every header and every customer, sales person, detail and cash-receive row in five
        /// queries, then matches them in memory; a header with no matching customer or sales person
        /// gets null, and one with no lines gets an empty array.
        /// </summary>
        public static async Task<List<SaleVoucherSync>> GetWithChildAsync()
        {
            var vouchers = await GetAsync();
            var customers = await Customer.GetAsync();
            var saleperson = await SalePerson.GetAsync();
            var details = await SaleVoucherDetail.GetAsync();
            var cashReceives = await SaleVoucherCashReceive.GetAsync();

            foreach (var voucher in vouchers)
            {
                voucher.customer = customers.Find(c => c.customerid == voucher.customerid);
                voucher.salePerson = saleperson.Find(s => s.salepersonid == voucher.salepersonid);
                voucher.voucherDetail = details.FindAll(d => d.voucherid == voucher.voucherid).ToArray();
                voucher.cashReceive = cashReceives.FindAll(r => r.voucherid == voucher.voucherid).ToArray();
            }

            return vouchers;
        }

        /// <summary>
        /// Returns null when the header is missing; otherwise fetches each related record with its
        /// own query keyed on the header's customerid, salepersonid and voucherid.
        /// </summary>
        public static async Task<SaleVoucherSync> GetWithChildAsync(string voucherid)
        {
            var voucher = await GetAsync(voucherid);

            if (voucher == null) { return null; }

            voucher.customer = await Customer.GetAsync(voucher.customerid);
            voucher.salePerson = await SalePerson.GetAsync(voucher.salepersonid);

            var details = await SaleVoucherDetail.GetAsync(voucher.voucherid);
            voucher.voucherDetail = details.ToArray();

            var cashReceives = await SaleVoucherCashReceive.GetAsync(voucher.voucherid);
            voucher.cashReceive = cashReceives.ToArray();

            return voucher;
        }

        /// <summary>
        /// Builds the next local voucher id from the counter id plus today's date as yyMMdd, then a
        /// five-digit sequence, all prefixed with '@'.
        /// </summary>
        public static async Task<string> GetNewVoucherId()
        {
            var voucherNo = Variables.CounterId + DateTime.Now.ToString("yyMMdd");

            // Strips a leading '@' so ids with and without it share one numbering, keeps those
            // starting with the prefix, and takes the first in descending text order; that equals
            // numeric order only while every suffix has the same five-digit width.
            var maxVoucherNo = await Variables.SQLiteConn.ExecuteScalarAsync<string>(@"SELECT t.voucherid
                        FROM
                        (
	                        SELECT 
	                        (
		                        CASE 
			                        WHEN voucherid LIKE '@%' THEN SUBSTR(voucherid,2)
			                        ELSE voucherid 
		                        END
	                        ) AS voucherid
	                        FROM SaleVoucherSync
                        )t
                        WHERE t.voucherid LIKE ? ORDER BY voucherid DESC", voucherNo + "%");

            if (!string.IsNullOrWhiteSpace(maxVoucherNo))
            {
                // The part after the prefix is the sequence: if the highest match is the prefix
                // plus 00007, it parses to 7 and the new id ends in 00008. A non-integer or empty
                // suffix gives the literal xxxxx, and no match starts at 00001.
                if (int.TryParse(maxVoucherNo.Substring(voucherNo.Length), out int n))
                {
                    n++;
                    voucherNo += n.ToString("00000");
                }
                else
                {
                    voucherNo += "xxxxx";
                }
            }
            else
            {
                voucherNo += "00001";
            }
            return "@" + voucherNo;
        }

        /// <summary>
        /// Finds the voucher just before the given id in text order of ids with '@' removed, so ids
        /// with and without '@' are ordered together; Trim('@') strips '@' from both ends of the
        /// argument. A null argument compares as NULL in SQL and matches nothing, giving null. A
        /// found header gets its related records loaded one query at a time.
        /// </summary>
        public static async Task<SaleVoucherSync> GetPrevious(string voucherid)
        {
            var vouchers = await Variables.SQLiteConn.QueryAsync<SaleVoucherSync>(
                "SELECT * " +
                "FROM " +
                "( " +
                    "SELECT *, " +
	                "( " +
		                "CASE " +
			                "WHEN voucherid LIKE '@%' THEN SUBSTR(voucherid,2) " +
			                "ELSE voucherid " +
		                "END " +
	                ") AS vid " +
	                "FROM SaleVoucherSync " +
                ")t " +
                "WHERE t.vid<? ORDER BY t.vid DESC LIMIT 1"
                , voucherid?.Trim('@'));

            var voucher = vouchers?.FirstOrDefault();
            if (voucher != null)
            {
                voucher.customer = await Customer.GetAsync(voucher.customerid);
                voucher.salePerson = await SalePerson.GetAsync(voucher.salepersonid);
                var details = await SaleVoucherDetail.GetAsync(voucher.voucherid);
                voucher.voucherDetail = details.ToArray();
                var cashReceives = await SaleVoucherCashReceive.GetAsync(voucher.voucherid);
                voucher.cashReceive = cashReceives.ToArray();
            }
            return voucher;
        }

        /// <summary>
        /// Mirror of GetPrevious: takes the smallest stripped id greater than the argument, with
        /// the same null handling and child loading.
        /// </summary>
        public static async Task<SaleVoucherSync> GetNext(string voucherid)
        {
            var vouchers = await Variables.SQLiteConn.QueryAsync<SaleVoucherSync>(
                "SELECT * " +
                "FROM " +
                "( " +
                    "SELECT *, " +
	                "( " +
		                "CASE " +
			                "WHEN voucherid LIKE '@%' THEN SUBSTR(voucherid,2) " +
			                "ELSE voucherid " +
		                "END " +
	                ") AS vid " +
	                "FROM SaleVoucherSync " +
                ")t " +
                "WHERE t.vid>? ORDER BY t.vid ASC LIMIT 1"
                , voucherid?.Trim('@'));

            var voucher = vouchers?.FirstOrDefault();
            if (voucher != null)
            {
                voucher.customer = await Customer.GetAsync(voucher.customerid);
                voucher.salePerson = await SalePerson.GetAsync(voucher.salepersonid);
                var details = await SaleVoucherDetail.GetAsync(voucher.voucherid);
                voucher.voucherDetail = details.ToArray();
                var cashReceives = await SaleVoucherCashReceive.GetAsync(voucher.voucherid);
                voucher.cashReceive = cashReceives.ToArray();
            }
            return voucher;
        }

        /// <summary>
        /// Loads unsynced headers, then fetches only their related rows with one IN query per table
        /// and matches them in memory; voucherids is a lazy projection over the loaded list,
        /// enumerated again by each of the four calls.
        /// </summary>
        public static async Task<List<SaleVoucherSync>> GetUnsync()
        {
            var vouchers = await Variables.SQLiteConn.QueryAsync<SaleVoucherSync>("SELECT * FROM SaleVoucherSync WHERE sync=0");
            var voucherids = vouchers.Select(v => v.voucherid);

            var customers = await Customer.GetByVoucherIdAsync(voucherids);
            var saleperson = await SalePerson.GetByVoucherIdAsync(voucherids);
            var details = await SaleVoucherDetail.GetByVoucherIdAsync(voucherids);
            var cashReceives = await SaleVoucherCashReceive.GetByVoucherIdAsync(voucherids);

            foreach (var voucher in vouchers)
            {
                voucher.customer = customers.Find(c => c.customerid == voucher.customerid);
                voucher.salePerson = saleperson.Find(s => s.salepersonid == voucher.salepersonid);
                voucher.voucherDetail = details.FindAll(d => d.voucherid == voucher.voucherid).ToArray();
                voucher.cashReceive = cashReceives.FindAll(r => r.voucherid == voucher.voucherid).ToArray();
            }

            return vouchers;
        }

        /// <summary>
        /// Adds up qty over this item's detail lines on unsynced vouchers; IFNULL and the null
        /// checks yield 0 when there are none.
        /// </summary>
        public static async Task<decimal> GetStockBalanceOfUnSyncVoucher(int itemid)
        {
            return (await Variables.SQLiteConn.QueryAsync<VoucherBalance>(@"SELECT IFNULL(SUM(d.qty),0) AS balance
                    FROM SaleVoucherDetail AS d
                    INNER JOIN SaleVoucherSync AS v ON d.voucherid=v.voucherid
                    WHERE d.itemid=? AND v.sync=0", itemid))?.FirstOrDefault()?.balance ?? 0;
        }

        /// <summary>
        /// Child tables are cleared first because their subqueries find synced vouchers through the
        /// header rows; removing the headers first would leave those children unmatched.
        /// </summary>
        public static async Task DeleteSyncVoucher()
        {
            await Variables.SQLiteConn.ExecuteAsync($"DELETE FROM SaleVoucherDetail WHERE voucherid in (SELECT voucherid FROM SaleVoucherSync WHERE sync=1);");
            await Variables.SQLiteConn.ExecuteAsync($"DELETE FROM SaleVoucherCashReceive WHERE voucherid in (SELECT voucherid FROM SaleVoucherSync WHERE sync = 1);");
            await Variables.SQLiteConn.ExecuteAsync($"DELETE FROM SaleVoucherDetailProductCode WHERE voucherid in (SELECT voucherid FROM SaleVoucherSync WHERE sync=1);");
            await Variables.SQLiteConn.ExecuteAsync($"DELETE FROM SaleVoucherSync WHERE voucherid in (SELECT voucherid FROM SaleVoucherSync WHERE sync=1);");
        }

        public static async Task<int> GetVoucherCount()
        {
            return await Variables.SQLiteConn.ExecuteScalarAsync<int>(
                "SELECT COUNT(*) FROM SaleVoucherSync WHERE invtype='s'");
        }

        /// <summary>
        /// Sums lineamount over detail rows of invtype 's' vouchers, or 0 when there are none.
        /// </summary>
        public static async Task<decimal> GetTotalSales()
        {
            return await Variables.SQLiteConn.ExecuteScalarAsync<decimal>(
                @"SELECT IFNULL(SUM(lineamount),0) 
                FROM SaleVoucherDetail AS d
                INNER JOIN SaleVoucherSync AS v ON d.voucherid=v.voucherid
                WHERE v.invtype='s'");
        }

        public static async Task<IEnumerable<decimal>> GetBalances()
        {
            var result = await Variables.SQLiteConn.QueryAsync<VoucherBalance>(
                $@"SELECT 
			        IFNULL((
				        IFNULL(d.lineamount,0) 
				        - IFNULL(v.discount_amount,0) 
				        - IFNULL(r.discount,0) 
				        - IFNULL(r.receive,0) 
				        - IFNULL(r.change_given,0)
			        ),0) AS balance
		        FROM SaleVoucherSync AS v
		        LEFT OUTER JOIN 
		        (
			        SELECT d.voucherid, SUM(d.lineamount) AS lineamount 
			        FROM SaleVoucherDetail AS d
			        INNER JOIN SaleVoucherSync AS v ON d.voucherid=v.voucherid
			        WHERE v.invtype='s'
			        GROUP BY d.voucherid
		        ) d ON v.voucherid=d.voucherid
		        LEFT OUTER JOIN 
		        (
			        SELECT r.voucherid, SUM(receive) AS receive, SUM(r.discount) AS discount, SUM(r.change_given) AS change_given
			        FROM SaleVoucherCashReceive AS r
			        INNER JOIN SaleVoucherSync AS v ON r.voucherid=v.voucherid
			        WHERE v.invtype='s'
			        GROUP BY r.voucherid
		        ) r ON v.voucherid=r.voucherid
		        WHERE v.invtype='s'");

            return result.Select(b => Math.Max(b.balance, 0));
        }

        /// <summary>
        /// Each of these two methods runs the balance query afresh; this one counts vouchers with a
        /// balance above 0, the next sums the clamped balances.
        /// </summary>
        public static async Task<int> GetCreditVoucherCount()
        {
            return (await GetBalances()).Where(b => b > 0).Count();
        }

        public static async Task<decimal> GetTotalReceivable()
        {
            return (await GetBalances()).Sum(b => b);
        }

        /// <summary>
        /// Writes the header, then its detail and cash-receive rows, returning false on any
        /// exception; no transaction wraps the three calls, so rows written before a failure stay.
        /// </summary>
        public static async Task<bool> InsertAsync(SaleVoucherSync voucher)
        {
            try
            {
                await Variables.SQLiteConn.InsertAsync(voucher);
                await SaleVoucherDetail.Insert(voucher.voucherDetail);
                await SaleVoucherCashReceive.Insert(voucher.cashReceive);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Updates the header by key, then replaces detail and cash-receive rows by deleting all
        /// rows for the voucherid and inserting the voucher's arrays; product-code rows are left as
        /// they are.
        /// </summary>
        public static async Task<bool> UpdateAsync(SaleVoucherSync voucher)
        {
            try
            {
                await Variables.SQLiteConn.UpdateAsync(voucher);
                await SaleVoucherDetail.Delete(voucher.voucherid);
                await SaleVoucherDetail.Insert(voucher.voucherDetail);
                await SaleVoucherCashReceive.Delete(voucher.voucherid);
                await SaleVoucherCashReceive.Insert(voucher.cashReceive);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Renames a voucher from oldVoucherId to voucher.voucherid in the header and all three
        /// child tables, copying sync, note, svlock and printed_count onto the header in the same
        /// statement; children are matched by the old id.
        /// </summary>
        public static async Task UpdateDataAfterSyncAsync(string oldVoucherId, SaleVoucherSync voucher)
        {
            await Variables.SQLiteConn.ExecuteAsync("UPDATE SaleVoucherSync SET voucherid=?,sync=?,note=?,svlock=?,printed_count=? WHERE voucherid=?",
                voucher.voucherid, voucher.sync, voucher.note, voucher.svlock, voucher.printed_count, oldVoucherId);
            await Variables.SQLiteConn.ExecuteAsync("UPDATE SaleVoucherDetail SET voucherid=? WHERE voucherid=?", voucher.voucherid, oldVoucherId);
            await Variables.SQLiteConn.ExecuteAsync("UPDATE SaleVoucherCashReceive SET voucherid=? WHERE voucherid=?", voucher.voucherid, oldVoucherId);
            await Variables.SQLiteConn.ExecuteAsync("UPDATE SaleVoucherDetailProductCode SET voucherid=? WHERE voucherid=?", voucher.voucherid, oldVoucherId);
        }

        /// <summary>
        /// Same renaming in all four tables without touching any other column.
        /// </summary>
        public static async Task UpdateVoucherId(string oldVoucherId, string newVoucherId)
        {
            await Variables.SQLiteConn.ExecuteAsync("UPDATE SaleVoucherSync SET voucherid=? WHERE voucherid=?", newVoucherId, oldVoucherId);
            await Variables.SQLiteConn.ExecuteAsync("UPDATE SaleVoucherDetail SET voucherid=? WHERE voucherid=?", newVoucherId, oldVoucherId);
            await Variables.SQLiteConn.ExecuteAsync("UPDATE SaleVoucherCashReceive SET voucherid=? WHERE voucherid=?", newVoucherId, oldVoucherId);
            await Variables.SQLiteConn.ExecuteAsync("UPDATE SaleVoucherDetailProductCode SET voucherid=? WHERE voucherid=?", newVoucherId, oldVoucherId);
        }

        /// <summary>
        /// Writes only svlock and printed_count from the passed voucher, leaving its other stored
        /// columns unchanged.
        /// </summary>
        public static async Task UpdateLockUnLockAndPrintCount(SaleVoucherSync voucher)
        {
            // Set sync value 0 to resync
            await Variables.SQLiteConn.ExecuteAsync("UPDATE SaleVoucherSync SET svlock=?,printed_count=?,sync=0 WHERE voucherid=?", voucher.svlock, voucher.printed_count, voucher.voucherid);
        }

        /// <summary>
        /// Removes cash receipts, product codes and detail lines for the voucher before deleting
        /// the header by its primary key.
        /// </summary>
        public static async Task DeleteAsync(string voucherid)
        {
            await SaleVoucherCashReceive.Delete(voucherid);
            await SaleVoucherDetailProductCode.Delete(voucherid);
            await SaleVoucherDetail.Delete(voucherid);
            await Variables.SQLiteConn.DeleteAsync<SaleVoucherSync>(voucherid);
        }
    }

    /// <summary>
    /// Row shape for queries that alias a single decimal column as balance.
    /// </summary>
    public class VoucherBalance
    {
        public decimal balance { get; set; }
    }
}
