using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Store;
using Steema.TeeChart.Styles;
using Xamarin.Forms;

namespace Steema.TeeChart
{
    /// <summary>
    /// The chart engine. It owns the panel, titles, legend, walls, axes, series and tools; a paint
    /// (DoPanelPaint then InternalDraw) lays them out and draws them through Graphics3D, and the
    /// mouse and pinch members pan, zoom and click. At each step it calls its Parent control
    /// (IChart), and raises the Parent's event of the same name. A chart asks for its licence when
    /// it is created and says on its panel when it has none.
    /// </summary>
    public class Chart
    {
        /// <summary>
        /// Colours of the series, in order, and of the points of a series with ColorEach.
        /// </summary>
        public static readonly Color[] Palette = { Color.Red, Color.Green, Color.Gold, Color.Blue, Color.Orange, Color.Purple, Color.Teal, Color.Brown, Color.Navy, Color.Lime };

        internal readonly ILicense License;
        private double width;
        private double height;
        private AllAxisSavedScales pinchScales;

        public IChart Parent;
        public Graphics3D Graphics3D;
        public bool AutoRepaint = true;
        public bool OldAutoRepaint;
        /// <summary>
        /// Set by Invalidate, for ChartSurfaceView's loop, which clears it as it draws.
        /// </summary>
        public bool IInvalidate;
        public bool CancelMouse;
        public Rectangle ChartBounds;
        public Rectangle ChartRect;
        public Panel Panel { get; set; }
        public Page Page { get; set; }
        public Legend Legend { get; set; }
        public Header Header { get; set; }
        public Header SubHeader { get; set; }
        public Footer Footer { get; set; }
        public Footer SubFooter { get; set; }
        public Walls Walls { get; set; }
        public Axes Axes { get; set; }
        public SeriesCollection Series { get; set; }
        public Tools.ToolsCollection Tools { get; set; }
        public Animations.AnimationsCollection Animations { get; set; }
        public Export.Exports Export { get; set; }
        public Import.Imports Import { get; set; }
        public Drawing.Aspect Aspect { get; set; }
        public Zoom Zoom { get; set; }
        public Scroll Panning { get; set; }
        public Touch Touch { get; set; }
        public ThemeType CurrentTheme { get; set; }
        /// <summary>
        /// The tools that receive BroadcastMouseEvent; TChart carries them to a new chart.
        /// </summary>
        public List<Tools.Tool> Listeners { get; set; } = new List<Tools.Tool>();

        public event ScrollModHandler ScrollMod;
        public event GetAxisLabelEventHandler GetAxisLabel;
        public event EventHandler<MouseEventArgs> ClickTitle;
        public event EventHandler<MouseEventArgs> ClickLegend;
        public event EventHandler<MouseEventArgs> ClickAxis;
        public event EventHandler<MouseEventArgs> ClickBackground;

        public Chart() : this(null)
        {
        }

        public Chart(IChart parent)
        {
            Parent = parent;
            Panel = new Panel(this);
            Page = new Page();
            Legend = new Legend(this);
            Header = new Header(this, 12);
            SubHeader = new Header(this, 10);
            Footer = new Footer(this, 10);
            SubFooter = new Footer(this, 8);
            Walls = new Walls(this);
            Axes = new Axes(this);
            Series = new SeriesCollection(this);
            Tools = new Tools.ToolsCollection(this);
            Animations = new Animations.AnimationsCollection();
            Export = new Export.Exports();
            Import = new Import.Imports();
            Aspect = new Drawing.Aspect(this);
            Zoom = new Zoom(this);
            Panning = new Scroll();
            Touch = new Touch();
            License = new TeeFileLicenseProvider().GetLicense(typeof(Chart), this);
        }

        /// <summary>
        /// A chart for parent that takes over the series of instance, when that is a Chart.
        /// </summary>
        public Chart(object instance, IChart parent) : this(parent)
        {
            if (instance is Chart source)
            {
                foreach (Series s in source.Series.ToList())
                {
                    Series.Add(s);
                }
            }
        }

        public double Width
        {
            get { return width; }
            set { width = value; Invalidate(); }
        }

        public double Height
        {
            get { return height; }
            set { height = value; Invalidate(); }
        }

        /// <summary>
        /// Marks the chart for repainting, unless AutoRepaint is off (as during a paint).
        /// </summary>
        public void Invalidate()
        {
            if (!AutoRepaint)
            {
                return;
            }

            IInvalidate = true;
            if (Graphics3D != null)
            {
                Graphics3D.Dirty = true;
            }

            Parent?.DoInvalidate();
        }

        public void setTheme(ThemeType theme)
        {
            bool dark = theme == ThemeType.Dark;
            Color text = dark ? Color.WhiteSmoke : Color.Black;
            Panel.Color = dark ? Color.FromRgb(48, 48, 48) : Color.FromRgb(240, 240, 240);
            Panel.Gradient.Visible = !dark;
            Walls.Back.Color = dark ? Color.FromRgb(64, 64, 64) : Color.White;
            Legend.Color = Walls.Back.Color;
            Legend.Font.Color = text;
            foreach (Title t in new Title[] { Header, SubHeader, Footer, SubFooter })
            {
                t.Font.Color = dark ? Color.WhiteSmoke : Color.Navy;
            }

            foreach (Axis a in Axes.All)
            {
                a.Labels.Font.Color = text;
                a.AxisPen.Color = text;
                a.Ticks.Color = text;
            }

            Invalidate();
        }

        /// <summary>
        /// Paints with the chart's Width and Height on the graphics' current canvas and presents
        /// the image, so the chart is no longer dirty.
        /// </summary>
        public void Draw()
        {
            DoPanelPaint(new Rectangle(0, 0, Width, Height));
            InternalDraw();
            Graphics3D.ShowImage();
        }

        /// <summary>
        /// Starts a paint in r: the chart takes r's size, the control may paint the back colour,
        /// and the panel is painted.
        /// </summary>
        public void DoPanelPaint(Rectangle r)
        {
            ChartBounds = r;
            width = r.Width;
            height = r.Height;
            Parent?.DrawBackColor(Graphics3D);
            Panel.Draw(Graphics3D, r);
        }

        /// <summary>
        /// Lays out and draws all but the panel: titles and legend take their room from the
        /// chart's bounds, the axes theirs and the depth's, then walls, axes, series, legend and
        /// titles are drawn.
        /// </summary>
        public void InternalDraw()
        {
            Graphics3D g = Graphics3D;
            Rectangle r = ChartBounds.Inflate(-6, -6);
            Header.Layout(g, ref r);
            SubHeader.Layout(g, ref r);
            SubFooter.Layout(g, ref r);
            Footer.Layout(g, ref r);
            Legend.Layout(g, ref r);
            int depth = Aspect.View3D ? Utils.Round(Math.Min(r.Width, r.Height) * Aspect.Chart3DPercent / 100.0) : 0;
            double marksRoom = Series.Where(s => s.Visible).Select(s => s.Marks.Room(g)).DefaultIfEmpty(0).Max();
            ChartRect = Axes.Adjust(r, depth, marksRoom);
            g.InitWindow(Aspect, ChartRect, depth);
            Parent?.DoBeforeDrawAxes();
            Walls.Draw(g, ChartRect);
            foreach (Axis a in Axes.All)
            {
                a.Draw(g, ChartRect);
            }

            Parent?.DoBeforeDrawSeries();
            foreach (Series s in Series.Where(s => s.Visible))
            {
                s.Draw(g);
            }

            Legend.Draw(g);
            foreach (Title t in new Title[] { Header, SubHeader, Footer, SubFooter })
            {
                t.Draw(g);
            }

            if (License == null)
            {
                g.Font = new ChartFont(this, 7) { Color = Color.Gray };
                g.TextAlign = TextAlignment.Start;
                g.TextOut(ChartBounds.Left + 2, ChartBounds.Bottom - g.FontHeight - 1, "Unlicensed");
            }
        }

        /// <summary>
        /// The scales of all axes, for RestoreScales.
        /// </summary>
        public class AllAxisSavedScales
        {
            internal readonly double[] Minimum;
            internal readonly double[] Maximum;
            internal readonly bool[] Automatic;

            internal AllAxisSavedScales(Axis[] axes)
            {
                Minimum = axes.Select(a => a.Minimum).ToArray();
                Maximum = axes.Select(a => a.Maximum).ToArray();
                Automatic = axes.Select(a => a.Automatic).ToArray();
            }
        }

        public AllAxisSavedScales SaveScales()
        {
            return new AllAxisSavedScales(Axes.All.ToArray());
        }

        public void RestoreScales(AllAxisSavedScales scales)
        {
            Axis[] axes = Axes.All.ToArray();
            for (int i = 0; i < Math.Min(axes.Length, scales.Minimum.Length); i++)
            {
                axes[i].SetMinMax(scales.Minimum[i], scales.Maximum[i]);
                axes[i].Automatic = scales.Automatic[i];
            }
        }

        /// <summary>
        /// Hands a mouse event to the active listening tools.
        /// </summary>
        public void BroadcastMouseEvent(MouseEventKinds kind, MouseEventArgs e, ref Drawing.Cursor c)
        {
            foreach (Tools.Tool t in Listeners.Where(t => t.Active).ToList())
            {
                t.DoMouseEvent(kind, e, ref c);
            }
        }

        /// <summary>
        /// A press: starts panning there, then clicks the bar, title, legend or axis under it, or
        /// else the background. A clicked series cancels the mouse.
        /// </summary>
        public void DoMouseDown(bool isDoubleClick, MouseEventArgs e)
        {
            if (Panning.Active && Panning.Allow != ScrollModes.None)
            {
                Panning.Activate(e.X, e.Y);
            }

            if (Parent == null)
            {
                return;
            }

            if (Parent.CheckClickSeries())
            {
                for (int i = Series.Count - 1; i >= 0; i--)
                {
                    int index = Series[i].Visible ? Series[i].Clicked(e.X, e.Y) : -1;
                    if (index != -1)
                    {
                        Parent.DoClickSeries(this, Series[i], index, e);
                        CancelMouse = true;
                        return;
                    }
                }
            }

            Title title = new Title[] { Header, SubHeader, Footer, SubFooter }.FirstOrDefault(t => t.ShapeBounds.Contains(e.X, e.Y));
            Axis axis = Axes.All.FirstOrDefault(a => a.Visible && (a.AxisRect().Contains(e.X, e.Y) || a.Labels.ShapeBounds.Contains(e.X, e.Y)));
            if (title != null)
            {
                Parent.CheckTitle(title, e);
            }
            else if (Legend.ShapeBounds.Contains(e.X, e.Y))
            {
                Parent.DoClickLegend(this, e);
            }
            else if (axis != null)
            {
                Parent.DoClickAxis(axis, e);
            }
            else
            {
                Parent.CheckBackground(this, e, isDoubleClick);
            }
        }

        /// <summary>
        /// While panning, moves every axis that Panning.Allow lets move by the values between the
        /// last pixel and x, y. AllowScroll may refuse an axis and ScrollMod change its new range;
        /// Scroll is raised when any axis moved.
        /// </summary>
        public void DoMouseMove(int x, int y, ref Drawing.Cursor c)
        {
            if (!Panning.Active || Panning.Allow == ScrollModes.None || Parent == null)
            {
                return;
            }

            bool scrolled = false;
            foreach (Axis a in Axes.All)
            {
                if (Panning.Allow == (a.Horizontal ? ScrollModes.Vertical : ScrollModes.Horizontal))
                {
                    continue;
                }

                double delta = a.Horizontal ? a.CalcPosPoint(Panning.X) - a.CalcPosPoint(x) : a.CalcPosPoint(Panning.Y) - a.CalcPosPoint(y);
                double min = a.Minimum + delta, max = a.Maximum + delta;
                if (delta != 0 && Parent.DoAllowScroll(a, delta, ref min, ref max))
                {
                    Parent.DoScrollMod(a, delta, ref min, ref max);
                    a.SetMinMax(min, max);
                    scrolled = true;
                }
            }

            Panning.X = x;
            Panning.Y = y;
            if (scrolled)
            {
                Parent.DoScroll(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A pinch's Scale is the zoom against the scales before the first pinch: each axis that
        /// Zoom.Direction allows shows its range divided by Scale, keeping the value under
        /// ScaleOrigin (in pixels) in place. A running two-finger zoom of TChart's own leaves it
        /// alone.
        /// </summary>
        public void DoPinch(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (!Zoom.Allow || Zoom.Active || Zoom.Direction == ZoomDirections.None)
            {
                return;
            }

            pinchScales = pinchScales ?? SaveScales();
            Axis[] axes = Axes.All.ToArray();
            for (int i = 0; i < Math.Min(axes.Length, pinchScales.Minimum.Length); i++)
            {
                Axis a = axes[i];
                if (Zoom.Direction == (a.Horizontal ? ZoomDirections.Vertical : ZoomDirections.Horizontal))
                {
                    continue;
                }

                double pixel = a.Horizontal ? e.ScaleOrigin.X : e.ScaleOrigin.Y;
                double range = (pinchScales.Maximum[i] - pinchScales.Minimum[i]) / e.Scale;
                double fraction = (pixel - a.IStartPos) / (a.IEndPos - a.IStartPos);
                double min = a.CalcPosPoint(Utils.Round(pixel)) - (a.Horizontal ? fraction : 1 - fraction) * range;
                a.SetMinMax(min, min + range);
            }
        }

        /// <summary>
        /// The Parent control's handlers of its event called name, joined after own.
        /// </summary>
        private T Handlers<T>(T own, string name) where T : Delegate
        {
            for (Type t = Parent?.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return (T)Delegate.Combine(own, field.GetValue(Parent) as Delegate);
                }
            }

            return own;
        }

        internal void OnBeforeDraw()
        {
            Handlers<PaintChartEventHandler>(null, "BeforeDraw")?.Invoke(Parent, Graphics3D);
        }

        internal void OnBeforeDrawAxes()
        {
            Handlers<PaintChartEventHandler>(null, "BeforeDrawAxes")?.Invoke(Parent, Graphics3D);
        }

        internal bool IsBeforeDrawSeries()
        {
            return Handlers<PaintChartEventHandler>(null, "BeforeDrawSeries") != null;
        }

        internal void OnBeforeDrawSeries()
        {
            Handlers<PaintChartEventHandler>(null, "BeforeDrawSeries")?.Invoke(Parent, Graphics3D);
        }

        internal bool IsAfterDraw()
        {
            return Parent != null && Parent.IsAfterDraw;
        }

        internal void OnAfterDraw()
        {
            Handlers<PaintChartEventHandler>(null, "AfterDraw")?.Invoke(Parent, Graphics3D);
        }

        internal bool IsClickSeries()
        {
            return Handlers<SeriesEventHandler>(null, "ClickSeries") != null;
        }

        internal void OnClickSeries(object sender, Series s, int valueIndex, MouseEventArgs e)
        {
            Handlers<SeriesEventHandler>(null, "ClickSeries")?.Invoke(sender, s, valueIndex, e);
        }

        internal bool OnAllowScroll(Axis a, double delta, ref double min, ref double max)
        {
            ScrollEventArgs args = new ScrollEventArgs { Axis = a, Delta = delta, Minimum = min, Maximum = max };
            Handlers<AllowScrollEventHandler>(null, "AllowScroll")?.Invoke(this, args);
            return args.AllowScroll;
        }

        /// <summary>
        /// Lets ScrollMod handlers change the new range; true when there were any.
        /// </summary>
        internal bool OnScrollMod(Axis a, double delta, ref double min, ref double max)
        {
            ScrollModHandler handlers = Handlers(ScrollMod, "ScrollMod");
            ScrollEventArgs args = new ScrollEventArgs { Axis = a, Delta = delta, Minimum = min, Maximum = max };
            handlers?.Invoke(this, args);
            min = args.Minimum;
            max = args.Maximum;
            return handlers != null;
        }

        internal bool IsGetAxisLabel()
        {
            return Handlers(GetAxisLabel, "GetAxisLabel") != null;
        }

        internal bool IsGetNextAxisLabel()
        {
            return Handlers<GetNextAxisLabelEventHandler>(null, "GetNextAxisLabel") != null;
        }

        internal void OnGetAxisLabel(object sender, GetAxisLabelEventArgs e)
        {
            Handlers(GetAxisLabel, "GetAxisLabel")?.Invoke(sender, e);
        }

        internal void OnGetAxisLabel(bool addMethod, GetAxisLabelEventHandler handler)
        {
            if (addMethod)
            {
                GetAxisLabel += handler;
            }
            else
            {
                GetAxisLabel -= handler;
            }
        }

        internal void OnNextAxisLabel(object sender, int labelIndex, ref double labelValue, ref bool stop)
        {
            GetNextAxisLabelEventArgs args = new GetNextAxisLabelEventArgs { LabelIndex = labelIndex, LabelValue = labelValue, Stop = stop };
            Handlers<GetNextAxisLabelEventHandler>(null, "GetNextAxisLabel")?.Invoke(sender, args);
            labelValue = args.LabelValue;
            stop = args.Stop;
        }

        internal void OnGetAxesChartRect(object sender, ref Rectangle rect)
        {
            GetAxesChartRectEventArgs args = new GetAxesChartRectEventArgs { AxesChartRect = rect };
            Handlers<GetAxesChartRectEventHandler>(null, "GetAxesChartRect")?.Invoke(sender, args);
            rect = args.AxesChartRect;
        }

        internal void OnGetLegendSize(object sender, ref double size)
        {
            GetLegendSizeEventArgs args = new GetLegendSizeEventArgs { Size = size };
            Handlers<GetLegendSizeEventHandler>(null, "GetLegendSize")?.Invoke(sender, args);
            size = args.Size;
        }

        internal void OnGetLegendRect(object sender, ref Rectangle rect)
        {
            GetLegendRectEventArgs args = new GetLegendRectEventArgs { Rect = rect };
            Handlers<GetLegendRectEventHandler>(null, "GetLegendRect")?.Invoke(sender, args);
            rect = args.Rect;
        }

        internal void OnGetLegendPos(object sender, int index, ref double x, ref double y, ref double xColor)
        {
            GetLegendPosEventArgs args = new GetLegendPosEventArgs { Index = index, X = x, Y = y, XColor = xColor };
            Handlers<GetLegendPosEventHandler>(null, "GetLegendPos")?.Invoke(sender, args);
            x = args.X;
            y = args.Y;
            xColor = args.XColor;
        }

        internal void OnGetLegendText(object sender, LegendStyles legendStyle, int index, ref string text)
        {
            GetLegendTextEventArgs args = new GetLegendTextEventArgs { LegendStyle = legendStyle, Index = index, Text = text };
            Handlers<GetLegendTextEventHandler>(null, "GetLegendText")?.Invoke(sender, args);
            text = args.Text;
        }

        internal void OnClickAxis(Axis a, MouseEventArgs e)
        {
            ClickAxis?.Invoke(a, e);
        }

        internal void OnBackground(object sender, MouseEventArgs e, bool isDoubleClick)
        {
            e.Clicks = isDoubleClick ? 2 : 1;
            ClickBackground?.Invoke(sender, e);
        }

        internal void OnCheckTitle(Title title, MouseEventArgs e)
        {
            ClickTitle?.Invoke(title, e);
        }

        internal void OnClickLegend(object sender, MouseEventArgs e)
        {
            ClickLegend?.Invoke(sender, e);
        }

        internal void OnScroll(object sender, EventArgs e)
        {
            Handlers<EventHandler>(null, "Scroll")?.Invoke(sender, e);
        }

        internal void OnZoomed(object sender, EventArgs e)
        {
            Handlers<EventHandler>(null, "Zoomed")?.Invoke(sender, e);
        }

        internal void OnUndoneZoom(object sender, EventArgs e)
        {
            Handlers<EventHandler>(null, "UndoneZoom")?.Invoke(sender, e);
        }
    }
}
