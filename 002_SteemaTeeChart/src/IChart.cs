/*
 * Declares what the engine needs from the control that hosts it: the Android context and canvases,
 * the grids that layer series and tools, screen size, cursor, the graphics object, and hooks that
 * let the control change values the engine has worked out. Many hooks take ref parameters. The
 * engine passes in its own value and uses whatever comes back, as Legend.Layout does with legend
 * text, width and rectangle, and Legend.Draw does with each item's position. The shown callers
 * reach the control through chart.Parent and skip the hook when it is null, so the defaults stand.
 */
using System;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Xamarin.Forms;

namespace Steema.TeeChart
{
    /// <summary>
    /// The control that hosts a Chart (TChart on Android). The engine calls it for its graphics,
    /// to repaint, and at each step of a paint or a click, so the control can raise its events.
    /// </summary>
    public interface IChart
    {
        Android.Content.Context Context { get; }
        ICanvas AfterDrawCanvas { get; set; }
        ICanvas BeforeDrawSeriesCanvas { get; set; }
        IGrid RootElement { get; set; }
        IGrid SeriesGrid { get; set; }
        IGrid ToolsAxisGrid { get; set; }
        IGrid ToolsGrid { get; set; }
        bool IsAfterDraw { get; }
        bool IsDesignMode { get; }

        void SetGraphics(Graphics3D g);
        Graphics3D GetGraphics();
        void SetChart(Chart c);
        void DrawBackColor(Graphics3D g);
        void DoBeforeDraw();
        void DoBeforeDrawAxes();
        void DoBeforeDrawSeries();
        void DoAfterDraw();
        int GetScreenHeight();
        int GetScreenWidth();
        bool CheckClickSeries();
        void DoClickSeries(object sender, Series s, int valueIndex, MouseEventArgs e);
        bool DoAllowScroll(Axis a, double Delta, ref double Min, ref double Max);
        bool DoScrollMod(Axis a, double Delta, ref double Min, ref double Max);
        void AssignScrollMod(bool addMethod, ScrollModHandler handler);
        bool CheckGetAxisLabelAssigned();
        bool CheckGetNextAxisLabelAssigned();
        void DoGetAxisLabel(object sender, Series s, int valueIndex, ref string labelText);
        void AssignGetAxisLabel(bool addMethod, GetAxisLabelEventHandler handler);
        void DoGetNextAxisLabel(object sender, int labelIndex, ref double labelValue, ref bool Stop);
        void DoGetAxesChartRect(object sender, ref Rectangle rect);
        /// <summary>
        /// Legend.Layout passes the width it measured (widest text plus one font height plus 12),
        /// and the value given back becomes the legend box width.
        /// </summary>
        void DoGetLegendSize(object sender, ref double size);
        /// <summary>
        /// Called after the size hook with the box placed at the right edge. The rectangle given
        /// back becomes ShapeBounds, and the area left for the rest of the chart ends 6 pixels to
        /// its left.
        /// </summary>
        void DoGetLegendRectangle(object sender, ref Rectangle rect);
        /// <summary>
        /// Legend.Draw calls this once per item with the text position and the symbol's x, then
        /// draws the symbol at XColor and the text at X, Y.
        /// </summary>
        void DoGetLegendPos(object sender, int index, ref double X, ref double Y, ref double XColor);
        /// <summary>
        /// Called once per legend item, with Index counting from 0 within the chosen style. The
        /// returned Text replaces the item's text, and an empty result still keeps its row.
        /// </summary>
        void DoGetLegendText(object sender, LegendStyles LegendStyle, int Index, ref string Text);
        void DoClickAxis(Axis a, MouseEventArgs e);
        void CheckBackground(object sender, MouseEventArgs e, bool IsDoubleClick);
        void CheckTitle(Title ATitle, MouseEventArgs e);
        void DoClickLegend(object sender, MouseEventArgs e);
        void DoScroll(object sender, EventArgs e);
        void DoZoomed(object sender, EventArgs e);
        /// <summary>
        /// Zoom.Undo raises this with the chart as sender, after restoring the scales, and only
        /// when there was a zoom to undo.
        /// </summary>
        void DoUndoneZoom(object sender, EventArgs e);
        void DoSetControlStyle();
        void DoInvalidate();
        void RefreshControl();
        Drawing.Cursor GetCursor();
        void SetCursor(Drawing.Cursor c);
        object FindParentForm();
        Point PointToScreen(Point p);
        bool IsWebForm();
    }
}
