/*
 * Key-value storage for settings, in which each DataStore row keeps one string value under its
 * dataId. Because dataId is the primary key, a given id can hold only one row, and since data is a
 * string, every value, whatever its meaning, is kept as text. DataId groups string constants
 * naming settings such as server address, user, printer and display options.
 */
using SQLite;

namespace IxsaZa.Models
{
    public class DataStore
    {
        [PrimaryKey]
        public string dataId { get; set; }
        public string data { get; set; }
    }

    public class DataId
    {
        /// <summary>
        /// Each constant's value equals its own name, with the single exception of Language.
        /// </summary>
        public const string ServerIP = "ServerIP";
        public const string DbName = "DbName";
        public const string UserId = "UserId";
        public const string SyncedAt = "SyncedAt";
        public const string CounterId = "CounterId";
        public const string DefaultCustomer="DefaultCustomer";
        public const string DefaultSalePerson = "DefaultSalePerson";
        public const string Business = "Business";
        public const string BluetoothPrinter = "BluetoothPrinter";
        public const string BluetoothPaperWidth = "BluetoothPaperWidth";
        public const string PrinterOption="PrinterOption";
        public const string ServerPaperSize = "ServerPaperSize";
        public const string IsCustomerSmsOn = "IsCustomerSmsOn";
        public const string IsScannerModeOn = "IsScannerModeOn";
        /// <summary>
        /// Stored text is SystemLanguage, not Language, so anything reading this setting by raw
        /// string must use that value.
        /// </summary>
        public const string Language = "SystemLanguage";
        public const string SystemFont = "SystemFont";
        public const string PrinterCommand = "PrinterCommand";
        public const string CopyCount = "CopyCount";
        public const string ServerCopyCount = "ServerCopyCount";
        public const string IsStockBalanceOn = "IsStockBalanceOn";
        public const string IsShowNoColumnInPrintOn = "IsShowNoColumnInPrintOn";
        public const string IsShowPaymentColumnInPrintOn = "IsShowPaymentColumnInPrintOn";
        public const string IsShowUnit = "IsShowUnit";
        public const string AutoCutter = "AutoCutter";
    }
}
