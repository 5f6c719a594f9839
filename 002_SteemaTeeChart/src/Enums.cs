using System;

namespace Steema.TeeChart
{
    /// <summary>
    /// How TChart paints and takes touches: Normal paints on the view and pans, zooms and rotates
    /// the chart; Touched shows a bitmap of it that the fingers move and scale; Surface paints
    /// through a ChartSurfaceView loop.
    /// </summary>
    public enum TouchStyle
    {
        Normal,
        Touched,
        Surface
    }

    [Flags]
    public enum TouchOptions
    {
        None = 0,
        Pan = 1,
        Zoom = 2
    }

    public enum ZoomDirections
    {
        Both,
        Horizontal,
        Vertical,
        None
    }

    public enum ScrollModes
    {
        Both,
        Horizontal,
        Vertical,
        None
    }

    public enum MouseEventKinds
    {
        Down,
        Move,
        Up
    }

    /// <summary>
    /// Auto shows the values of a lone series and the series' titles otherwise.
    /// </summary>
    public enum LegendStyles
    {
        Auto,
        Series,
        Values
    }

    public enum BevelStyles
    {
        None,
        Lowered,
        Raised
    }

    public enum GradientDirection
    {
        Vertical,
        Horizontal,
        FromBottom,
        FromRight,
        FromBottomRight,
        FromTopRight,
        BottomRight,
        TopLeft,
        Radial
    }

    public enum ThemeType
    {
        Default,
        Dark
    }
}
