using System.Collections.ObjectModel;
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Tools
{
    /// <summary>
    /// A tool that takes part in the chart's mouse and touch events while Active.
    /// </summary>
    public abstract class Tool
    {
        public bool Active = true;

        public Chart Chart { get; internal set; }

        protected internal abstract void DoMouseEvent(MouseEventKinds kind, MouseEventArgs e, ref Cursor c);
    }

    /// <summary>
    /// The chart's tools. Adding one makes it a listener of the chart's mouse events.
    /// </summary>
    public class ToolsCollection : Collection<Tool>
    {
        private readonly Chart chart;

        public ToolsCollection(Chart c)
        {
            chart = c;
        }

        protected override void InsertItem(int index, Tool item)
        {
            item.Chart = chart;
            chart.Listeners.Add(item);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            chart.Listeners.Remove(this[index]);
            base.RemoveItem(index);
        }
    }

    /// <summary>
    /// Turns a 3D chart with a drag: from the pointer's position at Down, each pixel right adds a
    /// degree of Rotation and each pixel up a degree of Elevation.
    /// </summary>
    public class Rotate : Tool
    {
        private int startX;
        private int startY;
        private int startRotation;
        private int startElevation;
        private bool dragging;

        protected internal override void DoMouseEvent(MouseEventKinds kind, MouseEventArgs e, ref Cursor c)
        {
            Aspect aspect = Chart.Aspect;
            if (!aspect.View3D)
            {
                return;
            }

            if (kind == MouseEventKinds.Down)
            {
                startX = e.X;
                startY = e.Y;
                startRotation = aspect.Rotation;
                startElevation = aspect.Elevation;
                dragging = true;
            }
            else if (kind == MouseEventKinds.Move && dragging)
            {
                aspect.Orthogonal = false;
                aspect.Rotation = startRotation + e.X - startX;
                aspect.Elevation = startElevation + startY - e.Y;
            }
            else
            {
                dragging = false;
            }
        }
    }
}
