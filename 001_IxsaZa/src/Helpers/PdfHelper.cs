using IxsaZa.Models;
using System;
using System.Threading.Tasks;

namespace IxsaZa.Helpers
{
    public static class PdfHelper
    {
        /// <summary>
        /// Lays the voucher out as a receipt page and renders it to an image; returns its path.
        /// </summary>
        public static Task<string> InitPrintImage(SaleVoucherSync voucher, Business business)
        {
            throw new NotSupportedException("Receipt rendering is not built yet (issue [receipt]).");
        }
    }
}
