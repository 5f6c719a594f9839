/*
 * A Forms view that only stores a TeeChart chart in Model.
 */
using Steema.TeeChart.Styles;

using Xamarin.Forms;

namespace TeeChartsSample
{
	public class ChartView : View
	{


		private Steema.TeeChart.Chart _chart;

		public Steema.TeeChart.Chart Model
		{
			get { return _chart; }
			set { _chart = value; }
		}


	}
}
