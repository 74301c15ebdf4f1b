// Stand-in for the Android support library v4 SwipeRefreshLayout: the phone's `pull` raises Refresh.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Widget
{
    public partial class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler Refresh;
        public bool Refreshing { get; set; }
        public override string ScreenText => Refreshing ? "refreshing" : null;
        /// <summary>
        /// Colors are ignored here; Android tints the refresh spinner with them.
        /// </summary>
        public void SetColorSchemeColors(params int[] colors) { }

        public void Pull()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}
