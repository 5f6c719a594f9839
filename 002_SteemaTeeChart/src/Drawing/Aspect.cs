namespace Steema.TeeChart.Drawing
{
    /// <summary>
    /// 3D view settings. With View3D the chart gets depth (Chart3DPercent of its smaller side);
    /// Orthogonal projects depth along OrthoAngle, otherwise Rotation and Elevation turn the chart
    /// around its centre. Changes repaint the chart.
    /// </summary>
    public class Aspect
    {
        private readonly Chart chart;
        private bool view3D = true;
        private bool orthogonal = true;
        private int rotation = 345;
        private int elevation = 345;

        public int Chart3DPercent = 15;
        public int OrthoAngle = 45;

        public Aspect(Chart c)
        {
            chart = c;
        }

        public bool View3D
        {
            get { return view3D; }
            set { view3D = value; chart.Invalidate(); }
        }

        public bool Orthogonal
        {
            get { return orthogonal; }
            set { orthogonal = value; chart.Invalidate(); }
        }

        /// <summary>
        /// Degrees around the vertical axis, kept within 0 to 359.
        /// </summary>
        public int Rotation
        {
            get { return rotation; }
            set { rotation = ((value % 360) + 360) % 360; chart.Invalidate(); }
        }

        /// <summary>
        /// Degrees around the horizontal axis, kept within 0 to 359.
        /// </summary>
        public int Elevation
        {
            get { return elevation; }
            set { elevation = ((value % 360) + 360) % 360; chart.Invalidate(); }
        }
    }
}
