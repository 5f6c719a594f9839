// Stand-in for Xamarin.Android's Android.Graphics: the drawing classes the chart calls, handing their
// work on to SkiaSharp so that a drawing makes real pixels.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        readonly uint argb;

        public Color(int argb)
        {
            this.argb = (uint)argb;
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static Color Argb(int a, int r, int g, int b)
        {
            return new Color((a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255));
        }

        public static explicit operator int(Color c) => (int)c.argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public override bool Equals(object o) => o is Color c && c.argb == argb;
        public override int GetHashCode() => (int)argb;
        internal SKColor ToSK() => new SKColor(argb);
    }

    public class Rect
    {
        public int Left, Top, Right, Bottom;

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

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        internal SKRect ToSK() => new SKRect(Left, Top, Right, Bottom);
    }

    public class RectF
    {
        public float Left, Top, Right, Bottom;

        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public RectF(Rect r) : this(r.Left, r.Top, r.Right, r.Bottom)
        {
        }

        internal SKRect ToSK() => new SKRect(Left, Top, Right, Bottom);
    }

    public class PointF
    {
        public float X, Y;

        public PointF()
        {
        }

        public PointF(float x, float y)
        {
            Set(x, y);
        }

        public void Set(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>Android's 3x3 matrix, row-major like GetValues gives it.</summary>
    public class Matrix
    {
        public const int MscaleX = 0, MskewX = 1, MtransX = 2, MskewY = 3, MscaleY = 4, MtransY = 5, Mpersp0 = 6, Mpersp1 = 7, Mpersp2 = 8;
        internal SKMatrix M = SKMatrix.Identity;

        public Matrix()
        {
        }

        public Matrix(Matrix src)
        {
            Set(src);
        }

        public bool IsIdentity => M.IsIdentity;
        public void Reset() => M = SKMatrix.Identity;
        public void Set(Matrix src) => M = src == null ? SKMatrix.Identity : src.M;
        public bool PostScale(float sx, float sy) => Post(SKMatrix.CreateScale(sx, sy));
        public bool PostScale(float sx, float sy, float px, float py) => Post(SKMatrix.CreateScale(sx, sy, px, py));
        public bool PostTranslate(float dx, float dy) => Post(SKMatrix.CreateTranslation(dx, dy));

        public bool SetConcat(Matrix a, Matrix b)
        {
            M = SKMatrix.Concat(a.M, b.M);
            return true;
        }

        public void GetValues(float[] values) => M.Values.CopyTo(values, 0);

        bool Post(SKMatrix m)
        {
            M = SKMatrix.Concat(m, M);
            return true;
        }
    }

    public class Path
    {
        public enum Direction
        {
            Cw,
            Ccw
        }

        internal readonly SKPath P = new SKPath();

        public void MoveTo(float x, float y) => P.MoveTo(x, y);
        public void LineTo(float x, float y) => P.LineTo(x, y);
        public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3) => P.CubicTo(x1, y1, x2, y2, x3, y3);
        public void AddOval(RectF oval, Direction dir) => P.AddOval(oval.ToSK(), dir == Direction.Cw ? SKPathDirection.Clockwise : SKPathDirection.CounterClockwise);
    }

    public class Region
    {
        public enum Op
        {
            Difference,
            Intersect,
            Union,
            Xor,
            ReverseDifference,
            Replace
        }

        readonly SKRegion region = new SKRegion();

        public Region()
        {
        }

        public Region(Rect r)
        {
            region.SetRect(SKRectI.Round(r.ToSK()));
        }

        public Region(int left, int top, int right, int bottom) : this(new Rect(left, top, right, bottom))
        {
        }

        public Rect Bounds
        {
            get
            {
                var b = region.Bounds;
                return new Rect(b.Left, b.Top, b.Right, b.Bottom);
            }
        }

        public Path BoundaryPath
        {
            get
            {
                var path = new Path();
                path.P.AddPath(region.GetBoundaryPath());
                return path;
            }
        }

        public bool InvokeOp(Rect r, Op op) => region.Op(SKRectI.Round(r.ToSK()), (SKRegionOperation)op);

        public bool SetPath(Path path, Region clip) => region.SetPath(path.P, new SKRegion(clip.region));
    }

    public enum PaintFlags
    {
        AntiAlias = 1
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class Typeface
    {
        internal SKTypeface SK;
        public TypefaceStyle Style { get; private set; }

        public static Typeface Create(string family, TypefaceStyle style)
        {
            var weight = style.HasFlag(TypefaceStyle.Bold) ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal;
            var slant = style.HasFlag(TypefaceStyle.Italic) ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;
            return new Typeface { SK = SKTypeface.FromFamilyName(family, weight, SKFontStyleWidth.Normal, slant) ?? SKTypeface.Default, Style = style };
        }
    }

    public class Xfermode
    {
    }

    public class Shader
    {
        public enum TileMode
        {
            Clamp,
            Repeat,
            Mirror
        }

        internal SKShader SK;

        internal static SKColor[] Colors(int[] colors) => Array.ConvertAll(colors, c => new SKColor((uint)c));
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, int[] colors, float[] positions, TileMode tile)
        {
            SK = SKShader.CreateLinearGradient(new SKPoint(x0, y0), new SKPoint(x1, y1), Colors(colors), positions, (SKShaderTileMode)tile);
        }

        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
            : this(x0, y0, x1, y1, new[] { (int)color0, (int)color1 }, null, tile)
        {
        }
    }

    public class RadialGradient : Shader
    {
        public RadialGradient(float x, float y, float radius, int[] colors, float[] stops, TileMode tile)
        {
            // A radius below 1 is raised to 1, where Android throws for a radius of zero or less.
            SK = SKShader.CreateRadialGradient(new SKPoint(x, y), Math.Max(radius, 1), Colors(colors), stops, (SKShaderTileMode)tile);
        }

        public RadialGradient(float x, float y, float radius, Color centerColor, Color edgeColor, TileMode tile)
            : this(x, y, radius, new[] { (int)centerColor, (int)edgeColor }, null, tile)
        {
        }
    }

    public class BitmapShader : Shader
    {
        public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY)
        {
            SK = SKShader.CreateBitmap(bitmap.SK, (SKShaderTileMode)tileX, (SKShaderTileMode)tileY);
        }
    }

    public class Paint
    {
        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        public enum Cap
        {
            Butt,
            Round,
            Square
        }

        public enum Align
        {
            Left,
            Center,
            Right
        }

        internal readonly SKPaint SK = new SKPaint();
        internal readonly SKFont Font = new SKFont();
        Style style = Style.Fill;

        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            AntiAlias = flags.HasFlag(PaintFlags.AntiAlias);
        }

        public bool AntiAlias
        {
            get => SK.IsAntialias;
            set => SK.IsAntialias = value;
        }

        public Color Color
        {
            get => new Color((int)(uint)SK.Color);
            set => SK.Color = value.ToSK();
        }

        public int Alpha
        {
            get => SK.Color.Alpha;
            set => SK.Color = SK.Color.WithAlpha((byte)value);
        }

        public float StrokeWidth
        {
            get => SK.StrokeWidth;
            set => SK.StrokeWidth = value;
        }

        public Cap StrokeCap
        {
            get => (Cap)SK.StrokeCap;
            set => SK.StrokeCap = (SKStrokeCap)value;
        }

        public Shader Shader { get; private set; }
        public Typeface Typeface { get; private set; }

        public float TextSize
        {
            get => Font.Size;
            set => Font.Size = value;
        }

        public Style GetStyle() => style;

        public void SetStyle(Style value)
        {
            style = value;
            SK.Style = (SKPaintStyle)value;
        }

        public Shader SetShader(Shader shader)
        {
            Shader = shader;
            SK.Shader = shader?.SK;
            return shader;
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            Typeface = typeface;
            Font.Typeface = typeface?.SK;
            return typeface;
        }

        /// <summary>
        /// The mode is neither kept nor applied, so drawing stays with Skia's default source-over
        /// blending; Android sets it on the paint.
        /// </summary>
        public Xfermode SetXfermode(Xfermode mode) => mode;

        /// <summary>Ink bounds of the glyphs, with the baseline at y 0.</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            Font.MeasureText(text.Substring(start, end - start), out SKRect r, SK);
            bounds.Left = (int)Math.Floor(r.Left);
            bounds.Top = (int)Math.Floor(r.Top);
            bounds.Right = (int)Math.Ceiling(r.Right);
            bounds.Bottom = (int)Math.Ceiling(r.Bottom);
        }
    }

    public enum SaveFlags
    {
        Matrix = 1,
        Clip = 2,
        All = 31
    }

    public enum Format
    {
        Unknown = 0,
        Rgb565 = 4
    }

    public class Bitmap
    {
        public enum Config
        {
            Alpha8,
            Rgb565,
            Argb4444,
            Argb8888
        }

        public enum CompressFormat
        {
            Jpeg,
            Png,
            Webp
        }

        internal SKBitmap SK;
        Config config;

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            // Alpha8 and Argb4444 both get 32-bit RGBA pixels here, while GetConfig still reports
            // the requested config; Android keeps an Alpha8 bitmap alpha-only.
            var type = config == Config.Rgb565 ? SKColorType.Rgb565 : SKColorType.Rgba8888;
            return new Bitmap { SK = new SKBitmap(new SKImageInfo(width, height, type, SKAlphaType.Premul)), config = config };
        }

        public int Width => SK.Width;
        public int Height => SK.Height;
        public Config GetConfig() => config;
        /// <summary>
        /// The canvas is ignored and no density scaling is done, where Android scales by the ratio
        /// of canvas to bitmap density.
        /// </summary>
        public int GetScaledWidth(Canvas canvas) => Width;
        public int GetScaledHeight(Canvas canvas) => Height;

        public void Recycle()
        {
            SK.Dispose();
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Webp is written as JPEG here, unlike Android, which encodes WebP.
            using (var data = SK.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality))
            {
                data.SaveTo(stream);
            }
            return true;
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeStream(Stream stream)
        {
            var sk = SKBitmap.Decode(stream);
            // The Bitmap made here leaves its config at the default, Alpha8, so GetConfig reports
            // Alpha8 for every decoded image, where Android reports the decoded format.
            return sk == null ? null : new Bitmap { SK = sk };
        }
    }

    public class Canvas
    {
        internal readonly SKCanvas SK;

        public Canvas(Bitmap bitmap)
        {
            // A null bitmap gives a canvas over a fresh 1×1 bitmap, so its drawing is lost;
            // Android's Canvas(Bitmap) does not take null.
            SK = new SKCanvas(bitmap?.SK ?? new SKBitmap(1, 1));
        }

        public int SaveCount => SK.SaveCount;
        public int Save() => SK.Save();
        public int Save(SaveFlags flags) => SK.Save();
        public void Restore() => SK.Restore();
        public void RestoreToCount(int count) => SK.RestoreToCount(count);
        public void Rotate(float degrees, float px, float py) => SK.RotateDegrees(degrees, px, py);
        public void Translate(float dx, float dy) => SK.Translate(dx, dy);
        public void DrawRect(Rect r, Paint paint) => SK.DrawRect(r.ToSK(), paint.SK);
        public void DrawOval(RectF r, Paint paint) => SK.DrawOval(r.ToSK(), paint.SK);
        public void DrawLine(float x0, float y0, float x1, float y1, Paint paint) => SK.DrawLine(x0, y0, x1, y1, paint.SK);
        public void DrawPath(Path path, Paint paint) => SK.DrawPath(path.P, paint.SK);
        public void DrawText(string text, float x, float y, Paint paint) => SK.DrawText(text, x, y, paint.Font, paint.SK);

        public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint)
        {
            SK.DrawArc(oval.ToSK(), startAngle, sweepAngle, useCenter, paint.SK);
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) => SK.DrawBitmap(bitmap.SK, left, top, paint?.SK);

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
            SK.DrawBitmap(bitmap.SK, src?.ToSK() ?? new SKRect(0, 0, bitmap.Width, bitmap.Height), dst.ToSK(), paint?.SK);
        }

        public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint)
        {
            SK.Save();
            SK.Concat(ref matrix.M);
            SK.DrawBitmap(bitmap.SK, 0, 0, paint?.SK);
            SK.Restore();
        }

        public bool ClipPath(Path path)
        {
            SK.ClipPath(path.P, antialias: true);
            return true;
        }

        public bool ClipRect(Rect r)
        {
            SK.ClipRect(r.ToSK());
            return true;
        }

        /// <summary>Skia cannot widen a clip, so Replace intersects like the other operations.</summary>
        public bool ClipRect(Rect r, Region.Op op) => ClipRect(r);
    }

    /// <summary>Android has no mouse pointer images; the handle is only kept.</summary>
    public class Cursor
    {
        public static readonly Cursor Default = new Cursor(IntPtr.Zero);
        public IntPtr Handle { get; }

        public Cursor(IntPtr handle)
        {
            Handle = handle;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;

        /// <summary>
        /// The callback is dropped, so a drawable never asks its view to redraw; Android's Drawable
        /// keeps it for invalidateSelf.
        /// </summary>
        public void SetCallback(object callback)
        {
        }

        /// <summary>
        /// Stands in for Android's draw(Canvas), taking the size as arguments rather than from set
        /// bounds; the base draws nothing.
        /// </summary>
        internal virtual void Draw(Canvas canvas, int width, int height)
        {
        }
    }

    public class BitmapDrawable : Drawable
    {
        public Bitmap Bitmap { get; }

        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public override int IntrinsicWidth => Bitmap.Width;
        public override int IntrinsicHeight => Bitmap.Height;

        /// <summary>A background drawable stretches over the view.</summary>
        internal override void Draw(Canvas canvas, int width, int height)
        {
            canvas.DrawBitmap(Bitmap, null, new Rect(0, 0, width, height), null);
        }
    }
}
