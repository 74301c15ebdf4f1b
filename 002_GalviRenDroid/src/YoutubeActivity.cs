/*
 * Shows a YouTube player that loads the video given by the UrlToPlay intent extra once the player
 * view finishes initializing.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using Com.Google.Android.Youtube.Player;
using Android.Views;

namespace GalviRen.Droid
{
    [Activity(Label = "Video")]
    public class YoutubeActivity : YouTubeBaseActivity, IYouTubePlayerOnInitializedListener
    {
        /// <summary>
        /// Passed to Initialize as the API key for the player.
        /// </summary>
        public static string DEVELOPER_KEY = "YOUR_YOUTUBE_API_KEY";

        string urlToPlay = "";
        int RECOVERY_DIALOG_REQUEST = 1;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // GetStringExtra returns null when the extra is absent.
            urlToPlay = Intent.GetStringExtra("UrlToPlay");

            SetContentView(Resource.Layout.youtube_layout);

            YouTubePlayerView youTubeView = FindViewById<YouTubePlayerView>(Resource.Id.youtube_view);

            // Initialization finishes asynchronously and reports back through this activity's
            // listener methods below.
            youTubeView.Initialize(DEVELOPER_KEY, this);
        }

        /// <summary>
        /// Recoverable errors show the library's dialog under RECOVERY_DIALOG_REQUEST. Other errors
        /// are only printed to the console.
        /// </summary>
        public void OnInitializationFailure(IYouTubePlayerProvider provider, YouTubeInitializationResult errorReason)
        {
            if (errorReason.IsUserRecoverableError)
            {
                errorReason.GetErrorDialog(this, RECOVERY_DIALOG_REQUEST).Show();
            }
            else
            {
                System.Console.WriteLine(errorReason.ToString());
            }
        }

        public void OnInitializationSuccess(IYouTubePlayerProvider p0, IYouTubePlayer yPlayer, bool p2)
        {
            yPlayer.LoadVideo(urlToPlay);
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
        }
    }
}
