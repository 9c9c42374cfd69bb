/*
 * Holds process-wide static state shared by the whole program. It includes the SQLite connection
 * that every DataAccess method uses, the current user, device, license and printing settings, and
 * enums for the choices those settings take. The fields are plain statics with no locking or
 * change notification, so later readers see a write but nobody is told it happened.
 */
using SQLite;
using IxsaZa.Models;
using System.Threading;
using System.ComponentModel;

namespace IxsaZa.Globals
{
    public class Variables
    {
        public static string DeviceType = "VALNOTEC Mobile";
        /// <summary>
        /// This is a const, so its value is copied into the code that reads it at compile time.
        /// </summary>
        public const int HttpTimeOutMinutes = 30;


        /// <summary>
        /// Every DataAccess method dereferences this without a check, so it must be assigned before
        /// the first database call.
        /// </summary>
        public static SQLiteAsyncConnection SQLiteConn;
        public static SemaphoreSlim semaphore;
        public static UserSync CurrentUser;
        public static Business Business;
        public static bool ShouldRefreshItemInItemPage = false;
        public static bool ShouldRefreshItemInSalePage = false;
        public static string URL;
        public static bool isPhone;

        public static string LicURL = "https://license.example/api/device";
        public static string BaseSecret = "<BASE_SECRET>";
        public static string LicFilePath;
        public static string DeviceId;
        public static DeviceInfo DeviceInfo;
        /// <summary>
        /// Enum fields left unassigned hold 0, which is the first member of each enum here, such as
        /// mm80 or English.
        /// </summary>
        public static LicType LicenseType = LicType.Trial;

        public static CustomerSync DefaultCustomer;
        public static SalePerson DefaultSalePerson;
        public static BDevice BluetoothPrinter;
        public static string CounterId;
        public static int CopyCount;
        public static int ServerCopyCount;
        public static BluetoothPaperSize PrintPaperWidth;
        public static ServerPaperSize ServerPaper;
        public static PrintCommand PrinterCommand;
        public static byte[] CutCommand = new byte[] { 0x1B, 0x69 };
        public static Lang Language;
        public static Font SystemFont;
        public static bool PrintByBluetooth;
        public static bool AutoCutter;
        public static bool IsCustomerSmsOn;
        public static bool IsScannerModeOn;
        public static bool IsStockBalanceOn;
        public static bool IsShowNoColumnInPrintOn;
        public static bool IsShowPaymentColumnInPrintOn;
		public static bool IsShowUnit;
        public static bool IsTappedPage = false;
        public static bool IsTappedLicensePage = false;
        public static double PrintImageHeight = 0.0;
        public enum LicType { Trial, License }
        /// <summary>
        /// The Description attributes hold display text. Reordering members changes which one an
        /// unassigned field or a value of 0 stands for.
        /// </summary>
        public enum PrintCommand
        {
            [Description("ESC/POS")]
            POS,
            [Description("ESC/POS Sunmi")]
            Sunmi
        }
        public enum ServerPaperSize 
        {
            [Description("Slip Paper")]
            SlipPaper,
            [Description("A5 Paper")]
            A5Paper,
            [Description("A4 Paper")]
            A4Paper,
            [Description("A5 With Cash Receipt")]
            A5WithCashReceipt,
            [Description("A4 With Cash Receipt")]
            A4WithCashReceipt
        }
        public enum BluetoothPaperSize
        {
            [Description("80 mm")]
            mm80,
            [Description("58 mm")]
            mm58
        }
        public enum Lang
        {
            [Description("English")]
            English,
            [Description("Myanmar Zawgyi")]
            MyanmarZawgyi,
            [Description("Myanmar Unicode")]
            MyanmarUnicode
        }   
        public enum Font
        {
            [Description("Zawgyi-One")]
            ZawgyiOne,
            [Description("Pyidaungsu")]
            Pyidaungsu
        }
    }
}
