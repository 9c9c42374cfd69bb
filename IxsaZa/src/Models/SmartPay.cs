using System;
using System.Linq;
using System.Threading.Tasks;
using IxsaZa.Controls;
using IxsaZa.Globals;
using IxsaZa.Resources;
using IxsaZa.Services;
using Rg.Plugins.Popup.Services;
using SQLite;
using Xamarin.Forms;

namespace IxsaZa.Models
{
    /// <summary>
    /// SQLite row for a QR payment service, e.g. payname "MSP"; receiverId is the account the
    /// service pays into. The table is named SmartPaySync, which is the name the queries use.
    /// </summary>
    [Table("SmartPaySync")]
    public class SmartPay
    {
        [PrimaryKey]
        public string payname { get; set; }
        public string receiverId { get; set; }

        /// <summary>
        /// Charges payment.receive for the scanned QR code through the service. The service's answer
        /// is shown as a toast; only response code "000" adds a cash receipt to the voucher (paytype
        /// payname, payref the transaction id), closes the popups and sends the voucher to be saved,
        /// as the payment popup's Save does. Errors are shown as a toast and nothing is recorded.
        /// </summary>
        public async Task Save(SaleVoucherPayment payment, SaleVoucherSync voucher, ZXing.Result result)
        {
            await AlertDialog.ShowLoading(AppResources.Loading + "...");
            try
            {
                var msp = new global::SmartPay.MSP(receiverId, Variables.BaseSecret);
                // The service calls block, so they run off the UI thread.
                var resultPay = await Task.Run(() =>
                {
                    string accessToken = msp.RequestAccessToken();
                    string sessionId = msp.RequestSessionId(accessToken);
                    return msp.Pay(accessToken, sessionId, result.Text, payment.receive);
                });

                if (resultPay == null)
                {
                    DependencyService.Get<IToast>().LongAlert("Something went wrong !");
                }
                else
                {
                    DependencyService.Get<IToast>().LongAlert(resultPay.responseDesc);
                    if (resultPay.responseCode == "000")
                    {
                        AddCashReceive(payment, voucher, resultPay.transactionId);
                        await AlertDialog.HideLoading();
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAllAsync(true);
                        }
                        MessagingCenter.Send<object>(this, "StartNewVoucher");
                        MessagingCenter.Send<object, MessageInfo>(this, "SaleVoucher", new MessageInfo
                        {
                            MsgType = "Save",
                            Obj = voucher
                        });
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToast>().LongAlert(ex.Message);
            }
            await AlertDialog.HideLoading();
        }

        /// <summary>
        /// Appends the receipt the payment popup records on Save: the first receipt puts the
        /// discount on the voucher, later ones carry it on the receipt; an overpayment is change.
        /// </summary>
        private void AddCashReceive(SaleVoucherPayment payment, SaleVoucherSync voucher, string transactionId)
        {
            if (voucher.cashReceive == null || payment.receive == 0)
            {
                return;
            }
            var owed = payment.totalamt - payment.totaldiscount - (payment.totalreceived - payment.change_given);
            var disAmt = payment.discount_percent > 0 ? payment.discount_percent * owed / 100 : payment.discount_amount;
            payment.receivable = owed - disAmt;
            payment.balance = payment.receivable - payment.receive;
            var isFirst = voucher.cashReceive.Length == 0;
            if (isFirst)
            {
                voucher.discount_amount = disAmt;
                voucher.discount_percent = payment.discount_percent;
            }
            voucher.cashReceive = voucher.cashReceive.Append(new SaleVoucherCashReceive
            {
                cash_receive_id = null,
                voucherid = voucher.voucherid,
                detailno = isFirst ? 1 : voucher.cashReceive.Max(r => r.detailno) + 1,
                date = DateTime.Today,
                receive = payment.receive,
                discount = isFirst ? 0 : disAmt,
                change_given = payment.balance < 0 ? Math.Abs(payment.balance) : 0,
                paytype = payname,
                payref = transactionId
            }).ToArray();
        }
    }
}
