/*
 * An Entry with two bindable flags and a touch callback. Turning IsClearBtnVisible on attaches the
 * "Effects.ClearEntryEffect" effect. OnTouchAction passes an ActionType to whatever delegate is
 * stored in TouchAction. The constructor reads CustomEntryFont from the application resources, so
 * those resources must already hold that key.
 */
using System;
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class ClearEntry : Entry
    {
        /// <summary>
        /// IsPopupType is only stored here: it defaults to false and has no change handler.
        /// </summary>
        public static readonly BindableProperty IsPopupTypeProperty = BindableProperty.Create(propertyName: "IsPopupType", returnType: typeof(bool), declaringType: typeof(ClearEntry), defaultValue: false);
       
        public static readonly BindableProperty IsClearBtnVisibleProperty = BindableProperty.Create(propertyName: "IsClearBtnVisible",
                                                                                          returnType: typeof(bool),
                                                                                          declaringType: typeof(ClearEntry),
                                                                                          defaultValue: false,
                                                                                          propertyChanged:(bindable, oldValue, newValue) =>
                                                                                          {
                                                                                              // Only a true value attaches the effect, and setting
                                                                                              // the flag back to false leaves an attached effect
                                                                                              // in place.
                                                                                              if ((bool)newValue == true)
                                                                                              {
                                                                                                  var ctrl = bindable as ClearEntry;
                                                                                                  // Resolve looks the effect up by its group-qualified
                                                                                                  // registration name.
                                                                                                  if (!ctrl.Effects.Contains(Effect.Resolve("Effects.ClearEntryEffect")))
                                                                                                  {
                                                                                                      ctrl.Effects.Add(Effect.Resolve("Effects.ClearEntryEffect"));
                                                                                                  }
                                                                                              }
                                                                                          }
                                                                                                               );      

        /// <summary>
        /// This is a public field rather than an event, so assigning it replaces any earlier
        /// handler, and null means touches are ignored.
        /// </summary>
        public Action<ActionType> TouchAction;

        public enum ActionType
        {
            Touch,
            Clear,
            /// <summary>
            /// The aliases share the underlying values: Focus, Down, EntryTapped and Pressed all
            /// equal Touch (0), and TextCleared equals Clear (1), so handlers cannot tell them
            /// apart.
            /// </summary>
            Focus = Touch,
            Down = Touch,
            EntryTapped = Touch,
            Pressed = Touch,
            TextCleared = Clear
        }

        /// <summary>
        /// Runs the callback synchronously on the caller's thread and does nothing when no callback
        /// is set.
        /// </summary>
        public void OnTouchAction(ActionType e)
        {
            TouchAction?.Invoke(e);
        }

        public bool IsPopupType
        {
            get { return (bool)GetValue(IsPopupTypeProperty); }
            set { SetValue(IsPopupTypeProperty, value); }
        }

        public bool IsClearBtnVisible
        {
            get { return (bool)GetValue(IsClearBtnVisibleProperty); }
            set { SetValue(IsClearBtnVisibleProperty, value); }
        }

        public ClearEntry()
        {
            Style = (Style)Application.Current.Resources["CustomEntryFont"];        
            
        }        
    }
}
