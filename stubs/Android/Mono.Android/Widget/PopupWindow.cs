// Stand-in for Android.Widget.PopupWindow: its content view is listed in the phone's popups while shown.
using Android.Phone;
using Android.Views;

namespace Android.Widget
{
    public partial class PopupWindow : Java.Lang.Object
    {
        public PopupWindow(View contentView, int width, int height, bool focusable)
        {
            ContentView = contentView;
            Focusable = focusable;
        }

        public View ContentView { get; }
        public bool Touchable { get; set; }
        public bool Focusable { get; set; }
        public bool IsShowing => Host.Popups.Contains(ContentView);

        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) { if (!IsShowing) Host.Popups.Add(ContentView); }
        public void Dismiss() => Host.Popups.Remove(ContentView);
    }
}
