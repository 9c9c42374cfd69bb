// The stand-in phone itself (no Android here): its settings (Android version, identifiers,
// screen, Bluetooth, device folder), its main thread (a queue with timers that the launcher and
// tests run), what it shows (pages, alerts, toasts, sounds, started intents, printed and recorded
// in order), and the boot of the app's launcher activity, shared by the launcher and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.StandIn
{
    public sealed class BluetoothSettings
    {
        public bool Present { get; set; } = true;

        public bool Enabled { get; set; } = true;

        // The devices paired with the phone (printers, switched on).
        public IList<(string Name, string Address)> Paired { get; } = new List<(string, string)>();

        // When set, the next link that connects breaks after this many writes ("Broken pipe").
        public int? BreakNextLinkAfterWrites { get; set; }

        // Where the bytes sent to a device land.
        public string OutputPath(string address)
            => Path.Combine(AndroidDevice.DeviceDirectory, "bluetooth", address.Replace(':', '-') + ".bin");

        internal int? TakeBrokenPipe()
        {
            var writes = BreakNextLinkAfterWrites;
            BreakNextLinkAfterWrites = null;
            return writes;
        }
    }

    public sealed class AlertShown
    {
        internal AlertShown(string title, string message, string accept, string cancel)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public bool Answer { get; internal set; }
    }

    public static class AndroidDevice
    {
        static readonly object Gate = new object();
        static readonly Queue<Action> Queue = new Queue<Action>();
        static readonly List<(DateTime Due, TimeSpan Interval, Func<bool> Callback)> Timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        static readonly AutoResetEvent Signal = new AutoResetEvent(false);
        static Thread _mainThread;
        static int _operations;
        static string _androidId;

        // ---- the phone's settings (set before Boot) ----

        public static string DeviceDirectory { get; set; } = Environment.GetEnvironmentVariable("ANDROID_DEVICE_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android-standin");

        public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;

        // The IMEI of the phone's first SIM slot; none by default.
        public static string Imei { get; set; }

        // The app's Android ID: made once per device folder, as a phone makes it on first boot.
        public static string AndroidId
        {
            get
            {
                if (_androidId != null)
                    return _androidId;
                var path = Path.Combine(DeviceDirectory, "android_id");
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(DeviceDirectory);
                    var bytes = new byte[8];
                    using (var random = System.Security.Cryptography.RandomNumberGenerator.Create())
                        random.GetBytes(bytes);
                    File.WriteAllText(path, string.Concat(bytes.Select(b => b.ToString("x2"))));
                }
                return _androidId = File.ReadAllText(path).Trim();
            }
            set => _androidId = value;
        }

        public static int Uid => 10123;

        public static float Density { get; set; } = 2f;
        public static double ScreenWidthDp { get; set; } = 360;
        public static double ScreenHeightDp { get; set; } = 640;

        public static BluetoothSettings Bluetooth { get; } = new BluetoothSettings();

        // Answers the user gives, in order; when empty, an alert is accepted (its only button
        // pressed) and an action sheet cancelled.
        public static Queue<bool> AlertAnswers { get; } = new Queue<bool>();
        public static Queue<string> ActionSheetAnswers { get; } = new Queue<string>();

        public static TextWriter Output { get; set; } = Console.Out;

        // ---- what the phone showed ----

        public static IList<string> Shown { get; } = new List<string>();
        public static IList<Page> Pages { get; } = new List<Page>();
        public static IList<AlertShown> Alerts { get; } = new List<AlertShown>();
        public static IList<Toast> Toasts { get; } = new List<Toast>();
        public static IList<string> Sounds { get; } = new List<string>();
        public static IList<Intent> Intents { get; } = new List<Intent>();

        // ---- the app ----

        public static Assembly AppAssembly { get; private set; }
        internal static AppManifest Manifest { get; private set; }
        public static Activity Activity { get; private set; }
        public static bool IsBooted => Activity != null;

        // Installs and starts the app: the [Activity(MainLauncher = true)] of the app package
        // (found among the loaded assemblies and those beside the program) is created and run
        // through OnCreate, OnStart and OnResume; the main thread then runs until the activity
        // finishes or the app goes idle. Booting again returns the running activity; once it has
        // finished, booting again launches the app anew (the user opening it again), in the same
        // process.
        public static Activity Boot(Assembly appAssembly = null, TimeSpan? timeout = null)
        {
            Activity activity;
            lock (Gate)
            {
                if (Activity != null && !Activity.IsFinishing)
                    return Activity;
                var activityType = FindLauncherActivity(appAssembly);
                AppAssembly = activityType.Assembly;
                Manifest = AppManifest.Read(AppAssembly);
                var filesDir = Path.Combine(DeviceDirectory, "data", Manifest.Package, "files");
                Directory.CreateDirectory(filesDir);
                // The app's private files: Environment.SpecialFolder.LocalApplicationData.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", filesDir);
                var appContext = new Android.App.Application(new DeviceContext());
                Android.App.Application.Context = appContext;
                Activity = activity = (Activity)Activator.CreateInstance(activityType);
                activity.Attach(appContext);
                activity.Title = activityType.GetCustomAttribute<ActivityAttribute>().Label;
                activity.Finishing += (sender, e) => Post(() =>
                {
                    Print("[finish] " + activity.Title + " finished" + (activity.IsTaskRemoved ? " and removed its task" : ""));
                    activity.PerformPause();
                    activity.PerformStop();
                    activity.PerformDestroy();
                });
            }
            Print("[start] " + Manifest.Package + " " + Manifest.VersionName + " (" + Manifest.VersionCode + ") on Android API " + (int)SdkInt);
            Post(() =>
            {
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            });
            RunUntilIdle(timeout);
            return activity;
        }

        static Type FindLauncherActivity(Assembly appAssembly)
        {
            IEnumerable<Assembly> candidates;
            if (appAssembly != null)
                candidates = new[] { appAssembly };
            else
            {
                var loaded = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
                var names = new HashSet<string>(loaded.Select(a => a.GetName().Name));
                foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    var name = Path.GetFileNameWithoutExtension(file);
                    if (names.Contains(name) || name.StartsWith("System.") || name.StartsWith("Microsoft.") || name.StartsWith("xunit") || name.StartsWith("SkiaSharp") || name.StartsWith("SQLitePCL"))
                        continue;
                    try
                    {
                        loaded.Add(Assembly.LoadFrom(file));
                    }
                    catch (BadImageFormatException)
                    {
                    }
                }
                candidates = loaded.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(Activity).Assembly.GetName().Name));
            }
            foreach (var assembly in candidates)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                var launcher = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                if (launcher != null)
                    return launcher;
            }
            throw new InvalidOperationException("No [Activity(MainLauncher = true)] found: the app package is not beside the launcher.");
        }

        // ---- the main thread ----

        public static bool IsInvokeRequired => Thread.CurrentThread != _mainThread;

        public static void Post(Action action)
        {
            lock (Gate)
                Queue.Enqueue(action);
            Signal.Set();
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (Gate)
                Timers.Add((DateTime.UtcNow + interval, interval, callback));
            Signal.Set();
        }

        // Runs the main thread on the calling thread until nothing is queued, no timer is due
        // soon and no async work of the app is pending (or the activity has finished). An
        // exception the app does not catch ends the run, as it ends the app on a phone.
        public static void RunUntilIdle(TimeSpan? timeout = null)
        {
            var quiet = TimeSpan.FromMilliseconds(300);
            var deadline = DateTime.UtcNow + (timeout ?? TimeSpan.FromMinutes(2));
            var previousThread = _mainThread;
            var previousContext = SynchronizationContext.Current;
            _mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(MainThreadContext.Instance);
            try
            {
                var idleSince = DateTime.UtcNow;
                while (true)
                {
                    Action next = null;
                    var now = DateTime.UtcNow;
                    lock (Gate)
                    {
                        if (Queue.Count > 0)
                            next = Queue.Dequeue();
                        else
                        {
                            var dueIndex = Timers.FindIndex(t => t.Due <= now);
                            if (dueIndex >= 0)
                            {
                                var timer = Timers[dueIndex];
                                Timers.RemoveAt(dueIndex);
                                next = () =>
                                {
                                    if (timer.Callback())
                                        StartTimer(timer.Interval, timer.Callback);
                                };
                            }
                        }
                    }
                    if (next != null)
                    {
                        try
                        {
                            next();
                        }
                        catch (Exception e)
                        {
                            Print("[crash] " + e.GetType().FullName + ": " + e.Message);
                            throw;
                        }
                        idleSince = DateTime.UtcNow;
                        continue;
                    }
                    if (Activity != null && Activity.IsFinishing && QueueEmpty())
                        return;
                    bool timerSoon;
                    lock (Gate)
                        timerSoon = Timers.Any(t => t.Due <= now + quiet);
                    if (timerSoon || Volatile.Read(ref _operations) > 0)
                        idleSince = now;
                    if (now - idleSince >= quiet)
                        return;
                    if (now > deadline)
                        throw new TimeoutException("The app did not go idle within the time given.");
                    Signal.WaitOne(10);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
                _mainThread = previousThread;
            }
        }

        // Runs an action on the main thread (as a tap or a system callback would) and then the
        // main thread until idle.
        public static void RunOnMainThread(Action action, TimeSpan? timeout = null)
        {
            Post(action);
            RunUntilIdle(timeout);
        }

        static bool QueueEmpty()
        {
            lock (Gate)
                return Queue.Count == 0;
        }

        // The main thread's context: awaits in the app come back to the main thread; async void
        // methods of the app count as pending work until they end.
        sealed class MainThreadContext : SynchronizationContext
        {
            public static readonly MainThreadContext Instance = new MainThreadContext();

            public override void Post(SendOrPostCallback d, object state) => AndroidDevice.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (!IsInvokeRequired)
                    d(state);
                else
                {
                    using (var done = new ManualResetEventSlim())
                    {
                        AndroidDevice.Post(() => { try { d(state); } finally { done.Set(); } });
                        done.Wait();
                    }
                }
            }

            public override void OperationStarted() => Interlocked.Increment(ref _operations);

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref _operations);
                Signal.Set();
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        // ---- what the phone shows ----

        internal static void Print(string line)
        {
            lock (Shown)
                Shown.Add(line);
            Output?.WriteLine(line);
        }

        internal static void RecordPage(Page page)
        {
            Pages.Add(page);
            var kind = page is Rg.Plugins.Popup.Pages.PopupPage ? "[popup] " : "[page] ";
            Print(kind + page.GetType().FullName + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\""));
        }

        internal static void ShowAlert(Page page, AlertArguments args)
        {
            var alert = new AlertShown(args.Title, args.Message, args.Accept, args.Cancel);
            // With one button (cancel only), pressing it answers false.
            alert.Answer = AlertAnswers.Count > 0 ? AlertAnswers.Dequeue() : args.Accept != null;
            Alerts.Add(alert);
            Print("[alert] " + args.Title + " | " + args.Message?.Replace("\n", " / ") + " | "
                + string.Join(" / ", new[] { args.Accept, args.Cancel }.Where(b => b != null))
                + " -> " + (alert.Answer ? args.Accept : args.Cancel));
            Post(() => args.SetResult(alert.Answer));
        }

        internal static void ShowActionSheet(Page page, ActionSheetArguments args)
        {
            var answer = ActionSheetAnswers.Count > 0 ? ActionSheetAnswers.Dequeue() : args.Cancel;
            Print("[sheet] " + args.Title + " | " + string.Join(" / ", (args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null)) + " -> " + answer);
            Post(() => args.SetResult(answer));
        }

        internal static void RecordToast(Toast toast)
        {
            Toasts.Add(toast);
            Print("[toast] " + toast.Text);
        }

        internal static void RecordSound(string asset, int bytes)
        {
            Sounds.Add(asset);
            Print("[sound] " + asset + " (" + bytes + " bytes)");
        }

        internal static void RecordIntent(Intent intent)
        {
            Intents.Add(intent);
            Print("[intent] " + intent);
        }
    }
}
