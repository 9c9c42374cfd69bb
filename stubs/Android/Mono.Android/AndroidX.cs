// Stand-in for AndroidX.AppCompat.Widget.Toolbar (the app bar that holds a page's toolbar items
// as menu items) and Plugin.CurrentActivity (the activity on screen).
using Android.Content;
using Android.OS;
using Android.Views;

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public IMenu Menu { get; } = new Android.Views.Menu();

        public string Title { get; set; }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; set; }

        Context AppContext { get; }

        void Init(Android.App.Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Android.App.Activity Activity { get; set; }

            public Context AppContext => Android.App.Application.Context;

            /// <summary>
            /// Only stores the activity and ignores the bundle; the real plugin registers lifecycle
            /// callbacks so Activity follows later activities.
            /// </summary>
            public void Init(Android.App.Activity activity, Bundle bundle) => Activity = activity;
        }
    }
}
