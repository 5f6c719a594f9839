/*
 * Builds the app's only page, a list of ten rows where each row shows its text beside a small bar
 * chart of random values. The row template closes over one shared Random and a colour list, so
 * every cell it creates gets new random bar values, a random mark font size and a random mark
 * colour. Each chart is stripped of axes, walls, bevels, zoom and panning.
 */
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TeeChartsSample
{
	public class App : Application
	{



		public App()
		{


			var charts = new List<string>
			{ "Chart 1", "Chart 2", "Chart 3", "Chart 4","Chart 5" ,"Chart 6" ,"Chart 7" , "Chart 8" ,"Chart 9" , "Chart 10" };




			var colors = new List<Color> { Color.Red, Color.Blue, Color.Yellow, Color.Green, Color.Purple, Color.Aqua, Color.Teal };

			var r = new Random();


			var list = new ListView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				ItemsSource = charts,
				RowHeight = 100,
				ItemTemplate = new DataTemplate(() =>
				{



					var chart = new Chart();

					var series = new Bar();


					// r.Next() is never negative, so % 11 gives 0 to 10 and the size ranges from 6
					// to 16; for example 27 % 11 = 5 gives 11.
					series.Marks.Font.Size = 6 + r.Next() % 11;
					// The modulo keeps the index within the seven colours.
					series.Marks.Font.Color = colors[r.Next() % colors.Count];
					series.Marks.Clip = true;
					series.Marks.ClipText = true;
					series.Legend.Visible = false;

					series.Marks.Frame.Visible = false;
					series.Marks.Callout.Visible = false;
					series.Marks.Transparent = true;
					series.Marks.Arrow.Visible = false;

					series.Marks.Style = MarksStyles.Value;
					for (int i = 0; i < 4; i++)
					{

						// Adds four bars valued 0 to 9, labelled "0" to "3".
						series.Add(r.Next() % 10, "" + i);
					}



					var chartView = new ChartView
					{
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.Center,
						WidthRequest = 100,
						HeightRequest = 100,
					};



					chart.Aspect.View3D = false;
					chart.Axes.Left.Visible = false;
					chart.Axes.Right.Visible = false;
					chart.Axes.Top.Visible = false;
					chart.Axes.Bottom.Visible = false;

					chart.Panel.Bevel.Inner = BevelStyles.None;
					chart.Panel.Bevel.Outer = BevelStyles.None;
					chart.Panel.Gradient.Visible = false;
					chart.Panel.Color = Color.White;
					chart.Panning.Allow = Steema.TeeChart.ScrollModes.None;

					chart.Zoom.Allow = false;
					chart.Walls.Visible = false;
					// This later assignment replaces the White set above, so the panel ends up
					// transparent.
					chart.Panel.Color = Color.Transparent;

					chart.Series.Add(series);

					// Series[0] exists only after the Add above.
					chart.Series[0].ColorEach = true;



					chartView.Model = chart;
					var label = new Label
					{
						HorizontalOptions = LayoutOptions.StartAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,

					};


					// "." binds the row's whole item, the chart name string.
					label.SetBinding(Label.TextProperty, ".");







					return new ViewCell
					{

						View = new StackLayout
						{

							Orientation = StackOrientation.Horizontal,
							Children = { label, chartView }

						}
					 ,

					}
					;
				}),

			};





			var content = new ContentPage();



			var layout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Children = {
					 list
				}
			};

			content.Content = layout;
			// The root page of your application

			MainPage = new NavigationPage(content);


		}







		protected override void OnStart()
		{
			// Handle when your app starts
		}

		protected override void OnSleep()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume()
		{
			// Handle when your app resumes    
		}
	}
}
