// Stand-in for the phone's camera behind ZXing.Net.Mobile.Forms (not served): its frame is an image
// file, decoded with SkiaSharp and searched for a barcode with ZXing.Net.
using System.IO;
using SkiaSharp;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    internal static class Camera
    {
        // Looks for a barcode in the current frame; null when the camera sees none.
        internal static Result ReadFrame()
        {
            var path = ZXingScannerView.CameraImagePath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            var info = new SKImageInfo(0, 0, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            using (var codec = SKCodec.Create(path))
            {
                if (codec == null)
                    return null;
                info.Width = codec.Info.Width;
                info.Height = codec.Info.Height;
                using (var frame = SKBitmap.Decode(codec, info))
                {
                    if (frame == null)
                        return null;
                    var source = new RGBLuminanceSource(frame.Bytes, frame.Width, frame.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
                    var reader = new BarcodeReaderGeneric { AutoRotate = true };
                    reader.Options.TryHarder = true;
                    return reader.Decode(source);
                }
            }
        }
    }
}
