// Stand-in for Android.Views.View, ViewGroup, ViewPropertyAnimator, ViewTreeObserver and Window of Mono.Android: views are property bags.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Phone;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Views are property bags: nothing is measured or drawn. ViewGroup keeps an ordered child list
    /// and refuses a child that already has a parent. FindViewById checks the view itself, then its
    /// children depth first.
    /// </summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public partial interface IViewParent
    {
    }

    public partial class View : Java.Lang.Object
    {
        public partial interface IOnClickListener
        {
            void OnClick(View v);
        }

        public partial class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) { }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public float Alpha { get; set; } = 1f;
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        /// <summary>
        /// Android reports the measured size, but this gives the LayoutParams size, and 0 for
        /// MatchParent, WrapContent or no params.
        /// </summary>
        public int Width => LayoutParameters?.Width > 0 ? LayoutParameters.Width : 0;
        public int Height => LayoutParameters?.Height > 0 ? LayoutParameters.Height : 0;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        public string Background { get; private set; }

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>
        /// Unlike Android, this does not make the view clickable, and a null listener clears every
        /// Click handler.
        /// </summary>
        public void SetOnClickListener(IOnClickListener listener) => Click = listener == null ? null : (EventHandler)((s, e) => listener.OnClick(this));
        public void SetBackgroundResource(int resid) => Background = Host.ShortName(resid);
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
        public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }
        public bool PerformTouch(MotionEvent e) { var args = new TouchEventArgs(false, e); Touch?.Invoke(this, args); return args.Handled; }
        public virtual string ScreenText => null;

        public View FindViewById(int id) => Find(id);
        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        internal virtual View Find(int id) => Id == id ? this : null;

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { }
        public void RequestLayout() { }
    }

    public partial class ViewGroup : View, IViewParent
    {
        public partial class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public partial class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
        }

        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public void AddView(View child) => AddView(child, children.Count);
        public void AddView(View child, ViewGroup.LayoutParams layoutParams) { child.LayoutParameters = layoutParams; AddView(child); }

        public void AddView(View child, int index)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            children.Insert(index < 0 ? children.Count : index, child);
            child.Parent = this;
        }

        public void RemoveView(View view)
        {
            if (children.Remove(view))
                view.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in children.ToList())
                RemoveView(child);
        }

        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public partial class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        internal ViewPropertyAnimator(View view) { this.view = view; }

        public ViewPropertyAnimator Alpha(float value) { view.Alpha = value; return this; }
        public ViewPropertyAnimator ScaleX(float value) { view.ScaleX = value; return this; }
        public ViewPropertyAnimator ScaleY(float value) { view.ScaleY = value; return this; }
        /// <summary>
        /// The duration is ignored, since Alpha and Scale set their values at once. The end action
        /// is posted right away instead of after an animation.
        /// </summary>
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable) { Host.Post(runnable.Run); return this; }
    }

    public partial class ViewTreeObserver : Java.Lang.Object
    {
        public partial interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        readonly List<IOnGlobalLayoutListener> listeners = new List<IOnGlobalLayoutListener>();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            listeners.Add(listener);
            // Android calls this listener on every layout pass, but here it is called once, on a
            // later looper turn, and only if it has not been removed.
            Host.Post(() => { if (listeners.Contains(listener)) listener.OnGlobalLayout(); });
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => listeners.Remove(listener);
    }

    public partial class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; set; }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1
    }

    public partial class Window : Java.Lang.Object
    {
        internal Window(Context context) { DecorView = new Android.Widget.FrameLayout(context); }
        public ViewGroup DecorView { get; }
        public string Background { get; private set; }
        public void SetBackgroundDrawableResource(int resId) => Background = Host.ShortName(resId);
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3
    }

    public partial interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public partial class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation => (SurfaceOrientation)(Host.Rotation / 90);
        public void GetMetrics(DisplayMetrics outMetrics) => GetRealMetrics(outMetrics);

        public void GetRealMetrics(DisplayMetrics outMetrics)
        {
            var metrics = Android.Content.Res.Resources.System.DisplayMetrics;
            outMetrics.WidthPixels = metrics.WidthPixels;
            outMetrics.HeightPixels = metrics.HeightPixels;
        }
    }
}

namespace Android.Util
{
    public partial interface IAttributeSet
    {
        string GetAttributeValue(string ns, string name);
    }

    public partial class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}
