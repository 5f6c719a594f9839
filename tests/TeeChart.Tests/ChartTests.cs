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
        static long time;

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
        public void DragPansAndFiresScroll()
        {
            var tchart = MakeChart(false);
            var bottom = tchart.Chart.Axes.Bottom;
            double min = bottom.Minimum, max = bottom.Maximum;
            int scrolls = 0;
            tchart.Scroll += (s, e) => scrolls++;
            Touch(tchart, MotionEventActions.Down, new PointF(150, 100));
            Touch(tchart, MotionEventActions.Move, new PointF(100, 100));
            Touch(tchart, MotionEventActions.Up, new PointF(100, 100));
            Assert.True(bottom.Minimum > min && bottom.Maximum > max);
            Assert.Equal(bottom.Maximum - bottom.Minimum, max - min, 6);
            Assert.True(scrolls > 0);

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
            Touch(tchart, MotionEventActions.Move, new PointF(110, 100), new PointF(190, 100));
            Touch(tchart, MotionEventActions.Move, new PointF(90, 100), new PointF(210, 100));
            Touch(tchart, MotionEventActions.PointerUp | (MotionEventActions)(1 << 8), new PointF(90, 100), new PointF(210, 100));
            Touch(tchart, MotionEventActions.Up, new PointF(90, 100));
            Assert.True(bottom.Maximum - bottom.Minimum < range);
            Assert.True(zoomed > 0);

            Touch(tchart, MotionEventActions.Down, new PointF(150, 100));
            Touch(tchart, MotionEventActions.Up, new PointF(150, 100));
            time -= 900;
            Touch(tchart, MotionEventActions.Down, new PointF(150, 100));
            Touch(tchart, MotionEventActions.Up, new PointF(150, 100));
            Assert.True(undone > 0);
            Assert.Equal(range, bottom.Maximum - bottom.Minimum, 6);
        }

        [Fact]
        public void ZoomNotAllowedKeepsScales()
        {
            var tchart = MakeChart(false);
            tchart.Chart.Zoom.Allow = false;
            var bottom = tchart.Chart.Axes.Bottom;
            double range = bottom.Maximum - bottom.Minimum;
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
            tchart.Chart.Graphics3D.Dirty = true;
            var bitmap = Paint(tchart);
            Assert.True(tchart.ChildCount >= 1);
            Assert.True(CountPixels(bitmap, c => c.Red > 200 && c.Green < 60 && c.Blue < 60) > 100);
            var image = (Android.Widget.ImageView)tchart.GetChildAt(0);
            float x = image.Left + 40, y = image.Top + 40;
            var values = new float[9];
            image.ImageMatrix.GetValues(values);
            float before = values[Matrix.MtransX];
            Touch(tchart, MotionEventActions.Down, new PointF(x, y));
            Touch(tchart, MotionEventActions.Move, new PointF(x + 30, y));
            Touch(tchart, MotionEventActions.Up, new PointF(x + 30, y));
            image.ImageMatrix.GetValues(values);
            Assert.Equal(before + 30, values[Matrix.MtransX], 3);
            Touch(tchart, MotionEventActions.Down, new PointF(x, y));
            time += 600;
            Touch(tchart, MotionEventActions.Move, new PointF(x, y));
            Assert.True(image.ImageMatrix.IsIdentity);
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
            tchart.ClickSeries += (s, series, valueIndex, e) => { };
            Paint(tchart);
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
            tchart.GetAxisLabel += (s, e) => { if (s == bottom) texts.Add(e.LabelText); };
            Paint(tchart);
            var labels = texts.Distinct().ToList();
            var g = tchart.Chart.Graphics3D;
            g.Font = bottom.Labels.Font;
            Assert.True(labels.Count > 2);
            for (int i = 1; i < labels.Count; i++)
            {
                double apart = bottom.CalcPosValue(double.Parse(labels[i])) - bottom.CalcPosValue(double.Parse(labels[i - 1]));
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
                File.WriteAllText(file, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("<License><Signature>AAAA</Signature></License>")));
                Assert.Null(provider.GetLicense(typeof(Chart), chart));
                File.WriteAllText(file, "not base64 !");
                Assert.Null(provider.GetLicense(typeof(Chart), chart));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
