// Stand-in for Android.App of Mono.Android: Application.Context, Activity (its lifecycle, window,
// focus and finishing) and the [Activity] attribute the launcher looks for.
using System;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        internal Application(Context baseContext) : base(baseContext)
        {
        }

        public static Context Context { get; internal set; }

        public override Context ApplicationContext => this;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        /// <summary>
        /// This stub carries only five of the attribute's properties; the Mono.Android attribute
        /// also has others, such as Name and Exported.
        /// </summary>
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : ContextWrapper
    {
        public Activity() : base(null)
        {
            Window = new Window(this);
        }

        public Window Window { get; }

        public View CurrentFocus => Window.CurrentFocus;

        public bool IsFinishing { get; private set; }

        // Set by FinishAndRemoveTask: the app's task left the recent-apps list.
        public bool IsTaskRemoved { get; private set; }

        public string Title { get; set; }

        internal event EventHandler Finishing;

        internal void Attach(Context appContext) => AttachBaseContext(appContext);

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();

        /// <summary>
        /// The lifecycle bodies are empty and nothing checks that an override calls base, unlike
        /// Android, which throws SuperNotCalledException when such a lifecycle method skips the
        /// base call.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }

        public void SetContentView(View view) => Window.SetContentView(view);

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        // An activity may start another without a new task.
        public override void StartActivity(Intent intent) => AndroidDevice.RecordIntent(intent);

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Finishing?.Invoke(this, EventArgs.Empty);
        }

        public void FinishAndRemoveTask()
        {
            IsTaskRemoved = true;
            Finish();
        }
    }
}
