using System;
using System.Collections.Generic;

namespace Steema.TeeChart
{
    /// <summary>
    /// Zooming of the axes. Active can only be set while Allow is on; each start of a zoom keeps
    /// the axes' scales in History, and Undo goes back to the last of them.
    /// </summary>
    public class Zoom
    {
        private readonly Chart chart;
        private bool active;
        internal readonly Stack<Chart.AllAxisSavedScales> History = new Stack<Chart.AllAxisSavedScales>();
        public bool Allow = true;
        public ZoomDirections Direction = ZoomDirections.Both;

        public Zoom(Chart c)
        {
            chart = c;
        }

        public bool Active
        {
            get { return active; }
            set
            {
                if (value && Allow && !active)
                {
                    History.Push(chart.SaveScales());
                }

                active = value && Allow;
            }
        }

        /// <summary>
        /// Restores the scales from before the last zoom and raises UndoneZoom; without a zoom to
        /// undo it does nothing.
        /// </summary>
        public void Undo()
        {
            if (History.Count == 0)
            {
                return;
            }

            chart.RestoreScales(History.Pop());
            chart.Parent?.DoUndoneZoom(chart, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Panning of the axes by dragging, in the directions Allow gives. Activate starts a drag at
    /// a pixel, which each move then advances.
    /// </summary>
    public class Scroll
    {
        public ScrollModes Allow = ScrollModes.Both;
        public bool Active;
        internal int X;
        internal int Y;

        public void Activate(int x, int y)
        {
            Active = true;
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// How TChart paints and which touch gestures it takes.
    /// </summary>
    public class Touch
    {
        public TouchStyle Style = TouchStyle.Normal;
        public TouchOptions Options = TouchOptions.Pan | TouchOptions.Zoom;
    }
}
