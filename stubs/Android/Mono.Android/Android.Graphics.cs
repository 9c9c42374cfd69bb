// Stand-in for Android.Graphics and Android.Graphics.Drawables of Mono.Android: colours, bitmaps
// decoded from real image files with SkiaSharp (ARGB_8888 pixels), and the drawables the app's
// views and resources use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;

        public Color(int argb) => _argb = argb;

        public Color(byte r, byte g, byte b, byte a) => _argb = (a << 24) | (r << 16) | (g << 8) | b;

        public Color(int r, int g, int b, int a) : this((byte)r, (byte)g, (byte)b, (byte)a)
        {
        }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public int ToArgb() => _argb;

        public static implicit operator int(Color color) => color._argb;

        static readonly Dictionary<string, int> Named = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["black"] = unchecked((int)0xFF000000), ["darkgray"] = unchecked((int)0xFF444444), ["gray"] = unchecked((int)0xFF888888),
            ["lightgray"] = unchecked((int)0xFFCCCCCC), ["white"] = unchecked((int)0xFFFFFFFF), ["red"] = unchecked((int)0xFFFF0000),
            ["green"] = unchecked((int)0xFF00FF00), ["blue"] = unchecked((int)0xFF0000FF), ["yellow"] = unchecked((int)0xFFFFFF00),
            ["cyan"] = unchecked((int)0xFF00FFFF), ["magenta"] = unchecked((int)0xFFFF00FF), ["aqua"] = unchecked((int)0xFF00FFFF),
            ["fuchsia"] = unchecked((int)0xFFFF00FF), ["darkgrey"] = unchecked((int)0xFF444444), ["grey"] = unchecked((int)0xFF888888),
            ["lightgrey"] = unchecked((int)0xFFCCCCCC), ["lime"] = unchecked((int)0xFF00FF00), ["maroon"] = unchecked((int)0xFF800000),
            ["navy"] = unchecked((int)0xFF000080), ["olive"] = unchecked((int)0xFF808000), ["purple"] = unchecked((int)0xFF800080),
            ["silver"] = unchecked((int)0xFFC0C0C0), ["teal"] = unchecked((int)0xFF008080),
        };

        // "#RRGGBB", "#AARRGGBB" or a colour name; anything else is refused.
        public static Color ParseColor(string colorString)
        {
            // A null or empty string ends in IllegalArgumentException here. Android's parseColor
            // reads the first character before any check, so null gives a NullPointerException and
            // an empty string a StringIndexOutOfBoundsException.
            if (colorString != null && colorString.Length > 0 && colorString[0] == '#'
                && (colorString.Length == 7 || colorString.Length == 9)
                && uint.TryParse(colorString.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var value))
            {
                if (colorString.Length == 7)
                    value |= 0xFF000000;
                return new Color(unchecked((int)value));
            }
            if (colorString != null && Named.TryGetValue(colorString, out var named))
                return new Color(named);
            throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        public override string ToString() => "Color [A=" + A + ", R=" + R + ", G=" + G + ", B=" + B + "]";
    }

    public sealed class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
    }

    // An ARGB_8888 bitmap: one int 0xAARRGGBB per pixel, row by row.
    public sealed class Bitmap : Java.Lang.Object
    {
        readonly int[] _pixels;

        internal Bitmap(int width, int height, int[] pixels)
        {
            Width = width;
            Height = height;
            _pixels = pixels;
        }

        public sealed class Config : Java.Lang.Object
        {
            Config(string name) => Name = name;

            public string Name { get; }

            public static Config Argb8888 { get; } = new Config("ARGB_8888");

            public override string ToString() => Name;
        }

        public int Width { get; }
        public int Height { get; }

        public Config GetConfig() => Config.Argb8888;

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            return new Bitmap(width, height, new int[width * height]);
        }

        public int GetPixel(int x, int y)
        {
            CheckXY(x, y);
            return _pixels[y * Width + x];
        }

        public void SetPixel(int x, int y, int color)
        {
            CheckXY(x, y);
            _pixels[y * Width + x] = color;
        }

        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            // Unlike Android, neither stride nor the length of pixels is checked. A stride below
            // width makes rows overlap, and an index outside pixels fails in Array.Copy with a
            // .NET argument exception. Android throws IllegalArgumentException or
            // ArrayIndexOutOfBoundsException for those.
            if (x < 0 || y < 0 || width < 0 || height < 0 || x + width > Width || y + height > Height)
                throw new Java.Lang.IllegalArgumentException("x + width must be <= bitmap.width() and y + height must be <= bitmap.height()");
            for (var row = 0; row < height; row++)
                Array.Copy(_pixels, (y + row) * Width + x, pixels, offset + row * stride, width);
        }

        // filter=false samples the nearest pixel; filter=true interpolates (SkiaSharp).
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (dstWidth <= 0 || dstHeight <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            if (filter)
            {
                using (var source = src.ToSkia())
                using (var scaled = source.Resize(new SKImageInfo(dstWidth, dstHeight, SKColorType.Bgra8888, SKAlphaType.Unpremul), new SKSamplingOptions(SKFilterMode.Linear)))
                    return FromSkia(scaled);
            }
            var pixels = new int[dstWidth * dstHeight];
            for (var y = 0; y < dstHeight; y++)
            {
                var sy = (int)((long)y * src.Height / dstHeight);
                for (var x = 0; x < dstWidth; x++)
                    pixels[y * dstWidth + x] = src._pixels[sy * src.Width + (int)((long)x * src.Width / dstWidth)];
            }
            return new Bitmap(dstWidth, dstHeight, pixels);
        }

        void CheckXY(int x, int y)
        {
            // A negative x or y gets the same message as one past the edge; Android says "x must
            // be >= 0" or "y must be >= 0" for those.
            if (x < 0 || x >= Width)
                throw new Java.Lang.IllegalArgumentException("x must be < bitmap.width()");
            if (y < 0 || y >= Height)
                throw new Java.Lang.IllegalArgumentException("y must be < bitmap.height()");
        }

        internal SKBitmap ToSkia()
        {
            var bitmap = new SKBitmap(new SKImageInfo(Width, Height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
            var bytes = new byte[_pixels.Length * 4];
            Buffer.BlockCopy(_pixels, 0, bytes, 0, bytes.Length);
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, bitmap.GetPixels(), bytes.Length);
            return bitmap;
        }

        // Bgra8888 in memory is 0xAARRGGBB as a little-endian int.
        internal static Bitmap FromSkia(SKBitmap bitmap)
        {
            var pixels = new int[bitmap.Width * bitmap.Height];
            var bytes = bitmap.Bytes;
            Buffer.BlockCopy(bytes, 0, pixels, 0, Math.Min(bytes.Length, pixels.Length * 4));
            return new Bitmap(bitmap.Width, bitmap.Height, pixels);
        }
    }

    public static class BitmapFactory
    {
        public sealed class Options : Java.Lang.Object
        {
            public bool InScaled { get; set; } = true;
            public Bitmap.Config InPreferredConfig { get; set; } = Bitmap.Config.Argb8888;
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        // Android answers null (and throws nothing) for a missing path or undecodable data.
        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (pathName == null || !File.Exists(pathName))
                return null;
            using (var stream = File.OpenRead(pathName))
                return Decode(stream, opts);
        }

        public static Bitmap DecodeStream(Stream stream) => Decode(stream, null);

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts) => Decode(stream, opts);

        static Bitmap Decode(Stream stream, Options opts)
        {
            if (stream == null)
                return null;
            var data = new MemoryStream();
            stream.CopyTo(data);
            data.Position = 0;
            using (var codec = SKCodec.Create(data))
            {
                if (codec == null)
                    return null;
                var info = codec.Info;
                if (opts != null)
                {
                    // When pixels are decoded, Android puts the sampled size in OutWidth and
                    // OutHeight and gives the full size only with InJustDecodeBounds. This stub
                    // stores the full size in both cases.
                    opts.OutWidth = info.Width;
                    opts.OutHeight = info.Height;
                    if (opts.InJustDecodeBounds)
                        return null;
                }
                using (var full = new SKBitmap(new SKImageInfo(info.Width, info.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul)))
                {
                    var result = codec.GetPixels(full.Info, full.GetPixels());
                    if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
                        return null;
                    var bitmap = Bitmap.FromSkia(full);
                    // Any InSampleSize above 1 divides exactly here, so 3 gives a third of each
                    // side. Android rounds it down to a power of two, so 3 acts as 2.
                    var sample = opts?.InSampleSize ?? 1;
                    if (sample > 1)
                        bitmap = Bitmap.CreateScaledBitmap(bitmap, Math.Max(1, info.Width / sample), Math.Max(1, info.Height / sample), false);
                    return bitmap;
                }
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    using Android.Content.Res;

    public abstract class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; set; } = new Rect();

        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;

        public ColorStateList TintList { get; private set; }

        public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);

        public virtual void SetTint(int tintColor) => SetTintList(ColorStateList.ValueOf(new Color(tintColor)));

        public virtual void SetTintList(ColorStateList tint) => TintList = tint;

        public virtual Drawable Mutate() => this;
    }

    // A <shape>: its fill colour lives in the state shared by every drawable loaded from the same
    // resource, until Mutate() gives one drawable its own.
    public class GradientDrawable : Drawable
    {
        internal sealed class GradientState
        {
            public ColorStateList Color;
            public ColorStateList Tint;
            public float CornerRadius;
        }

        GradientState _state;
        bool _mutated;

        public GradientDrawable() : this(new GradientState())
        {
        }

        internal GradientDrawable(GradientState state) => _state = state;

        public ColorStateList Color => _state.Color;

        public float CornerRadius
        {
            get => _state.CornerRadius;
            set => _state.CornerRadius = value;
        }

        public void SetColor(int argb) => _state.Color = ColorStateList.ValueOf(new Color(argb));

        public override void SetTintList(ColorStateList tint)
        {
            base.SetTintList(tint);
            _state.Tint = tint;
        }

        public override Drawable Mutate()
        {
            if (!_mutated)
            {
                _state = new GradientState { Color = _state.Color, Tint = _state.Tint, CornerRadius = _state.CornerRadius };
                _mutated = true;
            }
            return this;
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) => Bitmap = bitmap;

        public Bitmap Bitmap { get; }

        /// <summary>
        /// A null bitmap throws here, where Android answers -1. The res argument is also unread,
        /// while Android uses its density to scale the bitmap's size.
        /// </summary>
        public override int IntrinsicWidth => Bitmap.Width;
        public override int IntrinsicHeight => Bitmap.Height;
    }

    // A <vector> drawable: the stand-in keeps its size.
    public class VectorDrawable : Drawable
    {
        readonly int _width, _height;

        internal VectorDrawable(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public override int IntrinsicWidth => _width;
        public override int IntrinsicHeight => _height;
    }
}
