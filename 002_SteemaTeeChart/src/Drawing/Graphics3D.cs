using System;
using Xamarin.Forms;

namespace Steema.TeeChart.Drawing
{
    /// <summary>
    /// Base of the drawing backends. It holds the current pen, brush, font and text alignment,
    /// projects 3D points onto the canvas from the chart's Aspect (set up by InitWindow), and
    /// builds walls, cubes, arrows and 3D text from the 2D primitives that a backend such as
    /// Graphics3DAndroid draws. Colours and rectangles stay in Xamarin.Forms types; the backend
    /// converts them.
    /// </summary>
    public abstract class Graphics3D
    {
        protected internal Chart chart;
        public Point[] IPoints = new Point[4];
        public Geometry oldRegion = PathGeometry.Empty;
        public bool hasClipRegion;
        /// <summary>
        /// True until ShowImage presents a paint; Changed sets it again.
        /// </summary>
        public bool Dirty = true;
        public CanvasType CanvasType = CanvasType.Graphics;
        public ChartPen Pen;
        public ChartBrush Brush;
        public ChartFont Font;
        public TextAlignment TextAlign = TextAlignment.Start;

        private object canvas;
        private Aspect aspect;
        private bool noRotation;
        private double orthoX, orthoY, sinR, cosR, sinE, cosE, xCenter, yCenter, zCenter;

        protected Graphics3D(Chart c)
        {
            chart = c;
            DisposeObj();
        }

        /// <summary>
        /// Depth of the chart in pixels, as InitWindow received it.
        /// </summary>
        public int Depth { get; private set; }

        public bool Is3D
        {
            get { return aspect != null && aspect.View3D; }
        }

        /// <summary>
        /// Text line height in pixels for the current font.
        /// </summary>
        public int FontHeight
        {
            get { return System.Drawing.AUtils.SizeToDIP(Font.chart, Font.Size) * 5 / 4; }
        }

        public void SetCanvas<T>(T c)
        {
            canvas = c;
        }

        /// <summary>
        /// Sets up the projection for one paint: r is the front plane and MaxDepth the depth.
        /// </summary>
        public virtual void InitWindow(Aspect a, Rectangle r, int MaxDepth)
        {
            aspect = a;
            Depth = MaxDepth;
            noRotation = false;
            double ortho = a.OrthoAngle * Math.PI / 180;
            orthoX = Math.Cos(ortho);
            orthoY = Math.Sin(ortho);
            sinR = Math.Sin(a.Rotation * Math.PI / 180);
            cosR = Math.Cos(a.Rotation * Math.PI / 180);
            Elevate(a.Elevation);
            xCenter = r.Center.X;
            yCenter = r.Center.Y;
            zCenter = MaxDepth / 2.0;
        }

        /// <summary>
        /// Projects x, y at depth z. Orthogonal views shift deeper points along OrthoAngle; rotated
        /// views turn them around the chart's centre by Rotation and Elevation.
        /// </summary>
        public void Calc3DPos(ref double x, ref double y, double z)
        {
            if (!Is3D)
            {
                return;
            }

            if (aspect.Orthogonal || noRotation)
            {
                x += z * orthoX;
                y -= z * orthoY;
                return;
            }

            double dx = x - xCenter;
            double dz = z - zCenter;
            double z1 = dx * sinR + dz * cosR;
            x = xCenter + dx * cosR - dz * sinR;
            y = yCenter + (y - yCenter) * cosE + z1 * sinE;
        }

        public virtual void Calc3DPos(ref PointDouble p, double x, double y, double z)
        {
            Calc3DPos(ref x, ref y, z);
            p = new PointDouble(x, y);
        }

        public virtual void Calc3DPos(ref Point p, double x, double y, double z)
        {
            Calc3DPos(ref x, ref y, z);
            p = new Point(x, y);
        }

        public virtual Point Calculate3DPosition(double x, double y, double z)
        {
            Calc3DPos(ref x, ref y, z);
            return new Point(x, y);
        }

        /// <summary>
        /// The inverse of Calc3DPos: the point at depth z that projects onto x, y.
        /// </summary>
        public virtual void Calculate2DPosition(ref double x, ref double y, double z)
        {
            if (!Is3D)
            {
                return;
            }

            if (aspect.Orthogonal || noRotation)
            {
                x -= z * orthoX;
                y += z * orthoY;
                return;
            }

            double dz = z - zCenter;
            double dx = (x - xCenter + dz * sinR) / cosR;
            double z1 = dx * sinR + dz * cosR;
            x = xCenter + dx;
            y = yCenter + (y - yCenter - z1 * sinE) / cosE;
        }

        /// <summary>
        /// Projects with the orthogonal angle only, until the next InitWindow.
        /// </summary>
        public virtual void DisableRotation()
        {
            noRotation = true;
        }

        /// <summary>
        /// Sets the elevation angle of the projection in degrees.
        /// </summary>
        public virtual void Elevate(int angle)
        {
            sinE = Math.Sin(angle * Math.PI / 180);
            cosE = Math.Cos(angle * Math.PI / 180);
        }

        /// <summary>
        /// Starts drawing with fresh default pen, brush and font.
        /// </summary>
        public virtual void DisposeObj()
        {
            Pen = new ChartPen(chart, Color.Black);
            Brush = new ChartBrush(chart, Color.White);
            Font = new ChartFont(chart, 10);
        }

        public virtual void ShowImage()
        {
            Dirty = false;
        }

        public virtual void Changed(object o)
        {
            Dirty = true;
        }

        /// <summary>
        /// A canvas draws entities directly, so the visual is handed back as it is.
        /// </summary>
        public virtual object BeginEntity(string Entity, object Visual, Transform Transform)
        {
            return Visual;
        }

        public Rectangle PolygonRect(Point[] p)
        {
            double left = p[0].X, top = p[0].Y, right = left, bottom = top;
            foreach (Point q in p)
            {
                left = Math.Min(left, q.X);
                top = Math.Min(top, q.Y);
                right = Math.Max(right, q.X);
                bottom = Math.Max(bottom, q.Y);
            }

            return Utils.FromLTRB(left, top, right, bottom);
        }

        public Rectangle PolygonBounds(Point[] p)
        {
            return PolygonRect(p);
        }

        /// <summary>
        /// Gives a rectangle with non-negative width and height covering the same area.
        /// </summary>
        public Rectangle CorrectRectangle(Rectangle r)
        {
            return Utils.FromLTRB(Math.Min(r.Left, r.Right), Math.Min(r.Top, r.Bottom), Math.Max(r.Left, r.Right), Math.Max(r.Top, r.Bottom));
        }

        public void TextOut(double x, double y, string text)
        {
            DoDrawString(x, y, text, new ChartBrush(chart, Font.Color));
        }

        public void TextOut(double x, double y, double z, string text)
        {
            Calc3DPos(ref x, ref y, z);
            TextOut(x, y, text);
        }

        public double TextWidth(string text)
        {
            return MeasureString(Font, text).Width;
        }

        public void Line(Point a, Point b)
        {
            Line(a.X, a.Y, b.X, b.Y);
        }

        public void LineWithZ(double x0, double y0, double x1, double y1, double z)
        {
            Line(Calculate3DPosition(x0, y0, z), Calculate3DPosition(x1, y1, z));
        }

        /// <summary>
        /// The projected polygon through four points at their depths, kept in IPoints.
        /// </summary>
        private void Plane(double x0, double y0, double z0, double x1, double y1, double z1, double x2, double y2, double z2, double x3, double y3, double z3)
        {
            IPoints[0] = Calculate3DPosition(x0, y0, z0);
            IPoints[1] = Calculate3DPosition(x1, y1, z1);
            IPoints[2] = Calculate3DPosition(x2, y2, z2);
            IPoints[3] = Calculate3DPosition(x3, y3, z3);
            Polygon((Point[])IPoints.Clone());
        }

        public void RectangleWithZ(Rectangle r, double z)
        {
            if (Is3D)
            {
                Plane(r.Left, r.Top, z, r.Right, r.Top, z, r.Right, r.Bottom, z, r.Left, r.Bottom, z);
            }
            else
            {
                Rectangle(r);
            }
        }

        /// <summary>
        /// Horizontal plane at height y between depths z0 and z1.
        /// </summary>
        public void RectangleY(double left, double y, double right, double z0, double z1)
        {
            Plane(left, y, z0, right, y, z0, right, y, z1, left, y, z1);
        }

        /// <summary>
        /// Vertical side plane at x between depths z0 and z1.
        /// </summary>
        public void RectangleZ(double x, double top, double bottom, double z0, double z1)
        {
            Plane(x, top, z0, x, top, z1, x, bottom, z1, x, bottom, z0);
        }

        /// <summary>
        /// A box from z0 to z1: the side and the top or bottom that the projection shows, darker
        /// when darkSides, then the front.
        /// </summary>
        public virtual void Cube(double left, double top, double right, double bottom, double z0, double z1, bool darkSides)
        {
            if (Is3D)
            {
                Color c = Brush.Color;
                Point front = Calculate3DPosition(left, top, z0);
                Point back = Calculate3DPosition(left, top, z1);
                Brush.Color = darkSides ? c.AddLuminosity(-0.1) : c;
                RectangleY(left, back.Y < front.Y ? top : bottom, right, z0, z1);
                Brush.Color = darkSides ? c.AddLuminosity(-0.2) : c;
                RectangleZ(back.X > front.X ? right : left, top, bottom, z0, z1);
                Brush.Color = c;
            }

            RectangleWithZ(Utils.FromLTRB(left, top, right, bottom), z0);
        }

        /// <summary>
        /// A cylinder drawn as its front face and its top (or right end) ellipse.
        /// </summary>
        public virtual void Cylinder(bool vertical, Rectangle r, double z0, double z1, bool darkSides)
        {
            RectangleWithZ(r, z0);
            Point a = vertical ? Calculate3DPosition(r.Left, r.Top, z0) : Calculate3DPosition(r.Right, r.Top, z0);
            Point b = vertical ? Calculate3DPosition(r.Right, r.Top, z1) : Calculate3DPosition(r.Right, r.Bottom, z1);
            Rectangle end = CorrectRectangle(Utils.FromLTRB(a.X, a.Y, b.X, b.Y));
            Ellipse(end.Left, end.Top - (vertical ? 2 : 0), end.Right + (vertical ? 0 : 2), end.Bottom + (vertical ? 2 : 0));
        }

        /// <summary>
        /// A cone drawn as its middle section: the base spans r and the tip is conePercent of it.
        /// </summary>
        public virtual void Cone(bool vertical, Rectangle r, double z0, double z1, bool darkSides, int conePercent)
        {
            double z = (z0 + z1) / 2;
            double tip = (vertical ? r.Width : r.Height) * conePercent / 200.0;
            if (vertical)
            {
                Plane(r.Left, r.Bottom, z, r.Right, r.Bottom, z, r.Center.X + tip, r.Top, z, r.Center.X - tip, r.Top, z);
            }
            else
            {
                Plane(r.Left, r.Top, z, r.Right, r.Center.Y - tip, z, r.Right, r.Center.Y + tip, z, r.Left, r.Bottom, z);
            }
        }

        /// <summary>
        /// Clips to the bounds of the projected box.
        /// </summary>
        public virtual void ClipCube(Rectangle rect, int minZ, int maxZ)
        {
            Point a = Calculate3DPosition(rect.Left, rect.Bottom, minZ);
            Point b = Calculate3DPosition(rect.Right, rect.Top, maxZ);
            ClipRectangle(PolygonRect(new[] { a, b, Calculate3DPosition(rect.Right, rect.Bottom, minZ), Calculate3DPosition(rect.Left, rect.Top, maxZ) }));
        }

        /// <summary>
        /// A line from FromPoint to ToPoint at depth Z ending in a head ArrowWidth wide and
        /// ArrowHeight long, filled with the brush when Filled.
        /// </summary>
        public virtual void Arrow(bool Filled, Point FromPoint, Point ToPoint, double ArrowWidth, double ArrowHeight, double Z)
        {
            Point from = Calculate3DPosition(FromPoint.X, FromPoint.Y, Z);
            Point to = Calculate3DPosition(ToPoint.X, ToPoint.Y, Z);
            double length = Math.Max(1, Math.Sqrt((to.X - from.X) * (to.X - from.X) + (to.Y - from.Y) * (to.Y - from.Y)));
            double ux = (to.X - from.X) / length, uy = (to.Y - from.Y) / length;
            Point head = new Point(to.X - ux * ArrowHeight, to.Y - uy * ArrowHeight);
            Point[] p = { to, new Point(head.X - uy * ArrowWidth / 2, head.Y + ux * ArrowWidth / 2), new Point(head.X + uy * ArrowWidth / 2, head.Y - ux * ArrowWidth / 2) };
            Line(from.X, from.Y, head.X, head.Y);
            if (Filled)
            {
                Polygon(p);
            }
            else
            {
                Polyline(p[1], p[0], p[2]);
            }
        }

        public virtual void Arrow(bool Filled, Point FromPoint, Point ToPoint, double ArrowWidth, double ArrowHeight, double Z, double ArrowPercent)
        {
            Arrow(Filled, FromPoint, ToPoint, ArrowWidth * ArrowPercent / 100, ArrowHeight * ArrowPercent / 100, Z);
        }

        public virtual void DrawBeziers(double z, params Point[] p)
        {
            Point[] projected = new Point[p.Length];
            for (int i = 0; i < p.Length; i++)
            {
                projected[i] = Calculate3DPosition(p[i].X, p[i].Y, z);
            }

            DrawBeziers(projected);
        }

        public abstract Point[] RotateRectangle(Rectangle rect, int angle, Point center);
        public abstract Size RotatedTextSize(double angle, Size size);
        public abstract void MoveTo(double x, double y);
        public abstract void LineTo(double x, double y);
        public abstract void Line(double x0, double y0, double x1, double y1);
        protected abstract void Line(ChartPen p, Point a, Point b);
        public abstract void HorizontalLine(double left, double right, double y);
        public abstract void VerticalLine(double x, double top, double bottom);
        public abstract void Arc(double x1, double y1, double x2, double y2, float startAngle, float sweepAngle);
        public abstract void Arc(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4);
        public abstract void Ellipse(double x1, double y1, double x2, double y2);
        public abstract void TransparentEllipse(double x1, double y1, double x2, double y2);
        public abstract void EraseBackground(int left, int top, int right, int bottom);
        public abstract void FillRegion(Brush aBrush, Brush pen, Geometry aRegion);
        public abstract void Rectangle(Rectangle r);
        public abstract void Polygon(params PointDouble[] p);
        public abstract void Polygon(params Point[] p);
        public abstract void Polyline(params Point[] p);
        public abstract void DrawBeziers(params Point[] p);
        public abstract void Pixel(double x, double y, double z, Color color);
        public abstract void RotateLabel(double x, double y, string text, double rotDegree);
        protected abstract void DoDrawString(double x, double y, string text, ChartBrush aBrush);
        public abstract Size MeasureString(ChartFont f, string text);
        public abstract void Draw(double x, double y, Image image);
        public abstract void Draw(Rectangle destRect, Rectangle srcRect, Image image, bool transparent);
        public abstract void Draw(Rectangle destRect, Rectangle srcRect, Image image, int transparency);
        public abstract void PrepareDrawImage();
        public abstract void ClipRectangle(Rectangle r);
        public abstract void ClipEllipse(Rectangle r);
        public abstract void ClipPolygon(params Point[] p);
        public abstract void SetClipRegion(Geometry aRegion);
        public abstract void SetClipRegion(Geometry region, bool intersect);
        public abstract void UnClip();
        public abstract void ClearClipRegions();
        public abstract void SetRotationTransform(ref Point center, double angle);
        public abstract void ResetTransform();
    }
}
