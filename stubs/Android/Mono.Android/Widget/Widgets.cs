// Stand-in for the Android.Widget views of Mono.Android: text, images, buttons, layouts, progress bar and Toast.
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Phone;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Text { get; set; } = "";
        public override string ScreenText => "\"" + Text + "\"";
    }

    public partial class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Image { get; set; }
        public void SetImageResource(int resId) => Image = Host.ShortName(resId);
        public override string ScreenText => Image == null ? null : "image " + Image;
    }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class RelativeLayout : ViewGroup
    {
        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }

        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Drawable IndeterminateDrawable { get; set; } = new Drawable();
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public partial class Toast : Java.Lang.Object
    {
        string text;
        /// <summary>
        /// The duration is ignored here: Android hides a toast after a short or long time, but this
        /// stub keeps its text until Phone's screen command reads and clears it.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() { lock (Host.Toasts) Host.Toasts.Add(text); }
    }
}
