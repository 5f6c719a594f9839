/*
 * Renders chart primitives (lines, arcs, ellipses, rectangles, polygons, text, bitmaps and clip
 * areas) onto an Android Canvas for the shared Graphics3D drawing model. Every drawing call uses
 * the Canvas assigned through Graphics, so it must be set first. Chart brushes, pens and gradients
 * become Android Paint objects through SetDrawingBrush, SetDrawingPen and the GradientBrush
 * overloads. When Utils.UseCaches is on, those Paints are kept in static dictionaries keyed by
 * hash codes and shared by every instance, and InitWindow empties them together with this
 * instance's text-size cache. Clipping and rotation rely on the Canvas save stack, so
 * ClipRectangle pairs with UnClip and SetRotationTransform with ResetTransform, while most 3D
 * members only forward to the base class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Xamarin.Forms.Platform.Android;

namespace Steema.TeeChart.Drawing
{
/// <summary>
/// Successive calls read and overwrite instance state: the current pen position, the last Paint
/// held in handle, the gradient being keyed and the clip bookkeeping inherited from Graphics3D.
/// </summary>
public class Graphics3DAndroid : Graphics3D
{
    /// <summary>
    /// Rectangle of the gradient being built. Only the rectangle overload of GradientBrush sets it,
    /// after clamping, and GetHashCode reads it. Before the first such call it is Empty, which
    /// GetHashCode maps to -1.
    /// </summary>
    private System.Drawing.Rectangle paintRect = System.Drawing.Rectangle.Empty;

    /// <summary>
    /// Gradient currently being turned into a Paint. GetHashCode dereferences it, so both
    /// GradientBrush overloads assign it before they compute the cache key.
    /// </summary>
    private Gradient Gradient;

    /// <summary>
    /// Tile mode used on both axes of the BitmapShader that SetDrawingBrush builds when image is
    /// set. Clamp repeats the bitmap's edge pixels beyond its bounds.
    /// </summary>
    private Android.Graphics.Shader.TileMode wrapMode = Android.Graphics.Shader.TileMode.Clamp;

    /// <summary>
    /// Paint style given to non-solid brushes in SetDrawingBrush. Stroke makes such a brush outline
    /// shapes instead of filling them.
    /// </summary>
    private Android.Graphics.Paint.Style style = Android.Graphics.Paint.Style.Stroke;

    /// <summary>
    /// Current pen position in whole pixels. MoveTo sets it, and so does every Line overload after
    /// drawing. LineTo uses it as the start of its segment.
    /// </summary>
    protected int currentX;

    /// <summary>
    /// Vertical half of the current pen position, with the same rules as currentX.
    /// </summary>
    protected int currentY;

    /// <summary>
    /// Canvas that receives all drawing. It is null until Graphics is assigned.
    /// </summary>
    private Android.Graphics.Canvas g;

    /// <summary>
    /// When not null, SetDrawingBrush ignores the brush's colour and gradient and returns a Paint
    /// whose shader tiles this bitmap using wrapMode.
    /// </summary>
    private Android.Graphics.Bitmap image;

    /// <summary>
    /// TextPaint that DoDrawString last obtained from Font.AssignFont. The next call compares the
    /// current font paint with it.
    /// </summary>
    private Android.Text.TextPaint cacheTPaint;

    /// <summary>
    /// Reused Rect that GetTextBounds fills in DoDrawString. It is reset to (0,0,1,1) before each
    /// use, so stale bounds from the previous string are not read.
    /// </summary>
    private Android.Graphics.Rect textBounds;

    /// <summary>
    /// Reused Rect that MeasureString resets to (0,0,1,1) on every measurement.
    /// </summary>
    private Android.Graphics.Rect rect;

    /// <summary>
    /// Static Paint cache for gradients, shared by every instance and keyed by this class's
    /// GetHashCode. Two gradients that hash alike share one Paint object.
    /// </summary>
    private static Dictionary<int, Android.Graphics.Paint> cacheGradient = new Dictionary<int, Android.Graphics.Paint>();

    /// <summary>
    /// Length of the string DoDrawString last drew. It is -1 until the first string is drawn.
    /// </summary>
    private int cacheTextLength = -1;

    /// <summary>
    /// Static Paint cache for brushes keyed by ChartBrush.GetHashCode. A later brush with an equal
    /// hash gets the stored Paint unchanged.
    /// </summary>
    private static Dictionary<int, Android.Graphics.Paint> cacheBrush = new Dictionary<int, Android.Graphics.Paint>();

    /// <summary>
    /// Static Paint cache for pens keyed by ChartPen.GetHashCode, with the same sharing rule as
    /// cacheBrush.
    /// </summary>
    private static Dictionary<int, Android.Graphics.Paint> cachePen = new Dictionary<int, Android.Graphics.Paint>();

    /// <summary>
    /// Per-instance cache of measured text sizes, keyed by a hash of the text and the font. It
    /// holds the already enlarged sizes that MeasureString returns.
    /// </summary>
    private Dictionary<int, Xamarin.Forms.Size> fontstrings = new Dictionary<int, Xamarin.Forms.Size>();

    /// <summary>
    /// Returns the corners in the order top-left, top-right, bottom-right, bottom-left. The result
    /// depends only on rect. For example, Rectangle(10,20,30,40) gives (10,20), (40,20), (40,60),
    /// (10,60).
    /// </summary>
    public override Xamarin.Forms.Point[] RotateRectangle(Xamarin.Forms.Rectangle rect, int angle, Xamarin.Forms.Point center)
    {
        Xamarin.Forms.Point p0 = new Xamarin.Forms.Point(rect.Left, rect.Top);
        Xamarin.Forms.Point p1 = new Xamarin.Forms.Point(rect.Right, rect.Top);
        Xamarin.Forms.Point p2 = new Xamarin.Forms.Point(rect.Right, rect.Bottom);
        Xamarin.Forms.Point p3 = new Xamarin.Forms.Point(rect.Left, rect.Bottom);

        return new[] {
            p0, p1, p2, p3
        };
    }

    /// <summary>
    /// Returns size as given, whatever the angle.
    /// </summary>
    public override Xamarin.Forms.Size RotatedTextSize(double angle, Xamarin.Forms.Size size)
    {
        return size;
    }

    /// <summary>
    /// The first four entries of the inherited IPoints array start as Utils.EmptyPoint.
    /// </summary>
    public Graphics3DAndroid(Chart c) : base(c)
    {
        IPoints[0] = Utils.EmptyPoint;
        IPoints[1] = Utils.EmptyPoint;
        IPoints[2] = Utils.EmptyPoint;
        IPoints[3] = Utils.EmptyPoint;
    }

    /// <summary>
    /// The Canvas must be assigned before any drawing call, because every primitive draws on it
    /// directly.
    /// </summary>
    public Android.Graphics.Canvas Graphics
    {
        get
        {
            return this.g;
        }

        set
        {
            this.g = value;
        }
    }

    /// <summary>
    /// Base setup runs first. With caching on, all four caches are then emptied, so Paints and
    /// sizes from the previous window are rebuilt on demand. The three Paint caches are static, so
    /// this also discards entries built by other instances.
    /// </summary>
    public override void InitWindow(Aspect a, Xamarin.Forms.Rectangle r, int MaxDepth)
    {
        base.InitWindow(a, r, MaxDepth);
        if (Utils.UseCaches)
        {
            this.fontstrings.Clear();
            cacheBrush.Clear();
            cachePen.Clear();
            cacheGradient.Clear();
        }
    }

    /// <summary>
    /// Looks up the window manager through the chart parent's Android context on every read, which
    /// needs chart.Parent to be set. JavaCast converts the returned Java object to the
    /// IWindowManager interface.
    /// </summary>
    protected internal Android.Views.Display iDisplay
    {
        get
        {
            Android.Views.IWindowManager win = this.chart.Parent.Context.GetSystemService(Android.Content.Context.WindowService).JavaCast<Android.Views.IWindowManager
            >();
            return win.DefaultDisplay;
        }
    }

    /// <summary>
    /// Both coordinates are rounded to whole pixels before being stored as the current position.
    /// </summary>
    public override void MoveTo(double x, double y)
    {
        this.currentX = Utils.Round(x);
        this.currentY = Utils.Round(y);
    }

    /// <summary>
    /// Draws only the outline of the arc (useCenter is false) with the current pen, and only when
    /// the pen is visible. Angles are in degrees and follow Canvas.DrawArc, which measures
    /// clockwise from three o'clock.
    /// </summary>
    public override void Arc(double x1, double y1, double x2, double y2, float startAngle, float sweepAngle)
    {
        if (this.Pen.bVisible)
        {
            var rect = RectangleF.FromLTRB(Convert.ToSingle(x1), Convert.ToSingle(y1), Convert.ToSingle(x2), Convert.ToSingle(y2));
            // A zero width or height is raised to 1, so the oval that DrawArc traces always has
            // non-empty bounds.
            if (rect.Width == 0)
            {
                rect.Width = 1;
            }

            if (rect.Height == 0)
            {
                rect.Height = 1;
            }

            this.g.DrawArc(AUtils.RectangleFtoRectF(rect), startAngle, sweepAngle, false, this.SetDrawingPen(this.Pen));
        }
    }

    /// <summary>
    /// The box (x1,y1)-(x2,y2) bounds the ellipse, and (x3,y3) and (x4,y4) are points whose
    /// directions from the centre set where the arc starts and ends. The arc runs clockwise in
    /// Canvas terms from the start direction to the end direction.
    /// </summary>
    public override void Arc(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
    {
        if (this.Pen.bVisible)
        {
            int width = Utils.Round(x2 - x1);
            int height = Utils.Round(y2 - y1);
            double cx = width * 0.5 + x1;
            double cy = height * 0.5 + y1;

            // When y2-y1 is a whole number, the y term reduces to cy - y3. That flips screen y
            // into maths orientation, and 360 minus the angle turns it into a clockwise Canvas
            // angle. For box (0,0)-(100,100) and point (50,0) at the top: atan2(50,0) gives 90, so
            // a1 is 270.
            float a1 = 360 - (float)Utils.Rad2Deg(Math.Atan2((y2 - cy) - (y3 - cy - (y1 - cy)), x3 - cx));
            float a2 = 360 - (float)Utils.Rad2Deg(Math.Atan2((y2 - cy) - (y4 - cy - (y1 - cy)), x4 - cx));
            // The bounding box is rounded to whole pixels, and a zero width or height is then
            // raised to 1.
            var rect = System.Drawing.RectangleF.FromLTRB(Utils.Round(x1), Utils.Round(y1), Utils.Round(x2), Utils.Round(y2));
            if (rect.Width == 0)
            {
                rect.Width = 1;
            }

            if (rect.Height == 0)
            {
                rect.Height = 1;
            }

            float sweepAngle;
            // If the end angle is beyond the start, the sweep is their difference. Otherwise it
            // wraps through 360. For example, start 270 and end 360 give a sweep of 90. Start 360
            // (right) and end 270 (top) give 270 + 0, which is a 270-degree sweep.
            if (a1 < a2)
            {
                sweepAngle = Math.Abs(a2 - a1);
            }
            else
            {
                sweepAngle = Math.Abs(a2 + (360 - a1));
            }

            this.g.DrawArc(AUtils.RectangleFtoRectF(rect), a1, sweepAngle, false, this.SetDrawingPen(this.Pen));
        }
    }

    /// <summary>
    /// Writes StartPoint and EndPoint as unit-square corners with coordinates 0 or 1. The rectangle
    /// overload of GradientBrush maps 0 to the left or top edge and 1 to the right or bottom edge.
    /// For example, FromBottomRight runs from the bottom-right corner to the top-left one. Radial,
    /// and any direction without a case, leaves both points as they were.
    /// </summary>
    private void CalcLinearDirection(Gradient gradient)
    {
        {
            switch (gradient.Direction)
            {
                case GradientDirection.Horizontal:
                    gradient.StartPoint = new Xamarin.Forms.Point(0, 0);
                    gradient.EndPoint = new Xamarin.Forms.Point(0, 1);
                    break;

                case GradientDirection.FromBottom:
                    gradient.StartPoint = new Xamarin.Forms.Point(0, 1);
                    gradient.EndPoint = new Xamarin.Forms.Point(0, 0);
                    break;

                case GradientDirection.Vertical:
                    gradient.StartPoint = new Xamarin.Forms.Point(0, 0);
                    gradient.EndPoint = new Xamarin.Forms.Point(1, 0);
                    break;

                case GradientDirection.FromRight:
                    gradient.StartPoint = new Xamarin.Forms.Point(1, 0);
                    gradient.EndPoint = new Xamarin.Forms.Point(0, 0);
                    break;

                case GradientDirection.FromBottomRight:
                    gradient.StartPoint = new Xamarin.Forms.Point(1, 1);
                    gradient.EndPoint = new Xamarin.Forms.Point(0, 0);
                    break;

                case GradientDirection.FromTopRight:
                    gradient.StartPoint = new Xamarin.Forms.Point(1, 0);
                    gradient.EndPoint = new Xamarin.Forms.Point(0, 1);
                    break;

                case GradientDirection.BottomRight:
                    gradient.StartPoint = new Xamarin.Forms.Point(0, 1);
                    gradient.EndPoint = new Xamarin.Forms.Point(1, 0);
                    break;

                case GradientDirection.Radial:
                    break;

                case GradientDirection.TopLeft:
                    gradient.StartPoint = new Xamarin.Forms.Point(0, 0);
                    gradient.EndPoint = new Xamarin.Forms.Point(1, 1);
                    break;
            }
        }
    }

    /// <summary>
    /// Builds a shader Paint for chartGradient laid over rect, and writes StartPoint, EndPoint and,
    /// for radial gradients, the radii and centre back into chartGradient. With caching on, a
    /// gradient that hashes like an earlier one returns that earlier Paint object.
    /// </summary>
    public Android.Graphics.Paint GradientBrush(System.Drawing.Rectangle rect, Gradient chartGradient)
    {
        // The rectangle is clamped to at least 1x1 with a non-negative origin. Moving X or Y to 0
        // keeps the width, so X=-5, Width=20 becomes X=0, Width=20 and its right edge moves from
        // 15 to 20.
        if (rect.Width < 1)
        {
            rect.Width = 1;
        }

        if (rect.Height < 1)
        {
            rect.Height = 1;
        }

        if (rect.Left < 0)
        {
            rect.X = 0;
        }

        if (rect.Top < 0)
        {
            rect.Y = 0;
        }

        // paintRect and Gradient must be set before the cache lookup because GetHashCode reads
        // them.
        this.paintRect = rect;
        this.Gradient = chartGradient;
        this.CalcLinearDirection(chartGradient);
        Android.Graphics.Shader shader;
        Android.Graphics.Paint paint;

        if (Utils.UseCaches)
        {
            // The key is computed before the radial geometry below is written into the gradient,
            // so it uses the radii and centre the gradient already held.
            int hash = this.GetHashCode();
            var found = cacheGradient.TryGetValue(hash, out paint);
            if (!found)
            {
                // create brush.
                if (chartGradient.Direction == Steema.TeeChart.GradientDirection.Radial)
                {
                    // Width and height are ints, so halving truncates: a width of 101 gives
                    // RadiusX 50. The shader radius is the smaller radius, so a 200x100 rect at
                    // (0,0) gets centre (100,50) and radius 50, and a non-square area gets a
                    // circle fitted to its shorter side.
                    chartGradient.RadiusX = rect.Width / 2;
                    chartGradient.RadiusY = rect.Height / 2;
                    chartGradient.RadialCenter = new Xamarin.Forms.Point(rect.Left + chartGradient.RadiusX, rect.Top + chartGradient.RadiusY);
                    if (chartGradient.UseMiddle)
                    {
                        // StartColor sits at the centre and EndColor at the rim. A null positions
                        // array spreads the three colours evenly along the radius.
                        shader = new Android.Graphics.RadialGradient(Convert.ToSingle(chartGradient.RadialCenter.X), Convert.ToSingle(chartGradient.RadialCenter.Y), (float)Math.Min(chartGradient.RadiusX, chartGradient.RadiusY), new int[] {
                            (int)chartGradient.StartColor.ToAndroidColor(),
                            (int)chartGradient.MiddleColor.ToAndroidColor(),
                            (int)chartGradient.EndColor.ToAndroidColor()
                        }, null, Android.Graphics.Shader.TileMode.Clamp);
                    }
                    else
                    {
                        shader = new Android.Graphics.RadialGradient((float)chartGradient.RadialCenter.X, (float)chartGradient.RadialCenter.Y, (float)Math.Min(chartGradient.RadiusX, chartGradient.RadiusY), chartGradient.StartColor.ToAndroidColor(), chartGradient.EndColor.ToAndroidColor(), Android.Graphics.Shader.TileMode.Clamp);
                    }
                }
                else
                {
                    // A unit coordinate of 0 selects the left or top edge, and any other value
                    // selects the right or bottom edge. For FromRight, StartPoint (1,0) and
                    // EndPoint (0,0) give a line from (Right,Top) to (Left,Top).
                    var x0 = chartGradient.StartPoint.X == 0 ? rect.Left : rect.Right;
                    var y0 = chartGradient.StartPoint.Y == 0 ? rect.Top : rect.Bottom;
                    var x1 = chartGradient.EndPoint.X == 0 ? rect.Left : rect.Right;
                    var y1 = chartGradient.EndPoint.Y == 0 ? rect.Top : rect.Bottom;
                    if (chartGradient.UseMiddle)
                    {
                        // Linear gradients place EndColor at the start point and StartColor at the
                        // end point, which is the reverse of the radial order above.
                        shader = new Android.Graphics.LinearGradient(x0, y0, x1, y1, new int[] {
                            (int)chartGradient.EndColor.ToAndroidColor(),
                            (int)chartGradient.MiddleColor.ToAndroidColor(),
                            (int)chartGradient.StartColor.ToAndroidColor()
                        }, null, Android.Graphics.Shader.TileMode.Clamp);
                    }
                    else
                    {
                        shader = new Android.Graphics.LinearGradient(x0, y0, x1, y1, chartGradient.EndColor.ToAndroidColor(), chartGradient.StartColor.ToAndroidColor(), Android.Graphics.Shader.TileMode.Clamp);
                    }
                }

                paint = new Paint {
                    AntiAlias = true
                };
                paint.SetShader(shader);
                // Transparency is rounded to a whole percent and converted to the Paint's alpha.
                paint.Alpha = AUtils.TransparencyPercent(Utils.Round(chartGradient.Transparency));
                // Add runs only after TryGetValue reported the key absent, so it does not meet a
                // duplicate key here.
                cacheGradient.Add(hash, paint);
            }
            else
            {
                // A hit returns the stored object itself, so any change a caller makes to it shows
                // up for every gradient with the same key.
                return paint;
            }
        }
        else 
        {
            // Without caching, the same construction runs and a new Paint is returned on every
            // call.
            if (chartGradient.Direction == Steema.TeeChart.GradientDirection.Radial)
            {
                chartGradient.RadiusX = rect.Width / 2;
                chartGradient.RadiusY = rect.Height / 2;
                chartGradient.RadialCenter = new Xamarin.Forms.Point(rect.Left + chartGradient.RadiusX, rect.Top + chartGradient.RadiusY);
                if (chartGradient.UseMiddle)
                {
                    shader = new Android.Graphics.RadialGradient(Convert.ToSingle(chartGradient.RadialCenter.X), Convert.ToSingle(chartGradient.RadialCenter.Y), (float)Math.Min(chartGradient.RadiusX, chartGradient.RadiusY), new int[] {
                        (int)chartGradient.StartColor.ToAndroidColor(),
                        (int)chartGradient.MiddleColor.ToAndroidColor(),
                        (int)chartGradient.EndColor.ToAndroidColor()
                    }, null, Android.Graphics.Shader.TileMode.Clamp);
                }
                else
                {
                    shader = new Android.Graphics.RadialGradient((float)chartGradient.RadialCenter.X, (float)chartGradient.RadialCenter.Y, (float)Math.Min(chartGradient.RadiusX, chartGradient.RadiusY), chartGradient.StartColor.ToAndroidColor(), chartGradient.EndColor.ToAndroidColor(), Android.Graphics.Shader.TileMode.Clamp);
                }
            }
            else
            {
                var x0 = chartGradient.StartPoint.X == 0 ? rect.Left : rect.Right;
                var y0 = chartGradient.StartPoint.Y == 0 ? rect.Top : rect.Bottom;
                var x1 = chartGradient.EndPoint.X == 0 ? rect.Left : rect.Right;
                var y1 = chartGradient.EndPoint.Y == 0 ? rect.Top : rect.Bottom;
                if (chartGradient.UseMiddle)
                {
                    shader = new Android.Graphics.LinearGradient(x0, y0, x1, y1, new int[] {
                        (int)chartGradient.EndColor.ToAndroidColor(),
                        (int)chartGradient.MiddleColor.ToAndroidColor(),
                        (int)chartGradient.StartColor.ToAndroidColor()
                    }, null, Android.Graphics.Shader.TileMode.Clamp);
                }
                else
                {
                    shader = new Android.Graphics.LinearGradient(x0, y0, x1, y1, chartGradient.EndColor.ToAndroidColor(), chartGradient.StartColor.ToAndroidColor(), Android.Graphics.Shader.TileMode.Clamp);
                }
            }

            paint = new Paint {
                AntiAlias = true
            };
            paint.SetShader(shader);
            paint.Alpha = AUtils.TransparencyPercent(Utils.Round(chartGradient.Transparency));
        }

        return paint;
    }

    /// <summary>
    /// Used as the gradient cache key. It combines paintRect (-1 when empty) with the geometry for
    /// the current direction, the colours and the transparency of the Gradient being painted,
    /// which GradientBrush sets. Radial keys ignore
    /// StartPoint/EndPoint and linear keys ignore the radii. Two gradients with equal hashes share
    /// one cached paint.
    /// </summary>
    public override int GetHashCode()
    {
        // paintRect is converted to a Xamarin.Forms rectangle so the shared Utils rectangle
        // helpers can test and hash it.
        var rect = paintRect.RectangletoRectangleXF();
        int result = Utils.IsRectEmpty(rect) ? -1 : Utils.GetXamarinRectHashCode(rect);

        if (this.Gradient.Direction == Steema.TeeChart.GradientDirection.Radial)
        {
            result = Utils.GetHashCode(result,
            new object[] {
                this.Gradient.RadialCenter,
                this.Gradient.RadiusX,
                this.Gradient.RadiusY,
                this.paintRect
            });
        }
        else
        {
            result = TeeChart.Utils.GetHashCode(result, new object[] { this.Gradient.StartPoint, this.Gradient.EndPoint, this.paintRect });
        }

        // MiddleColor joins the key only when UseMiddle is on, which matches the shaders: they
        // read MiddleColor only in that case.
        if (this.Gradient.UseMiddle)
        {
            result = Utils.GetHashCode(result, new object[] { this.Gradient.StartColor, this.Gradient.MiddleColor, this.Gradient.EndColor, this.Gradient.Transparency });
        }
        else
        {
            result = Utils.GetHashCode(result, new object[] { this.Gradient.StartColor, this.Gradient.EndColor, this.Gradient.Transparency });
        }

        return result;
    }

    /// <summary>
    /// Uses the gradient's StartPoint and EndPoint as absolute canvas coordinates, and does not
    /// call CalcLinearDirection. On the cached path the key also includes paintRect as the last
    /// call of the rectangle overload left it.
    /// </summary>
    public Android.Graphics.Paint GradientBrush(Gradient cGradient)
    {
        Android.Graphics.Paint paint;
        if (Utils.UseCaches)
        {
            this.Gradient = cGradient;
            int hash = this.GetHashCode();
            var found = cacheGradient.TryGetValue(hash, out paint);
            if (!found)
            {
                Android.Graphics.Shader shader;
                if (cGradient.Direction == Steema.TeeChart.GradientDirection.Radial)
                {
                    // For radial gradients, StartPoint and EndPoint bound the ellipse. Start
                    // (10,20) and End (110,80) give radii 50 and 30, centre (60,50) and a shader
                    // radius of 30.
                    double w = cGradient.EndPoint.X - cGradient.StartPoint.X;
                    double h = cGradient.EndPoint.Y - cGradient.StartPoint.Y;
                    cGradient.RadiusX = w / 2;
                    cGradient.RadiusY = h / 2;
                    cGradient.RadialCenter = new Xamarin.Forms.Point(cGradient.StartPoint.X + cGradient.RadiusX, cGradient.StartPoint.Y + cGradient.RadiusY);
                    if (cGradient.UseMiddle)
                    {
                        shader = new Android.Graphics.RadialGradient(Convert.ToSingle(cGradient.RadialCenter.X), Convert.ToSingle(cGradient.RadialCenter.Y), (float)Math.Min(cGradient.RadiusX, cGradient.RadiusY), new int[] {
                            (int)cGradient.StartColor.ToAndroidColor(),
                            (int)cGradient.MiddleColor.ToAndroidColor(),
                            (int)cGradient.EndColor.ToAndroidColor()
                        }, null, Android.Graphics.Shader.TileMode.Clamp);
                    }
                    else
                    {
                        shader = new Android.Graphics.RadialGradient((float)cGradient.RadialCenter.X, (float)cGradient.RadialCenter.Y, (float)Math.Min(cGradient.RadiusX, cGradient.RadiusY), cGradient.StartColor.ToAndroidColor(), cGradient.EndColor.ToAndroidColor(), Android.Graphics.Shader.TileMode.Clamp);
                    }
                }
                else
                {
                    if (cGradient.UseMiddle)
                    {
                        // Linear gradients run straight from StartPoint to EndPoint, with EndColor
                        // at StartPoint as in the rectangle overload.
                        shader = new Android.Graphics.LinearGradient((float)cGradient.StartPoint.X, (float)cGradient.StartPoint.Y, (float)cGradient.EndPoint.X, (float)cGradient.EndPoint.Y, new int[] {
                            (int)cGradient.EndColor.ToAndroidColor(),
                            (int)cGradient.MiddleColor.ToAndroidColor(),
                            (int)cGradient.StartColor.ToAndroidColor()
                        }, null, Android.Graphics.Shader.TileMode.Clamp);
                    }
                    else
                    {
                        shader = new Android.Graphics.LinearGradient((float)cGradient.StartPoint.X, (float)cGradient.StartPoint.Y, (float)cGradient.EndPoint.X, (float)cGradient.EndPoint.Y, cGradient.EndColor.ToAndroidColor(), cGradient.StartColor.ToAndroidColor(), Android.Graphics.Shader.TileMode.Clamp);
                    }
                }

                paint = new Paint {
                    AntiAlias = true
                };
                paint.SetShader(shader);
                paint.Alpha = AUtils.TransparencyPercent(Utils.Round(cGradient.Transparency));
                cacheGradient.Add(hash, paint);
            }
            else
            {
                return paint;
            }
        }
        else
        {
            // The uncached path builds the same Paint but leaves the Gradient field untouched.
            Android.Graphics.Shader shader;
            if (cGradient.Direction == Steema.TeeChart.GradientDirection.Radial)
            {
                double w = cGradient.EndPoint.X - cGradient.StartPoint.X;
                double h = cGradient.EndPoint.Y - cGradient.StartPoint.Y;
                cGradient.RadiusX = w / 2;
                cGradient.RadiusY = h / 2;
                cGradient.RadialCenter = new Xamarin.Forms.Point(cGradient.StartPoint.X + cGradient.RadiusX, cGradient.StartPoint.Y + cGradient.RadiusY);
                if (cGradient.UseMiddle)
                {
                    shader = new Android.Graphics.RadialGradient(Convert.ToSingle(cGradient.RadialCenter.X), Convert.ToSingle(cGradient.RadialCenter.Y), (float)Math.Min(cGradient.RadiusX, cGradient.RadiusY), new int[] {
                        (int)cGradient.StartColor.ToAndroidColor(),
                        (int)cGradient.MiddleColor.ToAndroidColor(),
                        (int)cGradient.EndColor.ToAndroidColor()
                    }, null, Android.Graphics.Shader.TileMode.Clamp);
                }
                else
                {
                    shader = new Android.Graphics.RadialGradient((float)cGradient.RadialCenter.X, (float)cGradient.RadialCenter.Y, (float)Math.Min(cGradient.RadiusX, cGradient.RadiusY), cGradient.StartColor.ToAndroidColor(), cGradient.EndColor.ToAndroidColor(), Android.Graphics.Shader.TileMode.Clamp);
                }
            }
            else
            {
                if (cGradient.UseMiddle)
                {
                    shader = new Android.Graphics.LinearGradient((float)cGradient.StartPoint.X, (float)cGradient.StartPoint.Y, (float)cGradient.EndPoint.X, (float)cGradient.EndPoint.Y, new int[] {
                        (int)cGradient.EndColor.ToAndroidColor(),
                        (int)cGradient.MiddleColor.ToAndroidColor(),
                        (int)cGradient.StartColor.ToAndroidColor()
                    }, null, Android.Graphics.Shader.TileMode.Clamp);
                }
                else
                {
                    shader = new Android.Graphics.LinearGradient((float)cGradient.StartPoint.X, (float)cGradient.StartPoint.Y, (float)cGradient.EndPoint.X, (float)cGradient.EndPoint.Y, cGradient.EndColor.ToAndroidColor(), cGradient.StartColor.ToAndroidColor(), Android.Graphics.Shader.TileMode.Clamp);
                }
            }

            paint = new Paint {
                AntiAlias = true
            };
            paint.SetShader(shader);
            paint.Alpha = AUtils.TransparencyPercent(Utils.Round(cGradient.Transparency));

        }

        return paint;
    }

    /// <summary>
    /// Chooses a fill Paint in this order: a bitmap shader when image is set, then a gradient for a
    /// solid brush with a visible gradient, then a plain Fill paint for a solid brush, and
    /// otherwise a paint in the style of the style field. The result is also left in handle.
    /// </summary>
    private Android.Graphics.Paint SetDrawingBrush(ChartBrush brush)
    {
        if (Utils.UseCaches)
        {
            // On a miss, TryGetValue sets handle to null, so the cached path always builds a new
            // Fill paint instead of recolouring the previous one.
            var found = cacheBrush.TryGetValue(brush.GetHashCode(), out this.handle);
            if (!found)
            {
                if (image != null)
                {
                    handle = new Android.Graphics.Paint(Android.Graphics.PaintFlags.AntiAlias);
                    handle.SetShader(new BitmapShader(image, wrapMode, wrapMode));
                }
                else if (brush.Solid)
                {
                    if (brush.GradientVisible)
                    {
                        // This uses the overload without a rectangle, so the gradient's StartPoint
                        // and EndPoint are taken as canvas coordinates.
                        this.handle = this.GradientBrush(brush.Gradient);
                    }
                    else if ((this.handle == null) || (this.handle.GetStyle() != Android.Graphics.Paint.Style.Fill))
                    {
                        this.handle = new Android.Graphics.Paint(Android.Graphics.PaintFlags.AntiAlias);
                        this.handle.Color = brush.Color.ToAndroidColor();
                        this.handle.SetStyle(Android.Graphics.Paint.Style.Fill);
                    }
                    else
                    {
                        this.handle.Color = brush.Color.ToAndroidColor();
                    }
                }
                else
                {
                    this.handle = new Android.Graphics.Paint(Android.Graphics.PaintFlags.AntiAlias);
                    this.handle.Color = brush.Color.ToAndroidColor();
                    this.handle.SetStyle(this.style);
                }

                // The brush's hash becomes the key. Later brushes with the same hash get this
                // Paint without any check of colour, gradient or image.
                cacheBrush.Add(brush.GetHashCode(), handle);
            }
        }
        else
        {
            if (image != null)
            {
                handle = new Android.Graphics.Paint(Android.Graphics.PaintFlags.AntiAlias);
                handle.SetShader(new BitmapShader(image, wrapMode, wrapMode));
            }
            else if (brush.Solid)
            {
                if (brush.GradientVisible)
                {
                    this.handle = this.GradientBrush(brush.Gradient);
                }
                else if ((this.handle == null) || (this.handle.GetStyle() != Android.Graphics.Paint.Style.Fill))
                {
                    this.handle = new Android.Graphics.Paint(Android.Graphics.PaintFlags.AntiAlias);
                    this.handle.Color = brush.Color.ToAndroidColor();
                    this.handle.SetStyle(Android.Graphics.Paint.Style.Fill);
                }
                else
                {
                    this.handle.Color = brush.Color.ToAndroidColor();
                }
            }
            else
            {
                this.handle = new Android.Graphics.Paint(Android.Graphics.PaintFlags.AntiAlias);
                this.handle.Color = brush.Color.ToAndroidColor();
                this.handle.SetStyle(this.style);
            }
        }

        return this.handle;
    }

    /// <summary>
    /// Turns the pen into a Stroke paint with the pen's colour, width and end cap, and leaves it in
    /// handle. All three values are computed first, so the reuse test below can compare them with
    /// the previous handle.
    /// </summary>
    private Android.Graphics.Paint SetDrawingPen(ChartPen pen)
    {
        var color = AUtils.ToAndroidColor(pen.GetColor());
        float width = (float)pen.Width;

        Android.Graphics.Paint.Cap cap = pen.EndCap.ConvertPenLineCap();
        if (Utils.UseCaches)
        {
            // On a miss, TryGetValue sets handle to null, so the cached path always takes the
            // first branch and creates a new Paint.
            var found = cachePen.TryGetValue(pen.GetHashCode(), out handle);
            if (!found)
            {
                if (handle == null)
                {
                    handle = new Android.Graphics.Paint(PaintFlags.AntiAlias);
                    handle.Color = color;
                    handle.StrokeWidth = width;
                    handle.SetStyle(Paint.Style.Stroke);
                    handle.StrokeCap = cap;
                    // An invisible pen still returns a Paint, with StrokeWidth 0.
                    if (!pen.Visible)
                    {
                        handle.StrokeWidth = 0;
                    }
                }
                else if ((handle.Color != color) || (handle.StrokeWidth != width) || (handle.StrokeCap != cap) || (!pen.Visible))
                {
                    handle = new Android.Graphics.Paint(PaintFlags.AntiAlias);
                    handle.Color = color;
                    handle.StrokeWidth = width;
                    handle.SetStyle(Paint.Style.Stroke);
                    handle.StrokeCap = cap;
                    if (!pen.Visible)
                    {
                        handle.StrokeWidth = 0;
                    }
                }

                cachePen.Add(pen.GetHashCode(), handle);
            }
        }
        else
        {
            if (handle == null)
            {
                handle = new Android.Graphics.Paint(PaintFlags.AntiAlias);
                handle.Color = color;
                handle.StrokeWidth = width;
                handle.SetStyle(Paint.Style.Stroke);
                handle.StrokeCap = cap;
                if (!pen.Visible)
                {
                    handle.StrokeWidth = 0;
                }
            }
            else if ((handle.Color != color) || (handle.StrokeWidth != width) || (handle.StrokeCap != cap) || (!pen.Visible))
            {
                handle = new Android.Graphics.Paint(PaintFlags.AntiAlias);
                handle.Color = color;
                handle.StrokeWidth = width;
                handle.SetStyle(Paint.Style.Stroke);
                handle.StrokeCap = cap;
                if (!pen.Visible)
                {
                    handle.StrokeWidth = 0;
                }
            }
        }

        return handle;
    }

    /// <summary>
    /// Only the bounding rectangle of aRegion is used. Its outline path is drawn twice with one
    /// Paint: first in its default Fill style with aBrush's colour, then in Stroke style with the
    /// colour of the second brush.
    /// </summary>
    public override void FillRegion(Brush aBrush, Brush pen, Geometry aRegion)
    {
        Android.Graphics.Region region = new Android.Graphics.Region(aRegion.Rect.RectangleXFtoRect());
        Android.Graphics.Paint p = new Paint();
        p.Color = aBrush.Color.ToAndroidColor();
        var path = region.BoundaryPath;
        this.g.DrawPath(path, p);
        p.Color = pen.Color.ToAndroidColor();
        p.SetStyle(Paint.Style.Stroke);
        this.g.DrawPath(path, p);
    }

    /// <summary>
    /// Fills first and outlines second, so the pen draws over the fill. A visible gradient is laid
    /// over r converted to an integer rectangle.
    /// </summary>
    private void Ellipse(System.Drawing.RectangleF r)
    {
        if (this.Brush.Visible)
        {
            if (this.Brush.GradientVisible)
            {
                var br = GradientBrush(r.RectangleFtoRect(), this.Brush.Gradient);
                this.g.DrawOval(AUtils.RectangleFtoRectF(r), br);
            }
            else
            {
                this.g.DrawOval(AUtils.RectangleFtoRectF(r), this.SetDrawingBrush(this.Brush));
            }
        }

        if (this.Pen.Visible)
        {
            this.g.DrawOval(AUtils.RectangleFtoRectF(r), this.SetDrawingPen(this.Pen));
        }
    }

    /// <summary>
    /// The corners are rounded to whole pixels before the ellipse is drawn.
    /// </summary>
    public override void Ellipse(double x1, double y1, double x2, double y2)
    {
        this.Ellipse(RectangleF.FromLTRB(Utils.Round(x1), Utils.Round(y1), Utils.Round(x2), Utils.Round(y2)));
    }

    /// <summary>
    /// Fills the oval with the chart panel's colour using a new Paint. The current pen and brush
    /// take no part.
    /// </summary>
    public override void TransparentEllipse(double x1, double y1, double x2, double y2)
    {
        Android.Graphics.RectF r = new Android.Graphics.RectF(Convert.ToSingle(x1), Convert.ToSingle(y1), Convert.ToSingle(x2), Convert.ToSingle(y2));
        Android.Graphics.Paint p = new Paint();
        p.Color = this.chart.Panel.Color.ToAndroidColor();
        p.SetStyle(Android.Graphics.Paint.Style.Fill);
        this.g.DrawOval(r, p);
    }

    /// <summary>
    /// Fills the rectangle with the current brush or its gradient without checking Brush.Visible,
    /// and draws no outline.
    /// </summary>
    public override void EraseBackground(int left, int top, int right, int bottom)
    {
        System.Drawing.Rectangle r = System.Drawing.Rectangle.FromLTRB(left, top, right, bottom);
        if (this.Brush.GradientVisible)
        {
            g.DrawRect(r.RectangletoRect(), this.GradientBrush(AUtils.RectangleFtoRect(r), this.Brush.Gradient));
        }
        else
        {
            g.DrawRect(r.RectangletoRect(), this.SetDrawingBrush(this.Brush));
        }
    }

    /// <summary>
    /// Left, top, width and height are rounded separately, so (0.4, 0.6, 9.7, 9.2) becomes (0, 1,
    /// 10, 9). For the fill, a visible gradient takes precedence over a brush image, and a brush
    /// image over a plain brush.
    /// </summary>
    public override void Rectangle(Xamarin.Forms.Rectangle rXF)
    {
        System.Drawing.Rectangle r = new System.Drawing.Rectangle(Utils.Round(rXF.Left), Utils.Round(rXF.Top), Utils.Round(rXF.Width), Utils.Round(rXF.Height));
        if (this.Brush.Visible)
        {
            if (this.Brush.GradientVisible)
            {
                this.g.DrawRect(r.RectangletoRect(), this.GradientBrush(r, this.Brush.Gradient));
            }
            else if (this.Brush.Image != null)
            {
                this.DrawBrushImage(r);
            }
            else
            {
                this.g.DrawRect(r.RectangletoRect(), this.SetDrawingBrush(this.Brush));
            }
        }

        if (this.Pen.Visible)
        {
            this.g.DrawRect(r.RectangletoRect(), this.SetDrawingPen(this.Pen));
        }
    }

    /// <summary>
    /// Loads the image with the application context, not the chart's own context.
    /// </summary>
    private async Task<Android.Graphics.Bitmap> GetBitmap(Xamarin.Forms.ImageSource image)
    {
        return await GetImageFromImageSource(image, global::Android.App.Application.Context);
    }

    /// <summary>
    /// Picks the Xamarin.Forms Android handler that matches the source type. Any other ImageSource
    /// type throws NotImplementedException.
    /// </summary>
    private async Task<Android.Graphics.Bitmap> GetImageFromImageSource(Xamarin.Forms.ImageSource imageSource, Android.Content.Context context)
    {
        Xamarin.Forms.Platform.Android.IImageSourceHandler handler;
        if (imageSource is Xamarin.Forms.FileImageSource)
        {
            handler = new Xamarin.Forms.Platform.Android.FileImageSourceHandler();
        }
        else if (imageSource is Xamarin.Forms.StreamImageSource)
        {
            handler = new Xamarin.Forms.Platform.Android.StreamImagesourceHandler();
        }
        else if (imageSource is Xamarin.Forms.UriImageSource)
        {
            handler = new Xamarin.Forms.Platform.Android.ImageLoaderSourceHandler();
        }
        else
        {
            throw new NotImplementedException();
        }

        return await handler.LoadImageAsync(imageSource, context);
    }

    /// <summary>
    /// Because this is async void, the caller cannot await it. The bitmap is drawn once loading
    /// completes, onto whatever Canvas g holds at that moment.
    /// </summary>
    public async override void Draw(double x, double y, Xamarin.Forms.Image image)
    {
        var mybitmap = await GetBitmap(image.Source);
        this.g.DrawBitmap(mybitmap, (float)x, (float)y, null);
    }

    /// <summary>
    /// r is the bounding box of the points and becomes the destination. bitmapRectangle is the
    /// source region taken from the bitmap. Drawing waits until the bitmap has loaded.
    /// </summary>
    public async void Draw(Xamarin.Forms.Point[] points, Xamarin.Forms.Image image, ImageMode mode, bool transparent)
    {
        Xamarin.Forms.Rectangle r;
        Xamarin.Forms.Rectangle bitmapRectangle;
        var mybitmap = await GetBitmap(image.Source);
        r = PolygonBounds(points);
        bitmapRectangle = r;
        switch (mode)
        {
            // Stretch takes a source region of the destination's own size from the bitmap's
            // top-left corner.
            case ImageMode.Stretch:

                bitmapRectangle.X = 0;
                bitmapRectangle.Y = 0;
                bitmapRectangle.Width = r.Width;
                bitmapRectangle.Height = r.Height;
                break;

            // Normal takes the whole bitmap as the source and scales it into r.
            case ImageMode.Normal:

                bitmapRectangle.X = 0;
                bitmapRectangle.Y = 0;
                bitmapRectangle.Width = mybitmap.Width;
                bitmapRectangle.Height = mybitmap.Height;
                break;

            // Tile fills the polygon path with the brush Paint and returns before any bitmap is
            // drawn.
            case ImageMode.Tile:
                this.g.DrawPath(PathFromPoints(points), this.SetDrawingBrush(this.Brush));
                return;

            case ImageMode.Center:

                // The centre comes from half the Image view's Width and Height. For a 200x100
                // image and a 60x40 polygon, the source is (70, 30, 60, 40).
                var p = new System.Drawing.Point(Utils.Round(image.Width / 2), Utils.Round(image.Height / 2));
                bitmapRectangle.X = p.X - (r.Width / 2);
                bitmapRectangle.Y = p.Y - (r.Height / 2);
                bitmapRectangle.Width = r.Width;
                bitmapRectangle.Height = r.Height;
                break;
        }

        // The transparent case draws through a Paint with alpha 0. The other case draws through
        // the current brush Paint.
        if (transparent)
        {
            Android.Graphics.Paint paint = new Paint();
            paint.Alpha = 0;
            this.g.DrawBitmap(mybitmap, bitmapRectangle.RectangleXFtoRect(), r.RectangleXFtoRect(), paint);
        }
        else
        {
            this.g.DrawBitmap(mybitmap, bitmapRectangle.RectangleXFtoRect(), r.RectangleXFtoRect(), this.SetDrawingBrush(this.Brush));
        }
    }

    /// <summary>
    /// Copies srcRect of the loaded bitmap into destRect, choosing a Paint the same way as the
    /// polygon overload.
    /// </summary>
    public async override void Draw(Xamarin.Forms.Rectangle destRect, Xamarin.Forms.Rectangle srcRect, Xamarin.Forms.Image image, bool transparent)
    {
        var mybitmap = await GetBitmap(image.Source);
        if (transparent)
        {
            Android.Graphics.Paint p = new Paint();
            p.Alpha = 0;
            this.g.DrawBitmap(mybitmap, srcRect.RectangleXFtoRect(), destRect.RectangleXFtoRect(), p);
        }
        else
        {
            this.g.DrawBitmap(mybitmap, srcRect.RectangleXFtoRect(), destRect.RectangleXFtoRect(), this.SetDrawingBrush(this.Brush));
        }
    }

    /// <summary>
    /// A positive value is a percent of transparency (0 to 100), turned into Paint.Alpha, so 100
    /// is fully transparent. Zero or less takes the brush-paint overload.
    /// </summary>
    public async override void Draw(Xamarin.Forms.Rectangle destRect, Xamarin.Forms.Rectangle srcRect, Xamarin.Forms.Image image, int transparency)
    {
        // The bitmap is loaded here only for a positive transparency. Zero or less hands off to
        // the bool overload with false, which loads the image itself.
        if (transparency > 0)
        {
            Android.Graphics.Paint p = new Paint();
            p.Alpha = AUtils.TransparencyPercent(transparency);
            var mybitmap = await GetBitmap(image.Source);
            this.g.DrawBitmap(mybitmap, srcRect.RectangleXFtoRect(), destRect.RectangleXFtoRect(), p);
        }
        else
        {
            this.Draw(destRect, srcRect, image, false);
        }
    }

    /// <summary>
    /// Builds float points for the Android path and Xamarin points so PolygonRect can supply the
    /// bounding box that the gradient is laid over.
    /// </summary>
    public override void Polygon(params PointDouble[] p)
    {
        System.Drawing.PointF[] points = new System.Drawing.PointF[p.Length];
        var tempPoints = new Xamarin.Forms.Point[p.Length];
        for (var i = 0; i < p.Length; i++)
        {
            points[i] = new System.Drawing.PointF(Convert.ToSingle(p[i].X), Convert.ToSingle(p[i].Y));
            tempPoints[i] = new Xamarin.Forms.Point(p[i].X, p[i].Y);
        }

        if (this.Brush.Visible)
        {
            if (this.Brush.GradientVisible)
            {
                this.g.DrawPath(PathFromPointFs(points), this.GradientBrush(AUtils.RectangleXFtoRectangle(this.PolygonRect(tempPoints)), this.Brush.Gradient));
            }
            else if ((this.Brush.Image != null) && (p.Length > 3))
            {
                this.DrawBrushImage(points);
            }
            else
            {
                this.g.DrawPath(PathFromPointFs(points), this.SetDrawingBrush(this.Brush));
            }
        }

        // The outline is drawn as separate segments plus a closing one from the last point back to
        // the first. Each segment moves the current position, so it ends at the first point.
        if (this.Pen.Visible && p.Length > 1)
        {
            for (int n = 0; n < points.Length - 1; n++)
            {
                Line(points[n], points[n + 1]);
            }

            Line(points[points.Length - 1], points[0]);
        }
    }

    /// <summary>
    /// The five corners close back on the top-left, so the bounding box that the image drawing
    /// computes equals r.
    /// </summary>
    private void DrawBrushImage(Rectangle r)
    {
        var points = new Xamarin.Forms.Point[5];
        points[0] = new Xamarin.Forms.Point(r.Left, r.Top);
        points[1] = new Xamarin.Forms.Point(r.Right, r.Top);
        points[2] = new Xamarin.Forms.Point(r.Right, r.Bottom);
        points[3] = new Xamarin.Forms.Point(r.Left, r.Bottom);
        points[4] = new Xamarin.Forms.Point(r.Left, r.Top);
        this.DrawBrushImage(points);
    }

    /// <summary>
    /// Coordinates are rounded to whole pixels before being handed to the Xamarin point overload.
    /// </summary>
    private void DrawBrushImage(System.Drawing.PointF[] points)
    {
        Xamarin.Forms.Point[] tempPoints = new Xamarin.Forms.Point[points.Length];
        for (int i = 0; i < tempPoints.Length; i++)
        {
            tempPoints[i] = new Xamarin.Forms.Point(Utils.Round(points[i].X), Utils.Round(points[i].Y));
        }

        this.DrawBrushImage(tempPoints);
    }

    /// <summary>
    /// Passes Brush.ImageTransparent through. The Draw it calls is async void, so this returns
    /// before the image appears.
    /// </summary>
    private void DrawBrushImage(Xamarin.Forms.Point[] points)
    {
        if (this.Brush.ImageTransparent)
        {
            this.Draw(points, this.Brush.Image, this.Brush.ImageMode, true);
        }
        else
        {
            this.Draw(points, this.Brush.Image, this.Brush.ImageMode, false);
        }
    }

    /// <summary>
    /// Same fill precedence as the PointDouble overload, but an image fill needs only three points
    /// here.
    /// </summary>
    public override void Polygon(params Xamarin.Forms.Point[] p)
    {
        if (this.Brush.Visible)
        {
            if (this.Brush.GradientVisible)
            {
                this.g.DrawPath(PathFromPoints(p), this.GradientBrush(this.PolygonRect(p).RectangleXFtoRectangle(), this.Brush.Gradient));
            }
            else if ((this.Brush.Image != null) && p.Length > 2)
            {
                this.DrawBrushImage(p);
            }
            else
            {
                this.g.DrawPath(PathFromPoints(p), this.SetDrawingBrush(this.Brush));
            }
        }

        // Draws the outline segment by segment, closing it back to the first point, which leaves
        // the current position at p[0].
        if (this.Pen.Visible && p.Length > 1)
        {
            for (int n = 0; n < p.Length - 1; n++)
            {
                this.Line(p[n], p[n + 1]);
            }

            this.Line(p[p.Length - 1], p[0]);
        }
    }

    /// <summary>
    /// Draws text so that y is its top. The baseline goes at y plus FontHeight minus 2, and x is
    /// shifted according to TextAlign.
    /// </summary>
    protected override void DoDrawString(double x, double y, string text, ChartBrush aBrush)
    {
        if (this.textBounds == null)
        {
            this.textBounds = new Android.Graphics.Rect(0, 0, 1, 1);
        }
        else
        {
            this.textBounds.Left = 0;
            this.textBounds.Top = 0;
            this.textBounds.Right = 1;
            this.textBounds.Bottom = 1;
        }

        if ((this.cacheTPaint == null) || (this.cacheTextLength > -1) || (this.cacheTextLength != text.Length) || (!this.cacheTPaint.Equals(this.Font.AssignFont())))
        {
            // GetTextBounds fills textBounds in place, and the width read below comes from it.
            this.Font.AssignFont().GetTextBounds(text, 0, text.Length, this.textBounds);
        }

        this.cacheTPaint = this.Font.AssignFont();
        this.cacheTextLength = text.Length;
        Size size = new Size();
        size.Width = this.textBounds.Width();
        // For example, with FontHeight 14 and y 100, the baseline is drawn at 112.
        size.Height = this.FontHeight - 2;
        // Align applies to the rect, alignment is left by default
        Android.Graphics.Paint.Align ta = this.TextAlign.ToAlign();
        // Alignment shifts x by the measured width. With a width of 40 and x at 100, Center starts
        // the text at 80 and Right at 60.
        if (ta == Paint.Align.Center)
        {
            x = x - (size.Width / 2);
        }
        else
        {
            if (ta == Paint.Align.Right)
            {
                x = x - size.Width;
            }
        }

        Android.Text.TextPaint p = this.Font.AssignFont();
        if (aBrush.GradientVisible)
        {
            Xamarin.Forms.Rectangle tempRect =
                new Xamarin.Forms.Rectangle(Math.Abs(this.textBounds.Left), Math.Abs(this.textBounds.Top), Math.Abs(this.textBounds.Width()), Math.Abs(this.textBounds.Height()));
            // The gradient rectangle comes from the measured bounds, which GetTextBounds reports
            // relative to the text origin, not from x and y. Only the shader of the returned Paint
            // is used, and it is set on the font's TextPaint.
            var shader = this.GradientBrush(AUtils.RectangleXFtoRectangle(tempRect), aBrush.Gradient).Shader;
            p.SetShader(shader);
        }

        this.g.DrawText(text, Utils.Round(x), Utils.Round(y + size.Height), p);
    }

    /// <summary>
    /// Returns the measured size enlarged to 110% of the width and 150% of the height, so 50x12
    /// becomes 55x18. Null or empty text gives Size.Zero, which is not cached.
    /// </summary>
    public override Xamarin.Forms.Size MeasureString(ChartFont f, string text)
    {
        Xamarin.Forms.Size s;
        if (Utils.UseCaches)
        {
            // The key combines the text with the ChartFont's own hash, so equal text in a font
            // that hashes alike reuses the stored size.
            int hash = Utils.GetHashCode(-1, new object[] {
                text, f
            });
            var found = this.fontstrings.TryGetValue(hash, out s);
            if (!found)
            {
                if (rect == null)
                {
                    rect = new Android.Graphics.Rect(0, 0, 1, 1);
                }
                else
                {
                    rect.Left = 0;
                    rect.Top = 0;
                    rect.Right = 1;
                    rect.Bottom = 1;
                }

                if (!text.IsNullOrEmpty())
                {
                    s = AUtils.MeasureString(text, AUtils.AssignFont(f));
                    s.Width = s.Width * 1.1f;
                    s.Height = s.Height * 1.5f;
                    this.fontstrings.Add(hash, s);
                }
                else
                {
                    s = Xamarin.Forms.Size.Zero;
                }
            }
        }
        else
        {
            if (rect == null)
            {
                rect = new Android.Graphics.Rect(0, 0, 1, 1);
            }
            else
            {
                rect.Left = 0;
                rect.Top = 0;
                rect.Right = 1;
                rect.Bottom = 1;
            }

            if (!text.IsNullOrEmpty())
            {
                s = AUtils.MeasureString(text, AUtils.AssignFont(f));
                s.Width = s.Width * 1.1f;
                s.Height = s.Height * 1.5f;
            }
            else
            {
                s = Xamarin.Forms.Size.Zero;
            }
        }

        return s;
    }

    /// <summary>
    /// Intersects the current clip with the oval. No Save happens here, so only a Restore of an
    /// earlier save point removes this clip.
    /// </summary>
    public override void ClipEllipse(Xamarin.Forms.Rectangle r)
    {
        Android.Graphics.Path path = new Android.Graphics.Path();
        path.AddOval(new RectF(r.RectangleXFtoRect()), Android.Graphics.Path.Direction.Ccw);
        this.g.ClipPath(path);
    }

    /// <summary>
    /// Intersects the current clip with the polygon path without saving the Canvas state first.
    /// </summary>
    public override void ClipPolygon(params Xamarin.Forms.Point[] p)
    {
        var path = PathFromPoints(p);
        g.ClipPath(path);
    }

    /// <summary>
    /// Saves the Canvas before clipping, so the next UnClip returns to the clip that was in force
    /// before this call.
    /// </summary>
    public override void ClipRectangle(Xamarin.Forms.Rectangle r)
    {
        g.Save();
        g.ClipRect(this.CorrectRectangle(r).RectangleXFtoRect());
    }

    /// <summary>
    /// Only the bounding rectangle of aRegion is used. Once a clip region exists, the new one is
    /// intersected with oldRegion. For example, an old (0,0,100,100) and a new (50,50,100,100)
    /// leave (50,50)-(100,100). The result replaces the Canvas clip and becomes oldRegion for the
    /// next call.
    /// </summary>
    public override void SetClipRegion(Geometry aRegion)
    {
        Android.Graphics.Region region = new Android.Graphics.Region(aRegion.Rect.RectangleXFtoRect());
        if (this.hasClipRegion)
        {
            region.InvokeOp(this.oldRegion.Rect.RectangleXFtoRect(), Android.Graphics.Region.Op.Intersect);
        }

        this.g.ClipRect(region.Bounds, Android.Graphics.Region.Op.Replace);
        this.oldRegion = new Geometry(region.Bounds.RecttoRectangleXF());
        this.hasClipRegion = true;
    }

    /// <summary>
    /// With intersect false, the region's rectangle replaces the Canvas clip outright and is
    /// recorded as oldRegion, so a later intersecting call narrows this one.
    /// </summary>
    public override void SetClipRegion(Geometry region, bool intersect)
    {
        if (intersect)
        {
            this.SetClipRegion(region);
        }
        else
        {
            this.g.ClipRect(region.Rect.RectangleXFtoRect(), Android.Graphics.Region.Op.Replace);
            if (!region.Equals(this.oldRegion))
            {
                this.oldRegion = region;
            }

            this.hasClipRegion = true;
        }
    }

    /// <summary>
    /// Takes the Paint first and the path second, the reverse of Canvas.DrawPath.
    /// </summary>
    public void DrawPath(Android.Graphics.Paint pen, Android.Graphics.Path path)
    {
        this.g.DrawPath(path, pen);
    }

    /// <summary>
    /// Needs at least two points. The path starts at p[0] and the loop also visits p[0], so the
    /// first LineTo has zero length. The path is left open, and coordinates are rounded to whole
    /// pixels.
    /// </summary>
    public override void Polyline(params Xamarin.Forms.Point[] p)
    {
        if (this.Pen.bVisible)
        {
            if (p.Length > 1)
            {
                Android.Graphics.Path gp = new Android.Graphics.Path();
                gp.MoveTo(Utils.Round(p[0].X), Utils.Round(p[0].Y));
                for (int i = 0; i < p.Length; i++)
                {
                    gp.LineTo(Utils.Round(p[i].X), Utils.Round(p[i].Y));
                }

                this.g.DrawPath(gp, this.SetDrawingPen(this.Pen));
            }
        }
    }

    /// <summary>
    /// A Canvas starts with a save count of 1, so this never restores past the base state, and
    /// extra calls do nothing.
    /// </summary>
    public override void UnClip()
    {
        if (g.SaveCount > 1)
        {
            g.Restore();
        }
    }

    /// <summary>
    /// Resets the clip bookkeeping to an empty rectangle and pops at most one saved Canvas state.
    /// </summary>
    public override void ClearClipRegions()
    {
        this.oldRegion = new Geometry(new Xamarin.Forms.Rectangle(0, 0, 0, 0));
        this.hasClipRegion = false;
        this.UnClip();
    }

    /// <summary>
    /// Draws with the current pen whatever its visibility, then leaves the current position at the
    /// rounded end point.
    /// </summary>
    public override void Line(double x0, double y0, double x1, double y1)
    {
        this.g.DrawLine((float)x0, (float)y0, (float)x1, (float)y1, this.SetDrawingPen(this.Pen));
        this.MoveTo(Utils.Round(x1), Utils.Round(y1));
    }

    /// <summary>
    /// Canvas rotation is clockwise for positive angles, so 360 minus rotDegree turns the text
    /// counterclockwise by rotDegree. For example, 90 becomes 270 clockwise, which makes the text
    /// read upward. Save and Restore keep the rotation to this label.
    /// </summary>
    public override void RotateLabel(double x, double y, string text, double rotDegree)
    {
        this.g.Save();
        this.g.Rotate((float)(360 - rotDegree), (float)x, (float)y);
        this.TextOut(x, y, text);
        this.g.Restore();
    }

    /// <summary>
    /// Projects (x,y,z) to screen space and draws a one-pixel diagonal from (x,y) to (x+1,y+1) in
    /// the given colour. The pen's own colour is put back afterwards.
    /// </summary>
    public override void Pixel(double x, double y, double z, Xamarin.Forms.Color color)
    {
        Xamarin.Forms.Color old = this.Pen.Color;
        this.Pen.Color = color;
        this.Calc3DPos(ref x, ref y, z);
        this.g.DrawLine(Convert.ToSingle(x), Convert.ToSingle(y), Convert.ToSingle(x + 1), Convert.ToSingle(y + 1), this.SetDrawingPen(this.Pen));
        this.Pen.Color = old;
    }

    public override void VerticalLine(double x, double top, double bottom)
    {
        this.Line(x, top, x, bottom);
    }

    /// <summary>
    /// Forwards to the double overload, which draws the segment and moves the current position to
    /// p1.
    /// </summary>
    public void Line(System.Drawing.PointF p0, System.Drawing.PointF p1)
    {
        this.Line(p0.X, p0.Y, p1.X, p1.Y);
    }

    /// <summary>
    /// The ints widen to floats for DrawLine, and the current position becomes (x1,y1).
    /// </summary>
    public void Line(int x0, int y0, int x1, int y1)
    {
        this.g.DrawLine(x0, y0, x1, y1, this.SetDrawingPen(this.Pen));
        this.MoveTo(x1, y1);
    }

    /// <summary>
    /// Starts at the stored whole-pixel position, so a position that began fractional starts from
    /// its rounded value. The end point then becomes the new position.
    /// </summary>
    public override void LineTo(double x, double y)
    {
        this.g.DrawLine(this.currentX, this.currentY, Convert.ToSingle(x), Convert.ToSingle(y), this.SetDrawingPen(this.Pen));
        this.MoveTo(x, y);
    }

    public override void HorizontalLine(double left, double right, double y)
    {
        this.Line(left, y, right, y);
    }

    public override void DrawBeziers(params Xamarin.Forms.Point[] p)
    {
    }

    /// <summary>
    /// Starts at p[0] and adds one cubic for each i from 1 to Length-3, using p[i] and p[i+1] as
    /// control points and p[i+2] as the end point. Four points give one curve. Seven points give
    /// four curves, each starting one point later than the one before.
    /// </summary>
    private static Android.Graphics.Path BezierPathFromPoints(Xamarin.Forms.Point[] p)
    {
        Android.Graphics.Path result = new Android.Graphics.Path();
        result.MoveTo(Convert.ToSingle(p[0].X), Convert.ToSingle(p[0].Y));
        for (int i = 1; i < p.Length - 2; i++)
        {
            result.CubicTo(Convert.ToSingle(p[i].X), Convert.ToSingle(p[i].Y), Convert.ToSingle(p[i + 1].X), Convert.ToSingle(p[i + 1].Y), Convert.ToSingle(p[i + 2].X), Convert.ToSingle(p[i + 2].Y));
        }

        return result;
    }

    public override void PrepareDrawImage()
    {
    }

    /// <summary>
    /// Draws with this.Pen and moves the current position to b, which MoveTo rounds.
    /// </summary>
    protected override void Line(ChartPen p, Xamarin.Forms.Point a, Xamarin.Forms.Point b)
    {
        this.g.DrawLine(Convert.ToSingle(a.X), Convert.ToSingle(a.Y), Convert.ToSingle(b.X), Convert.ToSingle(b.Y), this.SetDrawingPen(this.Pen));
        this.MoveTo(b.X, b.Y);
    }

    /// <summary>
    /// Rounds each coordinate separately to a whole pixel.
    /// </summary>
    protected internal System.Drawing.Point preparePoint(Xamarin.Forms.Point p)
    {
        return new System.Drawing.Point(Utils.Round(p.X), Utils.Round(p.Y));
    }

    /// <summary>
    /// Moves to p[0], then adds a LineTo for every point, p[0] included. The path is left open, and
    /// fills treat it as closed. An empty array throws IndexOutOfRangeException.
    /// </summary>
    public static Android.Graphics.Path PathFromPoints(Xamarin.Forms.Point[] p)
    {
        Android.Graphics.Path gp = new Android.Graphics.Path();
        gp.MoveTo(Convert.ToSingle(p[0].X), Convert.ToSingle(p[0].Y));
        for (int i = 0; i < p.Length; i++)
        {
            gp.LineTo(Convert.ToSingle(p[i].X), Convert.ToSingle(p[i].Y));
        }

        return gp;
    }

    /// <summary>
    /// Integer-point version of the same construction, with the same open path and the same need
    /// for at least one point.
    /// </summary>
    public static Android.Graphics.Path PathFromPoints(System.Drawing.Point[] p)
    {
        Android.Graphics.Path gp = new Android.Graphics.Path();
        gp.MoveTo(p[0].X, p[0].Y);
        for (int i = 0; i < p.Length; i++)
        {
            gp.LineTo(p[i].X, p[i].Y);
        }

        return gp;
    }

    /// <summary>
    /// Float-point version used by the PointDouble Polygon overload, built the same way.
    /// </summary>
    public static Android.Graphics.Path PathFromPointFs(System.Drawing.PointF[] p)
    {
        Android.Graphics.Path gp = new Android.Graphics.Path();
        gp.MoveTo(p[0].X, p[0].Y);
        for (int i = 0; i < p.Length; i++)
        {
            gp.LineTo(p[i].X, p[i].Y);
        }

        return gp;
    }

    internal static Android.Graphics.Region RegionFromPath(Android.Graphics.Path path)
    {
        Android.Graphics.Region r = new Android.Graphics.Region();
        r.SetPath(path, r);
        return r;
    }

    /// <summary>
    /// Forces a full garbage collection after every base ShowImage call.
    /// </summary>
    public override void ShowImage()
    {
        base.ShowImage();
        GC.Collect();
    }

    /// <summary>
    /// This override and each one that follows, up to and including Elevate, only calls the
    /// Graphics3D member of the same name with the same arguments.
    /// </summary>
    public override void Arrow(bool Filled, Xamarin.Forms.Point FromPoint, Xamarin.Forms.Point ToPoint, double ArrowWidth, double ArrowHeight, double Z)
    {
        base.Arrow(Filled, FromPoint, ToPoint, ArrowWidth, ArrowHeight, Z);
    }

    public override void Arrow(bool Filled, Xamarin.Forms.Point FromPoint, Xamarin.Forms.Point ToPoint, double ArrowWidth, double ArrowHeight, double Z, double ArrowPercent)
    {
        base.Arrow(Filled, FromPoint, ToPoint, ArrowWidth, ArrowHeight, Z, ArrowPercent);
    }

    public override object BeginEntity(string Entity, object Visual, Transform Transform)
    {
        return base.BeginEntity(Entity, Visual, Transform);
    }

    public override void Calc3DPos(ref PointDouble p, double x, double y, double z)
    {
        base.Calc3DPos(ref p, x, y, z);
    }

    public override void Calc3DPos(ref Xamarin.Forms.Point p, double x, double y, double z)
    {
        base.Calc3DPos(ref p, x, y, z);
    }

    public override void Calculate2DPosition(ref double x, ref double y, double z)
    {
        base.Calculate2DPosition(ref x, ref y, z);
    }

    public override Xamarin.Forms.Point Calculate3DPosition(double x, double y, double z)
    {
        return base.Calculate3DPosition(x, y, z);
    }

    public override void Changed(object o)
    {
        base.Changed(o);
    }

    public override void ClipCube(Xamarin.Forms.Rectangle rect, int minZ, int maxZ)
    {
        base.ClipCube(rect, minZ, maxZ);
    }

    public override void Cone(bool vertical, Xamarin.Forms.Rectangle r, double z0, double z1, bool darkSides, int conePercent)
    {
        base.Cone(vertical, r, z0, z1, darkSides, conePercent);
    }

    public override void Cube(double left, double top, double right, double bottom, double z0, double z1, bool darkSides)
    {
        base.Cube(left, top, right, bottom, z0, z1, darkSides);
    }

    public override void Cylinder(bool vertical, Xamarin.Forms.Rectangle r, double z0, double z1, bool darkSides)
    {
        base.Cylinder(vertical, r, z0, z1, darkSides);
    }

    public override void DisableRotation()
    {
        base.DisableRotation();
    }

    public override void DisposeObj()
    {
        base.DisposeObj();
    }

    public override void DrawBeziers(double z, params Xamarin.Forms.Point[] p)
    {
        base.DrawBeziers(z, p);
    }

    public override void Elevate(int angle)
    {
        base.Elevate(angle);
    }

    /// <summary>
    /// Saves only the matrix, keeps the returned save count, and rotates clockwise by angle around
    /// center. A second call before ResetTransform overwrites restoreCount, so the next
    /// ResetTransform undoes only the newer rotation.
    /// </summary>
    public override void SetRotationTransform(ref Xamarin.Forms.Point center, double angle)
    {
        this.restoreCount=g.Save(Android.Graphics.SaveFlags.Matrix);
        g.Rotate((float)angle, (float)center.X, (float)center.Y);
    }
    /// <summary>
    /// Save count that SetRotationTransform last recorded, and the count ResetTransform restores
    /// to.
    /// </summary>
    private int restoreCount;
    /// <summary>
    /// Last Paint produced by SetDrawingBrush or SetDrawingPen. Both write to it, so each call
    /// replaces the other's result. The uncached paths reuse it when its settings already match.
    /// </summary>
    private Android.Graphics.Paint handle;

    /// <summary>
    /// RestoreToCount also pops any saves made after the rotation, including ones from
    /// ClipRectangle, so those clips end here as well.
    /// </summary>
    public override void ResetTransform()
    {
        g.RestoreToCount(this.restoreCount);
    }
}
}
