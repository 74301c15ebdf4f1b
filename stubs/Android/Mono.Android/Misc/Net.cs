// Stand-in for Android.Net of Mono.Android: Uri, and ConnectivityManager answering from the phone's network setting.
using Android.Phone;

namespace Android.Net
{
    public partial class Uri : Java.Lang.Object
    {
        readonly string uri;
        Uri(string uri) { this.uri = uri; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        /// <summary>
        /// The path is joined without encoding, unlike Android, which percent-encodes it.
        /// </summary>
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public string Path => System.Uri.TryCreate(uri, System.UriKind.Absolute, out var u) ? System.Uri.UnescapeDataString(u.AbsolutePath) : uri;
        public override string ToString() => uri;
    }

    public partial class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => Host.Network;
    }

    public partial class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Host.Network ? new NetworkInfo() : null;
    }
}
