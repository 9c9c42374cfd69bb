/*
 * Shows a clear icon at the end of a Xamarin.Forms ClearEntry on Android while it holds text, and
 * empties the text when that icon is tapped. OnAttached sets the icon once, then re-checks it on
 * every text change. A touch listener, given the ClearEntry element, reports each finger lift to
 * that element as either TextCleared or EntryTapped.
 */
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using IxsaZa.Droid.Effects;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName(EffectsIdName.Company)]
[assembly: ExportEffect(typeof(ClearEntryEffect), EffectsIdName.ClearEntryEffectName)]

namespace IxsaZa.Droid.Effects
{
    public class ClearEntryEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            // Run once on attach so an entry that already has text shows the icon before any edit
            // happens.
            ConfigureControl();
            var clearEntry = (Controls.ClearEntry)Element;
            var editText = (EditText)Control;
            editText.SetOnTouchListener(new OnDrawableTouchListener(clearEntry));
            editText.TextChanged += EditText_Changed;
        }

        private void EditText_Changed(object sender, EventArgs e)
        {
            ConfigureControl();
        }

        protected override void OnDetached()
        {

        }

        private void ConfigureControl()
        {
            var editText = (EditText)Control;

            // Non-empty text gets the close drawable in the end slot; empty text removes every
            // compound drawable.
            if (editText.Text.Length > 0)
            {
                editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.close, 0);
            }
            else
            {
                editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, 0, 0);
            }
        }
    }

    public class OnDrawableTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        Controls.ClearEntry clearEffect;

        public OnDrawableTouchListener(Controls.ClearEntry effect)
        {
            clearEffect = effect;
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // Only finger-lift events are handled, so a tap counts once.
            if (v is EditText && e.Action == MotionEventActions.Up)
            {
                var editText = (EditText)v;
                if (editText.GetCompoundDrawables()[2] != null)
                {
                    // The hit zone is the rightmost strip as wide as the drawable: with width 400
                    // and drawable width 48, a lift at x greater than 352 clears the text.
                    if (e.GetX(e.ActionIndex) > (editText.Width - editText.GetCompoundDrawables()[2].Bounds.Width()))
                    {
                        // Setting Text raises TextChanged, so ConfigureControl then hides the
                        // icon.
                        editText.Text = string.Empty;
                        clearEffect.OnTouchAction(Controls.ClearEntry.ActionType.TextCleared);
                        return true;
                    }
                }
                clearEffect.OnTouchAction(Controls.ClearEntry.ActionType.EntryTapped);
            }
            // Returning false lets the EditText still handle the touch itself; only a clear
            // returns true and consumes it.
            return false;
        }
    }
}
