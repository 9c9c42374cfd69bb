/*
 * Frame with an extra bindable string BackgroundColorHexCode, default #e6e6e6; the static field is
 * named BackgroundColorValueProperty, and this class stores the value without applying it.
 */
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class MyFrame : Frame
    {
        public static readonly BindableProperty BackgroundColorValueProperty = BindableProperty.Create("BackgroundColorHexCode", typeof(string), typeof(MyFrame), "#e6e6e6", defaultBindingMode: BindingMode.TwoWay);
        public string BackgroundColorHexCode
        {
            get { return (string)GetValue(BackgroundColorValueProperty); }
            set { SetValue(BackgroundColorValueProperty, value); }
        }

        public MyFrame()
        {

        }
    }
}
