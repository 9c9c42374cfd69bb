// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res of Mono.Android: the
// app's context (system services, package manager, content resolver, assets, resources) and
// intents. The context answers from the stand-in phone and from the app package, which is the
// assembly holding the launcher activity (its AndroidManifest.xml, assets and Resource ids).
using System;
using System.Collections.Generic;
using System.IO;
using Android.StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string TelephonyService = "phone";
        public const string InputMethodService = "input_method";
        public const string BluetoothService = "bluetooth";

        public abstract Java.Lang.Object GetSystemService(string name);
        public abstract PM.PackageManager PackageManager { get; }
        public abstract string PackageName { get; }
        public abstract ContentResolver ContentResolver { get; }
        public abstract Res.AssetManager Assets { get; }
        public abstract Res.Resources Resources { get; }
        public abstract Context ApplicationContext { get; }
        public abstract void StartActivity(Intent intent);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context baseContext) => BaseContext = baseContext;

        public Context BaseContext { get; private set; }

        protected void AttachBaseContext(Context baseContext) => BaseContext = baseContext;

        public override Java.Lang.Object GetSystemService(string name) => BaseContext.GetSystemService(name);
        public override PM.PackageManager PackageManager => BaseContext.PackageManager;
        public override string PackageName => BaseContext.PackageName;
        public override ContentResolver ContentResolver => BaseContext.ContentResolver;
        public override Res.AssetManager Assets => BaseContext.Assets;
        public override Res.Resources Resources => BaseContext.Resources;
        public override Context ApplicationContext => BaseContext.ApplicationContext;
        public override void StartActivity(Intent intent) => BaseContext.StartActivity(intent);
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
    }

    public class Intent : Java.Lang.Object
    {
        public Intent()
        {
        }

        public string Action { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public override string ToString() => "Intent { act=" + Action + (Flags != 0 ? " flg=0x" + ((int)Flags).ToString("x") : "") + " }";
    }

    public sealed class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver()
        {
        }

        internal string GetSecureSetting(string name)
            => name == Provider.Settings.Secure.AndroidId ? AndroidDevice.AndroidId : null;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        Permissions = 4096,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo()
        {
        }

        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public long LongVersionCode { get; internal set; }
        public IList<string> RequestedPermissions { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager()
        {
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        // The one package installed from here is the app itself, described by its manifest.
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // The flags argument is never read, so RequestedPermissions is filled on every call.
            // Android fills it only when Permissions is among the flags and leaves it null
            // otherwise.
            var manifest = AndroidDevice.Manifest;
            if (manifest == null || packageName != manifest.Package)
                throw new NameNotFoundException(packageName);
            return new PackageInfo
            {
                PackageName = manifest.Package,
                VersionName = manifest.VersionName,
                LongVersionCode = manifest.VersionCode,
                RequestedPermissions = manifest.Permissions,
            };
        }
    }
}

namespace Android.Content.Res
{
    public sealed class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(Java.IO.FileDescriptor fd)
        {
            FileDescriptor = fd;
            Length = fd.Content.Length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }
        /// <summary>
        /// Always 0 here, because the descriptor holds just the asset's own bytes. On Android the
        /// descriptor is of the whole package file, and StartOffset is where the asset begins in
        /// it.
        /// </summary>
        public long StartOffset => 0;
        public long Length { get; }

        /// <summary>
        /// Does nothing in this stub, whereas Android's Close closes the underlying file
        /// descriptor.
        /// </summary>
        public void Close()
        {
        }
    }

    // The files under the app's Assets folder, packed into the app package.
    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager()
        {
        }

        public Stream Open(string fileName) => new MemoryStream(Read(fileName), false);

        public AssetFileDescriptor OpenFd(string fileName) => new AssetFileDescriptor(new Java.IO.FileDescriptor(fileName, Read(fileName)));

        static byte[] Read(string fileName)
        {
            using (var stream = AndroidDevice.AppAssembly?.GetManifestResourceStream("Assets/" + fileName))
            {
                if (stream == null)
                    throw new Java.IO.FileNotFoundException(fileName);
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }
    }

    public sealed class ColorStateList : Java.Lang.Object
    {
        ColorStateList(int color) => DefaultColor = color;

        public int DefaultColor { get; }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color.ToArgb());
    }

    public sealed class DisplayMetrics
    {
        public float Density { get; internal set; }
        public int WidthPixels { get; internal set; }
        public int HeightPixels { get; internal set; }
    }

    public sealed class Resources : Java.Lang.Object
    {
        internal Resources()
        {
        }

        public sealed class Theme : Java.Lang.Object
        {
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics
        {
            Density = AndroidDevice.Density,
            WidthPixels = (int)(AndroidDevice.ScreenWidthDp * AndroidDevice.Density),
            HeightPixels = (int)(AndroidDevice.ScreenHeightDp * AndroidDevice.Density),
        };

        /// <summary>
        /// The theme argument is ignored here; Android uses it to resolve theme attributes inside
        /// the drawable.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme)
            => AppResources.LoadDrawable(id);
    }
}
