/*
 * Gives MyFrame a background from a fixed drawable resource, recolours that background from the
 * element's hex colour string and raises the frame with a 4-unit elevation.
 */
using Android.Content;
using Android.Graphics.Drawables;
using IxsaZa.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using IxsaZa.Droid.Renderers;

[assembly: ExportRenderer(typeof(MyFrame), typeof(MyFrameRenderer))]
namespace IxsaZa.Droid.Renderers
{
    public class MyFrameRenderer : FrameRenderer
    {
        public MyFrameRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            // Applies only when an element is first attached, not when one replaces another.
            if (e.NewElement != null && e.OldElement == null)
            {
                var element = (MyFrame)e.NewElement;

                string borderColor = element.BackgroundColorHexCode;

                SetBackgroundResource(2130837616);
                // The cast requires that resource to be a GradientDrawable; the same hex value
                // sets both fill and tint, and a string that ParseColor cannot read makes it
                // throw.
                GradientDrawable backgroundGradient = (GradientDrawable)Background;
                backgroundGradient.SetColor((int)Color.ParseColor(borderColor));
                backgroundGradient.SetTint((int)Color.ParseColor(borderColor));

                Elevation = 4.0f;
            }
        }
    }
}
