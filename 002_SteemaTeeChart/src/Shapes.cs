/*
 * Lays out and paints the chart's boxes: titles, legend, background panel and walls. Layout runs
 * before Draw. Title.Layout and Legend.Layout each take a rectangle by ref, set ShapeBounds and
 * shrink the rectangle so the parts laid out after them get the rest. Their Draw methods paint
 * nothing while ShapeBounds is empty. Titles, legend and panel fill through Shape.DrawShape, which
 * sets the Graphics3D pen and brush before drawing. Panel bevels and the walls set pen and brush
 * themselves before each line or face.
 */
using System.Collections.Generic;
using System.Linq;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Xamarin.Forms;

namespace Steema.TeeChart
{
    /// <summary>
    /// A framed, filled box of the chart with a font. ShapeBounds is where the last paint put it,
    /// which clicks are tested against.
    /// </summary>
    public class Shape
    {
        /// <summary>
        /// Owner passed to each new pen, brush and font. SeriesMarks passes null, and the
        /// Series.Chart setter fills it in later.
        /// </summary>
        internal Chart chart;
        public bool Visible = true;
        public bool Transparent;
        public ChartPen Pen;
        public ChartBrush Brush;
        public ChartFont Font;
        /// <summary>
        /// Title and Legend reset this to empty at the start of each layout, so a hidden box draws
        /// nothing and its old place is not clicked.
        /// </summary>
        public Rectangle ShapeBounds;

        public Shape(Chart c)
        {
            chart = c;
            Pen = new ChartPen(c, Color.Black);
            Brush = new ChartBrush(c, Color.White);
            Font = new ChartFont(c, 8);
        }

        /// <summary>
        /// Kept in the brush, so Color and Brush.Color are one value. Panel.Draw tests its alpha to
        /// decide whether to fill.
        /// </summary>
        public Color Color
        {
            get { return Brush.Color; }
            set { Brush.Color = value; }
        }

        public Gradient Gradient
        {
            get { return Brush.Gradient; }
        }

        /// <summary>
        /// Taken from the last layout, so it is 0 while the shape is hidden or not yet laid out.
        /// </summary>
        public double Height
        {
            get { return ShapeBounds.Height; }
        }

        /// <summary>
        /// Fills r with the brush unless Transparent, and frames it with a visible pen.
        /// </summary>
        internal void DrawShape(Graphics3D g, Rectangle r)
        {
            g.Pen = Pen;
            // A transparent shape gets a throwaway brush with Visible off rather than changing
            // Brush, so the shape's own brush settings stay intact while Pen is still set for the
            // frame.
            g.Brush = Transparent ? new ChartBrush(chart, Color) { Visible = false } : Brush;
            g.Rectangle(r);
        }
    }

    /// <summary>
    /// Centred lines of text at the top (Header) or bottom (Footer) of the chart.
    /// </summary>
    public class Title : Shape
    {
        private readonly bool top;
        public string Text = "";

        public Title(Chart c, bool top, int fontSize) : base(c)
        {
            this.top = top;
            // Titles start transparent and unframed, so only the navy text shows until these are
            // changed.
            Transparent = true;
            Pen.Visible = false;
            Font.Size = fontSize;
            Font.Color = Color.Navy;
        }

        /// <summary>
        /// Takes the title's height from the top or bottom of r.
        /// </summary>
        internal void Layout(Graphics3D g, ref Rectangle r)
        {
            ShapeBounds = Utils.EmptyRectangle;
            // A hidden or empty title keeps the empty ShapeBounds set above and leaves r alone, so
            // it takes no room.
            if (!Visible || Text.IsNullOrEmpty())
            {
                return;
            }

            g.Font = Font;
            string[] lines = Text.Split(Utils.NewLine);
            // Width is the widest line plus 4, and height is one font height per line plus 2. For
            // example, two lines at font height 12 give a height of 26.
            double width = lines.Max(l => g.TextWidth(l)) + 4;
            double height = g.FontHeight * lines.Length + 2;
            // Centred on r horizontally, 2 pixels inside its top or bottom edge.
            ShapeBounds = new Rectangle(r.Center.X - width / 2, top ? r.Top + 2 : r.Bottom - height - 2, width, height);
            if (top)
            {
                // A header moves r's top down by its height plus 4 (2 above, 2 below). For
                // example, r.Top 0 and height 26 give a new top of 30.
                r = Utils.FromLTRB(r.Left, r.Top + height + 4, r.Right, r.Bottom);
            }
            else
            {
                // A footer keeps r.Top and pulls only the bottom up by the same amount.
                r.Bottom -= height + 4;
            }
        }

        internal void Draw(Graphics3D g)
        {
            if (ShapeBounds.IsEmpty)
            {
                return;
            }

            DrawShape(g, ShapeBounds);
            g.Font = Font;
            g.TextAlign = TextAlignment.Center;
            string[] lines = Text.Split(Utils.NewLine);
            for (int i = 0; i < lines.Length; i++)
            {
                // Each line sits one font height below the one before, starting 1 pixel under the
                // box top, which matches the 2 pixels of padding added in Layout.
                g.TextOut(ShapeBounds.Center.X, ShapeBounds.Top + 1 + i * g.FontHeight, lines[i]);
            }
        }
    }

    public class Header : Title
    {
        public Header(Chart c, int fontSize) : base(c, true, fontSize)
        {
        }
    }

    public class Footer : Title
    {
        public Footer(Chart c, int fontSize) : base(c, false, fontSize)
        {
        }
    }

    public class Bevel
    {
        public BevelStyles Inner = BevelStyles.None;
        public BevelStyles Outer = BevelStyles.Raised;
        public int Width = 2;
    }

    /// <summary>
    /// The chart's background: its colour or gradient (none when the colour is transparent) and
    /// the outer and inner bevels.
    /// </summary>
    public class Panel : Shape
    {
        public Bevel Bevel = new Bevel();

        public Panel(Chart c) : base(c)
        {
            Pen.Visible = false;
            Color = Color.FromRgb(240, 240, 240);
            Gradient.Visible = true;
            Gradient.StartColor = Color.White;
            Gradient.EndColor = Color.FromRgb(208, 208, 224);
        }

        internal void Draw(Graphics3D g, Rectangle r)
        {
            ShapeBounds = r;
            // A colour with zero alpha skips the fill but not the bevels, so a transparent panel
            // still shows its frame.
            if (Color.A > 0)
            {
                DrawShape(g, r);
            }

            // The outer bevel is drawn on the full rectangle and the inner one inside what it
            // leaves, so they never overlap. With Width 2 and both styles set, the inner bevel
            // starts 2 pixels in on each side.
            DrawBevel(g, DrawBevel(g, r, Bevel.Outer), Bevel.Inner);
        }

        /// <summary>
        /// Draws a bevel inside r, light at the top left when raised, and gives the rectangle
        /// left inside it.
        /// </summary>
        private Rectangle DrawBevel(Graphics3D g, Rectangle r, BevelStyles style)
        {
            if (style == BevelStyles.None)
            {
                return r;
            }

            Color light = Color.White, dark = Color.Gray;
            // Each pass draws a one-pixel ring and then moves one pixel in, so Width rings stack
            // inward. Any style other than Raised swaps the light and dark sides.
            for (int i = 0; i < Bevel.Width; i++)
            {
                g.Pen = new ChartPen(chart, style == BevelStyles.Raised ? light : dark);
                g.Line(r.Left, r.Bottom - 1, r.Left, r.Top);
                g.Line(r.Left, r.Top, r.Right - 1, r.Top);
                g.Pen = new ChartPen(chart, style == BevelStyles.Raised ? dark : light);
                // Right and bottom edges use Right - 1 and Bottom - 1 so the ring stays inside r.
                g.Line(r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
                g.Line(r.Right - 1, r.Bottom - 1, r.Left, r.Bottom - 1);
                r = r.Inflate(-1, -1);
            }

            return r;
        }
    }

    /// <summary>
    /// A box on the right of the chart with a coloured line for each value of a lone series, or
    /// for each series. Series whose Legend is hidden are left out. Texts, size, place and item
    /// positions pass through the IChart hooks.
    /// </summary>
    public class Legend : Shape
    {
        public LegendStyles LegendStyle = LegendStyles.Auto;
        /// <summary>
        /// Filled by Layout and read by Draw, so Draw shows the items of the last layout. Texts and
        /// colors are always added together, so they have the same count.
        /// </summary>
        private readonly List<string> texts = new List<string>();
        private readonly List<Color> colors = new List<Color>();
        private double itemHeight;

        public Legend(Chart c) : base(c)
        {
        }

        internal void Layout(Graphics3D g, ref Rectangle r)
        {
            texts.Clear();
            colors.Clear();
            ShapeBounds = Utils.EmptyRectangle;
            // Only series that are visible and whose legend is visible count, both for the Auto
            // choice and for the items.
            List<Series> shown = chart.Series.Where(s => s.Visible && s.Legend.Visible).ToList();
            if (!Visible || shown.Count == 0)
            {
                return;
            }

            // Auto picks Values for a lone series and Series otherwise. For example, one shown
            // series of 5 points gives 5 items, while three shown series give 3.
            LegendStyles style = LegendStyle != LegendStyles.Auto ? LegendStyle : shown.Count == 1 ? LegendStyles.Values : LegendStyles.Series;
            if (style == LegendStyles.Values)
            {
                // In Values style only the first shown series is listed. Each point shows its
                // label, or its formatted value when the label is empty.
                for (int i = 0; i < shown[0].Count; i++)
                {
                    texts.Add(shown[0].LabelOrValue(i));
                    colors.Add(shown[0].ValueColor(i));
                }
            }
            else
            {
                texts.AddRange(shown.Select(s => s.Title));
                colors.AddRange(shown.Select(s => s.Color));
            }

            for (int i = 0; i < texts.Count; i++)
            {
                string text = texts[i];
                chart.Parent?.DoGetLegendText(this, style, i, ref text);
                texts[i] = text;
            }

            // A lone shown series with no points leaves no items, so the legend stays hidden and r
            // is untouched.
            if (texts.Count == 0)
            {
                return;
            }

            g.Font = Font;
            itemHeight = g.FontHeight + 2;
            // Leaves room for the symbol (one font height) plus padding. For example, a widest
            // text of 60 at font height 12 gives a width of 84.
            double width = texts.Max(t => g.TextWidth(t)) + g.FontHeight + 12;
            chart.Parent?.DoGetLegendSize(this, ref width);
            // Placed 4 pixels in from r's right edge and 4 below its top, one item height tall per
            // row plus 6.
            Rectangle rect = new Rectangle(r.Right - width - 4, r.Top + 4, width, texts.Count * itemHeight + 6);
            chart.Parent?.DoGetLegendRectangle(this, ref rect);
            ShapeBounds = rect;
            // The remaining area ends 6 pixels left of the legend, using whatever rectangle the
            // control gave back.
            r.Right = rect.Left - 6;
        }

        internal void Draw(Graphics3D g)
        {
            if (ShapeBounds.IsEmpty)
            {
                return;
            }

            DrawShape(g, ShapeBounds);
            g.Font = Font;
            g.TextAlign = TextAlignment.Start;
            double symbol = g.FontHeight;
            for (int i = 0; i < texts.Count; i++)
            {
                // By default the symbol sits 4 pixels in, the text follows after a 4-pixel gap,
                // and rows are itemHeight apart starting 3 pixels below the top. The hook may move
                // any of these.
                double xColor = ShapeBounds.Left + 4;
                double x = xColor + symbol + 4;
                double y = ShapeBounds.Top + 3 + i * itemHeight;
                chart.Parent?.DoGetLegendPos(this, i, ref x, ref y, ref xColor);
                g.Pen = new ChartPen(chart, Color.Black);
                g.Brush = new ChartBrush(chart, colors[i]);
                // The symbol is a black-framed box in the item's colour, 2 pixels shorter than its
                // row at top and bottom.
                g.Rectangle(new Rectangle(xColor, y + 2, symbol, itemHeight - 4));
                g.TextOut(x, y, texts[i]);
            }
        }
    }

    public class Wall : Shape
    {
        public Wall(Chart c, Color color) : base(c)
        {
            Color = color;
        }
    }

    /// <summary>
    /// The back wall behind the plot, and in 3D the left and bottom walls along its depth.
    /// </summary>
    public class Walls
    {
        public bool Visible = true;
        public Wall Back;
        public Wall Left;
        public Wall Bottom;

        public Walls(Chart c)
        {
            Back = new Wall(c, Color.White);
            Left = new Wall(c, Color.FromRgb(224, 224, 224));
            Bottom = new Wall(c, Color.FromRgb(200, 200, 200));
        }

        internal void Draw(Graphics3D g, Rectangle r)
        {
            if (!Visible)
            {
                return;
            }

            g.Pen = Back.Pen;
            g.Brush = Back.Brush;
            // The back wall is placed at z equal to the chart's depth.
            g.RectangleWithZ(r, g.Depth);
            // Side walls are drawn only in 3D. The left wall spans r's height at r.Left and the
            // bottom wall spans r's width at r.Bottom, both running along z from 0 to Depth.
            if (g.Is3D)
            {
                g.Pen = Left.Pen;
                g.Brush = Left.Brush;
                g.RectangleZ(r.Left, r.Top, r.Bottom, 0, g.Depth);
                g.Pen = Bottom.Pen;
                g.Brush = Bottom.Brush;
                g.RectangleY(r.Left, r.Bottom, r.Right, 0, g.Depth);
            }
        }
    }
}
