/*
 * Hosts a chart engine object inside an Android FrameLayout and paints it onto Android canvases by
 * giving the engine's Graphics3DAndroid the target Canvas before each paint. The IChart members
 * route the engine's callbacks back into the same Chart object. Touch events enter through
 * OnTouchEvent: one finger pans or drives an active Rotate tool, and two fingers rescale every
 * axis from the values recorded under the fingers when the second finger went down. Each event is
 * then passed to a GestureDetector, whose double tap undoes the zoom and restores the axis scales
 * saved in multiTouchSavedAxes, and to a ScaleGestureDetector. OnDraw picks a drawing path from
 * Touch.Style, and Free releases the cached bitmap and detaches child views.
 */
using System.Collections.Generic;
using Android.Views;
using System.Runtime.InteropServices;
using Android.Graphics;
using System.ComponentModel;
using Steema.TeeChart.Styles;
using Xamarin.Forms;
using Android.OS;
using Android.Runtime;
using Cursor = Android.Graphics.Cursor;
using System;
using Steema.TeeChart.Drawing;

#pragma warning disable 1591

namespace Steema.TeeChart
{
    /// <summary>
    /// Core class for embedding TeeChart in Android Forms
    /// </summary>
    [Guid("DA648F29-0B1B-33FE-96F6-24346FBF88AF")]
    [DefaultProperty("Series")]
    [Serializable]
    public class TChart : Android.Widget.FrameLayout, GestureDetector.IOnDoubleTapListener, IChart
    {
        #region public write and read
        /// <summary>
        /// Reads and writes the engine's flag directly. Draw(Canvas, Rectangle) turns it off for
        /// the length of a paint and puts the saved value back in its finally block.
        /// </summary>
        public bool AutoRepaint
        {
            get
            {
                return chart.AutoRepaint;
            }
            set
            {
                chart.AutoRepaint = value;
            }
        }
        #endregion

        #region TChartFunc

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Bitmap Bitmap
        {
            get
            {
                Canvas canvas = new Canvas((Bitmap)null);
                Draw(canvas);
                return null;
            }
        }

        /// <summary>
        /// This method clears all series, axes, walls and other properties by creating a new empty Chart instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Clear()
        {
            // The series of the current chart are emptied before that chart is replaced, so
            // anything still holding the old chart sees no series.
            this.Series.Clear();
            // Assigning through the Chart setter runs IChart.SetChart. That copies the old chart's
            // Listeners onto the new one when there are any, sets Parent, and gives the chart a
            // Graphics3DAndroid if it has no usable graphics.
            this.Chart = new Chart(this);
            // Calling SetChart again on the same instance reads that chart's own listeners back
            // onto it, so its listener list stays as it is. Parent is set to this control again.
            this.Chart.Parent.SetChart(this.Chart);
            this.Chart.Parent.DoSetControlStyle();
            // DoInvalidate calls Invalidate, so the new empty chart is painted on the next OnDraw.
            this.Chart.Parent.DoInvalidate();
        }

        [Obsolete("Use TChart.Series.Clear() method instead.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RemoveAllSeries()
        {
            // Same effect as Series.Clear on the engine's collection.
            chart.Series.Clear();
        }

        [Obsolete("Use TChart.Series.Exchange() method instead.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ExchangeSeries(int series1, int series2)
        {
            // Forwards both indexes unchanged. Range checking is left to
            // SeriesCollection.Exchange.
            chart.Series.Exchange(series1, series2);
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("Use TChart.Walls.Back.Pen property instead.")]
        public ChartPen Frame
        {
            get
            {
                // Returns the back wall's pen object itself, so changes to it affect the back
                // wall.
                return chart.Walls.Back.Pen;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("Use TChart.Series.Count property instead.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SeriesCount
        {
            get
            {
                // Same value as Series.Count.
                return chart.Series.Count;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Public events for chart notifications. The IChart callbacks further down raise
        /// notifications through the Chart object's own On... methods. IsAfterDraw reads AfterDraw
        /// here to report whether it has subscribers.
        /// </summary>
        public event EventHandler Scroll;
        public event EventHandler Zoomed;
        public event EventHandler UndoneZoom;
        public event PaintChartEventHandler AfterDraw;
        public event PaintChartEventHandler BeforeDraw;
        public event PaintChartEventHandler BeforeDrawSeries;
        public event PaintChartEventHandler BeforeDrawAxes;
        public event SeriesEventHandler ClickSeries;
        public event GetAxisLabelEventHandler GetAxisLabel;
        public event GetNextAxisLabelEventHandler GetNextAxisLabel;
        public event GetLegendRectEventHandler GetLegendRect;
        public event GetLegendPosEventHandler GetLegendPos;
        public event GetLegendTextEventHandler GetLegendText;
        public event GetAxesChartRectEventHandler GetAxesChartRect;
        internal event GetLegendSizeEventHandler GetLegendSize;
        public event ScrollModHandler ScrollMod;
        public event AllowScrollEventHandler AllowScroll;
        #endregion

        /// <summary>
        /// The engine that every pass-through property reads. It is set in the constructors and
        /// replaced only through IChart.SetChart.
        /// </summary>
        private Chart chart;
        /// <summary>
        /// Chart width captured on the first DrawInChart pass, where 0 means not yet captured.
        /// Later passes restore the chart to it before measuring the axes, because the same method
        /// enlarges the chart and then resets it.
        /// </summary>
        private int oldChartWidth;
        private int oldChartHeight;
        /// <summary>
        /// Copies of the bottom and left axes' iRange, taken in ResizeChartForZoom. Each axis is
        /// extended by this amount on both ends.
        /// </summary>
        private double lRange, bRange;
        /// <summary>
        /// Regions of the enlarged drawing that DrawInChart crops into the axis strip images. Both
        /// are computed from the enlarged layout, not the on-screen one.
        /// </summary>
        private System.Drawing.Rectangle LeftAxisRect, BottomAxisRect;
        /// <summary>
        /// Factor by which ResizeChartForZoom multiplies the view size. initVars sets it to 3.
        /// </summary>
        private int scrollRange;
        /// <summary>
        /// Pixel format for every bitmap this control creates. initVars sets it to Rgb565.
        /// </summary>
        private Bitmap.Config bitmapConfig;
        private ChartSurfaceView chartSurfaceView;
        /// <summary>
        /// Image view that shows ChartBitmap in DrawFullChart. It is created once and reused, and
        /// only its bitmap is replaced.
        /// </summary>
        private ChartImageView chartView;
        /// <summary>
        /// LeftAxisScrollImage and BottomAxisScrollImage are crops of bigBitmap. rectBitmap is the
        /// plot area cut from bigBitmap. bigBitmap is recycled as soon as the crops are taken.
        /// </summary>
        private Bitmap LeftAxisScrollImage, BottomAxisScrollImage, bigBitmap, rectBitmap;
        /// <summary>
        /// Image view holding the cropped plot. Its Axes members hold the left and bottom strip
        /// images and their matrices.
        /// </summary>
        private ChartImageView ZoomScrollImage;
        private float oldDist;
        private System.Drawing.Rectangle startRect;
        /// <summary>
        /// Finger spacing from the previous two-finger Move. A value of 0 means there is no
        /// previous sample, and Up resets it to 0, so the first Move of each pinch only records the
        /// distance.
        /// </summary>
        private double zoomDistance;
        private bool iRedrawNeeded = true;
        /// <summary>
        /// Set when a Move event zoomed or panned. Up then skips OnMouseUp, so a drag is not also
        /// treated as a tap, and clears the flag.
        /// </summary>
        private bool alreadyHandled;
        /// <summary>
        /// Snapshot of all axis scales, taken on Down or PointerDown only when it is null.
        /// ResetView restores it and sets it to null, so the next gesture takes a fresh snapshot.
        /// </summary>
        public Chart.AllAxisSavedScales multiTouchSavedAxes;
        /// <summary>
        /// Per-axis values under the fingers. Indexes 0 to 3 map to chart.Axes[0..3] and the rest
        /// map to custom axes. touchPoints0 holds the lower pixel coordinate and touchPoints1 the
        /// higher one.
        /// </summary>
        PointDouble[] touchPoints0, touchPoints1;
        /// <summary>
        /// Position of the finger that lifted when two fingers became one, with its action index
        /// below. OnMouseMove uses it once to restart panning at the remaining finger, then clears
        /// it.
        /// </summary>
        System.Drawing.Point upPointer;
        int upActionIndex;
        PointF mid = new PointF();
        /// <summary>
        /// Cached full-size render of the chart. It is created lazily by DrawBackBitmap and
        /// recycled and set to null by Free.
        /// </summary>
        private Bitmap ChartBitmap;
        private bool refreshing;

        /// <summary>
        /// Empty. Both constructors call it first.
        /// </summary>
        private void InitializeComponent()
        {
        }

        /// <summary>
        /// The cast throws InvalidCastException if Graphics3D was replaced with a type other than
        /// Graphics3DAndroid. After the cast, the engine's panel paint goes onto canvas g.
        /// </summary>
        internal void DoPanelPaint(Canvas g, Rectangle r)
        {
            ((Graphics3DAndroid)Graphics3D).Graphics = g;
            chart.DoPanelPaint(r);
        }

        /// <summary>
        /// Draws with the engine's current Width and Height and no canvas argument. The engine uses
        /// whatever graphics target it already has.
        /// </summary>
        public void Draw()
        {
            this.Chart.Width = this.Chart.Width;
            this.Chart.Height = this.Chart.Height;
            this.Chart.Draw();
        }

        /// <summary>
        /// An empty rectangle makes the overload below use the view's own drawing rectangle.
        /// </summary>
        public virtual void Draw(Canvas g)
        {
            Draw(g, System.Drawing.AUtils.RectangleXFtoRectangle(Utils.EmptyRectangle));
        }

        /// <summary>
        /// Runs one paint of the engine. The order is: bind the graphics, paint the panel, raise
        /// BeforeDraw, draw the chart, raise AfterDraw, then present the image.
        /// </summary>
        public virtual void Draw(Canvas g, System.Drawing.Rectangle rect)
        {
            // The parent is this control, so GetGraphics goes through the Graphics3D property,
            // which creates a Graphics3DAndroid on demand.
            if (chart.Graphics3D == null && chart.Parent != null)
                chart.Graphics3D = chart.Parent.GetGraphics();

            // Clip state is reset at the start of each paint so a region left from the previous
            // paint does not carry over.
            chart.Graphics3D.oldRegion = PathGeometry.Empty;

            // The current value is stored on the chart so the finally block can restore it, even
            // if drawing throws.
            chart.OldAutoRepaint = chart.AutoRepaint;
            chart.AutoRepaint = false;

            chart.Graphics3D.hasClipRegion = false;
            
            try
            {
                // GetDrawingRect gives the visible area in view coordinates, with scroll taken
                // into account. Both branches bind canvas g to the graphics object through
                // DoPanelPaint.
                if (rect.IsEmpty)
                {
                    Android.Graphics.Rect r = new Android.Graphics.Rect();
                    GetDrawingRect(r);
                    DoPanelPaint(g, Utils.FromLTRB(r.Left, r.Top, r.Right, r.Bottom));
                }
                else
                    DoPanelPaint(g, System.Drawing.AUtils.RectangletoRectangleXF(rect));

                ((IChart)this).DoBeforeDraw();

                // The frame counter updates only when the static CalcFramesPerSecond switch is on.
                // That switch also starts the clock in the constructor.
                if (Utils.CalcFramesPerSecond)
                    Utils.Update();

                chart.InternalDraw();

                ((IChart)this).DoAfterDraw();

            }
            finally
            {
                // ShowImage and the AutoRepaint restore are in finally, so they run even when a
                // drawing step or event handler throws.
                chart.Graphics3D.ShowImage();
                chart.AutoRepaint = chart.OldAutoRepaint;
            }
        }

        /// <summary>
        /// Canvas and grid slots required by IChart. This class only stores whatever is assigned to
        /// them.
        /// </summary>
        public ICanvas AfterDrawCanvas { get; set; }

        public ICanvas BeforeDrawSeriesCanvas { get; set; }

        public IGrid RootElement { get; set; }

        public IGrid SeriesGrid { get; set; }

        public IGrid ToolsAxisGrid { get; set; }

        public IGrid ToolsGrid { get; set; }

        #region  private and protected

        /// <summary>
        /// Enlarges the chart to ScrollRange times the view size, widens both main axes and
        /// redraws, then returns the plot rectangle inside that enlarged layout. For example, with
        /// a 400x300 view and ScrollRange 3 the chart becomes 1200x900. A bottom axis with Minimum
        /// 0, Maximum 10 and iRange 10 becomes -10 to 20. This also fills LeftAxisRect and
        /// BottomAxisRect.
        /// </summary>
        private System.Drawing.Rectangle ResizeChartForZoom(Canvas g)
        {
            double startBottomAxis = this.Chart.Axes.Bottom.Minimum;
            double endBottomAxis = this.Chart.Axes.Bottom.Maximum;
            double startLeftAxis = this.Chart.Axes.Left.Minimum;
            double endLeftAxis = this.Chart.Axes.Left.Maximum;
            // These are read before SetMinMax changes the axes, so the widening uses the old
            // range.
            bRange = this.Chart.Axes.Bottom.iRange;
            lRange = this.Chart.Axes.Left.iRange;
            this.Chart.Width = (base.Width * ScrollRange);
            this.Chart.Height = (base.Height * ScrollRange);
            this.Chart.Axes.Bottom.SetMinMax(startBottomAxis - bRange, endBottomAxis + bRange);
            this.Chart.Axes.Left.SetMinMax(startLeftAxis - lRange, endLeftAxis + lRange);
            // The axes' pixel positions read below are only valid after this draw has laid out the
            // enlarged chart.
            this.Chart.Draw();
            // The left edge is moved right by the left axis tick length and pen width. The edges
            // come from the bottom axis start and end and the left axis start and end.
            double left = this.Chart.Axes.Bottom.IStartPos + this.Chart.Axes.Left.Ticks.Length + this.Chart.Axes.Left.AxisPen.Width;
            double right = this.Chart.Axes.Bottom.IEndPos;

            double top = this.Chart.Axes.Left.IStartPos;
            double bottom = this.Chart.Axes.Left.IEndPos;

            Rectangle r = this.Chart.Axes.Left.AxisRect();
            // The label width is subtracted so the strip covers the labels. The result is clamped
            // at 0 so wide labels cannot push it off the left edge.
            int left1 = Utils.Round(r.Left - this.Chart.Axes.Left.MaxLabelsWidth());
            left1 = left1 < 0 ? 0 : left1;
            LeftAxisRect = new System.Drawing.Rectangle(left1 - 20, Utils.Round(r.Top),
                Utils.Round(r.Width + this.Chart.Axes.Left.MaxLabelsWidth() + 30), Utils.Round(r.Height));
            Rectangle bottomRect = this.Chart.Axes.Bottom.AxisRect();
            BottomAxisRect = new System.Drawing.Rectangle(Utils.Round(bottomRect.Left), Utils.Round(bottomRect.Top - 6),
                Utils.Round(bottomRect.Width), Utils.Round(bottomRect.Height + this.Chart.Axes.Bottom.Labels.Height + 20));
            return new System.Drawing.Rectangle(Utils.Round(left), Utils.Round(top), Utils.Round(right - left),
                Utils.Round(bottom - top));
        }

        /// <summary>
        /// Linear search that stops at the first match. An empty series collection returns false.
        /// IndexOf compares Type objects exactly, so a subclass of a listed type does not match.
        /// </summary>
        private bool ContainSeriesNotSupported()
        {
            bool result = false;
            foreach (Series item in this.Chart.Series)
            {
                if (NotSupportedSeries.IndexOf(item.GetType()) != -1)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        private bool NotEnoughMemory()
        {
            // One bitmap at view size plus two at three times the width and height, each nine
            // times the area. The method returns true when their combined size is at least the
            // free memory AUtils reports.
            long bitmapSize = System.Drawing.AUtils.GetBitmapSize(base.Width, base.Height, this.BitmapConfig);
            long bitmap3DSize = System.Drawing.AUtils.GetBitmapSize(base.Width * 3, base.Height * 3, this.BitmapConfig);
            return (bitmapSize + bitmap3DSize + bitmap3DSize) >= System.Drawing.AUtils.FreeMemory();
        }

        private int ScrollRange
        {
            get
            {
                return this.scrollRange;
            }
            set
            {
                this.scrollRange = value;
            }
        }

        private Bitmap.Config BitmapConfig
        {
            get
            {
                return bitmapConfig;
            }
            set
            {
                bitmapConfig = value;
            }
        }

        /// <summary>
        /// ApplyDimension treats the argument as a dp value and multiplies it by the display
        /// density, and the result is truncated to int. For example, 10 at density 2.0 gives 20,
        /// and 10 at density 1.5 gives 15.
        /// </summary>
        private int DipToPx(int dips)
        {
            return (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, dips, this.Resources.DisplayMetrics);
        }

        /// <summary>
        /// Applies the same density conversion to position and size independently.
        /// </summary>
        private System.Drawing.Rectangle DipToPx(System.Drawing.Rectangle r)
        {
            return new System.Drawing.Rectangle(DipToPx(r.Left), DipToPx(r.Top), DipToPx(r.Width), DipToPx(r.Height));
        }

        /// <summary>
        /// The surface view is created on the first call only. Existing children are removed first.
        /// Later calls draw through the same instance.
        /// </summary>
        private void DrawSurfaceView(Canvas canvas)
        {
            if (this.chartSurfaceView == null)
            {
                this.RemoveAllViewsInLayout();
                this.GatherTransparentRegion(new Android.Graphics.Region(base.Left, base.Top, base.Right, base.Bottom));
                this.chartSurfaceView = new ChartSurfaceView(this);
                this.AddView(this.chartSurfaceView);
            }
            this.chartSurfaceView.Draw(canvas);
        }

        /// <summary>
        /// CleanView must run before AddView. chartView is reused, and Android rejects adding a
        /// view that is still attached to a parent.
        /// </summary>
        private void DrawFullChart()
        {
            this.CleanView();
            this.DrawBackBitmap();
            if (this.chartView == null)
                this.chartView = new ChartImageView(this.Context, ChartBitmap);
            else
                this.chartView.SetImageBitmap(ChartBitmap);
            this.AddView(this.chartView);
        }

        internal void CleanView()
        {
            // RemoveAllViewsInLayout removes the children without requesting a new layout pass.
            // The background set by DrawInChart is also cleared.
            this.RemoveAllViewsInLayout();
            this.SetBackgroundDrawable(null);
        }

        /// <summary>
        /// ChartBitmap is created at the view's size on first use, and again after Free sets it to
        /// null. Otherwise the same bitmap is painted over. The returned canvas stays bound to
        /// ChartBitmap.
        /// </summary>
        private Canvas DrawBackBitmap()
        {
            if (this.ChartBitmap == null)
            {
                this.ChartBitmap = Bitmap.CreateBitmap(base.Width, base.Height, BitmapConfig);
            }
            Canvas canvas = new Canvas(this.ChartBitmap);
            this.Draw(canvas);
            return canvas;
        }

        /// <summary>
        /// Paints the chart into ChartBitmap and sets it as the background. For 2D charts with no
        /// listed unsupported series, it also builds movable image views. These are an enlarged
        /// plot crop plus left and bottom axis strips, each placed with a scale and translate
        /// matrix. The chart is then reset to the view size.
        /// </summary>
        private void DrawInChart()
        {
            Canvas canvas = this.DrawBackBitmap();
            this.SetBackgroundDrawable(new Android.Graphics.Drawables.BitmapDrawable(ChartBitmap));
            if (!Aspect.View3D && !ContainSeriesNotSupported())
            {
                // Restoring the captured size keeps axis measurements from using an earlier
                // enlarged size.
                if (this.oldChartHeight == 0)
                    this.oldChartHeight = Utils.Round(this.Chart.Height);
                else
                    this.Chart.Height = oldChartHeight;
                if (this.oldChartWidth == 0)
                    this.oldChartWidth = Utils.Round(this.Chart.Width);
                else
                    this.Chart.Width = oldChartWidth;

                // Later drawing on this canvas is limited to the chart rectangle.
                canvas.ClipRect(System.Drawing.AUtils.RectangleXFtoRect(this.Chart.ChartRect));
                System.Drawing.Rectangle chartRect = System.Drawing.AUtils.RectangleXFtoRectangle(this.Chart.ChartRect);
                // These on-screen axis rectangles must be measured before ResizeChartForZoom,
                // which changes the chart size and axis ranges. They position the strip views,
                // while LeftAxisRect and BottomAxisRect pick the pixels to crop.
                Rectangle leftAxis = this.Chart.Axes.Left.AxisRect();
                int left = Utils.Round(leftAxis.Left - this.Chart.Axes.Left.MaxLabelsWidth());
                left = left < 0 ? 0 : left;
                System.Drawing.Rectangle iLeftAxisRect = new System.Drawing.Rectangle(
                    left - 1,
                    Utils.Round(leftAxis.Top - 4),
                    Utils.Round(leftAxis.Width + this.Chart.Axes.Left.MaxLabelsWidth() - 3),
                    Utils.Round(leftAxis.Height + 11)
                    );
                Rectangle bottomAxis = this.Chart.Axes.Bottom.AxisRect();
                System.Drawing.Rectangle iBottomAxisRect = new System.Drawing.Rectangle(
                    Utils.Round(bottomAxis.Left - 5),
                    Utils.Round(bottomAxis.Top + 4),
                    Utils.Round(bottomAxis.Width + 13),
                    Utils.Round(bottomAxis.Height + this.Chart.Axes.Bottom.Labels.Height)
                    );

                System.Drawing.Rectangle r = this.ResizeChartForZoom(canvas);
                // If the engine reports width 0, the bitmap's width scaled to the canvas density
                // is used instead. The height fallback below works the same way.
                int width = Utils.Round(this.Chart.Width == 0 ? ChartBitmap.GetScaledWidth(canvas) :
                    this.Chart.Width);
                int height = Utils.Round(this.Chart.Height == 0 ? ChartBitmap.GetScaledHeight(canvas) :
                    this.Chart.Height);
                // With a 400x300 view and ScrollRange 3 this is 1200x900.
                this.bigBitmap = Bitmap.CreateBitmap(width, height, BitmapConfig);
                canvas = new Canvas(this.bigBitmap);
                Draw(canvas, new System.Drawing.Rectangle(0, 0, width, height));
                this.rectBitmap = System.Drawing.AUtils.Crop(bigBitmap, r);

                // Both factors use the crop-to-full width ratio plus a constant. PostScale applies
                // the first factor horizontally and the second vertically. For example, a
                // 1000-pixel crop of 1200 gives about 0.868 and 0.948.
                float scaleX = 0.035f + (float)rectBitmap.Width / bigBitmap.Width;
                float scaleY = 0.115f + (float)rectBitmap.Width / bigBitmap.Width;
                Matrix m1 = new Matrix();
                m1.PostScale(scaleX, scaleY);
                Matrix m2 = new Matrix();
                // The operands are integers, so the division truncates. For example, a crop width
                // of 1000 with ScrollRange 3 gives -333 + 4 = -329.
                m2.PostTranslate(-rectBitmap.Width / this.ScrollRange + 4, -rectBitmap.Height / this.ScrollRange);
                Matrix m3 = new Matrix();
                // SetConcat(m1, m2) produces m1 times m2, so m2 acts on points first. Each point
                // is translated, then scaled.
                m3.SetConcat(m1, m2);
                if (ZoomScrollImage == null)
                {
                    ZoomScrollImage = new ChartImageView(this.Context, rectBitmap);
                }
                else
                    ZoomScrollImage.SetImageBitmap(rectBitmap);
                ZoomScrollImage.SetScaleType(Android.Widget.ImageView.ScaleType.Matrix);
                ZoomScrollImage.ImageMatrix = m3;
                // The view is sized to the chart rectangle. Gravity 0 sets no gravity flags, so
                // the view is placed by its margins.
                LayoutParams lp = new LayoutParams(chartRect.Width, chartRect.Height);
                lp.SetMargins(chartRect.Left, chartRect.Top, chartRect.Right, chartRect.Bottom);
                lp.Gravity = 0;
                this.AddView(this.ZoomScrollImage, lp);
                LeftAxisScrollImage = System.Drawing.AUtils.Crop(bigBitmap, LeftAxisRect);
                BottomAxisScrollImage = System.Drawing.AUtils.Crop(bigBitmap, BottomAxisRect);
                // bigBitmap is recycled only after all three crops have been taken from it.
                bigBitmap.Recycle();

                // The strip view is set up only when the crop returned a bitmap.
                if (BottomAxisScrollImage != null)
                {
                    ZoomScrollImage.Axes.Bottom.Image.SetImageBitmap(this.BottomAxisScrollImage);
                    m1.Reset();
                    m1.PostScale(scaleX, scaleY);
                    m2.Reset();
                    m2.PostTranslate(-BottomAxisScrollImage.Width / this.ScrollRange + 6, -this.BottomAxisScrollImage.Height / this.ScrollRange);
                    m3.Reset();
                    m3.SetConcat(m1, m2);
                    ZoomScrollImage.Axes.Bottom.Image.SetScaleType(Android.Widget.ImageView.ScaleType.Matrix);
                    ZoomScrollImage.Axes.Bottom.Image.ImageMatrix = m3;
                    // new Matrix(m3) makes independent copies, so changing the view's Matrix later
                    // does not change OldMatrix or m3.
                    ZoomScrollImage.Axes.Bottom.Matrix = new Matrix(m3);
                    ZoomScrollImage.Axes.Bottom.OldMatrix = new Matrix(m3);
                    LayoutParams bottomAxisParams = new LayoutParams(iBottomAxisRect.Width, iBottomAxisRect.Height);
                    bottomAxisParams.SetMargins(iBottomAxisRect.Left, iBottomAxisRect.Top, iBottomAxisRect.Right, iBottomAxisRect.Bottom);
                    bottomAxisParams.Gravity = 0;
                    this.AddView(ZoomScrollImage.Axes.Bottom.Image, bottomAxisParams);
                }
                if (LeftAxisScrollImage != null)
                {
                    ZoomScrollImage.Axes.Left.Image.SetImageBitmap(this.LeftAxisScrollImage);
                    m1.Reset();
                    m1.PostScale(scaleX, scaleY);
                    m2.Reset();
                    m2.PostTranslate(-LeftAxisScrollImage.Width / this.ScrollRange, -this.LeftAxisScrollImage.Height / this.ScrollRange + 4);
                    m3.Reset();
                    m3.SetConcat(m1, m2);
                    ZoomScrollImage.Axes.Left.Image.SetScaleType(Android.Widget.ImageView.ScaleType.Matrix);
                    ZoomScrollImage.Axes.Left.Image.ImageMatrix = m3;
                    ZoomScrollImage.Axes.Left.Matrix = new Matrix(m3);
                    ZoomScrollImage.Axes.Left.OldMatrix = new Matrix(m3);
                    LayoutParams leftAxisParams = new LayoutParams(iLeftAxisRect.Width, iLeftAxisRect.Height);
                    leftAxisParams.SetMargins(iLeftAxisRect.Left, iLeftAxisRect.Top, iLeftAxisRect.Right, iLeftAxisRect.Bottom);
                    leftAxisParams.Gravity = 0;
                    this.AddView(ZoomScrollImage.Axes.Left.Image, leftAxisParams);
                }
                // Resets the engine to the view's size and redraws, so its layout matches the view
                // after the enlarged pass.
                this.Chart.Width = base.Width;
                this.Chart.Height = base.Height;
                this.Chart.Draw();
            }
        }


        /// <summary>
        /// Recycling ChartBitmap and setting it to null makes the next DrawBackBitmap create a new
        /// bitmap. Child views are then detached recursively, and a full collection is requested.
        /// </summary>
        public void Free()
        {
            if (ChartBitmap != null)
            {
                ChartBitmap.Recycle();
                ChartBitmap = null;
            }
            UnbindDrawables(this);
            System.GC.Collect();
        }



        /// <summary>
        /// Depth first: each child's subtree is handled before this group removes its children, so
        /// every descendant's background callback is cleared.
        /// </summary>
        private void UnbindDrawables(Android.Views.View view)
        {
            if (view.Background != null)
            {
                view.Background.SetCallback(null);
            }
            if (view is Android.Views.ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    UnbindDrawables(group.GetChildAt(i));
                }
                group.RemoveAllViews();
            }
        }

        private void GetDimensions(string from)
        {
            int w = ((Android.Views.View)this.Chart.Parent).Width;
            int h = ((Android.Views.View)this.Chart.Parent).Height;
        }


        /// <summary>
        /// Handles the event with the masked action first, then always passes it to the gesture and
        /// scale detectors. Returns true for Down, PointerUp and Up. Returns true for PointerDown
        /// and Move only when they were handled in Normal touch style.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            bool retVal = false;

            // One slot for each of the four standard axes plus one per custom axis. With 2 custom
            // axes there are 6 slots.
            int coordsSize = 4 + this.Chart.Axes.Custom.Count;

            // Masking removes the pointer-index bits, so second-finger PointerDown and PointerUp
            // match their cases.
            switch (e.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Cancel:
                    pinchListener.gestureStatus = Xamarin.Forms.GestureStatus.Canceled;
                    break;
                // In Normal style, with any touch option set, the first finger switches to
                // panning. It records the value under the finger on every axis, taken from X for
                // horizontal axes and Y for vertical ones.
                case MotionEventActions.Down:
                    if (Touch.Style == TouchStyle.Normal)
                    {
                        if (!Touch.Options.Equals(TouchOptions.None))
                        {
                            Zoom.Active = false;
                            Panning.Active = true;

                            touchPoints0 = new PointDouble[coordsSize];
                            for (int a = 0; a < coordsSize; a++)
                            {
                                Axis axis = a < 4 ? chart.Axes[a] : chart.Axes.Custom[a - 4];
                                touchPoints0[a] = new PointDouble();
                                // Both orientations store their value in the X field. Move uses
                                // this array only for two-finger zoom, where PointerDown has
                                // refilled it.
                                touchPoints0[a].X = axis.Horizontal ? axis.CalcPosPoint(Utils.Round(e.GetX(0))) :
                                    axis.CalcPosPoint(Utils.Round(e.GetY(0)));
                            }
                            // A snapshot is saved only if none exists, so scales from before the
                            // first gesture stay available until a double tap.
                            if (multiTouchSavedAxes == null)
                                multiTouchSavedAxes = chart.SaveScales();

                            // Only an active tool whose type is exactly Rotate counts. Subclasses
                            // do not.
                            bool isRotate = false;
                            for (int i = 0; i < chart.Tools.Count; i++)
                            {
                                Tools.Tool t = chart.Tools[i];
                                if (t.Active && t.GetType() == typeof(Tools.Rotate))
                                {
                                    isRotate = true;
                                    break;
                                }
                            }


                            if (isRotate)
                            {
                                // The touch is passed on as a left-button mouse down at the first
                                // finger's position.
                                MouseEventArgs mouseEventArgs = new MouseEventArgs(
                                    MouseButtons.Left, 0, Utils.Round(e.GetX(0)), Utils.Round(e.GetY(0)), 0);

                                Steema.TeeChart.Drawing.Cursor newCursor = new Steema.TeeChart.Drawing.Cursor();
                                chart.BroadcastMouseEvent(MouseEventKinds.Down, mouseEventArgs, ref newCursor);
                            }
                        }
                    }
                    // OnMouseDown runs for every Down, whatever the touch style or options.
                    this.OnMouseDown(e);
                    retVal = true;
                    pinchListener.gestureStatus = Xamarin.Forms.GestureStatus.Started;
                    break;
                case MotionEventActions.PointerDown:
                    if (Touch.Style == TouchStyle.Normal)
                    {
                        // Zoom turns on only when a zoom direction is set and the Zoom option is
                        // present. Panning is turned off either way.
                        Zoom.Active = Zoom.Direction != ZoomDirections.None && Touch.Options.HasFlag(TouchOptions.Zoom);
                        Panning.Active = false;
                        if (Zoom.Active)
                        {
                            if (multiTouchSavedAxes == null)
                                multiTouchSavedAxes = chart.SaveScales();

                            touchPoints0 = new PointDouble[coordsSize];
                            touchPoints1 = new PointDouble[coordsSize];

                            if (e.PointerCount > 0)
                            {
                                for (int a = 0; a < coordsSize; a++)
                                {
                                    Axis axis = a < 4 ? chart.Axes[a] : chart.Axes.Custom[a - 4];

                                    touchPoints0[a] = new PointDouble();
                                    touchPoints1[a] = new PointDouble();

                                    // Keep coords sorted from low to high values, to avoid inverted zoom

                                    if (e.GetX(0) < e.GetX(1))
                                    {
                                        touchPoints0[a].X = axis.CalcPosPoint(Utils.Round(e.GetX(0)));
                                        touchPoints1[a].X = axis.CalcPosPoint(Utils.Round(e.GetX(1)));
                                    }
                                    else
                                    {
                                        touchPoints0[a].X = axis.CalcPosPoint(Utils.Round(e.GetX(1)));
                                        touchPoints1[a].X = axis.CalcPosPoint(Utils.Round(e.GetX(0)));
                                    }

                                    if (e.GetY(0) < e.GetY(1))
                                    {
                                        touchPoints0[a].Y = axis.CalcPosPoint(Utils.Round(e.GetY(0)));
                                        touchPoints1[a].Y = axis.CalcPosPoint(Utils.Round(e.GetY(1)));
                                    }
                                    else
                                    {
                                        touchPoints0[a].Y = axis.CalcPosPoint(Utils.Round(e.GetY(1)));
                                        touchPoints1[a].Y = axis.CalcPosPoint(Utils.Round(e.GetY(0)));
                                    }
                                }
                            }
                        }
                        retVal = true;
                    }
                    pinchListener.gestureStatus = Xamarin.Forms.GestureStatus.Started;
                    break;
                case MotionEventActions.PointerUp:
                    // PointerCount still includes the lifting finger, so 2 means one finger
                    // remains. Zoomed is raised and panning resumes. The lifting finger's position
                    // and action index are kept for OnMouseMove.
                    if (e.PointerCount == 2)
                    {
                        chart.OnZoomed(this, EventArgs.Empty);
                        Zoom.Active = false;
                        Panning.Active = true;
                        upActionIndex = e.ActionIndex;
                        upPointer = new System.Drawing.Point(Utils.Round(e.GetX(upActionIndex)),
                            Utils.Round(e.GetY(upActionIndex)));
                    }

                    retVal = true;
                    pinchListener.gestureStatus = Xamarin.Forms.GestureStatus.Completed;
                    break;
                case MotionEventActions.Move:
                    if (Touch.Style == TouchStyle.Normal)
                    {
                        // Pinch zoom needs two or more fingers, Zoom active and the Zoom option. A
                        // single finger with the Pan option pans instead.
                        if (e.PointerCount > 1 && this.Zoom.Active && Touch.Options.HasFlag(TouchOptions.Zoom))
                        {
                            float newDist = System.Drawing.AUtils.Spacing(e);
                            // Axes are recomputed only when a previous spacing exists and the
                            // spacing changed. Otherwise the spacing is just recorded.
                            if (zoomDistance != 0 && newDist != zoomDistance)
                            {
                                for (int a = 0; a < coordsSize; a++)
                                {
                                    Axis axis = a < 4 ? chart.Axes[a] : chart.Axes.Custom[a - 4];
                                    // Axis units per pixel: the value gap between the recorded
                                    // points divided by the current pixel gap between the fingers.
                                    double xx = Math.Abs((touchPoints1[a].X - touchPoints0[a].X) / Math.Abs(e.GetX(1) - e.GetX(0)));
                                    double yy = Math.Abs((touchPoints1[a].Y - touchPoints0[a].Y) / Math.Abs(e.GetY(1) - e.GetY(0)));
                                    if (!axis.Horizontal)
                                    {
                                        if (this.Zoom.Direction != ZoomDirections.Horizontal)
                                        {
                                            float axisMinY = Convert.ToSingle(axis.CalcYPosValue(axis.Minimum));
                                            float axisMaxY = Convert.ToSingle(axis.CalcYPosValue(axis.Maximum));
                                            // On vertical axes the minimum is measured down from
                                            // the lower finger (larger Y) and the maximum up from
                                            // the upper finger, using the same units-per-pixel
                                            // idea.
                                            axis.SetMinMax(touchPoints1[a].Y - ((axisMinY - e.GetY(1)) * yy), touchPoints0[a].Y + ((e.GetY(0) - axisMaxY) * yy));
                                        }
                                    }
                                    else
                                    {
                                        if (this.Zoom.Direction != ZoomDirections.Vertical)
                                        {
                                            float pMin = Convert.ToSingle(axis.CalcXPosValue(axis.Minimum));
                                            float pMax = Convert.ToSingle(axis.CalcXPosValue(axis.Maximum));
                                            // Keeps the recorded values under the fingers. For
                                            // example, with values 2 and 8, fingers at x 100 and
                                            // 400, and the axis spanning pixels 50 to 550, xx is
                                            // 0.02. That gives Minimum 2-(100-50)*0.02 = 1 and
                                            // Maximum 8+(550-400)*0.02 = 11.
                                            axis.SetMinMax(touchPoints0[a].X - ((e.GetX(0) - pMin) * xx), touchPoints1[a].X + ((pMax - e.GetX(1)) * xx));
                                        }
                                    }
                                }
                                this.alreadyHandled = true;
                            }
                            zoomDistance = newDist;
                            retVal = true;
                        }
                        else if (e.PointerCount == 1 && Touch.Options.HasFlag(TouchOptions.Pan))
                        {
                            Zoom.Active = false;
                            Panning.Active = true;

                            bool isRotate = false;
                            for (int i = 0; i < chart.Tools.Count; i++)
                            {
                                Tools.Tool t = chart.Tools[i];
                                if (t.Active && t.GetType() == typeof(Tools.Rotate))
                                {
                                    isRotate = true;
                                    break;
                                }
                            }

                            if (isRotate)
                            {
                                // With an active Rotate tool, a one-finger drag goes to the tools
                                // as an XButton1 move. It does not go through OnMouseMove.
                                MouseEventArgs mouseEventArgs = new MouseEventArgs(
                                    MouseButtons.XButton1, 0, Utils.Round(e.GetX(0)), Utils.Round(e.GetY(0)), 0);

                                Steema.TeeChart.Drawing.Cursor newCursor = new Steema.TeeChart.Drawing.Cursor();
                                chart.BroadcastMouseEvent(MouseEventKinds.Move, mouseEventArgs, ref newCursor);
                            }
                            else
                                this.OnMouseMove(e);
                            alreadyHandled = true;
                            retVal = true;
                        }
                    }
                    pinchListener.gestureStatus = Xamarin.Forms.GestureStatus.Running;
                    break;
                case MotionEventActions.Up:
                    if (Touch.Style == TouchStyle.Normal)
                    {
                        // Clearing the spacing makes the next pinch start without a previous
                        // sample.
                        zoomDistance = 0;
                        // The tools hear the lift after a tap or a drag alike, as a left-button
                        // mouse up at the first finger's position.
                        Steema.TeeChart.Drawing.Cursor upCursor = new Steema.TeeChart.Drawing.Cursor();
                        chart.BroadcastMouseEvent(MouseEventKinds.Up, new MouseEventArgs(
                            MouseButtons.Left, 0, Utils.Round(e.GetX(0)), Utils.Round(e.GetY(0)), 0), ref upCursor);
                        // Up counts as a mouse up only when no Move in this gesture zoomed or
                        // panned.
                        if (!alreadyHandled)
                            this.OnMouseUp(e);
                        alreadyHandled = false;
                    }
                    retVal = true;
                    pinchListener.gestureStatus = Xamarin.Forms.GestureStatus.Completed;
                    break;
                case MotionEventActions.Outside:
                    break;
                case MotionEventActions.Mask:
                    break;
            }

            try
            {
                // The scale detector receives pinchListener callbacks. The double-tap detector
                // calls back into the IOnDoubleTapListener members below.
                this.gestureDetector.OnTouchEvent(e);
                this.scaleDetector.OnTouchEvent(e);
            }
            catch (ObjectDisposedException) { } //Prevent crashes from not yet perfect disposal of views

            return retVal;
        }



        /// <summary>
        /// Returning false leaves the double tap to OnDoubleTapEvent.
        /// </summary>
        bool GestureDetector.IOnDoubleTapListener.OnDoubleTap(MotionEvent e)
        {
            return false;
        }

        /// <summary>
        /// Android calls this for the down, move and up events of the second tap. Zoom.Undo can
        /// therefore run several times per double tap. Only the first ResetView finds a snapshot to
        /// restore.
        /// </summary>
        bool GestureDetector.IOnDoubleTapListener.OnDoubleTapEvent(MotionEvent e)
        {
            if (this.Chart.Touch.Style == TouchStyle.Normal)
            {
                if (!Touch.Options.Equals(TouchOptions.None))
                {
                    Zoom.Undo();
                }
            }
            // Scales are restored whatever the touch style.
            ResetView();
            return true;
        }

        /// <summary>
        /// Restores the scales saved at the first touch. The snapshot is then set to null so the
        /// next gesture saves a new one. Without a snapshot this does nothing.
        /// </summary>
        private void ResetView()
        {
            if (multiTouchSavedAxes != null)
            {
                chart.RestoreScales(multiTouchSavedAxes);
                multiTouchSavedAxes = null;
            }
        }

        bool GestureDetector.IOnDoubleTapListener.OnSingleTapConfirmed(MotionEvent e)
        {
            return false;
        }

        /// <summary>
        /// Stored and returned by the Cursor property. OnMouseMove converts it for the engine.
        /// </summary>
        Cursor originalCursor = Cursor.Default;

        /// <summary>
        /// Looked up through the window service on each access rather than cached.
        /// </summary>
        protected internal Display iDisplay
        {
            get
            {
                return Context.GetSystemService(Android.Content.Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay;
            }
        }

        /// <summary>
        /// True for screens of 320x480 or smaller in either orientation. For example, 480x320 is
        /// true and 480x480 is false.
        /// </summary>
        private bool IsSmallScreen()
        {
            return (iDisplay.Width <= 320 && iDisplay.Height <= 480) ||
                    (iDisplay.Width <= 480 && iDisplay.Height <= 320);
        }

        /// <summary>
        /// In Normal style the child views are cleared and the chart is drawn straight onto the
        /// view canvas on every call. Other styles repaint only when the graphics are marked Dirty.
        /// Touched uses the bitmap path: the zoom and scroll image views, or the single
        /// ChartImageView when memory or the screen is small. The rest draw through the
        /// ChartSurfaceView.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            if (Touch.Style == TouchStyle.Normal)
            {
                this.CleanView();
                Draw(canvas);
            }
            else if (Graphics3D.Dirty)
            {
                if (chart.Touch.Style == TouchStyle.Touched)
                {
                    if (NotEnoughMemory() || IsSmallScreen())
                    {
                        DrawFullChart();
                    }
                    else
                    {
                        this.CleanView();
                        DrawInChart();
                    }
                }
                else
                {
                    DrawSurfaceView(canvas);
                }
            }

        }
        void IChart.DoBeforeDrawAxes()
        {
            this.Chart.OnBeforeDrawAxes();
        }
        /// <summary>
        /// Runs only when BeforeDrawSeries has handlers. Graphics objects are disposed before the
        /// handlers run. In Normal style with touch options set, the canvas is cleared afterwards.
        /// </summary>
        void IChart.DoBeforeDrawSeries()
        {
            if (this.Chart.IsBeforeDrawSeries())
            {
                chart.Graphics3D.DisposeObj();
                this.Chart.OnBeforeDrawSeries();
                if (!Chart.Touch.Options.Equals(TouchOptions.None) && Chart.Touch.Style == TouchStyle.Normal)
                {
                    chart.Graphics3D.SetCanvas<Chart>(null);
                }
            }
        }

        void IChart.DrawBackColor(Steema.TeeChart.Drawing.Graphics3D g)
        {
        }

        /// <summary>
        /// Checks this control's AfterDraw field, while DoAfterDraw below asks the engine through
        /// IsAfterDraw.
        /// </summary>
        bool IChart.IsAfterDraw
        {
            get
            {
                return AfterDraw != null;
            }
        }

        void IChart.DoAfterDraw()
        {
            if (this.Chart.IsAfterDraw())
            {
                chart.Graphics3D.DisposeObj();
                this.Chart.OnAfterDraw();
            }
        }

        void IChart.DoBeforeDraw()
        {
            this.Chart.OnBeforeDraw();
        }

        /// <summary>
        /// Display size in pixels from the default display.
        /// </summary>
        int IChart.GetScreenHeight()
        {
            return iDisplay.Height;
        }

        int IChart.GetScreenWidth()
        {
            return iDisplay.Width;
        }

        void IChart.DoClickSeries(object sender, Series s, int valueIndex, MouseEventArgs e)
        {
            this.Chart.OnClickSeries(sender, s, valueIndex, e);
        }

        bool IChart.CheckClickSeries()
        {
            return this.Chart.IsClickSeries();
        }

        bool IChart.DoAllowScroll(Axis a, double Delta, ref double Min, ref double Max)
        {
            return this.Chart.OnAllowScroll(a, Delta, ref Min, ref Max);
        }

        bool IChart.DoScrollMod(Axis a, double Delta, ref double Min, ref double Max)
        {
            return this.Chart.OnScrollMod(a, Delta, ref Min, ref Max);
        }

        bool IChart.CheckGetAxisLabelAssigned()
        {
            return this.Chart.IsGetAxisLabel();
        }

        bool IChart.CheckGetNextAxisLabelAssigned()
        {
            return this.Chart.IsGetNextAxisLabel();
        }

        void IChart.DoGetAxisLabel(object sender, Series s, int valueIndex, ref string labelText)
        {
            // The label text passes through the event arguments. Whatever LabelText the handlers
            // leave there is copied back to the caller's ref string.
            GetAxisLabelEventArgs args = new GetAxisLabelEventArgs(s, valueIndex, labelText);
            this.Chart.OnGetAxisLabel(sender, args);
            labelText = args.LabelText;
        }

        void IChart.AssignGetAxisLabel(bool addMethod, GetAxisLabelEventHandler handler)
        {
            this.Chart.OnGetAxisLabel(addMethod, handler);
        }

        /// <summary>
        /// addMethod chooses between subscribing and unsubscribing the handler on the engine's
        /// ScrollMod event.
        /// </summary>
        void IChart.AssignScrollMod(bool addMethod, ScrollModHandler handler)
        {
            if (addMethod)
                this.Chart.ScrollMod += handler;
            else
                this.Chart.ScrollMod -= handler;
        }

        void IChart.DoGetNextAxisLabel(object sender, int labelIndex, ref double labelValue, ref bool Stop)
        {
            this.Chart.OnNextAxisLabel(sender, labelIndex, ref labelValue, ref Stop);
        }

        void IChart.DoGetAxesChartRect(object sender, ref Rectangle rect)
        {
            this.Chart.OnGetAxesChartRect(sender, ref rect);
        }

        void IChart.DoGetLegendSize(object sender, ref double size)
        {
            this.Chart.OnGetLegendSize(sender, ref size);
        }

        void IChart.DoGetLegendRectangle(object sender, ref Rectangle rect)
        {
            this.Chart.OnGetLegendRect(sender, ref rect);
        }

        void IChart.DoGetLegendPos(object sender, int index, ref double X, ref double Y, ref double XColor)
        {
            this.Chart.OnGetLegendPos(sender, index, ref X, ref Y, ref XColor);
        }

        void IChart.DoGetLegendText(object sender, LegendStyles LegendStyle, int Index, ref string Text)
        {
            this.Chart.OnGetLegendText(sender, LegendStyle, Index, ref Text);
        }

        void IChart.DoClickAxis(Axis a, MouseEventArgs e)
        {
            this.Chart.OnClickAxis(a, e);
        }

        void IChart.CheckBackground(object sender, MouseEventArgs e, bool IsDoubleClick)
        {
            this.Chart.OnBackground(sender, e, IsDoubleClick);
        }

        public void CheckTitle(Title ATitle, MouseEventArgs e)
        {
            this.Chart.OnCheckTitle(ATitle, e);
        }

        void IChart.DoClickLegend(object sender, MouseEventArgs e)
        {
            this.Chart.OnClickLegend(sender, e);
        }

        void IChart.DoScroll(object sender, EventArgs e)
        {
            this.Chart.OnScroll(sender, e);
        }

        void IChart.DoZoomed(object sender, EventArgs e)
        {
            this.Chart.OnZoomed(sender, e);
        }

        void IChart.DoSetControlStyle()
        {
        }


        void IChart.DoUndoneZoom(object sender, EventArgs e)
        {
            this.Chart.OnUndoneZoom(sender, e);
        }

        /// <summary>
        /// This control always reports run-time mode. GetCursor, FindParentForm and SetCursor below
        /// are fixed stubs.
        /// </summary>
        bool IChart.IsDesignMode
        {
            get
            {
                return false;
            }
        }

        Steema.TeeChart.Drawing.Cursor IChart.GetCursor()
        {
            return null;
        }

        object IChart.FindParentForm()
        {
            return null;
        }

        /// <summary>
        /// The current chart's listeners are read before the field is replaced. The new chart
        /// becomes a child of this control and gets a Graphics3DAndroid when it has none or its
        /// CanvasType is None. Listeners are copied only when the old list is non-empty, so
        /// otherwise the new chart keeps its own.
        /// </summary>
        void IChart.SetChart(Chart c)
        {
            var oldListeners = chart.Listeners;

            this.chart = c;
            this.chart.Parent = this;
            if (this.chart.Graphics3D == null || this.chart.Graphics3D.CanvasType == CanvasType.None)
                this.chart.Graphics3D = new Graphics3DAndroid(this.chart);

            if (oldListeners.Count > 0)
                chart.Listeners = oldListeners;
        }

        /// <summary>
        /// Invalidate only schedules a repaint, so OnDraw runs later on the UI thread.
        /// </summary>
        public virtual void DoInvalidate()
        {
            this.Invalidate();
        }

        /// <summary>
        /// Coordinates are returned unchanged, so control and screen positions are treated as the
        /// same.
        /// </summary>
        Xamarin.Forms.Point IChart.PointToScreen(Xamarin.Forms.Point p)
        {
            return p;
        }

        void IChart.SetCursor(Steema.TeeChart.Drawing.Cursor c)
        {
        }

        void IChart.RefreshControl()
        {
            this.Invalidate();
        }

        bool IChart.IsWebForm()
        {
            return false;
        }
        #endregion

        /// <summary>
        /// Runs the one-argument constructor, which enables drawing and creates the detectors,
        /// then builds the engine from the given instance instead of the empty one and runs the
        /// shared initVars setup for it.
        /// </summary>
        public TChart(Android.Content.Context context, object instance):this(context)
        {
            this.InitializeComponent();
            this.chart = new Chart(instance, this);
            initVars();
        }

        /// <summary>
        /// Both detectors are created in the one-argument constructor, which the other one runs
        /// first, and fed from OnTouchEvent.
        /// </summary>
        GestureDetector gestureDetector;
        ScaleGestureDetector scaleDetector;

        ChartPinchListener pinchListener;

        public TChart(Android.Content.Context context) : base(context)
        {
            this.InitializeComponent();
            // The chart must exist before initVars, which reads Graphics3D to scale the font.
            chart = new Chart(this);
            // A FrameLayout skips OnDraw by default. Clearing the will-not-draw flag makes Android
            // call OnDraw for this control.
            this.SetWillNotDraw(false);

            // A default gesture listener is enough, because double-tap callbacks come through
            // SetOnDoubleTapListener(this).
            gestureDetector = new GestureDetector(context, new GestureDetector.SimpleOnGestureListener());
            gestureDetector.SetOnDoubleTapListener(this);

            pinchListener = new ChartPinchListener(this);

            scaleDetector = new ScaleGestureDetector(context, pinchListener);

            initVars();

            if (Utils.CalcFramesPerSecond)
                Utils.Clock.Start();
        }

        public static void Init(Android.Content.Context context, Bundle bundle)
        {
        }

        protected void initVars()
        {
            if (this.Parent != null)
            {
                Xamarin.Forms.Forms.Init((Android.App.Activity)this.Parent, null);
            }

            (this as IChart).DoSetControlStyle();

            // Scales the font by the screen density once. For example, size 10 at density 2.625
            // becomes (int)26.25, which is 26. Running initVars again would scale it a second
            // time.
            this.Graphics3D.Font.Size = (int)(this.Graphics3D.Font.Size * this.Resources.DisplayMetrics.Density);

            scrollRange = 3;
            bitmapConfig = Bitmap.Config.Rgb565;
        }
        #region Public properties

        /// <summary>
        /// Gets or sets the <see cref="Chart"/> instance.
        /// </summary>
        /// <value>Holds the <see cref="Chart"/> object that will be used by TChart.</value>

        public Chart Chart
        {
            // The setter goes through IChart.SetChart, so listeners and the graphics object are
            // carried over exactly as in Clear.
            get
            {
                return this.chart;
            }
            set
            {
                (this as IChart).SetChart(value);
            }
        }

        /// <summary>
        /// Follows the ShouldSerialize naming pattern used by designer serialization. Returning
        /// false means Text is never written out.
        /// </summary>
        private bool ShouldSerializeText()
        {
            return false;
        }

        /// <summary>
        /// Gets or sets the <see cref="Panel"/> object.
        /// </summary>
        /// <value>Composite object for 3D, chart back and other properties.</value>
        public Panel Panel
        {
            get { return this.chart.Panel; }
            set { chart.Panel = value; }
        }

        /// <summary>
        /// Gets the <see cref="Page"/> object.
        /// </summary>
        /// <value>Composite object for pagination.</value>
        public Page Page
        {
            get { return this.chart.Page; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Legend"/> object.
        /// </summary>
        /// <value>Object holding the properties of the legend.</value>
        /// <seealso cref="Legend"/>
        public Legend Legend
        {
            get { return this.chart.Legend; }
            set { this.chart.Legend = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Header"/> object.
        /// </summary>
        /// <value>Object holding the properties of the header text.</value>
        public Header Header
        {
            get { return this.chart.Header; }
            set { this.chart.Header = value; }
        }

        /// <summary>
        /// Gets the <see cref="SubHeader"/> object.
        /// </summary>
        /// <value>Object holding the properties of the sub-header text.</value>
        public Header SubHeader
        {
            get { return this.chart.SubHeader; }
        }

        /// <summary>
        /// Gets the <see cref="Footer"/> object.
        /// </summary>
        /// <value>Object holding properties of the footer text.</value>
        public Footer Footer
        {
            get { return this.chart.Footer; }
        }

        /// <summary>
        /// Gets or sets the theme of TChart
        /// </summary>
        /// <value>Theme for TChart.</value>
        public ThemeType CurrentTheme
        {
            // setTheme runs only when the theme actually changes, so assigning the current theme
            // again does not reapply it. The value is stored either way.
            get { return this.Chart.CurrentTheme; }
            set
            {
                if (value != this.Chart.CurrentTheme)
                    this.Chart.setTheme(value);

                this.Chart.CurrentTheme = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Zoom"/> object.
        /// </summary>
        /// <value>Object for automatically zooming the x-axis or y-axis.</value>
        public Zoom Zoom
        {
            get { return this.chart.Zoom; }
            set { this.chart.Zoom = value; }
        }

        /// <summary>
        /// Gets or sets the scrolling panning of the axes
        /// </summary>
        /// <value>Object used for scrolling the axes.</value>
        public Scroll Panning
        {
            get { return this.chart.Panning; }
            set { chart.Panning = value; }
        }

        /// <summary>
        /// Gets or sets the touch enabled for TChart
        /// </summary>
        /// <value>Object used for touch on chart.</value>
        public Touch Touch
        {
            get { return this.Chart.Touch; }
            set { this.Chart.Touch = value; }
        }

        /// <summary>
        /// Gets the <see cref="SubFooter"/> object.
        /// </summary>
        /// <value>Object with properties of sub-footer stats.</value>
        public Footer SubFooter
        {
            get { return this.chart.SubFooter; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Aspect"/> object.
        /// </summary>
        /// <value>Holds the A view dimensions (3D properties).</value>
        /// <seealso cref="Aspect"/>
        public Steema.TeeChart.Drawing.Aspect Aspect
        {
            get
            { return this.chart.Aspect; }
            set { this.chart.Aspect = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Graphics3D"/>.
        /// </summary>
        /// <value>Overall graphics for drawing the chart.</value>
        public Graphics3D Canvas
        {
            get
            { return Graphics3D; }
            // Assigning through Canvas also invalidates the view, while assigning Graphics3D
            // directly does not.
            set { Graphics3D = value; Invalidate(); }
        }

        /// <summary>
        /// The getter never returns null. It creates a Graphics3DAndroid for the chart when the
        /// chart has none or its CanvasType is None. Without a chart it returns a new unattached
        /// instance on every call.
        /// </summary>
        public Graphics3D Graphics3D
        {
            get
            {
                if (this.chart != null)
                {
                    if (chart.Graphics3D == null || chart.Graphics3D.CanvasType == CanvasType.None)
                        chart.Graphics3D = new Graphics3DAndroid(chart);
                    return chart.Graphics3D;
                }
                return new Graphics3DAndroid(null);
            }
            set { this.chart.Graphics3D = value; }
        }


        /// <summary>
        /// Gets the <see cref="SeriesCollection"/>.
        /// </summary>
        /// <value>Holds a collection of Series.</value>
        /// <seealso cref="SeriesCollection"/>
        public SeriesCollection Series
        {
            get { return this.chart.Series; }
        }

        /// <summary>
        /// Gets the <see cref="ToolsCollection"/>.
        /// </summary>
        /// <value>Holds a collection of tools.</value>
        /// <see cref="ToolsCollection"/>
        public Tools.ToolsCollection Tools
        {
            get { return this.chart.Tools; }
        }

        /// <summary>
        /// Gets the <see cref="AnimationsCollection"/>.
        /// </summary>
        /// <value>Holds a collection of animations.</value>
        /// <see cref="AnimationsCollection"/>
        public Animations.AnimationsCollection Animations
        {
            get { return this.chart.Animations; }
        }

        /// <summary>
        /// Gets the <see cref="Walls"/> object.
        /// </summary>
        /// <value>Holds the Back, Bottom, Left, Right and other wall properties.</value>
        /// <see cref="Walls"/>
        public Walls Walls
        {
            get { return this.chart.Walls; }
        }

        /// <summary>
        /// Gets the Axes.
        /// </summary>
        /// <value>Properties of the Bottom, Left, Right, Top and custom axes.</value>
        /// <seealso cref="Steema.TeeChart.Axes"/>
        public Axes Axes
        {
            get { return this.chart.Axes; }
        }

        /// <summary>
        /// Gets the exporting ability of the TChart.
        /// </summary>
        /// <value>Exporting to other file formats.</value>
        /// <seealso cref="Exports"/>
        public Export.Exports Export
        {
            get { return this.chart.Export; }
        }

        /// <summary>
        /// Gets the importing ability of the TChart.
        /// </summary>
        /// <value>Importing from other file formats.</value>
        /// <seealso cref="Import.Imports"/>
        public Import.Imports Import
        {
            get { return this.chart.Import; }
        }

        /// <summary>
        /// Gets the <see cref="Series"/> object.
        /// </summary>
        /// <value>Series object of TChart.</value>
        /// <seealso cref="TeeChart.Styles.Series"/>
        public Series this[int index]
        {
            // Shorthand for Series[index]. The collection does the range checking.
            get { return this.Series[index]; }
            set { this.Series[index] = value; }
        }

        /// <summary>
        /// Gets or sets the chart mouse cursor.
        /// </summary>
        /// <value>Set the mouse cursor to cursor.</value>
        public Cursor Cursor
        {
            get
            {
                return this.originalCursor;
            }
            set
            {
                this.originalCursor = value;
            }
        }
        #endregion

        #region Mouse events handlers

        /// <summary>
        /// Raises a move for the first finger. The deltas are measured against historical sample 1.
        /// With one or no history samples, nothing is subtracted, so the delta equals the
        /// coordinate.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        protected void OnMouseMove(MotionEvent e)
        {
            chart.CancelMouse = false;

            Steema.TeeChart.Drawing.Cursor c = System.Drawing.AUtils.ACursorToCursor(Cursor);

            Steema.TeeChart.Drawing.MouseEventArgs args = new Steema.TeeChart.Drawing.MouseEventArgs(
                System.Drawing.AUtils.ButtonStatetoMouseButton(e.ButtonState), 0, Utils.Round(e.GetX(0)), Utils.Round(e.GetY(0)), 0,
                Utils.Round(e.GetX() - (e.HistorySize > 1 ? e.GetHistoricalX(1) : 0)),
                Utils.Round(e.GetY() - (e.HistorySize > 1 ? e.GetHistoricalY(1) : 0)));

            chart.BroadcastMouseEvent(MouseEventKinds.Move, args, ref c);

            System.Drawing.Point position = new System.Drawing.Point(Utils.Round(e.GetX()), Utils.Round(e.GetY()));

            // When the lift was recorded in upPointer for the same action index, panning restarts
            // from the current position. That stops the view jumping after a pinch. The field is cleared
            // afterwards, so this happens once.
            if (this.upPointer != System.Drawing.Point.Empty && this.upActionIndex == e.ActionIndex)
                this.Panning.Activate(position.X, position.Y);

            chart.DoMouseMove(position.X, position.Y, ref c);

            this.upPointer = System.Drawing.Point.Empty;

            base.OnTouchEvent(e);
        }

        protected void OnMouseUp(MotionEvent e)
        {
            chart.CancelMouse = false;

            if (!chart.CancelMouse)
                base.OnTouchEvent(e);
        }

        protected void OnMouseDown(MotionEvent e)
        {
            // Cleared first so a cancel from an earlier event does not block this one. DoMouseDown
            // may set it again.
            chart.CancelMouse = false;

            // Touch downs reach the engine as right-button presses at the first finger's position.
            chart.DoMouseDown(false, new Steema.TeeChart.Drawing.MouseEventArgs(MouseButtons.Right,
                0, Utils.Round(e.GetX(0)), Utils.Round(e.GetY(0)), 0));

            if (!chart.CancelMouse)
                base.OnTouchEvent(e);
        }
        #endregion

        void IChart.SetGraphics(Graphics3D g)
        {
            Graphics3D = g;
        }

        /// <summary>
        /// Goes through the Graphics3D property, so the engine always gets a graphics object,
        /// created on demand if needed.
        /// </summary>
        Graphics3D IChart.GetGraphics()
        {
            return Graphics3D;
        }

        /// <summary>
        /// Series types for which DrawInChart skips building the zoom and scroll image views.
        /// </summary>
        private static System.Type[] notSupportedSeries = new System.Type[] { typeof(CircularGauge), typeof(VerticalLinearGauge),
            typeof(LinearGauge), typeof(Donut), typeof(Pie), typeof(NumericGauge), typeof(KnobGauge), typeof(Gauges) };



        /// <summary>
        /// A public, changeable copy of the array above, so callers can add or remove types.
        /// Matching is on exact type.
        /// </summary>
        public static List<System.Type> NotSupportedSeries = new List<System.Type>(notSupportedSeries);

    }
}
