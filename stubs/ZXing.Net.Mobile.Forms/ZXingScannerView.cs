// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView (the camera view that scans barcodes; the
// package is not served). While IsScanning, the stand-in camera's frame (an image file, see
// CameraImagePath) is decoded and each barcode found raises OnScanResult.
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        // The image file in front of the phone's camera (also read from the CAMERA_IMAGE variable).
        public static string CameraImagePath { get; set; } = Environment.GetEnvironmentVariable("CAMERA_IMAGE");

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((ZXingScannerView)b).OnIsScanningChanged((bool)n));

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

        void OnIsScanningChanged(bool isScanning)
        {
            // The camera starts once the code that switched it on has shown the view.
            if (isScanning)
                Device.BeginInvokeOnMainThread(() => Scan());
        }
    }
}
