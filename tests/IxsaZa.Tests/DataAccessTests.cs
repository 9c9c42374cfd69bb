using IxsaZa.DataAccess;
using IxsaZa.Globals;
using IxsaZa.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxsaZa.Tests
{
    /// <summary>
    /// The app's DataAccess layer on a real SQLite file, with the tables created as App's
    /// constructor creates them.
    /// </summary>
    public class DataAccessTests : IDisposable
    {
        // The app's own database comes back after each test, for the tests of the booted app.
        private readonly SQLite.SQLiteAsyncConnection appDatabase = Variables.SQLiteConn;

        /// <summary>
        /// Each test swaps Variables.SQLiteConn for its own file, so the app's connection is put
        /// back here, after every test, for the tests that run on the booted app.
        /// </summary>
        public void Dispose() => Variables.SQLiteConn = appDatabase;

        private static async Task OpenFreshDatabase()
        {
            // A new file name per test means no test sees another test's rows; the voucher
            // numbering below depends on starting from an empty table.
            var path = Path.Combine(Path.GetTempPath(), "ixsaza-" + Guid.NewGuid().ToString("N") + ".db3");
            // The second argument is sqlite-net's storeDateTimeAsTicks, so invdate and the other
            // DateTime columns are stored as ticks.
            Variables.SQLiteConn = new SQLite.SQLiteAsyncConnection(path, true);
            await DbAccess.CreateRequiredTablesAsync();
        }

        [Fact]
        public async Task CreatesEveryTableWithItsModelColumns()
        {
            await OpenFreshDatabase();
            var tables = await Variables.SQLiteConn.QueryScalarsAsync<string>("SELECT name FROM sqlite_master WHERE type='table'");
            foreach (var name in new[] { "UserSync", "UserPermission", "UserForm", "ItemGroup", "ItemSubGroup", "PriceType", "ItemPrice", "ItemSync", "ItemMultiBarcode", "CustomerSync", "SaleVoucherSync", "SaleVoucherDetail", "SaleVoucherCashReceive", "DataStore", "ProgramOption", "Business", "SalePerson", "SaleVoucherDetailProductCode", "SaleVoucherDetailExpire", "SmartPaySync" })
                Assert.Contains(name, tables);
            // DataAccess.SmartPay's own query reads the SmartPay rows back from that table.
            await Variables.SQLiteConn.InsertAsync(new Models.SmartPay { payname = "MSP", receiverId = "R1" });
            Assert.Equal("R1", (await DataAccess.SmartPay.GetAsync("MSP")).receiverId);
        }

        [Fact]
        public async Task SavedSaleVoucherReadsBackWithNumberingTotalsAndReceivable()
        {
            await OpenFreshDatabase();
            Variables.CounterId = "A";
            var id = await SaleVoucher.GetNewVoucherId();
            // Counter "A" on an empty table gets "@A", today's date as yyMMdd, then a five-digit
            // sequence starting at 00001.
            Assert.Equal("@A" + DateTime.Now.ToString("yyMMdd") + "00001", id);

            var voucher = new SaleVoucherSync
            {
                voucherid = id, invdate = DateTime.Today, invtype = "s", customerid = "C1", discount_amount = 5,
                voucherDetail = new[]
                {
                    new Models.SaleVoucherDetail { voucherid = id, detailno = 1, itemid = 1, qty = 2, price = 30, lineamount = 60 },
                    new Models.SaleVoucherDetail { voucherid = id, detailno = 2, itemid = 2, qty = 1, price = 40, lineamount = 40 },
                },
                cashReceive = new[] { new Models.SaleVoucherCashReceive { voucherid = id, detailno = 1, date = DateTime.Today, receive = 80 } },
            };
            Assert.True(await SaleVoucher.InsertAsync(voucher));
            // A sale return counts neither in the sales nor in the receivable.
            Assert.True(await SaleVoucher.InsertAsync(new SaleVoucherSync { voucherid = "@R1", invtype = "r", voucherDetail = new[] { new Models.SaleVoucherDetail { voucherid = "@R1", detailno = 1, lineamount = 500 } }, cashReceive = new Models.SaleVoucherCashReceive[0] }));

            // Two vouchers are saved, yet the next number is 00002: the return "@R1" does not
            // advance counter A's sequence.
            Assert.Equal("@A" + DateTime.Now.ToString("yyMMdd") + "00002", await SaleVoucher.GetNewVoucherId());
            var read = await SaleVoucher.GetWithChildAsync(id);
            Assert.Equal(new[] { 60m, 40m }, read.voucherDetail.OrderBy(d => d.detailno).Select(d => d.lineamount));
            Assert.Equal(80m, read.cashReceive.Single().receive);
            Assert.Equal(1, await SaleVoucher.GetVoucherCount());
            // 60 + 40 from the sale; the return's 500 is left out.
            Assert.Equal(100m, await SaleVoucher.GetTotalSales());
            // Sales 100, less the discount of 5, less the 80 received, leaves 15.
            Assert.Equal(15m, await SaleVoucher.GetTotalReceivable());
            // Only the sale still owes money, so it is the one credit voucher.
            Assert.Equal(1, await SaleVoucher.GetCreditVoucherCount());
            // The return is counted nowhere else, but it still waits to be synced like any other
            // voucher.
            Assert.Equal(new[] { id, "@R1" }, (await SaleVoucher.GetUnsync()).Select(v => v.voucherid).OrderBy(v => v));
        }

        [Fact]
        public async Task UserIsFoundOnlyWithTheMd5HashOfItsPassword()
        {
            await OpenFreshDatabase();
            await User.InsertAsync(new[] { new UserSync { userid = "U1", username = "Cashier", password = Functions.GenerateHash("1234") } });
            await Variables.SQLiteConn.InsertAsync(new Models.UserPermission { userid = "U1", formid = "SaleVoucher", allow_to_delete = true });

            // The hash is pinned because User.GetAsync compares stored hashes: any change to
            // GenerateHash would stop every saved password from matching.
            Assert.Equal("gdyb21LQTcIANtvYMT7QVQ==", Functions.GenerateHash("1234"));
            var user = await User.GetAsync("U1", Functions.GenerateHash("1234"));
            Assert.Equal("Cashier", user.username);
            Assert.True(user.permissions.Single().allow_to_delete);
            // A wrong password gives null rather than an exception.
            Assert.Null(await User.GetAsync("U1", Functions.GenerateHash("4321")));
        }
    }
}
