/*
 * Scanner page that sends the first decoded barcode's text through MessagingCenter under
 * "BarcodeScanner", then stops scanning and pops itself.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace IxsaZa.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BarcodeScanner : ZXingScannerPage
	{
		public BarcodeScanner() : base()
		{
			InitializeComponent();
        }

		public void Handle_OnScanResult(Result result)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				// Results queued to the main thread after the first one find IsScanning false and
				// are dropped, so only one message is sent.
				if (!IsScanning)
					return;
				IsScanning = false;
				MessagingCenter.Send<Object, string>(this, "BarcodeScanner", result.Text);

				await Navigation.PopAsync();
			});
		}
	}
}
