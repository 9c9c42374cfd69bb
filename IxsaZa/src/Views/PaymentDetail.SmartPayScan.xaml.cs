/*
 * Builds a popup holding a live barcode scanner and a close button and pushes it over the payment
 * detail popup. When a code is decoded, its text and the receive amount go to the MSP calls, which
 * run in order: access token, then a session id from that token, then the charge. A response code
 * of "000" stores the transaction id and pay type on SaleVoucherCashReceive and then saves. Any
 * other outcome, including an exception, only shows a toast.
 */
using IxsaZa.Controls;
using IxsaZa.Models;
using IxsaZa.Resources;
using IxsaZa.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SmartPay;
using System;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace IxsaZa.Views
{
    public partial class PaymentDetail : Rg.Plugins.Popup.Pages.PopupPage
    {
        private async void MyScan_Clicked(object sender, EventArgs e)
        {
            ZXingScannerView zview = new ZXingScannerView
            {
                WidthRequest = 300,
                HeightRequest = 330,
                IsScanning = true,
            };

            zview.VerticalOptions = zview.HorizontalOptions = LayoutOptions.FillAndExpand;
            var scanPage = new PopupPage
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        zview,
                        new Button
                        {
                            Text = AppResources.Close,
                            VerticalOptions=LayoutOptions.Center,
                            HorizontalOptions=LayoutOptions.FillAndExpand,
                            Command = new Command(async() =>
                            {
                                // Scanning is stopped before the page is popped, so the view stops
                                // producing results while it is removed.
                                zview.IsScanning=false;
                                await PopupNavigation.Instance.PopAsync();
                            })
                        }
                    }
                }
            };

            // Only the first decoded code is acted on; scanning is switched off and the scanner popup removed
            // before paying, so the popup stack holds only the loading indicator while the charge
            // runs.
            int scanHandled = 0;
            zview.OnScanResult += async result =>
            {
                // Exchange returns the old value: the first result sees 0 and sets 1, and every
                // later result sees 1 and returns.
                if (System.Threading.Interlocked.Exchange(ref scanHandled, 1) == 1)
                    return;
                zview.IsScanning = false;
                await PopupNavigation.Instance.PopAsync();

                await AlertDialog.ShowLoading(AppResources.Loading + "...");

                try
                {
                    // Each call feeds the next: the token is needed for the session id, and both
                    // are needed for the charge.
                    string msp_accessToken = MSP.RequestAccessToken();
                    string msp_sessionid = MSP.RequestSessionId(msp_accessToken);
                    global::SmartPay.PaymentResult result_pay = MSP.Pay(msp_accessToken, msp_sessionid, result.Text, this.Payment.receive);

                    if (result_pay != null)
                    {
                        DependencyService.Get<IToast>().LongAlert(result_pay.responseDesc);
                        if (result_pay.responseCode == "000")
                        {
                            // If no entry is named "MSP", SmartPay is null and paytype is set to
                            // null through the null-conditional.
                            SmartPay = SmartPays.Find((IxsaZa.Models.SmartPay msp) => { return msp.payname == "MSP"; });
                            SaleVoucherCashReceive.payref = result_pay.transactionId;
                            SaleVoucherCashReceive.paytype = SmartPay?.payname;
                            // Save_Clicked gets null sender and args and is queued onto the main
                            // thread.
                            Device.BeginInvokeOnMainThread(() => Save_Clicked(null, null));
                        }
                    }
                    else
                    {
                        DependencyService.Get<IToast>().LongAlert("Something went wrong !");
                    }
                }
                catch (Exception exe)
                {
                    DependencyService.Get<IToast>().LongAlert(exe.Message);
                }

                // The catch handles every exception, so the loading indicator is hidden on every
                // path.
                await AlertDialog.HideLoading();
            };

            await PopupNavigation.Instance.PushAsync(scanPage);
        }
    }
}
