// Stand-in for Xamarin.Android's Android.Views and Android.Widget: views keep their size, children,
// layout parameters and invalidation and draw onto the SkiaSharp-backed Canvas; MotionEvent can be
// built with one or two pointers; GestureDetector and ScaleGestureDetector detect a double tap and a
// two-pointer span ratio from the events they get; a SurfaceView's surface is a Bitmap.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255,
        PointerIndexMask = 65280,
        PointerIndexShift = 8
    }

    [Flags]
    public enum MotionEventButtonState
    {
        Primary = 1,
        Secondary = 2,
        Tertiary = 4,
        Back = 8,
        Forward = 16
    }

    public class MotionEvent : Java.Lang.Object
    {
        PointF[] pointers;

        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public MotionEventActions Action { get; private set; }
        public MotionEventButtonState ButtonState { get; private set; }
        public int PointerCount => pointers.Length;
        public int ActionIndex => ((int)Action & (int)MotionEventActions.PointerIndexMask) >> (int)MotionEventActions.PointerIndexShift;
        /// <summary>
        /// HistorySize is always 0 here, and the historical getters ignore pos and return the first
        /// pointer's current position. Android instead reports the batched points between events.
        /// </summary>
        public int HistorySize => 0;

        /// <summary>
        /// metaState is ignored in this stub.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return Obtain(downTime, eventTime, action, new PointF(x, y));
        }

        /// <summary>
        /// The stand-in's form for several pointers. For PointerDown and PointerUp the action
        /// carries the changing pointer's index shifted by PointerIndexShift, as on a device.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, params PointF[] pointers)
        {
            // Every event here reports the Primary button, whereas Android's obtain leaves a touch
            // event's button state at 0.
            return new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, pointers = pointers, ButtonState = MotionEventButtonState.Primary };
        }

        public float GetX() => GetX(0);
        public float GetY() => GetY(0);
        public float GetX(int pointerIndex) => pointers[pointerIndex].X;
        public float GetY(int pointerIndex) => pointers[pointerIndex].Y;
        public float GetHistoricalX(int pos) => GetX();
        public float GetHistoricalY(int pos) => GetY();
    }

    public interface IViewParent
    {
    }

    public class View : Java.Lang.Object
    {
        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnLongClickListener
        {
            bool OnLongClick(View v);
        }

        const long LongPressTimeout = 500;
        const float TouchSlop = 8;
        IOnTouchListener touchListener;
        IOnLongClickListener longClickListener;
        MotionEvent pressDown;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Context.Resources;
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public bool IsDirty { get; private set; } = true;

        public void Invalidate() => IsDirty = true;
        /// <summary>
        /// The argument is ignored and the view is only invalidated. Android records whether OnDraw
        /// should be skipped.
        /// </summary>
        public void SetWillNotDraw(bool willNotDraw) => Invalidate();
        public void SetOnTouchListener(IOnTouchListener listener) => touchListener = listener;
        public void SetOnLongClickListener(IOnLongClickListener listener) => longClickListener = listener;

        public void SetBackgroundDrawable(Drawable drawable)
        {
            Background = drawable;
            Invalidate();
        }

        public void GetDrawingRect(Rect outRect)
        {
            outRect.Left = 0;
            outRect.Top = 0;
            outRect.Right = Width;
            outRect.Bottom = Height;
        }

        public void Layout(int left, int top, int right, int bottom)
        {
            int oldWidth = Width, oldHeight = Height;
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
            if (oldWidth != Width || oldHeight != Height)
            {
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            }
            // OnLayout is always called with changed true, even when the bounds stay the same,
            // unlike Android.
            OnLayout(true, left, top, right, bottom);
            Invalidate();
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        /// <summary>Background, then OnDraw, then the children, as Android draws a view.</summary>
        public virtual void Draw(Canvas canvas)
        {
            IsDirty = false;
            Background?.Draw(canvas, Width, Height);
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void DispatchDraw(Canvas canvas)
        {
        }

        /// <summary>The touch listener sees the event first; when it does not take it, OnTouchEvent does.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            return (touchListener != null && touchListener.OnTouch(this, e)) || OnTouchEvent(e);
        }

        /// <summary>
        /// A press held past the long press timeout without moving beyond the touch slop is a long
        /// click; it is seen on the next event of that press.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (longClickListener == null)
            {
                return false;
            }
            var action = e.Action & MotionEventActions.Mask;
            if (action == MotionEventActions.Down)
            {
                pressDown = e;
            }
            else if (pressDown != null && (Math.Abs(e.GetX() - pressDown.GetX()) > TouchSlop || Math.Abs(e.GetY() - pressDown.GetY()) > TouchSlop || action != MotionEventActions.Move))
            {
                pressDown = null;
            }
            else if (pressDown != null && e.EventTime - pressDown.EventTime >= LongPressTimeout)
            {
                pressDown = null;
                longClickListener.OnLongClick(this);
            }
            return true;
        }
    }

    public class ViewGroup : View, IViewParent
    {
        public class LayoutParams
        {
            public const int MatchParent = -1;
            public int Width, Height;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public int LeftMargin, TopMargin, RightMargin, BottomMargin;

            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }

        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => children[index];

        public void AddView(View child) => AddView(child, child.LayoutParameters ?? new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));

        public virtual void AddView(View child, LayoutParams layoutParams)
        {
            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent.");
            }
            child.LayoutParameters = layoutParams;
            child.Parent = this;
            children.Add(child);
            // Children are laid out at once when added, whereas Android only requests a layout
            // pass.
            OnLayout(true, Left, Top, Right, Bottom);
            Invalidate();
        }

        public void RemoveAllViews()
        {
            foreach (var child in children)
            {
                child.Parent = null;
                OnViewRemoved(child);
            }
            children.Clear();
            Invalidate();
        }

        /// <summary>
        /// This behaves exactly like RemoveAllViews, including the invalidation that Android's
        /// in-layout variant skips.
        /// </summary>
        public void RemoveAllViewsInLayout() => RemoveAllViews();

        /// <summary>
        /// This always returns true and leaves the region untouched.
        /// </summary>
        public bool GatherTransparentRegion(Region region) => true;

        protected virtual void OnViewRemoved(View child)
        {
            (child as SurfaceView)?.Destroy();
        }

        /// <summary>Each child is placed at its margins, or fills the group.</summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            foreach (var child in children)
            {
                var lp = child.LayoutParameters;
                var margins = lp as MarginLayoutParams;
                int x = margins?.LeftMargin ?? 0, y = margins?.TopMargin ?? 0;
                int w = lp.Width < 0 ? Width - x : lp.Width, h = lp.Height < 0 ? Height - y : lp.Height;
                child.Layout(x, y, x + w, y + h);
            }
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            foreach (var child in children.ToList())
            {
                int saved = canvas.Save();
                canvas.Translate(child.Left, child.Top);
                canvas.ClipRect(new Rect(0, 0, child.Width, child.Height));
                child.Draw(canvas);
                canvas.RestoreToCount(saved);
            }
        }

        /// <summary>The deepest child under the finger gets the event first, then this group.</summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Every event is hit-tested again by its first pointer. Android sends the rest of a
            // gesture to the child that took its Down.
            foreach (var child in Enumerable.Reverse(children))
            {
                if (e.GetX() >= child.Left && e.GetX() < child.Right && e.GetY() >= child.Top && e.GetY() < child.Bottom)
                {
                    if (child.DispatchTouchEvent(e))
                    {
                        return true;
                    }
                    break;
                }
            }
            return base.DispatchTouchEvent(e);
        }
    }

    public class Display
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal class WindowManager : Java.Lang.Object, IWindowManager
    {
        public WindowManager(Android.Util.DisplayMetrics metrics)
        {
            DefaultDisplay = new Display { Width = metrics.WidthPixels, Height = metrics.HeightPixels };
        }

        public Display DefaultDisplay { get; }
    }

    public class GestureDetector
    {
        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
        }

        public interface IOnDoubleTapListener
        {
            bool OnDoubleTap(MotionEvent e);
            bool OnDoubleTapEvent(MotionEvent e);
            bool OnSingleTapConfirmed(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnDoubleTap(MotionEvent e) => false;
            public virtual bool OnDoubleTapEvent(MotionEvent e) => false;
            public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
        }

        const long DoubleTapTimeout = 300;
        const float DoubleTapSlop = 100;
        const float TouchSlop = 8;
        readonly IOnGestureListener listener;
        IOnDoubleTapListener doubleTapListener;
        MotionEvent currentDown;
        MotionEvent previousUp;
        bool isDoubleTapping;
        bool inTapRegion;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            this.listener = listener;
            doubleTapListener = listener as IOnDoubleTapListener;
        }

        public void SetOnDoubleTapListener(IOnDoubleTapListener onDoubleTapListener) => doubleTapListener = onDoubleTapListener;

        /// <summary>
        /// A second Down soon after a tap's Up and near its Down is a double tap; the events of that
        /// second press go to OnDoubleTapEvent.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            // Only OnDown, OnDoubleTap and OnDoubleTapEvent are ever called here. Android's
            // detector also reports single taps, scrolls, flings and long presses.
            bool handled = false;
            switch (e.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                    if (doubleTapListener != null && IsDoubleTap(e))
                    {
                        isDoubleTapping = true;
                        handled |= doubleTapListener.OnDoubleTap(currentDown);
                        handled |= doubleTapListener.OnDoubleTapEvent(e);
                    }
                    currentDown = e;
                    inTapRegion = true;
                    handled |= listener.OnDown(e);
                    break;
                case MotionEventActions.Move:
                    if (isDoubleTapping)
                    {
                        handled |= doubleTapListener.OnDoubleTapEvent(e);
                    }
                    else if (currentDown != null && Math.Abs(e.GetX() - currentDown.GetX()) + Math.Abs(e.GetY() - currentDown.GetY()) > TouchSlop)
                    {
                        inTapRegion = false;
                    }
                    break;
                case MotionEventActions.Up:
                    if (isDoubleTapping)
                    {
                        handled |= doubleTapListener.OnDoubleTapEvent(e);
                    }
                    previousUp = isDoubleTapping ? null : e;
                    isDoubleTapping = false;
                    break;
                case MotionEventActions.PointerDown:
                case MotionEventActions.Cancel:
                    isDoubleTapping = false;
                    inTapRegion = false;
                    previousUp = null;
                    break;
            }
            return handled;
        }

        bool IsDoubleTap(MotionEvent secondDown)
        {
            if (currentDown == null || previousUp == null || !inTapRegion || secondDown.EventTime - previousUp.EventTime > DoubleTapTimeout)
            {
                return false;
            }
            float dx = currentDown.GetX() - secondDown.GetX(), dy = currentDown.GetY() - secondDown.GetY();
            return dx * dx + dy * dy < DoubleTapSlop * DoubleTapSlop;
        }
    }

    public class ScaleGestureDetector
    {
        public interface IOnScaleGestureListener
        {
            bool OnScale(ScaleGestureDetector detector);
            bool OnScaleBegin(ScaleGestureDetector detector);
            void OnScaleEnd(ScaleGestureDetector detector);
        }

        public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
        {
            public virtual bool OnScale(ScaleGestureDetector detector) => false;
            public virtual bool OnScaleBegin(ScaleGestureDetector detector) => true;
            public virtual void OnScaleEnd(ScaleGestureDetector detector)
            {
            }
        }

        readonly IOnScaleGestureListener listener;
        bool inProgress;

        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
        {
            this.listener = listener;
        }

        public float FocusX { get; private set; }
        public float FocusY { get; private set; }
        public float CurrentSpan { get; private set; }
        public float PreviousSpan { get; private set; }
        public float ScaleFactor => PreviousSpan > 0 ? CurrentSpan / PreviousSpan : 1;

        /// <summary>
        /// The span is twice the mean distance of the pointers from their focus, which for two
        /// pointers is the distance between them. A pointer going down or up ends the gesture and
        /// begins a new one when two pointers remain.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            var action = e.Action & MotionEventActions.Mask;
            int skip = action == MotionEventActions.PointerUp ? e.ActionIndex : -1;
            var points = Enumerable.Range(0, e.PointerCount).Where(i => i != skip).Select(i => (X: e.GetX(i), Y: e.GetY(i))).ToList();
            FocusX = points.Average(p => p.X);
            FocusY = points.Average(p => p.Y);
            float span = 2 * points.Average(p => (float)Math.Sqrt((p.X - FocusX) * (p.X - FocusX) + (p.Y - FocusY) * (p.Y - FocusY)));
            if (action == MotionEventActions.Move)
            {
                CurrentSpan = span;
                if (inProgress && listener.OnScale(this))
                {
                    PreviousSpan = CurrentSpan;
                }
                return true;
            }
            if (inProgress)
            {
                listener.OnScaleEnd(this);
                inProgress = false;
            }
            if (points.Count >= 2 && action != MotionEventActions.Up && action != MotionEventActions.Cancel)
            {
                CurrentSpan = PreviousSpan = span;
                inProgress = listener.OnScaleBegin(this);
            }
            return true;
        }
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
        Canvas LockCanvas();
        void UnlockCanvasAndPost(Canvas canvas);
    }

    /// <summary>
    /// The surface is a Bitmap made when the view gets its size and shown where the view stands;
    /// LockCanvas hands out one canvas at a time on it.
    /// </summary>
    public class SurfaceView : View, ISurfaceHolder
    {
        readonly List<ISurfaceHolderCallback> callbacks = new List<ISurfaceHolderCallback>();
        readonly object surfaceLock = new object();
        Bitmap surface;

        public SurfaceView(Context context) : base(context)
        {
        }

        public ISurfaceHolder Holder => this;

        public void AddCallback(ISurfaceHolderCallback callback) => callbacks.Add(callback);

        public Canvas LockCanvas()
        {
            System.Threading.Monitor.Enter(surfaceLock);
            return surface == null ? null : new Canvas(surface);
        }

        public void UnlockCanvasAndPost(Canvas canvas)
        {
            canvas.SK.Flush();
            System.Threading.Monitor.Exit(surfaceLock);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            bool created = surface == null;
            lock (surfaceLock)
            {
                surface = Bitmap.CreateBitmap(Math.Max(w, 1), Math.Max(h, 1), Bitmap.Config.Argb8888);
            }
            foreach (var callback in callbacks.ToList())
            {
                if (created)
                {
                    callback.SurfaceCreated(this);
                }
                callback.SurfaceChanged(this, Format.Unknown, w, h);
            }
        }

        internal void Destroy()
        {
            foreach (var callback in callbacks.ToList())
            {
                callback.SurfaceDestroyed(this);
            }
        }

        /// <summary>
        /// This copies the surface bitmap into the view's own canvas and skips the background and
        /// OnDraw. On Android the surface is shown in a separate window behind the view.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            lock (surfaceLock)
            {
                if (surface != null)
                {
                    canvas.DrawBitmap(surface, 0, 0, null);
                }
            }
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class FrameLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public int Gravity;

            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }

        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public enum ScaleType
        {
            Matrix,
            FitXY
        }

        readonly Matrix imageMatrix = new Matrix();
        /// <summary>
        /// The default here is FitXY, and only Matrix and FitXY exist in this stub. Android's
        /// ImageView defaults to FIT_CENTER.
        /// </summary>
        ScaleType scaleType = ScaleType.FitXY;

        public ImageView(Context context) : base(context)
        {
        }

        public Drawable Drawable { get; private set; }

        /// <summary>The matrix's values are copied in, as Android does.</summary>
        public virtual Matrix ImageMatrix
        {
            get => imageMatrix;
            set
            {
                imageMatrix.Set(value);
                Invalidate();
            }
        }

        public void SetScaleType(ScaleType type) => scaleType = type;

        public void SetImageBitmap(Bitmap bitmap)
        {
            Drawable = bitmap == null ? null : new BitmapDrawable(bitmap);
            Invalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (Drawable is BitmapDrawable d)
            {
                if (scaleType == ScaleType.Matrix)
                {
                    canvas.DrawBitmap(d.Bitmap, imageMatrix, null);
                }
                else
                {
                    d.Draw(canvas, Width, Height);
                }
            }
        }
    }
}
