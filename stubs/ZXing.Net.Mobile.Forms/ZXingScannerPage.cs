// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerPage (a page filled by the camera that scans
// barcodes; the package is not served). While the page is shown and IsScanning, the stand-in camera's
// frame (an image file, see ZXingScannerView.CameraImagePath) is decoded and a barcode found raises OnScanResult.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerPage), false,
                propertyChanged: (b, o, n) => ((ZXingScannerPage)b).StartCamera());

        bool _shown;

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        // The camera takes a frame now; returns the barcode found (and raises OnScanResult), or null.
        public Result Scan()
        {
            if (!IsScanning)
                return null;
            var result = Camera.ReadFrame();
            if (result != null)
                OnScanResult?.Invoke(result);
            return result;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _shown = true;
            StartCamera();
        }

        protected override void OnDisappearing()
        {
            _shown = false;
            base.OnDisappearing();
        }

        void StartCamera()
        {
            // The camera runs only while the page is shown; it starts after the page is on screen.
            if (_shown && IsScanning)
                Device.BeginInvokeOnMainThread(() => Scan());
        }
    }
}
