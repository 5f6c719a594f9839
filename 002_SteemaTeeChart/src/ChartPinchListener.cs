/*
 * Accumulates Android pinch steps into a zoom factor held between 0.1 and 5, and passes it with
 * the focus point and gestureStatus to the chart's pinch handling.
 */
using System;
using Android.Views;

namespace Steema.TeeChart
{
	class ChartPinchListener : ScaleGestureDetector.SimpleOnScaleGestureListener
	{
	    TChart chart;
	    float mScaleFactor = 1f;
		public Xamarin.Forms.GestureStatus gestureStatus;

		public ChartPinchListener(TChart AChart)
		{
		    chart = AChart;
		}

		public override bool OnScale(ScaleGestureDetector detector)
		{
			mScaleFactor *= detector.ScaleFactor;
			// For example, 4.0 × 1.5 = 6.0 becomes 5.0.
			mScaleFactor = Math.Max(0.1f, Math.Min(mScaleFactor, 5.0f));

            chart.Chart.DoPinch(chart, new Xamarin.Forms.PinchGestureUpdatedEventArgs(gestureStatus, mScaleFactor, new Xamarin.Forms.Point(detector.FocusX, detector.FocusY)));

			// Returning true makes the next ScaleFactor relative to this event, so multiplying
			// gives the total zoom.
			return true;
		}
	}
}
