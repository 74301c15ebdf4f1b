using Com.Google.Android.Exoplayer2;
using Java.Lang;

namespace GalviRen.Droid.Helpers
{
    /// <summary>
    /// Hands the beat player's state changes to the record screen: READY closes its progress
    /// dialog, ENDED keeps the streamed beat.
    /// </summary>
    public class ExoPlayerEventListener : Object, IPlayerEventListener
    {
        private RecordFragment fragment;

        public ExoPlayerEventListener(RecordFragment fragment)
        {
            this.fragment = fragment;
        }

        public void OnPlayerStateChanged(bool playWhenReady, int playbackState)
        {
            switch (playbackState)
            {
                case Player.StateReady:
                    fragment.OnPlayReady(JavaSystem.NanoTime(), "STATE_READY");
                    break;
                case Player.StateEnded:
                    fragment.OnPlayCompletion();
                    break;
            }
        }
    }
}
