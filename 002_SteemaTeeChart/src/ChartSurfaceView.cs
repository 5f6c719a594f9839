/*
 * Draws a TChart onto a SurfaceView from a loop running on a thread-pool thread. SurfaceCreated
 * sets IsRunning and queues RunLoop, and SurfaceDestroyed clears IsRunning so the loop ends. The
 * loop draws a frame only when the chart's IInvalidate flag is set. IsRunning is volatile because
 * the UI thread writes it and the pool thread reads it.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using System.Threading;

namespace Steema.TeeChart
{
    internal class ChartSurfaceView : SurfaceView, ISurfaceHolderCallback
    {
        public volatile bool IsRunning;
        TChart chart;

        public ChartSurfaceView(TChart tChart) : this(tChart.Context)
        {
            chart = tChart;
        }

        ChartSurfaceView(Context context) : base(context)
        {
            Holder.AddCallback(this);
        }


        protected override void OnDraw(Canvas canvas)
        {
            chart.Draw(canvas);
        }

        void RunLoop()
        {
            Canvas canvas = null;
            while (IsRunning)
            {
                if (chart.Chart.IInvalidate)
                {
                    try
                    {
                        canvas = Holder.LockCanvas();
                        // No canvas while the surface is not valid; the frame stays pending.
                        if (canvas == null)
                        {
                            continue;
                        }
                        // The flag is cleared before drawing, so an invalidation that arrives
                        // during the draw causes another frame.
                        chart.Chart.IInvalidate = false;
                        OnDraw(canvas);
                    }

                    finally
                    {
                        if (canvas != null)
                        {
                            // Posting the canvas is what shows the frame, and the finally block
                            // posts it even if drawing throws.
                            Holder.UnlockCanvasAndPost(canvas);
                        }
                    }
                }
            }
        }

        public void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height)
        {
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            // The UI-thread lambda only queues the work item; RunLoop itself runs on a pool
            // thread.
            IsRunning = true;
            ((Activity)Context).RunOnUiThread(() => ThreadPool.QueueUserWorkItem(o => RunLoop()));

        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            IsRunning = false;
        }
    }

}
