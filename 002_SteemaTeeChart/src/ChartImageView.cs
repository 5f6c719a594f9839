/*
 * An ImageView that pans and pinch-zooms a chart bitmap through its image matrix, and moves two
 * axis image views with it: the left axis follows only vertical movement and the bottom axis only
 * horizontal movement. Each Down or second-finger PointerDown copies the current matrices into
 * saved snapshots. Each Move rebuilds every matrix from those snapshots plus the offset or scale
 * since the gesture began, so changes do not pile up from one event to the next. After handling,
 * every event goes on to the parent TChart and then to a GestureDetector whose double-tap callback
 * resets the view.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Util;
using Android.Views;
using Steema.TeeChart;
using static Android.Views.View;
using static Android.Widget.ImageView;
using AUtils = System.Drawing.AUtils;

namespace Steema.TeeChart
{
    internal class ChartImageView : ImageView, IOnTouchListener, IOnLongClickListener, GestureDetector.IOnDoubleTapListener
    {
        /// <summary>
        /// Drag means one finger is down but has moved no more than 10 pixels on either axis, and
        /// Dragging means it has moved further; OnLongClick uses this to tell a still press from a
        /// pan.
        /// </summary>
        private enum TouchAction
        {
            None = 0,
            Drag = 1,
            Zoom = 2,
            Dragging = 3
        }

        GestureDetector gestureDetector;

        PointF start = new PointF();
        /// <summary>
        /// Holds the first non-identity matrix assigned through ImageMatrix, used as the baseline
        /// for the view's starting layout.
        /// </summary>
        Matrix oldMatrix = new Matrix();
        Matrix matrix = new Matrix();
        Matrix savedMatrix = new Matrix();
        /// <summary>
        /// Stays None after any finger lifts until a new Down or PointerDown, so a finger left on
        /// the screen does not resume panning.
        /// </summary>
        TouchAction mode;
        /// <summary>
        /// Midpoint between the two fingers at PointerDown, kept fixed as the zoom pivot for the
        /// whole pinch.
        /// </summary>
        PointF mid = new PointF();
        /// <summary>
        /// Finger spacing at PointerDown; the zoom factor on each Move is the current spacing
        /// divided by this value.
        /// </summary>
        float oldDist;

        protected internal AxesViews Axes;

        public override Matrix ImageMatrix
        {
            get { return base.ImageMatrix; }

            set
            {
                base.ImageMatrix = value;
                // Only the first non-identity assignment is captured, and later ones leave the
                // baseline alone. Seeding matrix from it makes the first gesture start from the
                // layout's matrix rather than from identity.
                if (!value.IsIdentity && oldMatrix.IsIdentity)
                {
                    oldMatrix.Set(value);
                    matrix.Set(oldMatrix);
                }
            }
        }

        protected internal struct AxesViews
        {
            public AxisView Left;
            public AxisView Bottom;
        }

        public ChartImageView(Context context, Bitmap bitmap) : base(context)
        {
            SetImageBitmap(bitmap);

            Axes.Left = new AxisView(context);
            Axes.Bottom = new AxisView(context);

            // Only the double-tap callbacks registered below act on its result; the plain listener
            // adds nothing.
            gestureDetector = new GestureDetector(context, new GestureDetector.SimpleOnGestureListener());

            SetOnTouchListener(this);
            SetOnLongClickListener(this);
            gestureDetector.SetOnDoubleTapListener(this);
        }

       

        bool IOnTouchListener.OnTouch(View v, MotionEvent e)
        {
            // handle touch events here
            ImageView view = (ImageView)v;
            // The Matrix scale type is needed for the ImageMatrix assigned at the end of this
            // method to take effect.
            view.SetScaleType(ScaleType.Matrix);

            // The mask strips the pointer-index bits, so PointerDown and PointerUp match for
            // whichever finger caused them.
            switch (e.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                    savedMatrix.Set(matrix);

                    Axes.Left.SavedMatrix.Set(Axes.Left.Matrix);
                    Axes.Bottom.SavedMatrix.Set(Axes.Bottom.Matrix);

                    start.Set(e.GetX(), e.GetY());
                    mode = TouchAction.Drag;
                    break;
                case MotionEventActions.PointerDown:
                    oldDist = AUtils.Spacing(e);
                    // Pinches that start with the fingers within 10 pixels are ignored and the
                    // mode stays Drag. This also keeps oldDist well above zero before it is used
                    // as a divisor.
                    if (oldDist > 10f)
                    {
                        savedMatrix.Set(matrix);

                        Axes.Left.SavedMatrix.Set(Axes.Left.Matrix);
                        Axes.Bottom.SavedMatrix.Set(Axes.Bottom.Matrix);

                        AUtils.MidPoint(mid, e);
                        mode = TouchAction.Zoom;
                    }
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.PointerUp:
                    mode = TouchAction.None;
                    break;
                case MotionEventActions.Move:
                    if (mode == TouchAction.Drag || mode == TouchAction.Dragging)
                    {
                        float dx = e.GetX() - start.X;
                        float dy = e.GetY() - start.Y;

                        // Restoring from the snapshot makes the offset absolute: if a finger moves
                        // 5 then 12 pixels right, the second Move translates the saved matrix by
                        // 12, not 17.
                        matrix.Set(savedMatrix);
                        Axes.Left.Matrix.Set(Axes.Left.SavedMatrix);
                        Axes.Bottom.Matrix.Set(Axes.Bottom.SavedMatrix);

                        matrix.PostTranslate(dx, dy);

                        Axes.Left.Matrix.PostTranslate(0.0f, dy);
                        Axes.Bottom.Matrix.PostTranslate(dx, 0.0f);

                        // For example, dx 12 and dy 3 give Dragging. Moving back within 10 pixels
                        // of the start returns to Drag.
                        mode = (Math.Abs(dx) > 10.0 || Math.Abs(dy) > 10.0) ? TouchAction.Dragging : TouchAction.Drag;
                    }
                    else if (mode == TouchAction.Zoom)
                    {
                        float newDist = AUtils.Spacing(e);
                        if (newDist > 10f)
                        {
                            matrix.Set(savedMatrix);

                            Axes.Left.Matrix.Set(Axes.Left.SavedMatrix);
                            Axes.Bottom.Matrix.Set(Axes.Bottom.SavedMatrix);

                            float scale = newDist / oldDist;

                            matrix.PostScale(scale, scale, mid.X, mid.Y);

                            // The left axis scales only vertically, about its own horizontal
                            // centre and the pinch Y. The bottom axis scales only horizontally,
                            // about the pinch X, by 0.985 times the chart's factor.
                            Axes.Left.Matrix.PostScale(1f, scale, Axes.Left.Image.Width / 2, mid.Y);
                            Axes.Bottom.Matrix.PostScale(scale * 0.985f, 1f, mid.X, Axes.Bottom.Image.Height / 2);

                            // If scale X, scale Y or the last perspective entry falls below 1,
                            // only the main matrix returns to identity; the axis matrices keep
                            // their scaled values.
                            if (AUtils.SmallerThanIdentity(matrix))
                            {
                                ResetView(v);
                            }
                        }
                    }
                    break;
            }
            // Runs for every action, including Down and Up, so the views always show the current
            // matrices.
            view.ImageMatrix = matrix;
            Axes.Left.Image.ImageMatrix = Axes.Left.Matrix;
            Axes.Bottom.Image.ImageMatrix = Axes.Bottom.Matrix;

            // Must pass the event to our TChart:
            if (Parent != null)
                ((TChart)this.Parent).OnTouchEvent(e);

            // Also the Android Gesture Detector:
            return gestureDetector.OnTouchEvent(e);
        }

        private bool ShouldScroll(Matrix matrix)
        {
            float[] current = new float[9];
            matrix.GetValues(current);

            float[] old = new float[9];
            oldMatrix.GetValues(old);

            float scalex = current[Matrix.MscaleX] / old[Matrix.MscaleX];
            float scaley = current[Matrix.MscaleY] / old[Matrix.MscaleY];

            float maxtranslatex = -(Drawable.IntrinsicWidth / 2) * scalex;
            float maxtranslatey = -(Drawable.IntrinsicHeight / 2) * scaley;

            return (current[Matrix.MtransX] < 0.0f && current[Matrix.MtransX] > maxtranslatex &&
                    current[Matrix.MtransY] < 0.0f && current[Matrix.MtransY] > maxtranslatey);

        }

        /// <summary>
        /// Only the main matrix is reset. Assigning identity through ImageMatrix leaves oldMatrix
        /// unchanged.
        /// </summary>
        public void ResetView(View v)
        {
            ImageView view = (ImageView)v;
            matrix.Reset();

            view.SetScaleType(ScaleType.Matrix);
            view.ImageMatrix = matrix;
        }

        public bool OnLongClick(View v)
        {
            // A long press resets the view only when no pinch and no drag beyond 10 pixels is
            // under way. Returning true consumes the long click.
            if (mode != TouchAction.Zoom && mode != TouchAction.Dragging)
            {
                ResetView(v);

                mode = TouchAction.None;
            }

            return true;
        }

        bool GestureDetector.IOnDoubleTapListener.OnDoubleTap(MotionEvent e)
        {
            return false;
        }

        /// <summary>
        /// This callback receives the down, move and up events inside a double tap, so the reset
        /// can run more than once per double tap.
        /// </summary>
        bool GestureDetector.IOnDoubleTapListener.OnDoubleTapEvent(MotionEvent e)
        {
            ResetView(this);
            return true;
        }

        bool GestureDetector.IOnDoubleTapListener.OnSingleTapConfirmed(MotionEvent e)
        {
            return false;
        }
    }

    /// <summary>
    /// Pairs an axis ImageView with its live matrix and the snapshot taken when a gesture starts.
    /// </summary>
    internal class AxisView
    {
        public ImageView Image;
        public Matrix Matrix;
        public Matrix OldMatrix;
        public Matrix SavedMatrix;
        public AxisView(Context context)
        {
            Image = new ImageView(context);
            Matrix = new Matrix();
            OldMatrix = new Matrix();
            SavedMatrix = new Matrix();
        }

    }
}
