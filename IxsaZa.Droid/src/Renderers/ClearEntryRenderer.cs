/*
 * Adapts the Android text field behind ClearEntry. When the element is a popup type, the field
 * takes no focus and no keyboard input, and a tap calls the element's OnTouchAction with Pressed
 * so shared code can react instead of text being typed.
 */
using Android.Content;
using Android.Text;
using Android.Text.Method;
using IxsaZa.Controls;
using IxsaZa.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ClearEntry), typeof(ClearEntryRenderer))]
namespace IxsaZa.Droid.Renderers
{
    public class ClearEntryRenderer : EntryRenderer
    {
        public ClearEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Runs only once a native control exists and a new element is attached; non-popup
            // entries keep the default behaviour.
            if (Control != null && e.NewElement != null)
            {

                var clearEntry = (ClearEntry)Element;

                if (clearEntry.IsPopupType)
                {
                    Control.Focusable = false;
                    Control.KeyListener = null;
                    Control.InputType = InputTypes.Null;
                    // The handler captures this element, and nothing here removes it.
                    Control.Click += (sd, er) =>
                    {
                        clearEntry.OnTouchAction(ClearEntry.ActionType.Pressed);
                    };
                }
            }
        }
    }
}
