using System;
using Xamarin.Forms;

namespace Steema.TeeChart.Drawing
{
    /// <summary>
    /// Line settings: colour, width, visibility and end cap. GetHashCode is built from those
    /// values, because Graphics3DAndroid caches one Android paint per hash.
    /// </summary>
    public class ChartPen
    {
        internal Chart chart;
        public bool bVisible = true;
        public Color Color;
        public double Width = 1;
        public PenLineCap EndCap = PenLineCap.Flat;

        public ChartPen(Chart c, Color color)
        {
            chart = c;
            Color = color;
        }

        public bool Visible
        {
            get { return bVisible; }
            set { bVisible = value; }
        }

        public Color GetColor()
        {
            return Color;
        }

        public override int GetHashCode()
        {
            return Utils.GetHashCode(1, new object[] { Color, Width, bVisible, EndCap });
        }
    }

    /// <summary>
    /// A ChartPen with a length, for axis ticks.
    /// </summary>
    public class TicksPen : ChartPen
    {
        public int Length = 4;

        public TicksPen(Chart c) : base(c, Color.Black)
        {
        }
    }

    /// <summary>
    /// The plain fill colour, base of ChartBrush.
    /// </summary>
    public class Brush
    {
        public Color Color = Color.White;
    }

    /// <summary>
    /// Fill settings: colour, gradient and image. GetHashCode is built from the values that change
    /// the Android paint, which Graphics3DAndroid caches per hash.
    /// </summary>
    public class ChartBrush : Brush
    {
        internal Chart chart;
        public bool Visible = true;
        public bool Solid = true;
        public Gradient Gradient = new Gradient();
        public Image Image;
        public ImageMode ImageMode = ImageMode.Stretch;
        public bool ImageTransparent;

        public ChartBrush(Chart c, Color color)
        {
            chart = c;
            Color = color;
        }

        public bool GradientVisible
        {
            get { return Gradient.Visible; }
        }

        public override int GetHashCode()
        {
            return Utils.GetHashCode(2, new object[] { Color, Visible, Solid, Gradient.Visible, Gradient.GetHashCode(), Image });
        }
    }

    /// <summary>
    /// Text settings. Size is in device-independent units; AUtils converts it with the display
    /// density of the chart's control.
    /// </summary>
    public class ChartFont
    {
        internal Chart chart;
        public string Name = "sans-serif";
        public int Size;
        public Color Color = Color.Black;
        public bool Bold;
        public bool Italic;

        public ChartFont(Chart c, int size)
        {
            chart = c;
            Size = size;
        }

        public override int GetHashCode()
        {
            return Utils.GetHashCode(3, new object[] { Name, Size, Color, Bold, Italic });
        }
    }

    /// <summary>
    /// Gradient fill. Graphics3DAndroid turns Direction into StartPoint and EndPoint, and fills
    /// RadialCenter and the radii for radial gradients.
    /// </summary>
    public class Gradient
    {
        public bool Visible;
        public GradientDirection Direction = GradientDirection.Vertical;
        public Color StartColor = Color.White;
        public Color MiddleColor = Color.LightGray;
        public Color EndColor = Color.Gray;
        public bool UseMiddle;
        public Point StartPoint;
        public Point EndPoint;
        public Point RadialCenter;
        public double RadiusX;
        public double RadiusY;
        public int Transparency;

        public override int GetHashCode()
        {
            return Utils.GetHashCode(4, new object[] { Direction, StartColor, MiddleColor, EndColor, UseMiddle, Transparency });
        }
    }

    /// <summary>
    /// A point with double coordinates.
    /// </summary>
    public struct PointDouble
    {
        public double X;
        public double Y;

        public PointDouble(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// A clip region, held as its bounding rectangle.
    /// </summary>
    public class Geometry
    {
        public Rectangle Rect;

        public Geometry(Rectangle r)
        {
            Rect = r;
        }

        public override bool Equals(object obj)
        {
            return obj is Geometry g && g.Rect == Rect;
        }

        public override int GetHashCode()
        {
            return Rect.GetHashCode();
        }
    }

    /// <summary>
    /// A region built from a path. Empty is the region a paint starts with.
    /// </summary>
    public class PathGeometry : Geometry
    {
        public static readonly PathGeometry Empty = new PathGeometry(Utils.EmptyRectangle);

        public PathGeometry(Rectangle r) : base(r)
        {
        }
    }

    /// <summary>
    /// A transform handed to BeginEntity; a canvas backend draws entities without one.
    /// </summary>
    public class Transform
    {
    }

    /// <summary>
    /// The engine's cursor, as mouse handling hands it on.
    /// </summary>
    public class Cursor
    {
    }

    /// <summary>
    /// Pointer position, button and movement of a touch or mouse event.
    /// </summary>
    public class MouseEventArgs : EventArgs
    {
        public MouseButtons Button;
        public int Clicks;
        public int X;
        public int Y;
        public int Delta;
        public int DeltaX;
        public int DeltaY;

        public MouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta) : this(button, clicks, x, y, delta, 0, 0)
        {
        }

        public MouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta, int deltaX, int deltaY)
        {
            Button = button;
            Clicks = clicks;
            X = x;
            Y = y;
            Delta = delta;
            DeltaX = deltaX;
            DeltaY = deltaY;
        }
    }

    /// <summary>
    /// Slots of IChart for platform canvases and grids; a control only stores them.
    /// </summary>
    public interface ICanvas
    {
    }

    public interface IGrid
    {
    }

    public enum PenLineCap
    {
        Flat,
        Square,
        Round
    }

    public enum ImageMode
    {
        Normal,
        Stretch,
        Tile,
        Center
    }

    /// <summary>
    /// None marks a graphics object that cannot draw, which TChart replaces with a new one.
    /// </summary>
    public enum CanvasType
    {
        None,
        Graphics
    }

    public enum MouseButtons
    {
        None,
        Left,
        Right,
        Middle,
        XButton1,
        XButton2
    }
}
