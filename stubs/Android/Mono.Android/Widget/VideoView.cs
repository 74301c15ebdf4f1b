// Stand-in for Android.Widget.VideoView: plays on the wall clock, its duration from ffprobe, and raises Completion at the end.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Android.Content;
using Android.Phone;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class VideoView : View
    {
        string path;
        int position;
        DateTime startedAt;
        CancellationTokenSource playing;

        public VideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler Completion;
        /// <summary>
        /// Duration and CurrentPosition are private in this stub, while Android's VideoView exposes
        /// both as public properties.
        /// </summary>
        int Duration { get; set; }
        public bool IsPlaying => playing != null;
        int CurrentPosition => playing == null ? position : Math.Min(Duration, position + (int)(DateTime.UtcNow - startedAt).TotalMilliseconds);
        public override string ScreenText => path == null ? null : $"{System.IO.Path.GetFileName(path)} {(IsPlaying ? "playing" : "paused")} {CurrentPosition}/{Duration} ms";

        public void SetVideoURI(Android.Net.Uri uri)
        {
            StopPlayback();
            path = uri?.Path;
            // This stub reads the duration at once from ffprobe, while Android's VideoView reports
            // -1 until its media player has been prepared.
            Duration = path == null ? 0 : Probe(path);
        }

        public void SeekTo(int msec)
        {
            var wasPlaying = IsPlaying;
            Pause();
            position = Math.Clamp(msec, 0, Duration);
            if (wasPlaying) Start();
        }

        public void Start()
        {
            if (path == null || IsPlaying) return;
            startedAt = DateTime.UtcNow;
            var run = playing = new CancellationTokenSource();
            System.Threading.Tasks.Task.Delay(Math.Max(0, Duration - position), run.Token).ContinueWith(t => Host.Post(() =>
            {
                if (playing != run) return;
                playing = null;
                position = Duration;
                Completion?.Invoke(this, EventArgs.Empty);
            }), System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        public void Pause()
        {
            if (!IsPlaying) return;
            position = CurrentPosition;
            playing.Cancel();
            playing = null;
        }

        public void StopPlayback()
        {
            Pause();
            position = 0;
        }

        static int Probe(string path)
        {
            var info = new ProcessStartInfo("ffprobe", new[] { "-v", "error", "-show_entries", "format=duration", "-of", "csv=p=0", path }) { RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return double.TryParse(output.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) ? (int)(seconds * 1000) : 0;
            }
        }
    }
}
