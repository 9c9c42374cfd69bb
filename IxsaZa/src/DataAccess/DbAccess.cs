/*
 * Prepares and clears the local SQLite schema. CreateRequiredTablesAsync registers one table per
 * model type, and ResetAllDataAsync empties the same twenty tables in the same order while leaving
 * the tables themselves in place. The two lists must be kept in step: a type added only to the
 * first keeps its rows after a reset. A type added only to the second fails on reset unless
 * something else created its table.
 */
using IxsaZa.Models;
using System.Threading.Tasks;
using static IxsaZa.Globals.Variables;
namespace IxsaZa.DataAccess
{
    public class DbAccess
    {
        public static async Task CreateRequiredTablesAsync()
        {
            // Each call awaits the previous one, so tables are created one at a time. sqlite-net's
            // CreateTable leaves an existing table's rows alone and adds any columns the model has
            // gained.
            await SQLiteConn.CreateTableAsync<UserSync>();
            await SQLiteConn.CreateTableAsync<Models.UserPermission>();
            await SQLiteConn.CreateTableAsync<UserForm>();

            await SQLiteConn.CreateTableAsync<Models.ItemGroup>();
            await SQLiteConn.CreateTableAsync<Models.ItemSubGroup>();
            await SQLiteConn.CreateTableAsync<Models.PriceType>();
            await SQLiteConn.CreateTableAsync<Models.ItemPrice>();
            await SQLiteConn.CreateTableAsync<ItemSync>();
            await SQLiteConn.CreateTableAsync<Models.ItemMultiBarcode>();

            await SQLiteConn.CreateTableAsync<CustomerSync>();

            await SQLiteConn.CreateTableAsync<SaleVoucherSync>();
            await SQLiteConn.CreateTableAsync<Models.SaleVoucherDetail>();
            await SQLiteConn.CreateTableAsync<Models.SaleVoucherCashReceive>();

            await SQLiteConn.CreateTableAsync<Models.DataStore>();

            await SQLiteConn.CreateTableAsync<Models.ProgramOption>();

            await SQLiteConn.CreateTableAsync<Models.Business>();

            await SQLiteConn.CreateTableAsync<Models.SalePerson>();
            await SQLiteConn.CreateTableAsync<Models.SaleVoucherDetailProductCode>();
            await SQLiteConn.CreateTableAsync<SaleVoucherDetailExpire>();
            await SQLiteConn.CreateTableAsync<Models.SmartPay>();
        }
        public static async Task ResetAllDataAsync()
        {
            // The deletes are separate statements with no enclosing transaction. A failure part
            // way leaves the earlier tables empty and the later ones untouched. Call this only
            // after the tables exist.
            await SQLiteConn.DeleteAllAsync<UserSync>();
            await SQLiteConn.DeleteAllAsync<Models.UserPermission>();
            await SQLiteConn.DeleteAllAsync<UserForm>();

            await SQLiteConn.DeleteAllAsync<Models.ItemGroup>();
            await SQLiteConn.DeleteAllAsync<Models.ItemSubGroup>();
            await SQLiteConn.DeleteAllAsync<Models.PriceType>();
            await SQLiteConn.DeleteAllAsync<Models.ItemPrice>();
            await SQLiteConn.DeleteAllAsync<ItemSync>();
            await SQLiteConn.DeleteAllAsync<Models.ItemMultiBarcode>();

            await SQLiteConn.DeleteAllAsync<CustomerSync>();

            await SQLiteConn.DeleteAllAsync<SaleVoucherSync>();
            await SQLiteConn.DeleteAllAsync<Models.SaleVoucherDetail>();
            await SQLiteConn.DeleteAllAsync<Models.SaleVoucherCashReceive>();
            await SQLiteConn.DeleteAllAsync<Models.DataStore>();
            await SQLiteConn.DeleteAllAsync<Models.ProgramOption>();
            await SQLiteConn.DeleteAllAsync<Models.Business>();

            await SQLiteConn.DeleteAllAsync<Models.SalePerson>();
            await SQLiteConn.DeleteAllAsync<Models.SaleVoucherDetailProductCode>();
            await SQLiteConn.DeleteAllAsync<SaleVoucherDetailExpire>();
            await SQLiteConn.DeleteAllAsync<Models.SmartPay>();
        }
    }
}
