using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Steema.TeeChart.Drawing;
using Xamarin.Forms;

namespace Steema.TeeChart.Styles
{
    public enum MarksStyles
    {
        Label,
        Value
    }

    /// <summary>
    /// Whether a series has lines in the chart's legend.
    /// </summary>
    public class SeriesLegend
    {
        public bool Visible = true;
    }

    /// <summary>
    /// Values with optional labels, drawn against the left and bottom axes with a mark for each.
    /// Subclasses draw the points; a series type without a drawing of its own draws none.
    /// </summary>
    public class Series
    {
        internal Chart chart;
        internal readonly List<double> values = new List<double>();
        internal readonly List<string> labels = new List<string>();
        public SeriesMarks Marks;
        public SeriesLegend Legend = new SeriesLegend();
        public ChartPen Pen = new ChartPen(null, Color.Black);
        public Color Color = Color.Red;
        public bool ColorEach;
        public bool Visible = true;
        public string Title = "";

        public Series()
        {
            Marks = new SeriesMarks(this);
        }

        public Chart Chart
        {
            get { return chart; }
            internal set { chart = Pen.chart = Marks.chart = Marks.Font.chart = value; }
        }

        public int Count
        {
            get { return values.Count; }
        }

        internal bool HasLabels
        {
            get { return labels.Any(l => !l.IsNullOrEmpty()); }
        }

        public int Add(double value, string text)
        {
            values.Add(value);
            labels.Add(text);
            chart?.Invalidate();
            return values.Count - 1;
        }

        public virtual double MinXValue()
        {
            return 0;
        }

        public virtual double MaxXValue()
        {
            return Count - 1;
        }

        public virtual double MinYValue()
        {
            return values.Min();
        }

        public virtual double MaxYValue()
        {
            return values.Max();
        }

        /// <summary>
        /// With ColorEach each point takes the next colour of the chart's palette.
        /// </summary>
        public Color ValueColor(int index)
        {
            return ColorEach ? Chart.Palette[index % Chart.Palette.Length] : Color;
        }

        internal string LabelOrValue(int index)
        {
            return labels[index].IsNullOrEmpty() ? Axis.FormatValue(values[index]) : labels[index];
        }

        /// <summary>
        /// Draws the points, clipped to the plot in 2D, then their marks.
        /// </summary>
        internal void Draw(Graphics3D g)
        {
            if (!g.Is3D)
            {
                g.ClipRectangle(chart.ChartRect);
            }

            for (int i = 0; i < Count; i++)
            {
                DrawValue(g, i);
            }

            if (!g.Is3D)
            {
                g.UnClip();
            }

            Marks.Draw(g);
        }

        protected internal virtual void DrawValue(Graphics3D g, int valueIndex)
        {
        }

        /// <summary>
        /// The projected point that a value's mark points at.
        /// </summary>
        protected internal virtual Point MarkPosition(Graphics3D g, int valueIndex)
        {
            return g.Calculate3DPosition(chart.Axes.Bottom.CalcPosValue(valueIndex), chart.Axes.Left.CalcPosValue(values[valueIndex]), 0);
        }

        /// <summary>
        /// Index of the point drawn at x, y, or -1.
        /// </summary>
        public virtual int Clicked(int x, int y)
        {
            return -1;
        }
    }

    /// <summary>
    /// The text beside each point: Style picks the label or value, Font, Transparent and Frame
    /// its look, Arrow the line to the point, Callout a dot on it. Clip keeps marks inside the plot
    /// and ClipText each text inside its box.
    /// </summary>
    public class SeriesMarks : Shape
    {
        private readonly Series series;
        public bool Clip;
        public bool ClipText;
        public ChartPen Arrow;
        public ChartPen Callout;
        public int ArrowLength = 8;
        public MarksStyles Style = MarksStyles.Label;

        public SeriesMarks(Series s) : base(null)
        {
            series = s;
            Color = Color.FromRgb(255, 255, 225);
            Arrow = new ChartPen(null, Color.Gray);
            Callout = new ChartPen(null, Color.Gray);
        }

        public ChartPen Frame
        {
            get { return Pen; }
        }

        public string Text(int valueIndex)
        {
            return Style == MarksStyles.Value ? Axis.FormatValue(series.values[valueIndex]) : series.LabelOrValue(valueIndex);
        }

        /// <summary>
        /// Room a mark takes above its point.
        /// </summary>
        internal double Room(Graphics3D g)
        {
            g.Font = Font;
            return Visible ? g.FontHeight + 4 + ArrowLength : 0;
        }

        internal void Draw(Graphics3D g)
        {
            if (!Visible)
            {
                return;
            }

            if (Clip)
            {
                g.ClipRectangle(chart.ChartRect);
            }

            for (int i = 0; i < series.Count; i++)
            {
                Point p = series.MarkPosition(g, i);
                string text = Text(i);
                g.Font = Font;
                double width = g.TextWidth(text) + 4, height = g.FontHeight + 2;
                Rectangle r = new Rectangle(p.X - width / 2, p.Y - ArrowLength - height, width, height);
                if (Arrow.Visible)
                {
                    g.Pen = Arrow;
                    g.Line(p.X, p.Y, p.X, r.Bottom);
                }

                if (Callout.Visible)
                {
                    g.Pen = Callout;
                    g.Brush = new ChartBrush(chart, Callout.Color);
                    g.Ellipse(p.X - 2, p.Y - 2, p.X + 2, p.Y + 2);
                }

                DrawShape(g, r);
                if (ClipText)
                {
                    g.ClipRectangle(r);
                }

                g.TextAlign = TextAlignment.Center;
                g.TextOut(r.Center.X, r.Top + 1, text);
                if (ClipText)
                {
                    g.UnClip();
                }
            }

            if (Clip)
            {
                g.UnClip();
            }
        }
    }

    /// <summary>
    /// The chart's series. Adding one gives it the chart and the palette colour of its place.
    /// </summary>
    public class SeriesCollection : Collection<Series>
    {
        private readonly Chart chart;

        public SeriesCollection(Chart c)
        {
            chart = c;
        }

        protected override void InsertItem(int index, Series item)
        {
            item.Chart = chart;
            item.Color = Chart.Palette[Count % Chart.Palette.Length];
            if (item.Title.IsNullOrEmpty())
            {
                item.Title = item.GetType().Name + (Count + 1);
            }

            base.InsertItem(index, item);
            chart.Invalidate();
        }

        protected override void SetItem(int index, Series item)
        {
            item.Chart = chart;
            base.SetItem(index, item);
            chart.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            chart.Invalidate();
        }

        public void Exchange(int series1, int series2)
        {
            Series s = Items[series1];
            Items[series1] = Items[series2];
            Items[series2] = s;
            chart.Invalidate();
        }
    }
}
