using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Views;
using Steema.TeeChart;
using Steema.TeeChart.Store;
using Steema.TeeChart.Styles;
using Xunit;

namespace TeeChart.Tests
{
    /// <summary>
    /// Each job runs through TChart as the app joins it: a 300x200 view on the stand-in's Activity,
    /// drawn onto a Canvas and driven with MotionEvents.
    /// </summary>
    public class ChartTests
    {
        /// <summary>
        /// The event clock Touch stamps on each MotionEvent. It is shared across tests; it only
        /// grows, except where PinchZoomsAndDoubleTapUndoes winds it back on purpose.
        /// </summary>
        static long time;

        /// <summary>
        /// A tool that notes the mouse events the chart hands it.
        /// </summary>
        class Listener : Steema.TeeChart.Tools.Tool
        {
            /// <summary>
            /// The order in which the kinds were received, so a test can check which one came last.
            /// </summary>
            public List<MouseEventKinds> Kinds = new List<MouseEventKinds>();

            protected internal override void DoMouseEvent(MouseEventKinds kind, Steema.TeeChart.Drawing.MouseEventArgs e, ref Steema.TeeChart.Drawing.Cursor c)
            {
                Kinds.Add(kind);
            }
        }

        /// <summary>
        /// Five bars with values 3, 7, 5, 9 and 4 on a 300x200 chart. The chart is painted once
        /// before it is returned, so tests read axis ranges and positions from a drawn chart.
        /// </summary>
        static TChart MakeChart(bool view3D)
        {
            var tchart = new TChart(new Android.App.Activity());
            tchart.Layout(0, 0, 300, 200);
            var bar = new Bar();
            foreach (var v in new double[] { 3, 7, 5, 9, 4 })
            {
                bar.Add(v, "");
            }
            tchart.Chart.Series.Add(bar);
            tchart.Chart.Aspect.View3D = view3D;
            tchart.Header.Text = "Sales";
            Paint(tchart);
            return tchart;
        }

        static Bitmap Paint(View view)
        {
            // The bitmap takes the view's current size, so the view must be laid out first, or the
            // size is 0x0.
            var bitmap = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
            view.Draw(new Canvas(bitmap));
            return bitmap;
        }

        static void Touch(View view, MotionEventActions action, params PointF[] pointers)
        {
            time += action == MotionEventActions.Down ? 1000 : 20;
            view.DispatchTouchEvent(MotionEvent.Obtain(0, time, action, pointers));
        }

        static int CountPixels(Bitmap bitmap, Func<SkiaSharp.SKColor, bool> match)
        {
            // The pixels are read by encoding to PNG and decoding into an SKBitmap, then each
            // pixel is tested with match.
            using (var png = new MemoryStream())
            {
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, png);
                png.Position = 0;
                using (var sk = SkiaSharp.SKBitmap.Decode(png))
                {
                    int n = 0;
                    foreach (var c in sk.Pixels)
                    {
                        n += match(c) ? 1 : 0;
                    }
                    return n;
                }
            }
        }

        [Fact]
        public void AppStartDrawsTenRowsOfColouredBars()
        {
            using (var screen = Launcher.Program.Start())
            {
                // A fixed colour is expected at (10,10), and more than 100 pure red pixels in
                // column x=276 from y=56 down.
                Assert.Equal(new SkiaSharp.SKColor(0x21, 0x96, 0xF3), screen.GetPixel(10, 10));
                int red = 0;
                for (int y = 56; y < screen.Height; y++)
                {
                    red += screen.GetPixel(276, y) == SkiaSharp.SKColors.Red ? 1 : 0;
                }
                Assert.True(red > 100);
            }
        }

        [Fact]
        public void DefaultChartPaintsWallsAxesAndBars()
        {
            var tchart = MakeChart(true);
            var bitmap = Paint(tchart);
            Assert.True(CountPixels(bitmap, c => c.Red > 200 && c.Green < 60 && c.Blue < 60) > 500);
            Assert.Equal(0, tchart.Chart.Axes.Left.Minimum);
            Assert.True(tchart.Chart.Axes.Left.Maximum >= 9);
        }

        [Fact]
        public void GraphicsFillsFollowTheirBrushGradientAndTransparency()
        {
            var g = (Steema.TeeChart.Drawing.Graphics3DAndroid)MakeChart(false).Chart.Graphics3D;
            Func<Bitmap> target = () => { var b = Bitmap.CreateBitmap(20, 20, Bitmap.Config.Argb8888); g.Graphics = new Canvas(b); return b; };
            Func<SkiaSharp.SKColor, bool> red = c => c.Red > 200 && c.Green < 60 && c.Blue < 60 && c.Alpha > 150;
            var rect = new System.Drawing.Rectangle(0, 0, 20, 20);
            var blue = new Steema.TeeChart.Drawing.Gradient { Visible = true, StartColor = Xamarin.Forms.Color.Blue };
            var radial = new Steema.TeeChart.Drawing.Gradient { Visible = true, Direction = GradientDirection.Radial, StartColor = Xamarin.Forms.Color.Red, EndColor = Xamarin.Forms.Color.Blue, EndPoint = new Xamarin.Forms.Point(100, 100) };
            // A visible plain gradient and a radial one must give different brush objects.
            Assert.NotSame(g.GradientBrush(rect, radial), g.GradientBrush(rect, blue));

            var bitmap = Bitmap.CreateBitmap(100, 100, Bitmap.Config.Argb8888);
            // Caching is switched off only around the radial draw and restored in finally, so
            // later tests still run with caches on.
            Utils.UseCaches = false;
            try
            {
                new Canvas(bitmap).DrawRect(new Rect(45, 45, 55, 55), g.GradientBrush(radial));
            }
            finally
            {
                Utils.UseCaches = true;
            }
            // With a red start colour, every one of the 100 pixels of the 10x10 square at 45..55
            // is expected to be red.
            Assert.Equal(100, CountPixels(bitmap, red));

            // target makes a fresh 20x20 bitmap and points the graphics at it, so the draw calls
            // that follow land in that bitmap.
            bitmap = target();
            g.FillRegion(new Steema.TeeChart.Drawing.Brush { Color = Xamarin.Forms.Color.Red }, new Steema.TeeChart.Drawing.Brush(), new Steema.TeeChart.Drawing.Geometry(new Xamarin.Forms.Rectangle(5, 5, 10, 10)));
            // The 10x10 region at (5,5) covers at most 100 of the 400 pixels, so more than half of
            // it must come out red.
            Assert.True(CountPixels(bitmap, red) > 50);

            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "red.png");
            using (var png = File.Create(file))
            {
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, png);
            }
            bitmap = target();
            // The 6x6 source at (7,7) lies inside the red square (5..15). Stretched over the whole
            // 20x20 target, it should make all 400 pixels red.
            var source = new Xamarin.Forms.Rectangle(7, 7, 6, 6);
            g.Draw(new Xamarin.Forms.Rectangle(0, 0, 20, 20), source, new Xamarin.Forms.Image { Source = file }, 20);
            Assert.Equal(400, CountPixels(bitmap, red));
        }

        [Fact]
        public void DragPansAndFiresScroll()
        {
            var tchart = MakeChart(false);
            var bottom = tchart.Chart.Axes.Bottom;
            double min = bottom.Minimum, max = bottom.Maximum;
            int scrolls = 0;
            tchart.Scroll += (s, e) => scrolls++;
            var listener = new Listener();
            tchart.Chart.Tools.Add(listener);
            // Dragging 50 px to the left should move the bottom axis to higher values while
            // keeping its range to 6 decimal places.
            Touch(tchart, MotionEventActions.Down, new PointF(150, 100));
            Touch(tchart, MotionEventActions.Move, new PointF(100, 100));
            Touch(tchart, MotionEventActions.Up, new PointF(100, 100));
            Assert.True(bottom.Minimum > min && bottom.Maximum > max);
            Assert.Equal(bottom.Maximum - bottom.Minimum, max - min, 6);
            Assert.True(scrolls > 0);
            Assert.Equal(MouseEventKinds.Up, listener.Kinds.Last());

            // A second TChart built on the same Chart must be laid out and painted again before it
            // pans.
            var copy = new TChart(new Android.App.Activity(), tchart.Chart);
            copy.Layout(0, 0, 300, 200);
            Paint(copy);
            min = copy.Chart.Axes.Bottom.Minimum;
            Touch(copy, MotionEventActions.Down, new PointF(150, 100));
            Touch(copy, MotionEventActions.Move, new PointF(100, 100));
            Assert.True(copy.Chart.Axes.Bottom.Minimum > min);

            tchart.Chart.Panning.Allow = ScrollModes.None;
            min = bottom.Minimum;
            Touch(tchart, MotionEventActions.Down, new PointF(150, 100));
            Touch(tchart, MotionEventActions.Move, new PointF(100, 100));
            Assert.Equal(min, bottom.Minimum);
        }

        [Fact]
        public void PinchZoomsAndDoubleTapUndoes()
        {
            var tchart = MakeChart(false);
            var bottom = tchart.Chart.Axes.Bottom;
            double range = bottom.Maximum - bottom.Minimum;
            int zoomed = 0, undone = 0;
            tchart.Zoomed += (s, e) => zoomed++;
            tchart.UndoneZoom += (s, e) => undone++;
            Touch(tchart, MotionEventActions.Down, new PointF(120, 100));
            Touch(tchart, MotionEventActions.PointerDown | (MotionEventActions)(1 << 8), new PointF(120, 100), new PointF(180, 100));
            // The two fingers move apart, from 60 px through 80 to 120 px, so the span grows and
            // the chart zooms in.
            Touch(tchart, MotionEventActions.Move, new PointF(110, 100), new PointF(190, 100));
            Touch(tchart, MotionEventActions.Move, new PointF(90, 100), new PointF(210, 100));
            Touch(tchart, MotionEventActions.PointerUp | (MotionEventActions)(1 << 8), new PointF(90, 100), new PointF(210, 100));
            Touch(tchart, MotionEventActions.Up, new PointF(90, 100));
            Assert.True(bottom.Maximum - bottom.Minimum < range);
            Assert.True(zoomed > 0);

            Touch(tchart, MotionEventActions.Down, new PointF(150, 100));
            Touch(tchart, MotionEventActions.Up, new PointF(150, 100));
            // The first tap's Up was at T, so the clock goes to T-900 and the next Down lands at
            // T+100. That is within the 300 ms double-tap timeout and at the same point, so it
            // counts as a double tap.
            time -= 900;
            Touch(tchart, MotionEventActions.Down, new PointF(150, 100));
            Touch(tchart, MotionEventActions.Up, new PointF(150, 100));
            Assert.True(undone > 0);
            // The double tap is expected to restore the original range to 6 decimal places.
            Assert.Equal(range, bottom.Maximum - bottom.Minimum, 6);
        }

        [Fact]
        public void RendererSizesTheChartByLayoutAndTakesANewElementsModel()
        {
            // Forms.Init must come before the ChartView is built.
            Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
            var view = new TeeChartsSample.ChartView { Model = new Chart() };
            var renderer = new ChartViewRenderer();
            renderer.SetElement(view);
            // Laying out the element at 200x150 should size the renderer's chart to match.
            view.Layout(new Xamarin.Forms.Rectangle(0, 0, 200, 150));
            Assert.Equal(200, renderer.Control.Chart.Width);
            Assert.Equal(150, renderer.Control.Chart.Height);
            var other = new TeeChartsSample.ChartView { Model = new Chart() };
            // A new element carries a new model, and the control must then show that model.
            renderer.SetElement(other);
            Assert.Same(other.Model, renderer.Control.Chart);
        }

        [Fact]
        public void ZoomNotAllowedKeepsScales()
        {
            var tchart = MakeChart(false);
            tchart.Chart.Zoom.Allow = false;
            var bottom = tchart.Chart.Axes.Bottom;
            double range = bottom.Maximum - bottom.Minimum;
            // This is the same pinch as in PinchZoomsAndDoubleTapUndoes, but with no PointerUp or
            // Up, and zooming is turned off.
            Touch(tchart, MotionEventActions.Down, new PointF(120, 100));
            Touch(tchart, MotionEventActions.PointerDown | (MotionEventActions)(1 << 8), new PointF(120, 100), new PointF(180, 100));
            Touch(tchart, MotionEventActions.Move, new PointF(110, 100), new PointF(190, 100));
            Touch(tchart, MotionEventActions.Move, new PointF(90, 100), new PointF(210, 100));
            Assert.Equal(range, bottom.Maximum - bottom.Minimum, 6);
        }

        [Fact]
        public void RotateToolTurnsA3DChart()
        {
            var tchart = MakeChart(true);
            tchart.Chart.Tools.Add(new Steema.TeeChart.Tools.Rotate());
            int rotation = tchart.Chart.Aspect.Rotation;
            Touch(tchart, MotionEventActions.Down, new PointF(150, 100));
            // A drag of 40 px right and 20 px down on a 3D chart should change its rotation.
            Touch(tchart, MotionEventActions.Move, new PointF(190, 120));
            Assert.NotEqual(rotation, tchart.Chart.Aspect.Rotation);
        }

        [Fact]
        public void TapOnBarFiresClickSeries()
        {
            var tchart = MakeChart(false);
            Series clicked = null;
            int index = -1;
            tchart.ClickSeries += (s, series, valueIndex, e) => { clicked = series; index = valueIndex; };
            var bar = tchart.Chart.Series[0];
            var axes = tchart.Chart.Axes;
            // Value index 3 is the bar of value 9. The y midway between the pixels of 0 and 4
            // therefore falls inside that bar, well clear of its top.
            float x = (float)axes.Bottom.CalcXPosValue(3), y = (float)(axes.Left.CalcYPosValue(4) + axes.Left.CalcYPosValue(0)) / 2;
            Touch(tchart, MotionEventActions.Down, new PointF(x, y));
            Touch(tchart, MotionEventActions.Up, new PointF(x, y));
            Assert.Same(bar, clicked);
            Assert.Equal(3, index);
        }

        [Fact]
        public void TouchedStyleDrawsThroughImageViews()
        {
            var tchart = MakeChart(false);
            tchart.Chart.Touch.Style = TouchStyle.Touched;
            // Dirty is set so the next paint redraws the chart in the Touched style.
            tchart.Chart.Graphics3D.Dirty = true;
            var bitmap = Paint(tchart);
            Assert.True(tchart.ChildCount >= 1);
            Assert.True(CountPixels(bitmap, c => c.Red > 200 && c.Green < 60 && c.Blue < 60) > 100);
            var image = (Android.Widget.ImageView)tchart.GetChildAt(0);
            // The point lies 40 px inside the first child ImageView, measured from its corner.
            float x = image.Left + 40, y = image.Top + 40;
            var values = new float[9];
            image.ImageMatrix.GetValues(values);
            float before = values[Matrix.MtransX];
            Touch(tchart, MotionEventActions.Down, new PointF(x, y));
            Touch(tchart, MotionEventActions.Move, new PointF(x + 30, y));
            Touch(tchart, MotionEventActions.Up, new PointF(x + 30, y));
            image.ImageMatrix.GetValues(values);
            // Dragging 30 px to the right should shift the image matrix's x translation by exactly
            // 30.
            Assert.Equal(before + 30, values[Matrix.MtransX], 3);
            Touch(tchart, MotionEventActions.Down, new PointF(x, y));
            time += 600;
            Touch(tchart, MotionEventActions.Move, new PointF(x, y));
            Assert.True(image.ImageMatrix.IsIdentity);
            // Free is expected to remove every child view.
            tchart.Free();
            Assert.Equal(0, tchart.ChildCount);
        }

        [Fact]
        public void SurfaceStyleDrawsOnTheSurfaceLoop()
        {
            var tchart = MakeChart(false);
            tchart.Chart.Touch.Style = TouchStyle.Surface;
            tchart.Chart.Graphics3D.Dirty = true;
            Paint(tchart);
            Assert.Equal(1, tchart.ChildCount);
            tchart.Chart.IInvalidate = true;
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (tchart.Chart.IInvalidate && waited.ElapsedMilliseconds < 5000)
            {
                System.Threading.Thread.Sleep(10);
            }
            Assert.False(tchart.Chart.IInvalidate);
            Assert.True(CountPixels(Paint(tchart), c => c.Red > 200 && c.Green < 60 && c.Blue < 60) > 500);
            tchart.Free();
        }

        [Fact]
        public void TouchedPaintsLeaveTheAxesAsTheFirstSetThem()
        {
            var tchart = MakeChart(false);
            tchart.Chart.Touch.Style = TouchStyle.Touched;
            // A sixth value is added before the first paint. A second paint must leave the bottom
            // axis where the first paint set it and leave Graphics3D clean.
            tchart.Chart.Series[0].Add(6, "");
            Paint(tchart);
            var bottom = tchart.Chart.Axes.Bottom;
            double min = bottom.Minimum, max = bottom.Maximum;
            Paint(tchart);
            Assert.Equal(min, bottom.Minimum);
            Assert.Equal(max, bottom.Maximum);
            Assert.False(tchart.Chart.Graphics3D.Dirty);
            tchart.Free();
        }

        [Fact]
        public void EmptyBarChartPaintsThenShowsAddedValues()
        {
            var tchart = new TChart(new Android.App.Activity());
            tchart.Layout(0, 0, 300, 200);
            var bar = new Bar();
            tchart.Chart.Series.Add(bar);
            // A ClickSeries handler is attached so the tap on the empty series runs the click path
            // before values exist.
            tchart.ClickSeries += (s, series, valueIndex, e) => { };
            Paint(tchart);
            // With no values, the left axis is expected to run up to 1.
            Assert.Equal(1, tchart.Chart.Axes.Left.Maximum);
            Touch(tchart, MotionEventActions.Down, new PointF(150, 100));
            Touch(tchart, MotionEventActions.Up, new PointF(150, 100));
            bar.Add(3, "");
            bar.Add(7, "");
            Assert.True(CountPixels(Paint(tchart), c => c.Red > 200 && c.Green < 60 && c.Blue < 60) > 500);
        }

        [Fact]
        public void NoSeriesBottomLabelsStandApart()
        {
            var tchart = new TChart(new Android.App.Activity());
            tchart.Layout(0, 0, 400, 300);
            var bottom = tchart.Chart.Axes.Bottom;
            var texts = new List<string>();
            // Only bottom-axis labels are collected, and duplicates are dropped before comparing.
            tchart.GetAxisLabel += (s, e) => { if (s == bottom) texts.Add(e.LabelText); };
            Paint(tchart);
            var labels = texts.Distinct().ToList();
            var g = tchart.Chart.Graphics3D;
            // The label font is set so TextWidth measures with the size the labels were drawn in.
            g.Font = bottom.Labels.Font;
            Assert.True(labels.Count > 2);
            for (int i = 1; i < labels.Count; i++)
            {
                double apart = bottom.CalcPosValue(double.Parse(labels[i])) - bottom.CalcPosValue(double.Parse(labels[i - 1]));
                // Each gap between neighbouring labels must exceed the wider of the two texts. For
                // example, labels 60 px apart pass only if neither is 60 px or wider.
                Assert.True(apart > Math.Max(g.TextWidth(labels[i]), g.TextWidth(labels[i - 1])));
            }
        }

        [Fact]
        public void MissingOrTamperedLicenceIsRefused()
        {
            var provider = new TeeFileLicenseProvider();
            var chart = new Chart();
            Assert.Null(chart.License);
            var file = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "TeeChart.licenses");
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            try
            {
                // First a Base64-encoded License document, then text that is not Base64. Each must
                // give a null licence.
                File.WriteAllText(file, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("<License><Signature>AAAA</Signature></License>")));
                Assert.Null(provider.GetLicense(typeof(Chart), chart));
                File.WriteAllText(file, "not base64 !");
                Assert.Null(provider.GetLicense(typeof(Chart), chart));
            }
            finally
            {
                // The file is removed even when an assertion fails, so it does not affect other
                // tests.
                File.Delete(file);
            }
        }
    }
}
