// Stand-in for the YouTube Android Player API: the player view records the video id it is asked to load.
using Android.App;
using Android.Content;
using Android.Phone;
using Android.Util;
using Android.Views;

namespace Com.Google.Android.Youtube.Player
{
    public partial interface IYouTubePlayerProvider
    {
    }

    public partial interface IYouTubePlayer
    {
        void LoadVideo(string videoId);
    }

    public partial interface IYouTubePlayerOnInitializedListener
    {
        void OnInitializationSuccess(IYouTubePlayerProvider provider, IYouTubePlayer player, bool wasRestored);
        void OnInitializationFailure(IYouTubePlayerProvider provider, YouTubeInitializationResult errorReason);
    }

    public partial class YouTubeInitializationResult : Java.Lang.Object
    {
        public bool IsUserRecoverableError => false;
        public Dialog GetErrorDialog(Activity activity, int requestCode) => new Dialog(activity);
    }

    public partial class YouTubeBaseActivity : Activity
    {
    }

    public partial class YouTubePlayerView : ViewGroup, IYouTubePlayerProvider, IYouTubePlayer
    {
        public YouTubePlayerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string VideoId { get; private set; }
        public override string ScreenText => VideoId == null ? null : "video " + VideoId;
        public void LoadVideo(string videoId) => VideoId = videoId;
        /// <summary>
        /// The developer key is ignored and initialization always succeeds here, while the real
        /// player can report failure through OnInitializationFailure.
        /// </summary>
        public void Initialize(string developerKey, IYouTubePlayerOnInitializedListener listener) => Host.Post(() => listener.OnInitializationSuccess(this, this, false));
    }
}
