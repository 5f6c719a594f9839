using System;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Xamarin.Forms;

namespace Steema.TeeChart
{
    public delegate void PaintChartEventHandler(object sender, Graphics3D g);
    public delegate void SeriesEventHandler(object sender, Series s, int valueIndex, MouseEventArgs e);
    public delegate void GetAxisLabelEventHandler(object sender, GetAxisLabelEventArgs e);
    public delegate void GetNextAxisLabelEventHandler(object sender, GetNextAxisLabelEventArgs e);
    public delegate void GetLegendRectEventHandler(object sender, GetLegendRectEventArgs e);
    public delegate void GetLegendPosEventHandler(object sender, GetLegendPosEventArgs e);
    public delegate void GetLegendTextEventHandler(object sender, GetLegendTextEventArgs e);
    public delegate void GetAxesChartRectEventHandler(object sender, GetAxesChartRectEventArgs e);
    public delegate void GetLegendSizeEventHandler(object sender, GetLegendSizeEventArgs e);
    public delegate void ScrollModHandler(object sender, ScrollEventArgs e);
    public delegate void AllowScrollEventHandler(object sender, ScrollEventArgs e);

    /// <summary>
    /// An axis label's text, which handlers may change. Series is null and ValueIndex -1 for a
    /// label of the axis scale.
    /// </summary>
    public class GetAxisLabelEventArgs : EventArgs
    {
        public Series Series;
        public int ValueIndex;
        public string LabelText;

        public GetAxisLabelEventArgs(Series s, int valueIndex, string labelText)
        {
            Series = s;
            ValueIndex = valueIndex;
            LabelText = labelText;
        }
    }

    /// <summary>
    /// Asks for the value of label LabelIndex: a handler sets LabelValue and clears Stop, or
    /// leaves Stop set to end the labels.
    /// </summary>
    public class GetNextAxisLabelEventArgs : EventArgs
    {
        public int LabelIndex;
        public double LabelValue;
        public bool Stop = true;
    }

    public class GetLegendRectEventArgs : EventArgs
    {
        public Rectangle Rect;
    }

    /// <summary>
    /// Position of legend item Index: X of its text, Y of its line and XColor of its colour box.
    /// </summary>
    public class GetLegendPosEventArgs : EventArgs
    {
        public int Index;
        public double X;
        public double Y;
        public double XColor;
    }

    public class GetLegendTextEventArgs : EventArgs
    {
        public LegendStyles LegendStyle;
        public int Index;
        public string Text;
    }

    public class GetAxesChartRectEventArgs : EventArgs
    {
        public Rectangle AxesChartRect;
    }

    /// <summary>
    /// The legend's width, which handlers may change.
    /// </summary>
    public class GetLegendSizeEventArgs : EventArgs
    {
        public double Size;
    }

    /// <summary>
    /// A pan of Axis by Delta to Minimum and Maximum: AllowScroll handlers may clear
    /// AllowScroll, ScrollMod handlers may change the new Minimum and Maximum.
    /// </summary>
    public class ScrollEventArgs : EventArgs
    {
        public Axis Axis;
        public double Delta;
        public double Minimum;
        public double Maximum;
        public bool AllowScroll = true;
    }
}
