using IxsaZa.Globals;
using IxsaZa.Models;
using IxsaZa.Resources;
using Mivoza.Pdf;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Rendering;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace IxsaZa.Helpers
{
    public static class PdfHelper
    {
        // Advance widths of ' ' to '~' in the standard Helvetica font, in 1/1000 of the font size
        // (the standard-14 metrics the renderer draws with). Other characters print as '?'.
        private static readonly int[] HelveticaWidths =
        {
            278,278,355,556,556,889,667,222,333,333,389,584,278,333,278,278,556,556,556,556,556,556,556,556,
            556,556,278,278,584,584,584,556,1015,667,667,722,722,667,611,778,722,278,500,667,556,833,722,778,
            667,778,722,667,611,722,667,944,667,667,611,278,278,278,469,556,222,556,556,500,556,556,278,556,
            556,222,222,500,222,833,556,556,556,556,333,500,278,556,500,722,500,500,500,334,260,334,584
        };

        /// <summary>
        /// Lays the voucher out as a receipt page as wide as the Bluetooth paper and as tall as its
        /// content, renders it to PrintImage.png in the app's data folder at the printer's dots
        /// (640 across 80 mm, 384 across 58 mm, as BluetoothPrintDriver prints them; half that for
        /// Sunmi, whose driver doubles each pixel) and returns its path. PrintImageHeight is the
        /// page height at the preview's scale (96 per inch).
        /// </summary>
        public static Task<string> InitPrintImage(SaleVoucherSync voucher, Business business)
        {
            return Task.Run(() =>
            {
                var is80mm = Variables.PrintPaperWidth != Variables.BluetoothPaperSize.mm58;
                // The renderer takes the page box in whole points: 227 across 80 mm, 164 across 58 mm.
                double dots = (is80mm ? 640 : 384) / (Variables.PrinterCommand == Variables.PrintCommand.Sunmi ? 2 : 1), size = is80mm ? 8 : 7;
                double width = Math.Round((is80mm ? 80 : 58) / 25.4 * 72), margin = 6, gap = size * 0.8, y = margin;
                // Text at a baseline measured from the top; a null text is a rule across the page.
                var marks = new List<(double x, double y, double size, string text)>();

                string Plain(string s) => new string((s ?? "").Select(c => c >= ' ' && c <= '~' ? c : '?').ToArray());
                double Width(string s, double sz) => Plain(s).Sum(c => HelveticaWidths[c - ' ']) * sz / 1000;
                string Fit(string s, double w) { s = Plain(s); while (s.Length > 0 && Width(s, size) > w) s = s.Remove(s.Length - 1); return s; }
                void Put(double x, string s, double sz = 0) => marks.Add((x, y, sz > 0 ? sz : size, Plain(s)));
                void Right(double x, string s) => Put(x - Width(s, size), s);
                void Row() => y += size * 1.3;
                void Rule() { y += size * 0.6; marks.Add((margin, y, 0, null)); y += size * 0.2; }
                string Fmt(string format, decimal value) => string.Format(CultureInfo.InvariantCulture, format, value);

                foreach (var (text, sz) in new[] { (business?.business_name, size + 4), (business?.address, size), (business?.ph, size) })
                {
                    if (string.IsNullOrWhiteSpace(text)) continue;
                    y += sz * 1.3;
                    Put(Math.Max(margin, (width - Width(text, sz)) / 2), text, sz);
                }
                Rule();
                Row(); Put(margin, (voucher.invtype == "r" ? AppResources.SRVoucherID : AppResources.SaleVoucherID) + " : " + voucher.voucherid);
                Row(); Put(margin, AppResources.Date + " : " + voucher.invdate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + " " + voucher.invtime);
                if (!string.IsNullOrWhiteSpace(voucher.customer?.name)) { Row(); Put(margin, AppResources.Customer + " : " + voucher.customer.name); }
                if (!string.IsNullOrWhiteSpace(voucher.salePerson?.name)) { Row(); Put(margin, AppResources.SalePerson + " : " + voucher.salePerson.name); }
                Rule();

                // Columns: No, Item, Qty, Unit, Price, Amount; the numbers are right-aligned, each
                // column as wide as its widest text. On 58 mm paper the item name takes a row of its own.
                var details = voucher.voucherDetail ?? new SaleVoucherDetail[0];
                var rows = new[] { new[] { "No", AppResources.Item, AppResources.Qty, "Unit", AppResources.Price, AppResources.Amount } }
                    .Concat(details.Select((d, i) => new[] { (i + 1).ToString(), d.item_name, Fmt(Options.options.QtDecFormat, d.qty),
                        d.item?.unit, Fmt(Options.options.SpDecFormat, d.price), Fmt(Options.options.SpDecFormat, d.lineamount) })).ToList();
                var colWidths = Enumerable.Range(0, 6).Select(c => rows.Max(r => Width(r[c], size))).ToArray();
                double amountRight = width - margin, priceRight = amountRight - colWidths[5] - gap;
                double unitLeft = priceRight - colWidths[4] - gap - colWidths[3];
                double qtyRight = Variables.IsShowUnit ? unitLeft - gap / 2 : priceRight - colWidths[4] - gap;
                double itemLeft = margin + (Variables.IsShowNoColumnInPrintOn ? colWidths[0] + gap : 0);
                foreach (var r in rows)
                {
                    Row();
                    if (Variables.IsShowNoColumnInPrintOn) Put(margin, r[0]);
                    Put(itemLeft, Fit(r[1], (is80mm ? qtyRight - colWidths[2] - gap : amountRight) - itemLeft));
                    if (!is80mm) Row();
                    Right(qtyRight, r[2]);
                    if (Variables.IsShowUnit) Put(unitLeft, Fit(r[3], colWidths[3]));
                    Right(priceRight, r[4]);
                    Right(amountRight, r[5]);
                }
                Rule();

                // The same sums as the payment popup: received is net of change, the discount is the
                // voucher's plus each receipt's.
                var cash = voucher.cashReceive ?? new SaleVoucherCashReceive[0];
                var total = details.Sum(d => d.lineamount);
                var discount = voucher.discount_amount + cash.Sum(c => c.discount);
                var received = cash.Sum(c => c.receive) - cash.Sum(c => c.change_given);
                var totals = new List<(string, decimal)> { (AppResources.Total, total), (AppResources.Discount, discount) };
                if (Variables.IsShowPaymentColumnInPrintOn)
                    totals.AddRange(new[] { (AppResources.TotalReceived, received), (AppResources.Balance, total - discount - received) });
                foreach (var (label, value) in totals)
                {
                    Row();
                    Right(priceRight, label + " :");
                    Right(amountRight, Fmt(Options.options.SpDecFormat, value));
                }
                var height = Math.Ceiling(y + margin * 2);

                // White paper, then black text in Helvetica (/F1) and 0.5 point rules.
                var content = new StringBuilder(FormattableString.Invariant($"1 g 0 0 {width} {height} re f 0 g 0 G 0.5 w\n"));
                foreach (var m in marks)
                    content.Append(m.text == null
                        ? FormattableString.Invariant($"{margin} {height - m.y} m {width - margin} {height - m.y} l S\n")
                        : FormattableString.Invariant($"BT /F1 {m.size} Tf {m.x:0.##} {height - m.y:0.##} Td (") +
                          m.text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj ET\n");

                var font = new PdfCosDictionary();
                font[PdfNames.Type] = new PdfCosName("/Font");
                font[PdfNames.Subtype] = new PdfCosName("/Type1");
                font[PdfNames.BaseFont] = new PdfCosName("/Helvetica");
                var fonts = new PdfCosDictionary();
                fonts["/F1"] = font;
                var resources = new PdfCosDictionary();
                resources[PdfNames.Font] = fonts;
                var pageDictionary = new PdfCosDictionaryContainer();
                pageDictionary[PdfNames.MediaBox] = new PdfCosArray(0, 0, width, height);
                pageDictionary[PdfNames.Resources] = resources;
                pageDictionary[PdfNames.Contents] = new PdfCosStream(Encoding.ASCII.GetBytes(content.ToString()));
                var document = new PdfFixedDocument();
                var page = new PdfPage(pageDictionary);
                document.Pages.Add(page);

                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrintImage.png");
                using (var png = File.Create(path))
                    new PdfPageRenderer(page).ConvertPageToImage(dots * 72 / width, png, PdfPageImageFormat.Png);
                Variables.PrintImageHeight = height * 96 / 72;
                return path;
            });
        }
    }
}
