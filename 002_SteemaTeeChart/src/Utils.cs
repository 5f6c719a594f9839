using System;
using System.Diagnostics;
using Xamarin.Forms;

namespace Steema.TeeChart
{
    /// <summary>
    /// Shared helpers of the engine: its name and version for the licence check, rounding,
    /// rectangles, value hashes, text lines and the frames-per-second clock.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The engine's assembly name and its version, major.year.month.day of the build.
        /// </summary>
        public static readonly string Name = typeof(Utils).Assembly.GetName().Name;
        public static readonly string Version = typeof(Utils).Assembly.GetName().Version.ToString();

        public const string NewLine = "\n";
        public static readonly Point EmptyPoint = Point.Zero;
        public static readonly Rectangle EmptyRectangle = new Rectangle(0, 0, 0, 0);

        /// <summary>
        /// Lets the Android backend keep its paints and text sizes for the length of a paint.
        /// </summary>
        public static bool UseCaches = true;

        /// <summary>
        /// When on, each paint counts towards FramesPerSecond, measured with Clock.
        /// </summary>
        public static bool CalcFramesPerSecond;
        public static readonly Stopwatch Clock = new Stopwatch();
        public static double FramesPerSecond;
        private static int frames;

        public static int Round(double value)
        {
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }

        public static Rectangle FromLTRB(double left, double top, double right, double bottom)
        {
            return new Rectangle(left, top, right - left, bottom - top);
        }

        public static bool IsRectEmpty(Rectangle r)
        {
            return r.Width <= 0 || r.Height <= 0;
        }

        public static int GetXamarinRectHashCode(Rectangle r)
        {
            return GetHashCode(r.X.GetHashCode(), new object[] { r.Y, r.Width, r.Height });
        }

        /// <summary>
        /// Combines seed with the hash of each value.
        /// </summary>
        public static int GetHashCode(int seed, object[] values)
        {
            unchecked
            {
                foreach (object v in values)
                {
                    seed = seed * 31 + (v == null ? 0 : v.GetHashCode());
                }
            }

            return seed;
        }

        public static double Rad2Deg(double radians)
        {
            return radians * 180 / Math.PI;
        }

        public static int NumTextLines(string text)
        {
            return text.Split(NewLine).Length;
        }

        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Counts one frame; once a second has passed on Clock, FramesPerSecond is renewed.
        /// </summary>
        public static void Update()
        {
            frames++;
            if (Clock.ElapsedMilliseconds >= 1000)
            {
                FramesPerSecond = frames * 1000.0 / Clock.ElapsedMilliseconds;
                frames = 0;
                Clock.Restart();
            }
        }
    }
}
