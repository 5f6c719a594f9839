/*
 * Static helpers that convert between TeeChart, Xamarin.Forms and Android graphics types:
 * rectangles, colours, line caps, text alignment, mouse buttons and fonts. AssignFont keeps one
 * shared TextPaint and builds a new one only when family, size, style or colour differ, and can
 * cache paints by font hash. Other helpers estimate bitmap memory, crop bitmaps, save JPEGs and
 * round-trip bitmaps through PNG. Spacing and MidPoint supply the two-finger distance and pivot
 * that the pinch gesture uses. MeasureString sizes text by its longest line.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables.Shapes;
using Android.Icu.Text;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Java.Interop;
using Java.IO;
using Java.Lang;
using Java.Util.Concurrent;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Xamarin.Forms;
using Rect = Android.Graphics.Rect;
using RectF = Android.Graphics.RectF;
using Math = System.Math;
using System;
using System.Drawing;
using System.IO;
using Android.Util;
using static Steema.TeeChart.Utils;

namespace System.Drawing
{
    internal static class AUtils
    {
        /// <summary>
        /// Last paint returned by AssignFont; callers get the same instance until a font with
        /// different settings arrives.
        /// </summary>
        static TextPaint textHandle;
        static TypefaceSpan handleSpan;
        /// <summary>
        /// Keyed by ChartFont.GetHashCode, so two fonts with equal hashes share one paint; nothing
        /// here removes entries.
        /// </summary>
        static Dictionary<int, TextPaint> cacheTextPaint = new Dictionary<int, TextPaint>();

        // Line cap conversion:
        public static Paint.Cap ConvertPenLineCap(this PenLineCap plc)
        {
            // Flat maps to Butt, and any unlisted value also falls back to Butt.
            switch (plc)
            {
                case PenLineCap.Flat: return Paint.Cap.Butt;
                case PenLineCap.Square: return Paint.Cap.Square;
                case PenLineCap.Round: return Paint.Cap.Round;
                default: return Paint.Cap.Butt;
            }
        }

        public static TextPaint AssignFont(this ChartFont aFont)
        {
            // Only change the font properties when strictly necessary:

            var family = aFont.Name;
            // The point size becomes device-independent pixels through the chart's TChart context,
            // or stays as the truncated raw value when there is no context.
            int size = SizeToDIP(aFont.chart, aFont.Size);
            var fontColor = ToAndroidColor(aFont.Color);
            var style = GetFontStyle(aFont);

            if (Utils.UseCaches)
            {
                var hash = aFont.GetHashCode();
                // On a hit, TryGetValue puts the cached paint into textHandle, which is returned
                // as is. On a miss it sets textHandle to null, so the first branch builds a new
                // paint, which is then added under the hash.
                if (!(cacheTextPaint.TryGetValue(hash, out textHandle)))
                {
                    if ((handleSpan == null) || (textHandle == null))
                    {
                        handleSpan = new TypefaceSpan(family);
                        textHandle = new TextPaint(PaintFlags.AntiAlias);
                        textHandle.SetTypeface(Typeface.Create(family, style));
                        textHandle.TextSize = size;
                        textHandle.Color = fontColor;
                        // UpdateDrawState applies the span's font family to the paint.
                        handleSpan.UpdateDrawState(textHandle);
                    }
                    else if ((handleSpan.Family != family) || (textHandle.TextSize != size) || (!(textHandle.Typeface.Style.Equals(style))) || (textHandle.Color != fontColor))
                    {
                        handleSpan = new TypefaceSpan(family);
                        textHandle = new TextPaint(PaintFlags.AntiAlias);
                        textHandle.SetTypeface(Typeface.Create(family, style));
                        textHandle.TextSize = size;
                        textHandle.Color = fontColor;
                        handleSpan.UpdateDrawState(textHandle);
                    }
                    cacheTextPaint.Add(hash, textHandle);
                }
            }
            else
            {
                // Without caching, the shared paint is reused only when family, size, style and
                // colour all match. Any difference replaces it with a new instance rather than
                // changing the old one.
                if ((handleSpan == null) || (textHandle == null))
                {
                    handleSpan = new TypefaceSpan(family);
                    textHandle = new TextPaint(PaintFlags.AntiAlias);
                    textHandle.SetTypeface(Typeface.Create(family, style));
                    textHandle.TextSize = size;
                    textHandle.Color = fontColor;
                    handleSpan.UpdateDrawState(textHandle);
                }
                else if ((handleSpan.Family != family) || (textHandle.TextSize != size) || (!(textHandle.Typeface.Style.Equals(style))) || (textHandle.Color != fontColor))
                {
                    handleSpan = new TypefaceSpan(family);
                    textHandle = new TextPaint(PaintFlags.AntiAlias);
                    textHandle.SetTypeface(Typeface.Create(family, style));
                    textHandle.TextSize = size;
                    textHandle.Color = fontColor;
                    handleSpan.UpdateDrawState(textHandle);
                }
            }
 
            return textHandle;
        }

        /// <summary>
        /// Flags are combined, so a bold italic font gives Bold | Italic.
        /// </summary>
        public static TypefaceStyle GetFontStyle(ChartFont font)
        {
            TypefaceStyle style = TypefaceStyle.Normal;
            if (font.Bold)
                style |= TypefaceStyle.Bold;
            if (font.Italic)
                style |= TypefaceStyle.Italic;

            return style;
        }

        /// <summary>
        /// Android Rect takes left, top, right and bottom, so each edge is rounded on its own. The
        /// System.Drawing and Forms conversions below take width and height instead.
        /// </summary>
        public static Rect RectangleXFtoRect(this Xamarin.Forms.Rectangle r)
        {
            return new Rect(Round(r.Left),
                            Round(r.Top),
                            Round(r.Right),
                            Round(r.Bottom));
        }
        public static System.Drawing.Rectangle RectangleFtoRect(this RectangleF r)
        {
            return new System.Drawing.Rectangle(
                                                Round(r.Left),
                                                Round(r.Top),
                                                Round(r.Width),
                                                Round(r.Height));
        }
        public static System.Drawing.Rectangle RectangleXFtoRectangle(this Xamarin.Forms.Rectangle r)
        {
            return new System.Drawing.Rectangle(
                                                Round(r.Left),
                                                Round(r.Top),
                                                Round(r.Width),
                                                Round(r.Height));
        }
        public static Xamarin.Forms.Rectangle RecttoRectangleXF(this Rect r)
        {
            return new Xamarin.Forms.Rectangle(Round(r.Left),
                Round(r.Top),
                Round(r.Width()),
                Round(r.Height()));
        }
        public static Xamarin.Forms.Rectangle RectangleFtoRectangleXF(RectangleF r)
        {
            return new Xamarin.Forms.Rectangle(Round(r.Left),
                Round(r.Top),
                Round(r.Width),
                Round(r.Height));
        }
        public static Xamarin.Forms.Rectangle RectangletoRectangleXF(this System.Drawing.Rectangle r)
        {
            return new Xamarin.Forms.Rectangle(Round(r.Left),
                Round(r.Top),
                Round(r.Width),
                Round(r.Height));
        }

        /// <summary>
        /// Back and Forward are treated as Left. Only single exact values match, so a combined
        /// state such as Primary | Secondary returns None.
        /// </summary>
        public static MouseButtons ButtonStatetoMouseButton(MotionEventButtonState buttonState)
        {
            switch (buttonState)
            {
                case MotionEventButtonState.Primary:
                case MotionEventButtonState.Back:
                case MotionEventButtonState.Forward:
                    return (MouseButtons.Left);
                case MotionEventButtonState.Tertiary:
                    return (MouseButtons.Middle);
                case MotionEventButtonState.Secondary:
                    return (MouseButtons.Right);
            }
            return (MouseButtons.None);
        }

        public static Steema.TeeChart.Drawing.Cursor ACursorToCursor(Android.Graphics.Cursor aCursor)
        {
            Steema.TeeChart.Drawing.Cursor cursor = new Steema.TeeChart.Drawing.Cursor();
            return cursor;
        }

        public static Android.Graphics.Cursor CursorToACursor(Steema.TeeChart.Drawing.Cursor cursor, IntPtr handle)
        {
            // Very limited
            Android.Graphics.Cursor aCursor = new Android.Graphics.Cursor(handle);
            return aCursor;
        }

        public static RectF RectangleFtoRectF(System.Drawing.RectangleF r)
        {
            return new RectF(
                                                r.Left,
                                                r.Top,
                                                r.Right,
                                                r.Bottom);
        }
        public static Rect RectangletoRect(this System.Drawing.Rectangle r)
        {
            return new Rect(
                                                r.Left,
                                                r.Top,
                                                r.Right,
                                                r.Bottom);
        }


        /// <summary>
        /// Forms channels are doubles from 0 to 1, so each is multiplied by 255 and rounded into an
        /// Android ARGB colour.
        /// </summary>
        public static Android.Graphics.Color ToAndroidColor(Xamarin.Forms.Color color)
        {
            int a = Round(color.A * 255);
            int r = Round(color.R * 255);
            int g = Round(color.G * 255);
            int b = Round(color.B * 255);
            return Android.Graphics.Color.Argb(a, r, g, b);
        }

        /// <summary>
        /// Reads scale X, scale Y and the last perspective entry, which is 1 for a plain affine
        /// matrix; any of them below 1 means the view is zoomed out past its starting size.
        /// </summary>
        public static bool SmallerThanIdentity(Matrix m)
        {
            float[] output = new float[9];
            m.GetValues(output);

            return output[Matrix.MscaleX] < 1 ||
                   output[Matrix.MscaleY] < 1 ||
                   output[Matrix.Mpersp2] < 1;
        }

        /// <summary>
        /// For example, t = 50 gives 255 − 127.5, and the int cast truncates this to 127; t = 0
        /// gives 255 and t = 100 gives 0.
        /// </summary>
        public static int TransparencyPercent(int t)
        {
            // Converts a percent Transparency value (0 to 100) into alpha (255 to 0)
            return (int)(255 - t * 2.55);
        }

        public static long GetBitmapSize(Android.Graphics.Bitmap bmp)
        {
            return GetBitmapSize(bmp.Width, bmp.Height, bmp.GetConfig());
        }

        public static long GetBitmapSize(long bmpwidth, long bmpheight, Android.Graphics.Bitmap.Config config)
        {
            // For example, 1000 × 500 pixels needs 2,000,000 bytes at 4 bytes per pixel, or
            // 1,000,000 with Rgb565. Every config other than Rgb565 is counted at 4 bytes.
            int bytespixel = (config == Android.Graphics.Bitmap.Config.Rgb565) ? 2 : 4;
            return bmpwidth * bmpheight * bytespixel;
        }

        public static long FreeMemory()
        {
            // Computed as the maximum Java heap size minus the bytes currently allocated on the
            // native heap.
            return Java.Lang.Runtime.GetRuntime().MaxMemory() -  Debug.NativeHeapAllocatedSize;
        }

        public static bool CheckBitmapFitsInMemory(long bmpwidth, long bmpheight, Android.Graphics.Bitmap.Config config)
        {
            long size = GetBitmapSize(bmpwidth,bmpheight,config);
            return size < FreeMemory();
        }

        public static Android.Graphics.Bitmap Crop(Android.Graphics.Bitmap image, Rectangle r)
        {
            // The result has r's size and the source's config. Source rectangle r is copied to (0,
            // 0, width, height), so pixels keep their size and are not scaled.
            Android.Graphics.Bitmap croppedImage = Android.Graphics.Bitmap.CreateBitmap(r.Width, r.Height, image.GetConfig());
            Canvas croppedCanvas = new Canvas(croppedImage);
            Paint paint = new Paint();
            paint.SetXfermode(new Xfermode());
            // Paint the Bitmap onto the Canvas.
            croppedCanvas.DrawBitmap(image, RectangletoRect(r), new Rect(0, 0, r.Width, r.Height), paint);
            return croppedImage;
        }

        public static void SaveJpegImageToSD(Android.Graphics.Bitmap bmp, string filename)
        {
            // Writes to the root of external storage at JPEG quality 100; FileMode.Create
            // overwrites an existing file of the same name.
            using (FileStream fos = new FileStream(Android.OS.Environment.ExternalStorageDirectory?.ToString() + Java.IO.File.Separator + filename,System.IO.FileMode.Create))
            {
                bmp.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, fos);
            }
        }

        /// <summary>
        /// Encodes to PNG in memory and decodes the result. The original bitmap comes back if
        /// encoding fails or decoding yields null, and null comes back if any exception is thrown.
        /// </summary>
        public static Android.Graphics.Bitmap CompressToPNG(Android.Graphics.Bitmap bmp)
        {
            try
            {
                using (var memory = new MemoryStream())
                {
                    if (bmp.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, memory))
                    {
                        memory.Position = 0;
                        var png = BitmapFactory.DecodeStream(memory);
                        memory.Close();
                        memory.Dispose();
                        if (png == null) png = bmp;
                        return png;
                    }
                    return bmp;
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public static float Spacing(Android.Views.MotionEvent e)
        {
            // Fewer than two pointers gives 0, which the callers' greater-than-10 checks treat as
            // no pinch.
            if (e.PointerCount <= 1)
                return 0;

            var x = e.GetX(0) - e.GetX(1);
            var y = e.GetY(0) - e.GetY(1);
            return (float)Hypot(x, y);
        }

        public static void MidPoint(Android.Graphics.PointF point, MotionEvent e)
        {
            // Averages the positions of pointers 0 and 1; later pointers are ignored.
            float x = e.GetX(0) + e.GetX(1);
            float y = e.GetY(0) + e.GetY(1);
            point.Set(x / 2, y / 2);
        }

        internal static double Hypot(float a, float b)
        {
            return Math.Sqrt(Math.Pow(a, 2) + Math.Pow(b, 2));
        }

        internal static Xamarin.Forms.Size MeasureString(string text, TextPaint font)
        {
            // measure the text
            Rect handleBounds = new Rect();

            // For multi-line text, the line with the most characters is measured, so the height
            // returned is that of one line. For example, "ab", a newline, then "cdef" measures
            // "cdef". Length is counted in characters, not pixels.
            int noLines = Utils.NumTextLines(text);

            int iMax = 0;
            int iPos;
            string workText = text;
            string curText = "";
            string curLine = "";

            if (noLines > 1)
            {
                for (int i = 1; i <= noLines; i++)
                {
                    iPos = workText.IndexOf(Utils.NewLine);

                    if (iPos != -1)
                        curText = workText.Substring(0, iPos);
                    else
                        curText = workText;

                    if (curText.Length > iMax)
                    {
                        iMax = curText.Length;
                        curLine = curText;
                    }

                    if (iPos >= 0)
                    {
                        // Drops the line just read together with its separator, so the next pass
                        // starts at the following line.
                        workText = workText.Remove(0, iPos + Utils.NewLine.Length);
                    }
                }
                text = curLine;
            }

            font.GetTextBounds(text, 0, text.Length, handleBounds);

            // GetTextBounds returns the tight pixel bounds of the drawn glyphs.
            return (new Xamarin.Forms.Size(handleBounds.Width(), handleBounds.Height()));
        }


        internal static int SizeToDIP(Steema.TeeChart.Chart chart, float value)
        {
            return SizeToUnit(chart, ComplexUnitType.Dip, value);
        }

        internal static int SizeToUnit(Steema.TeeChart.Chart chart, ComplexUnitType unit, float value)
        {
            if (chart != null)
            {
                // Takes the chart's parent as a TChart for its display metrics. With no chart,
                // parent or context, the value is returned truncated and unconverted.
                TChart c = (TChart)chart.Parent;
                if (c != null)
                    if (c.Context != null)
                        return (int)TypedValue.ApplyDimension(unit, value, c.Context.Resources.DisplayMetrics);
            }

            return (int)value;
        }

        public static Paint.Align ToAlign(this Xamarin.Forms.TextAlignment t)
        {
            Paint.Align align;

            // Center maps to Center and End to Right; Start and any other value map to Left.
            switch (t)
            {
                case Xamarin.Forms.TextAlignment.Center:
                    align = Android.Graphics.Paint.Align.Center;
                    break;
                case Xamarin.Forms.TextAlignment.End:
                    align = Android.Graphics.Paint.Align.Right;
                    break;
                case Xamarin.Forms.TextAlignment.Start:
                    align = Android.Graphics.Paint.Align.Left;
                    break;
                default:
                    align = Android.Graphics.Paint.Align.Left;
                    break;
            }
            return align;
        }
    }
}
