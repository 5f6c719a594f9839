using Android.OS;
using Steema.TeeChart;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TeeChartsSample.ChartView), typeof(ChartViewRenderer))]

namespace TeeChartsSample
{
	/// <summary>
	/// The app's start: sets Xamarin.Forms up on this activity and loads the App page.
	/// </summary>
	public class MainActivity : FormsAppCompatActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Forms.Init(this, bundle);
			LoadApplication(new App());
		}
	}
}
