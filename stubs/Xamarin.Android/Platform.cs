// Stand-in for Xamarin.Android's Android.App, Android.Content, Android.OS, Android.Runtime, Android.Text,
// Android.Util and Java.* members that the chart calls: a phone-sized screen at density 1, assets read
// from the app's Assets folder beside its binaries, and text paints built on the SkiaSharp-backed Paint.
using System;
using System.IO;

namespace Java.Lang
{
    public class Object
    {
    }

    public class Runtime
    {
        static readonly Runtime runtime = new Runtime();

        public static Runtime GetRuntime() => runtime;

        public long MaxMemory() => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public static readonly string Separator = System.IO.Path.DirectorySeparatorChar.ToString();
        readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public override string ToString() => path;
    }
}

// The namespaces below are imported by the chart's files but none of their types is called; each
// holds one class so that it exists.
namespace Java.Interop
{
    public static class JavaObjectExtensions
    {
    }
}

namespace Java.Util.Concurrent
{
    public class TimeUnit
    {
    }
}

namespace Android.Icu.Text
{
    public class DecimalFormat
    {
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public class Shape
    {
    }
}

namespace Android.Runtime
{
    public static class JavaObjectExtensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) => (T)(object)instance;
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.GetTempPath());
    }

    public static class Debug
    {
        public static long NativeHeapAllocatedSize => GC.GetTotalMemory(false);
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1
    }

    public class DisplayMetrics
    {
        public float Density = 1;
        public int WidthPixels = 360;
        public int HeightPixels = 1080;
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            return unit == ComplexUnitType.Dip ? value * metrics.Density : value;
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }

    public class AssetManager
    {
        /// <summary>Reads a file from the Assets folder that the app copies beside its binaries.</summary>
        public Stream Open(string fileName) => System.IO.File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string WindowService = "window";
        static readonly Android.Content.Res.Resources resources = new Android.Content.Res.Resources();

        public Android.Content.Res.Resources Resources => resources;
        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        public Java.Lang.Object GetSystemService(string name)
        {
            return name == WindowService ? new Android.Views.WindowManager(Resources.DisplayMetrics) : null;
        }
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        /// <summary>The launcher plays the system's part and starts the activity.</summary>
        public void Create(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);

        /// <summary>There is one thread for the user interface here, so the action runs at once.</summary>
        public void RunOnUiThread(Action action) => action();
    }

    public static class Application
    {
        public static Android.Content.Context Context { get; set; } = new Android.Content.Context();
    }
}

namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint
    {
        public TextPaint(Android.Graphics.PaintFlags flags) : base(flags)
        {
        }
    }
}

namespace Android.Text.Style
{
    public class TypefaceSpan
    {
        public string Family { get; }

        public TypefaceSpan(string family)
        {
            Family = family;
        }

        /// <summary>Gives the paint this span's family, keeping its style.</summary>
        public void UpdateDrawState(TextPaint paint)
        {
            paint.SetTypeface(Android.Graphics.Typeface.Create(Family, paint.Typeface?.Style ?? Android.Graphics.TypefaceStyle.Normal));
        }
    }
}
