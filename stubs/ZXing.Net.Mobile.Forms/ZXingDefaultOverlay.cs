// Stand-in for ZXing.Net.Mobile.Forms' ZXingDefaultOverlay (the frame drawn over the camera view;
// the package is not served): a plain Grid.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
    }
}
