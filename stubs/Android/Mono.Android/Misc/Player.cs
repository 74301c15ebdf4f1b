// Stand-in members of Mono.Android that the player's screens call: ImageView images and colour filter, Color.White, Uri.Authority.
namespace Android.Widget
{
    public partial class ImageView
    {
        public Android.Graphics.Color? ColorFilter { get; private set; }
        public void SetImageURI(Android.Net.Uri uri) => Image = uri == null ? null : System.IO.Path.GetFileName(uri.Path);
        public void SetColorFilter(Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode) => ColorFilter = color;
    }
}

namespace Android.Graphics
{
    public partial struct Color
    {
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
    }
}

namespace Android.Net
{
    public partial class Uri
    {
        public string Authority => System.Uri.TryCreate(uri, System.UriKind.Absolute, out var u) ? u.Authority : null;
    }
}
