// Stand-in for the Glide image loader: the URL is recorded into the ImageView, nothing is downloaded.
using Android.Content;
using Android.Widget;

namespace Com.Bumptech.Glide
{
    public partial class Glide : Java.Lang.Object
    {
        public static RequestManager With(Context context) => new RequestManager();
    }

    public partial class RequestManager : Java.Lang.Object
    {
        public RequestBuilder Load(string url) => new RequestBuilder(url);
    }

    public partial class RequestBuilder : Java.Lang.Object
    {
        readonly string url;
        internal RequestBuilder(string url) { this.url = url; }
        public RequestBuilder Thumbnail(float sizeMultiplier) => this;
        public void Into(ImageView view) => view.Image = url;
    }
}
