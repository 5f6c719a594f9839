using System;
using System.Collections.Generic;
using System.Linq;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Xamarin.Forms;

namespace Steema.TeeChart
{
    /// <summary>
    /// A scale along one side of the plot. Automatic axes take their range from the series'
    /// values; SetMinMax fixes it. IStartPos and IEndPos are the pixels the range spans, and the
    /// Calc members convert between values and pixels.
    /// </summary>
    public class Axis
    {
        internal Chart chart;
        public readonly bool Horizontal;
        internal readonly bool OtherSide;
        public bool Visible = true;
        public ChartPen AxisPen;
        public ChartPen Grid;
        public TicksPen Ticks;
        public AxisLabels Labels;
        public double IStartPos;
        public double IEndPos;
        internal double iRange;
        internal double Position;
        internal double MaximumOffset;
        private bool automatic = true;
        private double minimum;
        private double maximum;
        private readonly List<KeyValuePair<double, string>> labels = new List<KeyValuePair<double, string>>();

        public Axis(Chart c, bool horizontal, bool otherSide)
        {
            chart = c;
            Horizontal = horizontal;
            OtherSide = otherSide;
            AxisPen = new ChartPen(c, Color.Black) { Width = 2 };
            Grid = new ChartPen(c, Color.Silver);
            Ticks = new TicksPen(c);
            Labels = new AxisLabels(c);
        }

        public bool Automatic
        {
            get { return automatic; }
            set { automatic = value; chart.Invalidate(); }
        }

        public double Minimum
        {
            get { return minimum; }
            set { SetMinMax(value, maximum); }
        }

        public double Maximum
        {
            get { return maximum; }
            set { SetMinMax(minimum, value); }
        }

        /// <summary>
        /// Fixes the range, which turns Automatic off.
        /// </summary>
        public void SetMinMax(double min, double max)
        {
            automatic = false;
            SetRange(min, max);
            chart.Invalidate();
        }

        private void SetRange(double min, double max)
        {
            minimum = min;
            maximum = max;
            iRange = max - min;
        }

        private double Length
        {
            get { return IEndPos - IStartPos; }
        }

        /// <summary>
        /// Pixel of value: from IStartPos rightwards on horizontal axes, from IEndPos upwards on
        /// vertical ones.
        /// </summary>
        public double CalcPosValue(double value)
        {
            double offset = iRange == 0 ? 0 : (value - minimum) / iRange * Length;
            return Horizontal ? IStartPos + offset : IEndPos - offset;
        }

        public double CalcXPosValue(double value)
        {
            return CalcPosValue(value);
        }

        public double CalcYPosValue(double value)
        {
            return CalcPosValue(value);
        }

        /// <summary>
        /// Value at a pixel, the inverse of CalcPosValue.
        /// </summary>
        public double CalcPosPoint(int position)
        {
            if (Length == 0)
            {
                return minimum;
            }

            return minimum + (Horizontal ? position - IStartPos : IEndPos - position) / Length * iRange;
        }

        /// <summary>
        /// The axis line with its ticks, without the labels.
        /// </summary>
        public Rectangle AxisRect()
        {
            double tick = Ticks.Visible ? Ticks.Length : 0;
            double outward = OtherSide ? tick : -tick;
            if (Horizontal)
            {
                return chart.Graphics3D.CorrectRectangle(Utils.FromLTRB(IStartPos, Position - outward, IEndPos, Position));
            }

            return chart.Graphics3D.CorrectRectangle(Utils.FromLTRB(Position + outward, IStartPos, Position, IEndPos));
        }

        public double MaxLabelsWidth()
        {
            Graphics3D g = chart.Graphics3D;
            g.Font = Labels.Font;
            return labels.Count == 0 || !Labels.Visible ? 0 : labels.Max(l => g.TextWidth(l.Value));
        }

        /// <summary>
        /// Sets an automatic axis to the range of the series' values along it, or 0 to 1 without
        /// any.
        /// </summary>
        internal void AdjustMaxMin()
        {
            if (!automatic)
            {
                return;
            }

            List<Series> series = chart.Series.Where(s => s.Visible && s.Count > 0).ToList();
            double min = series.Count == 0 ? 0 : series.Min(s => Horizontal ? s.MinXValue() : s.MinYValue());
            double max = series.Count == 0 ? 1 : series.Max(s => Horizontal ? s.MaxXValue() : s.MaxYValue());
            SetRange(min, max > min ? max : min + 1);
        }

        /// <summary>
        /// Places the axis along r: its pixel span and the position of its line.
        /// </summary>
        internal void SetPositions(Rectangle r)
        {
            IStartPos = Horizontal ? r.Left : r.Top + MaximumOffset;
            IEndPos = Horizontal ? r.Right : r.Bottom;
            Position = Horizontal ? (OtherSide ? r.Top : r.Bottom) : (OtherSide ? r.Right : r.Left);
        }

        /// <summary>
        /// Room the labels and ticks take beside the plot.
        /// </summary>
        internal double Size()
        {
            if (!Visible)
            {
                return 0;
            }

            chart.Graphics3D.Font = Labels.Font;
            return (Horizontal ? chart.Graphics3D.FontHeight : MaxLabelsWidth()) + Ticks.Length + 4;
        }

        /// <summary>
        /// Fills the labels: each point's label along the horizontal axis of a series with
        /// labels, otherwise the values that GetNextAxisLabel gives or round steps across the
        /// range. Each text passes through GetAxisLabel.
        /// </summary>
        internal void CalcLabels()
        {
            labels.Clear();
            if (!Visible)
            {
                return;
            }

            IChart parent = chart.Parent;
            Series labelled = Horizontal ? chart.Series.FirstOrDefault(s => s.Visible && s.HasLabels) : null;
            if (labelled != null)
            {
                for (int i = 0; i < labelled.Count; i++)
                {
                    if (i >= minimum && i <= maximum)
                    {
                        AddLabel(i, labelled, i, labelled.LabelOrValue(i));
                    }
                }

                return;
            }

            if (parent != null && parent.CheckGetNextAxisLabelAssigned())
            {
                for (int i = 0; ; i++)
                {
                    double value = 0;
                    bool stop = true;
                    parent.DoGetNextAxisLabel(this, i, ref value, ref stop);
                    if (stop)
                    {
                        break;
                    }

                    AddLabel(value, null, -1, FormatValue(value));
                }
            }

            if (labels.Count == 0)
            {
                foreach (double v in Steps(Increment()))
                {
                    AddLabel(v, null, -1, FormatValue(v));
                }
            }
        }

        private void AddLabel(double value, Series s, int valueIndex, string text)
        {
            if (chart.Parent != null && chart.Parent.CheckGetAxisLabelAssigned())
            {
                chart.Parent.DoGetAxisLabel(this, s, valueIndex, ref text);
            }

            labels.Add(new KeyValuePair<double, string>(value, text));
        }

        internal static string FormatValue(double value)
        {
            return Math.Round(value, 10).ToString("0.###");
        }

        /// <summary>
        /// The values from minimum to maximum at multiples of step.
        /// </summary>
        private IEnumerable<double> Steps(double step)
        {
            for (double v = Math.Ceiling(minimum / step) * step; v <= maximum + step * 1e-6; v += step)
            {
                yield return v;
            }
        }

        /// <summary>
        /// The round step (1, 2 or 5 times a power of ten) that keeps labels apart: on a
        /// horizontal axis the widest label that the step makes must fit between two steps.
        /// </summary>
        private double Increment()
        {
            Graphics3D g = chart.Graphics3D;
            g.Font = Labels.Font;
            double gap = g.TextWidth(" ") * 3;
            double room = Horizontal ? g.TextWidth(FormatValue(maximum)) + gap : g.FontHeight * 2;
            double step = RoundStep(iRange / Math.Max(1, Math.Abs(Length) / Math.Max(1, room)));
            while (Horizontal && Steps(step).Select(v => g.TextWidth(FormatValue(v))).DefaultIfEmpty(0).Max() + gap > Math.Abs(Length) * step / iRange)
            {
                step = RoundStep(step * 1.5);
            }

            return step;
        }

        /// <summary>
        /// The smallest of 1, 2 or 5 times a power of ten that is at least raw.
        /// </summary>
        private static double RoundStep(double raw)
        {
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double norm = raw / magnitude;
            return (norm <= 1 ? 1 : norm <= 2 ? 2 : norm <= 5 ? 5 : 10) * magnitude;
        }

        /// <summary>
        /// Draws the grid on the back wall, then the axis line, ticks and labels at the front.
        /// </summary>
        internal void Draw(Graphics3D g, Rectangle plot)
        {
            if (!Visible)
            {
                return;
            }

            g.Font = Labels.Font;
            double outward = OtherSide ? Ticks.Length : -Ticks.Length;
            double low = Math.Min(IStartPos, IEndPos) - 0.5, high = Math.Max(IStartPos, IEndPos) + 0.5;
            Labels.ShapeBounds = Horizontal
                ? new Rectangle(IStartPos, OtherSide ? Position - Ticks.Length - g.FontHeight : Position + Ticks.Length, Length, g.FontHeight)
                : new Rectangle(OtherSide ? Position + Ticks.Length : Position - Ticks.Length - MaxLabelsWidth(), IStartPos, MaxLabelsWidth(), Length);
            foreach (KeyValuePair<double, string> label in labels)
            {
                double p = CalcPosValue(label.Key);
                if (p < low || p > high)
                {
                    continue;
                }

                if (Grid.Visible)
                {
                    g.Pen = Grid;
                    if (Horizontal)
                    {
                        g.LineWithZ(p, plot.Top, p, plot.Bottom, g.Depth);
                    }
                    else
                    {
                        g.LineWithZ(plot.Left, p, plot.Right, p, g.Depth);
                    }
                }

                g.Pen = Ticks;
                if (Horizontal)
                {
                    g.LineWithZ(p, Position, p, Position - outward, 0);
                    g.TextAlign = TextAlignment.Center;
                    g.TextOut(p, OtherSide ? Position - Ticks.Length - g.FontHeight : Position + Ticks.Length, 0, label.Value);
                }
                else
                {
                    g.LineWithZ(Position, p, Position + outward, p, 0);
                    g.TextAlign = OtherSide ? TextAlignment.Start : TextAlignment.End;
                    g.TextOut(Position + outward + (OtherSide ? 2 : -2), p - g.FontHeight / 2, 0, label.Value);
                }
            }

            g.Pen = AxisPen;
            if (Horizontal)
            {
                g.LineWithZ(IStartPos, Position, IEndPos, Position, 0);
            }
            else
            {
                g.LineWithZ(Position, IStartPos - MaximumOffset, Position, IEndPos, 0);
            }
        }
    }

    public class AxisLabels : Shape
    {
        public AxisLabels(Chart c) : base(c)
        {
        }
    }

    /// <summary>
    /// The four axes around the plot, at indexes 0 to 3, and the custom axes after them.
    /// </summary>
    public class Axes
    {
        public Axis Left;
        public Axis Top;
        public Axis Right;
        public Axis Bottom;
        public List<Axis> Custom = new List<Axis>();

        public Axes(Chart c)
        {
            Left = new Axis(c, false, false);
            Top = new Axis(c, true, true) { Visible = false };
            Right = new Axis(c, false, true) { Visible = false };
            Bottom = new Axis(c, true, false);
        }

        public Axis this[int index]
        {
            get { return index == 0 ? Left : index == 1 ? Top : index == 2 ? Right : index == 3 ? Bottom : Custom[index - 4]; }
        }

        internal IEnumerable<Axis> All
        {
            get { return new[] { Left, Top, Right, Bottom }.Concat(Custom); }
        }

        /// <summary>
        /// Scales the axes, takes the room of their labels from r, leaves the 3D depth at the top
        /// right, lets GetAxesChartRect change the result and places the axes along it.
        /// </summary>
        internal Rectangle Adjust(Rectangle r, int depth, double marksRoom)
        {
            foreach (Axis a in All)
            {
                a.MaximumOffset = a.Horizontal ? 0 : marksRoom;
                a.AdjustMaxMin();
                a.SetPositions(r);
                a.CalcLabels();
            }

            r = Utils.FromLTRB(r.Left + Left.Size(), r.Top + Top.Size(), r.Right - Right.Size(), r.Bottom - Bottom.Size());
            r = Utils.FromLTRB(r.Left, r.Top + depth * Math.Sin(Math.PI / 4), r.Right - depth * Math.Cos(Math.PI / 4), r.Bottom);
            Left.chart.Parent?.DoGetAxesChartRect(Left.chart, ref r);
            foreach (Axis a in All)
            {
                a.SetPositions(r);
                a.CalcLabels();
            }

            return r;
        }
    }
}
