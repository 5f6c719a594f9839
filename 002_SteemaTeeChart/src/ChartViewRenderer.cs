using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.ComponentModel;
using TeeChartsSample;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using GraphicsColor = Android.Graphics.Color;

namespace Steema.TeeChart
{
    public class ChartViewRenderer : ViewRenderer<ChartView, TChart>
    {
        protected new TChart NativeControl
        {
            get { return Control; }
        }
        protected new ChartView NativeElement
        {
            get { return Element; }
        }

        /// <summary>
        /// The native TChart is created only while Control is null. It uses the Forms element's
        /// Model chart object rather than a copy, and takes a new element's Model when the
        /// renderer is reused.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<ChartView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                TChart tchart = new TChart(this.Context);
                tchart.Chart = NativeElement.Model;
                SetNativeControl(tchart);
            }
            else if (e.NewElement != null)
            {
                Control.Chart = NativeElement.Model;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Element == null || Control == null)
            {
                return;
            }

            // Only height and width changes are forwarded. The laid-out size is copied into the
            // chart, then the control is invalidated so it redraws.
            if (e.PropertyName == VisualElement.HeightProperty.PropertyName)
            {
                Control.Chart.Height = Element.Height;
                Control.Invalidate();
            }
            else if (e.PropertyName == VisualElement.WidthProperty.PropertyName)
            {
                Control.Chart.Width = Element.Width;
                Control.Invalidate();
            }
        }
    }
}
