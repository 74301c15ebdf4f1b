// Stand-in for Android.Widget.PopupWindow: its content is shown on the phone's screen as a dialog window.
using Android.App;
using Android.Views;

namespace Android.Widget
{
    public partial class PopupWindow : Java.Lang.Object
    {
        readonly Dialog window;

        public PopupWindow(View contentView, int width, int height, bool focusable)
        {
            ContentView = contentView;
            Focusable = focusable;
            window = new Dialog(contentView.Context);
            window.Window.DecorView.AddView(contentView);
        }

        public View ContentView { get; }
        public bool Touchable { get; set; }
        public bool Focusable { get; set; }
        public bool IsShowing => window.IsShowing;

        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) => window.Show();
        public void Dismiss() => window.Dismiss();
    }
}

namespace Android.Views
{
    [System.Flags]
    public enum GravityFlags { Bottom = 80 }
}
