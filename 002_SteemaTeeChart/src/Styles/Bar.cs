/*
 * Draws the values as boxes and keeps each box for marks and hit testing. DrawValue runs once per
 * index starting at 0, and index 0 resets the list and works out the series' depth range. That
 * keeps the list in step with the value indexes, so MarkPosition and Clicked rely on a full paint
 * having run. The X range is widened by half an index on each side and the Y range always includes
 * zero, so the end bars fit and every bar has a base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steema.TeeChart.Drawing;
using Xamarin.Forms;

namespace Steema.TeeChart.Styles
{
    /// <summary>
    /// A bar for each value, standing from zero to the value at its index along the bottom axis,
    /// BarWidthPercent of the room between indexes wide. In 3D each bar is a cube in its series'
    /// slice of the depth.
    /// </summary>
    public class Bar : Series
    {
        public int BarWidthPercent = 70;
        private readonly List<Rectangle> bars = new List<Rectangle>();
        private double z0;
        private double z1;

        public override double MinXValue()
        {
            return -0.5;
        }

        public override double MaxXValue()
        {
            return Count - 0.5;
        }

        public override double MinYValue()
        {
            return Math.Min(0, base.MinYValue());
        }

        public override double MaxYValue()
        {
            return Math.Max(0, base.MaxYValue());
        }

        protected internal override void DrawValue(Graphics3D g, int valueIndex)
        {
            if (valueIndex == 0)
            {
                bars.Clear();
                List<Series> shown = chart.Series.Where(s => s.Visible).ToList();
                // Depth is split evenly between the visible series, and each bar uses the middle
                // 80% of its slice. For example, depth 100 with 2 visible series gives the second
                // one z 55 to 95.
                double slice = g.Depth / (double)shown.Count;
                z0 = slice * (shown.IndexOf(this) + 0.1);
                z1 = z0 + slice * 0.8;
            }

            Axis horizontal = chart.Axes.Bottom, vertical = chart.Axes.Left;
            // Half the bar width. For example, 40 pixels between indexes at 70% gives 40 * 70 /
            // 200 = 14, so the bars are 28 wide.
            double half = Math.Abs(horizontal.CalcPosValue(1) - horizontal.CalcPosValue(0)) * BarWidthPercent / 200;
            double x = horizontal.CalcPosValue(valueIndex);
            Rectangle r = g.CorrectRectangle(Utils.FromLTRB(x - half, vertical.CalcPosValue(values[valueIndex]), x + half, vertical.CalcPosValue(0)));
            bars.Add(r);
            g.Pen = Pen;
            g.Brush = new ChartBrush(chart, ValueColor(valueIndex));
            g.Cube(r.Left, r.Top, r.Right, r.Bottom, z0, z1, true);
        }

        protected internal override Point MarkPosition(Graphics3D g, int valueIndex)
        {
            Rectangle r = bars[valueIndex];
            // Marks point at the bar's far end, the bottom for negative values and the top
            // otherwise, at the front of its slice.
            return g.Calculate3DPosition(r.Center.X, values[valueIndex] < 0 ? r.Bottom : r.Top, z0);
        }

        public override int Clicked(int x, int y)
        {
            double px = x, py = y;
            chart.Graphics3D.Calculate2DPosition(ref px, ref py, z0);
            return bars.FindIndex(r => r.Contains(px, py));
        }
    }
}
