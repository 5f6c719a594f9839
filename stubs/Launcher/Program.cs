// Stand-in for Android's launcher: it starts the app's MainActivity, lays its page tree out on a
// phone-sized screen below the navigation bar, lets each registered renderer's native view draw itself
// into a Bitmap and writes the whole screen to a PNG.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;
using TeeChartsSample;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Launcher
{
    public static class Program
    {
        const int NavigationBarHeight = 56;

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Launcher <screen.png>");
                return 1;
            }
            using (var screen = Start())
            using (var stream = File.Create(args[0]))
            {
                screen.Encode(stream, SKEncodedImageFormat.Png, 100);
            }
            return 0;
        }

        /// <summary>
        /// Creates MainActivity, runs its OnCreate and draws the loaded MainPage's current page.
        /// </summary>
        public static SKBitmap Start()
        {
            var activity = new MainActivity();
            activity.Create(null);
            var metrics = activity.Resources.DisplayMetrics;
            var screen = new SKBitmap(metrics.WidthPixels, metrics.HeightPixels);
            using (var canvas = new SKCanvas(screen))
            using (var bar = new SKPaint { Color = new SKColor(0x21, 0x96, 0xF3) })
            {
                canvas.Clear(SKColors.White);
                canvas.DrawRect(0, 0, metrics.WidthPixels, NavigationBarHeight, bar);
                var page = ((NavigationPage)Application.Current.MainPage).CurrentPage;
                var renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
                Attach(page, renderers);
                page.Layout(new Rectangle(0, 0, metrics.WidthPixels, metrics.HeightPixels - NavigationBarHeight));
                Draw(page, canvas, new Point(0, NavigationBarHeight), renderers);
            }
            return screen;
        }

        /// <summary>
        /// A ListView gets one row at its RowHeight for each item, made from its ItemTemplate with
        /// the item as BindingContext; the renderers of a row are made before the row is laid out,
        /// so they see its size change.
        /// </summary>
        static void Draw(VisualElement element, SKCanvas canvas, Point origin, Dictionary<VisualElement, IVisualElementRenderer> renderers)
        {
            var at = origin.Offset(element.X, element.Y);
            if (element is ListView list)
            {
                int row = 0;
                foreach (var item in (IEnumerable)list.ItemsSource)
                {
                    var cell = (ViewCell)list.ItemTemplate.CreateContent();
                    cell.BindingContext = item;
                    Attach(cell.View, renderers);
                    cell.View.Layout(new Rectangle(0, 0, list.Width, list.RowHeight));
                    Draw(cell.View, canvas, at.Offset(0, row++ * list.RowHeight), renderers);
                }
                return;
            }
            if (renderers.TryGetValue(element, out var renderer))
            {
                DrawNative(renderer.View, canvas, at, element.Bounds.Size);
            }
            if (element is Label label)
            {
                using (var font = new SKFont(SKTypeface.Default, (float)label.FontSize))
                using (var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true })
                {
                    canvas.DrawText(label.Text, (float)at.X, (float)at.Y + font.Size, font, paint);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>())
            {
                Draw(child, canvas, at, renderers);
            }
        }

        /// <summary>
        /// As the platform does for each element it shows: marks it platform-enabled, which
        /// Xamarin.Forms' layouts wait for, and makes its registered renderer.
        /// </summary>
        static void Attach(VisualElement element, Dictionary<VisualElement, IVisualElementRenderer> renderers)
        {
            element.IsPlatformEnabled = true;
            if (Registrar.Registered.GetHandlerTypeForObject(element) != null)
            {
                var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element);
                renderer.SetElement(element);
                renderers[element] = renderer;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>())
            {
                Attach(child, renderers);
            }
        }

        static void DrawNative(Android.Views.View view, SKCanvas canvas, Point at, Size size)
        {
            int width = (int)size.Width, height = (int)size.Height;
            view.Layout(0, 0, width, height);
            var bitmap = Android.Graphics.Bitmap.CreateBitmap(width, height, Android.Graphics.Bitmap.Config.Argb8888);
            view.Draw(new Android.Graphics.Canvas(bitmap));
            using (var png = new MemoryStream())
            {
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, png);
                png.Position = 0;
                using (var image = SKBitmap.Decode(png))
                {
                    canvas.DrawBitmap(image, (float)at.X, (float)at.Y);
                }
            }
        }
    }
}
