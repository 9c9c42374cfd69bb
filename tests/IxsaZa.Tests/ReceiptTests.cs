/*
 * Checks the printed receipt end to end. Each test starts a Session, which boots the shared
 * Android host, starts the back-office server and logs in. It then fixes the print settings in the
 * static Variables and puts three items on a sale voucher. Tests trigger preview or print through
 * the sales page's toolbar commands on the main thread, then poll with WaitFor for the printer
 * output file or the back-office print jobs. Dots, Bands, Raster and PrintedRaster turn the
 * rendered image and the raw byte job into comparable forms. Dispose must run so the next test
 * finds Variables reset and the server stopped.
 */
using Android.StandIn;
using DLToolkit.Forms.Controls;
using IxsaZa.Controls;
using IxsaZa.DataAccess;
using IxsaZa.Globals;
using IxsaZa.Models;
using IxsaZa.Resources;
using IxsaZa.ViewModels;
using IxsaZa.Views;
using Microsoft.AspNetCore.Builder;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using WebApi;
using Xamarin.Forms;
using Xunit;

using static IxsaZa.Tests.AndroidHost;

namespace IxsaZa.Tests
{
    /// <summary>
    /// The receipt PdfHelper lays out with Mivoza.Pdf, reached from SalesPage as the
    /// program reaches it (first-start download from the back-office stand-in, login, menu 3):
    /// the print preview, Print to a Bluetooth printer and Print through the server printer.
    /// </summary>
    public class ReceiptTests
    {
        [Fact]
        public void PreviewShowsTheReceiptOfThreeLinesAndItsPrintSendsItsRaster()
        {
            using (var s = Session.Start(Variables.BluetoothPaperSize.mm80))
            {
                // Preview returns only once the preview popup is on top, so the cast below meets
                // that popup.
                s.Preview();
                var popup = (PopupPrintPreview)TopPopup;
                // The popup holds exactly one Image whose source is a file; that bitmap is what
                // gets compared with the printed bytes.
                var path = ((FileImageSource)Tree(popup).OfType<Image>().Single().Source).File;
                var dots = Dots(path, out int width, out int height);

                // 80 mm paper is 640 dots; the preview shows it 302 wide.
                Assert.Equal(640, width);
                // The shown height keeps the aspect ratio and is compared to zero decimal places:
                // a receipt 1280 dots tall gives 1280 × 302 / 640 = 604.
                Assert.Equal(height * 302.0 / 640, Variables.PrintImageHeight, 0);
                // Three rules split the receipt: business name, address, phone; voucher id, date,
                // customer, sale person; the column heads and three lines; total, discount,
                // received, balance.
                var rules = Enumerable.Range(0, height).Where(y => Enumerable.Range(0, width).Count(x => dots[y, x]) > width * 0.8).ToList();
                // A row counts as a rule when more than 80 % of it is dark (more than 512 of 640
                // dots). Inked bands are found with rule rows left out, then grouped by how many
                // rules lie above each band's top: group 0 is the header, group 3 the totals.
                var sections = Bands(dots, width, Enumerable.Range(0, height).Where(y => !rules.Contains(y)))
                    .GroupBy(b => rules.Count(r => r < b.Top)).Select(g => g.ToList()).ToList();
                // Four groups of these sizes also show that exactly three rules separate them.
                Assert.Equal(new[] { 3, 4, 4, 4 }, sections.Select(g => g.Count));
                // Each line has its number at the left and its amount at the right edge.
                foreach (var line in sections[2].Skip(1))
                {
                    // Skip(1) above drops the column-head band; each line band must have a dark
                    // dot somewhere in its first 40 columns.
                    Assert.Contains(Enumerable.Range(line.Top, line.Rows).SelectMany(y => Enumerable.Range(0, 40).Select(x => dots[y, x])), d => d);
                    // The same band must also have ink in its last 40 columns.
                    Assert.Contains(Enumerable.Range(line.Top, line.Rows).SelectMany(y => Enumerable.Range(width - 40, 40).Select(x => dots[y, x])), d => d);
                }

                // The Print button is pressed on the main thread as a tap would be; printing then
                // goes on in the background.
                AndroidDevice.RunOnMainThread(() => Tree(popup).OfType<MyButton>().Single(b => b.Text == "Print").SendClicked());
                // PrintedRaster stays null until the job is complete, so a partly written file is
                // waited out; 80 bytes a row is 640 dots / 8.
                WaitFor(() => File.Exists(s.PrinterFile) && PrintedRaster(File.ReadAllBytes(s.PrinterFile), 80) != null);
                // The printed rows must match the preview image dot for dot, which ties preview
                // and print to the same bitmap.
                Assert.Equal(Raster(dots, width, height), PrintedRaster(File.ReadAllBytes(s.PrinterFile), 80));
            }
        }

        [Fact]
        public void PrintToA58mmBluetoothPrinterWritesTheReceiptRaster()
        {
            using (var s = Session.Start(Variables.BluetoothPaperSize.mm58))
            {
                // The print command sends the receipt to the paired printer without showing a
                // preview.
                s.Command("print");
                WaitFor(() => File.Exists(s.PrinterFile) && PrintedRaster(File.ReadAllBytes(s.PrinterFile), 48) != null);

                // 58 mm paper is 384 dots, 48 bytes a row; the image's rows arrive as GS v 0 bands.
                var dots = Dots(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrintImage.png"), out int width, out int height);
                // The image the print path saved is read back; its packed rows must equal the
                // job's rows at 48 bytes each (384 / 8).
                Assert.Equal(384, width);
                Assert.Equal(Raster(dots, width, height), PrintedRaster(File.ReadAllBytes(s.PrinterFile), 48));
            }
        }

        [Fact]
        public void SunmiPrintOn80mmPaperSendsRowsOfThePapersWidth()
        {
            using (var s = Session.Start(Variables.BluetoothPaperSize.mm80))
            {
                // Start chose the POS command set; this switches to the single-image form, and
                // Dispose puts POS back.
                Variables.PrinterCommand = Variables.PrintCommand.Sunmi;
                s.Command("print");
                // GS v 0, bytes a row and rows (low byte first), then the raster.
                byte[] job = null;
                // The job is complete when its length is the 8-byte header plus bytes-per-row ×
                // rows read from that header: 80 × 1000 rows gives 80 008 bytes.
                WaitFor(() => File.Exists(s.PrinterFile) && (job = File.ReadAllBytes(s.PrinterFile)).Length > 8
                    && job.Length == 8 + (job[4] + job[5] * 256) * (job[6] + job[7] * 256));
                // Only the first six bytes are compared: 80 bytes a row (the 640-dot width) with a
                // high byte of 0.
                Assert.Equal(new byte[] { 0x1D, 0x76, 0x30, 0x00, 80, 0 }, job.Take(6));
            }
        }

        [Fact]
        public void PrintThroughTheServerPrinterReachesItsPrintEndpoint()
        {
            using (var s = Session.Start(Variables.BluetoothPaperSize.mm80))
            {
                // With Bluetooth printing off, the print goes to the server's printer instead.
                Variables.PrintByBluetooth = false;
                Variables.ServerPaper = Variables.ServerPaperSize.A5Paper;
                // The count is taken first so the wait sees only the job this command adds.
                var jobs = BackOffice.Store.PrintJobs.Count;
                s.Command("print");
                WaitFor(() => BackOffice.Store.PrintJobs.Count > jobs);

                var job = BackOffice.Store.PrintJobs.Last();
                // The A5 server paper setting reaches the endpoint as "a5".
                Assert.Equal("a5", job.Paper);
                Assert.Equal(s.Page.VoucherObj.voucherid, job.VoucherId);
                // The voucher is sent whole, with its three detail lines.
                Assert.Equal(3, job.Voucher["voucherDetail"].AsArray().Count);
                // Nothing may reach the Bluetooth printer's file, which Open deleted.
                Assert.False(File.Exists(s.PrinterFile));
            }
        }

        // ---------------------------------------------------------------------------------

        // The receipt's dark dots, as the printer path thresholds them (luma below the middle).
        static bool[,] Dots(string path, out int width, out int height)
        {
            // The decoded bitmap is disposed once its dots are copied out.
            using (var bitmap = SKBitmap.Decode(path))
            {
                width = bitmap.Width;
                height = bitmap.Height;
                // Indexed [row, column], so dots[y, x] reads as the image does.
                var dots = new bool[height, width];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        var p = bitmap.GetPixel(x, y);
                        // Luma is composited over white: a transparent pixel gives 255 (light),
                        // opaque black 0, and half-transparent black (alpha 128) gives 0 + 127 =
                        // 127, just dark.
                        dots[y, x] = (0.299 * p.Red + 0.587 * p.Green + 0.114 * p.Blue) * p.Alpha / 255 + 255 - p.Alpha < 128;
                    }
                return dots;
            }
        }

        // Runs of rows with ink.
        static List<(int Top, int Rows)> Bands(bool[,] dots, int width, IEnumerable<int> rows)
        {
            var bands = new List<(int Top, int Rows)>();
            // Starting at -2 keeps the first inked row, even row 0, from being read as continuing
            // a band.
            int last = -2;
            // Only the given rows that hold at least one dark dot are visited, in the order given.
            foreach (var y in rows.Where(y => Enumerable.Range(0, width).Any(x => dots[y, x])))
            {
                // A row right after the last inked row lengthens the last band; any gap, a
                // left-out rule row included, opens a new one: rows 5, 6, 7 and 10 give (5, 3) and
                // (10, 1).
                if (y == last + 1) bands[bands.Count - 1] = (bands[^1].Top, bands[^1].Rows + 1);
                else bands.Add((y, 1));
                last = y;
            }
            return bands;
        }

        static byte[] Raster(bool[,] dots, int width, int height)
        {
            // Rows are padded to whole bytes: 384 dots need 48 bytes, 385 would need 49.
            int bytesPerRow = (width + 7) / 8;
            var raster = new byte[bytesPerRow * height];
            // Eight dots a byte, leftmost dot in the high bit: x = 9 sets bit 0x40 of the row's
            // second byte.
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    if (dots[y, x])
                        raster[y * bytesPerRow + x / 8] |= (byte)(0x80 >> (x % 8));
            return raster;
        }

        // The rows of a POS print job (ESC a 1, then GS v 0 bands of bytesPerRow each ended by a line
        // feed, then three line feeds); null while the job is not complete.
        static byte[] PrintedRaster(byte[] job, int bytesPerRow)
        {
            // A job not yet starting with ESC a 1, an empty or short file included, counts as not
            // written yet.
            if (job.Length < 3 || job[0] != 0x1B || job[1] != 0x61 || job[2] != 1) return null;
            var raster = new List<byte>();
            int i = 3;
            // A band is read only when its whole 8-byte header has arrived; otherwise the tail
            // check below decides.
            while (i + 8 <= job.Length && job[i] == 0x1D)
            {
                // Each header must name this row width with a high byte of 0; any other header
                // fails the test instead of waiting on.
                Assert.Equal(new byte[] { 0x1D, 0x76, 0x30, 0x00, (byte)bytesPerRow, 0 }, job.Skip(i).Take(6));
                // The row count is little-endian: bytes 0x10, 0x01 mean 16 + 256 = 272 rows.
                int rows = job[i + 6] + job[i + 7] * 256, size = rows * bytesPerRow;
                // The band's data and its closing line feed must all be present, else null keeps
                // the caller waiting.
                if (i + 8 + size + 1 > job.Length) return null;
                raster.AddRange(job.Skip(i + 8).Take(size));
                Assert.Equal(0x0A, job[i + 8 + size]);
                // Moves past header, data and line feed to the next band.
                i += 8 + size + 1;
            }
            // After the last band exactly three line feeds must remain; fewer, more or other bytes
            // all give null.
            return job.Skip(i).SequenceEqual(new byte[] { 0x0A, 0x0A, 0x0A }) ? raster.ToArray() : null;
        }

        sealed class Session : IDisposable
        {
            /// <summary>
            /// The back-office server of this session, stopped and disposed in Dispose.
            /// </summary>
            WebApplication server;
            public SalesPage Page;
            /// <summary>
            /// The file the host writes Bluetooth output for the printer's address to.
            /// </summary>
            public string PrinterFile;

            // Logs in to a downloaded database, sets the print options as the settings page saves
            // them (a paired POS printer on the given paper, line numbers, units, payment), opens
            // the sale voucher page and taps three items.
            public static Session Start(Variables.BluetoothPaperSize paper)
            {
                // Boot prepares the shared host before the server and the login need it.
                AndroidHost.Boot();
                var s = new Session { server = StartBackOffice() };
                // If setting up fails, the server already started is stopped before the exception
                // goes on.
                try { s.Open(paper); } catch { s.Dispose(); throw; }
                return s;
            }

            void Open(Variables.BluetoothPaperSize paper)
            {
                // Downloads the database on first start and logs in, returning the main page whose
                // menu opens the sales page.
                var main = FirstStartAndLogIn();

                var bluetooth = AndroidDevice.Bluetooth;
                bluetooth.Present = bluetooth.Enabled = true;
                // The host's paired list outlives a session, so the printer is added only when
                // absent.
                if (!bluetooth.Paired.Contains(("Receipt Printer", "00:11:22:33:44:13")))
                    bluetooth.Paired.Add(("Receipt Printer", "00:11:22:33:44:13"));
                PrinterFile = bluetooth.OutputPath("00:11:22:33:44:13");
                // A job left by an earlier test would end the waits at once, so the file is
                // removed first.
                if (File.Exists(PrinterFile)) File.Delete(PrinterFile);
                // Variables is static and shared by every test, so each print setting is set here,
                // before the sales page reads it.
                Variables.PrintByBluetooth = true;
                Variables.BluetoothPrinter = new BDevice { Name = "Receipt Printer", Address = "00:11:22:33:44:13" };
                Variables.PrinterCommand = Variables.PrintCommand.POS;
                Variables.PrintPaperWidth = paper;
                Variables.CopyCount = Variables.ServerCopyCount = 1;
                Variables.AutoCutter = Variables.IsStockBalanceOn = false;
                Variables.IsShowNoColumnInPrintOn = Variables.IsShowUnit = Variables.IsShowPaymentColumnInPrintOn = true;
                Variables.DefaultCustomer = new CustomerSync { customerid = "C0002", name = "Daw Aye Aye" };
                Variables.DefaultSalePerson = new Models.SalePerson { salepersonid = "SP01", name = "Ko Min Min" };

                // Taps the sales row of the main menu and returns the page it shows.
                Page = Menu<SalesPage>(main, MenuItemType.Sales);
                var viewModel = (SalesViewModel)Page.BindingContext;
                // Items load in the background; tapping before the list fills would find nothing.
                WaitFor(() => viewModel.DataItemList.Count > 0);
                // The item list is a private field of the page, read by reflection.
                var flv = (FlowListView)typeof(SalesPage).GetField("flvItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Page);
                foreach (var itemid in new[] { 1, 2, 4 })
                {
                    AndroidDevice.RunOnMainThread(() => flv.SendFlowItemTapped(viewModel.DataItemList.First(i => i.itemid == itemid)));
                    // Each tap waits for its line on the voucher, so the three taps never overlap.
                    WaitFor(() => Page.VoucherObj.voucherDetail?.Any(d => d.itemid == itemid) == true);
                }
            }

            // A secondary toolbar item of the sales page, as the menu runs it.
            public void Command(string parameter)
            {
                // First throws when no toolbar item carries that parameter.
                var item = Page.ToolbarItems.First(t => (string)t.CommandParameter == parameter);
                // The command runs on the main thread as a tap would, and its work goes on after
                // this returns, so callers wait for results.
                AndroidDevice.RunOnMainThread(() => item.Command.Execute(item.CommandParameter));
            }

            public void Preview()
            {
                Command("preview");
                WaitFor(() => TopPopup is PopupPrintPreview);
            }

            public void Dispose()
            {
                // Each PopAsync is queued on the main thread; the loop repeats until the popup
                // stack is empty.
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                    AndroidDevice.RunOnMainThread(() => PopupNavigation.Instance.PopAsync());
                // Static settings go back to the values later tests start from.
                Variables.IsTappedPage = false;
                Variables.PrintByBluetooth = false;
                Variables.BluetoothPrinter = null;
                Variables.PrinterCommand = Variables.PrintCommand.POS;
                Variables.PrintPaperWidth = Variables.BluetoothPaperSize.mm80;
                Variables.IsShowNoColumnInPrintOn = Variables.IsShowUnit = Variables.IsShowPaymentColumnInPrintOn = false;
                Variables.DefaultCustomer = null;
                Variables.DefaultSalePerson = null;
                // The server is stopped, then disposed, blocking until each finishes.
                server.StopAsync().GetAwaiter().GetResult();
                server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
        }




    }
}
