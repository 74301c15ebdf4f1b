// Stand-in for Android.Widget.PopupWindow: its content view is listed in the phone's popups while shown; a parent outside every activity's window has no window token.
using System.Linq;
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

        /// <summary>
        /// Gravity, x and y are ignored here, while Android places the popup by them; the
        /// constructor's width and height go unused too.
        /// </summary>
        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y)
        {
            var root = parent;
            while (root.Parent is View up) root = up;
            if (!Host.Activities.Any(a => a.Window.DecorView == root))
                throw new WindowManagerBadTokenException("Unable to add window -- token null is not valid; is your activity running?");
            if (!IsShowing) Host.Popups.Add(ContentView);
        }

        public void Dismiss() => Host.Popups.Remove(ContentView);
    }
}

namespace Android.Views
{
    public partial class WindowManagerBadTokenException : Java.Lang.RuntimeException
    {
        public WindowManagerBadTokenException(string message) : base(message) { }
    }
}
