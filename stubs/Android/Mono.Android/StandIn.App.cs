// The stand-in phone's side of the installed app: its manifest, its resources (ids from the
// app's Resource class, drawables from its Resources folder, packed into the app assembly) and
// the system context that answers system services.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.StandIn
{
    internal sealed class AppManifest
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

        public string Package { get; private set; }
        public string VersionName { get; private set; }
        public long VersionCode { get; private set; }
        public IList<string> Permissions { get; private set; }

        public static AppManifest Read(Assembly app)
        {
            using (var stream = app.GetManifestResourceStream("AndroidManifest.xml"))
            {
                if (stream == null)
                    throw new InvalidOperationException("The app package " + app.GetName().Name + " has no AndroidManifest.xml.");
                var root = XDocument.Load(stream).Root;
                return new AppManifest
                {
                    Package = (string)root.Attribute("package"),
                    VersionName = (string)root.Attribute(A + "versionName"),
                    VersionCode = long.Parse((string)root.Attribute(A + "versionCode") ?? "0", CultureInfo.InvariantCulture),
                    Permissions = root.Elements("uses-permission").Select(e => (string)e.Attribute(A + "name")).ToList(),
                };
            }
        }
    }

    internal static class AppResources
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<int, GradientDrawable.GradientState> Shapes = new Dictionary<int, GradientDrawable.GradientState>();

        static Type Kind(string kind)
            => AndroidDevice.AppAssembly?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType(kind) != null)?.GetNestedType(kind);

        public static int GetId(string kind, string name)
            => Kind(kind)?.GetField(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) is int id ? id : 0;

        static string GetName(string kind, int id)
            => Kind(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.IsLiteral && f.GetValue(null) is int v && v == id)?.Name;

        /// <summary>
        /// Maps the id back to its name among the constants of the app's Resource.Drawable, then
        /// reads the .xml, else the .png, of that name embedded in the app assembly.
        /// </summary>
        public static Drawable LoadDrawable(int id)
        {
            var name = GetName("Drawable", id) ?? throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            var app = AndroidDevice.AppAssembly;
            using (var xml = app.GetManifestResourceStream("Resources/drawable/" + name + ".xml"))
            {
                if (xml != null)
                    return FromXml(id, XDocument.Load(xml).Root);
            }
            using (var png = app.GetManifestResourceStream("Resources/drawable/" + name + ".png"))
            {
                var bitmap = BitmapFactory.DecodeStream(png);
                if (bitmap != null)
                    return new BitmapDrawable(null, bitmap);
            }
            throw new Resources.NotFoundException("File res/drawable/" + name + " from drawable resource ID #0x" + id.ToString("x"));
        }

        static Drawable FromXml(int id, XElement root)
        {
            switch (root.Name.LocalName)
            {
                case "shape":
                    if (!Shapes.TryGetValue(id, out var state))
                    {
                        state = new GradientDrawable.GradientState();
                        // Of a shape, only the solid colour and the corner radius are read;
                        // strokes, gradients, padding and size are ignored.
                        var solid = (string)root.Element("solid")?.Attribute(A + "color");
                        if (solid != null)
                            state.Color = ColorStateList.ValueOf(Color.ParseColor(solid));
                        state.CornerRadius = Dimension((string)root.Element("corners")?.Attribute(A + "radius"));
                        Shapes[id] = state;
                    }
                    return new GradientDrawable(state);
                case "vector":
                    // A vector keeps only its width and height; its paths are not read.
                    return new VectorDrawable((int)Dimension((string)root.Attribute(A + "width")), (int)Dimension((string)root.Attribute(A + "height")));
                // Only shape and vector roots are handled; Android also inflates selectors, layer
                // lists, bitmaps and more.
                default:
                    throw new Resources.NotFoundException("Drawable resource ID #0x" + id.ToString("x") + ": unsupported <" + root.Name.LocalName + ">");
            }
        }

        static float Dimension(string value)
        {
            if (string.IsNullOrEmpty(value))
                return 0;
            // Only dp or dip, scaled by Density, and px or a bare number are read; Android also
            // accepts sp, pt, in and mm.
            var dp = value.EndsWith("dp") || value.EndsWith("dip");
            var number = float.Parse(value.TrimEnd('d', 'i', 'p', 'x'), CultureInfo.InvariantCulture);
            return dp ? number * AndroidDevice.Density : number;
        }
    }

    // The system side of the app's context.
    internal sealed class DeviceContext : Context
    {
        readonly Telephony.TelephonyManager _telephony = new Telephony.TelephonyManager();
        readonly Views.InputMethods.InputMethodManager _inputMethod = new Views.InputMethods.InputMethodManager();
        readonly PackageManager _packageManager = new PackageManager();
        readonly ContentResolver _contentResolver = new ContentResolver();
        readonly AssetManager _assets = new AssetManager();
        readonly Resources _resources = new Resources();

        public override Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case TelephonyService: return _telephony;
                case InputMethodService: return _inputMethod;
                case BluetoothService: return new Bluetooth.BluetoothManager();
                // Every other service name gives null here, including services a phone provides.
                default: return null;
            }
        }

        public override PackageManager PackageManager => _packageManager;
        public override string PackageName => AndroidDevice.Manifest.Package;
        public override ContentResolver ContentResolver => _contentResolver;
        public override AssetManager Assets => _assets;
        public override Resources Resources => _resources;
        public override Context ApplicationContext => Android.App.Application.Context;

        // Outside an activity, a new task must be asked for (Android 7 to 8.1 let it pass).
        public override void StartActivity(Intent intent)
        {
            var sdk = (int)AndroidDevice.SdkInt;
            if ((intent.Flags & ActivityFlags.NewTask) == 0 && (sdk < 24 || sdk >= 28))
                throw new Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity  context requires the FLAG_ACTIVITY_NEW_TASK flag. Is this really what you want?");
            AndroidDevice.RecordIntent(intent);
        }
    }
}
