// Stand-in for ExoPlayer: reads the media source through its data source factory, reports READY, plays on the wall clock and reports ENDED at the duration ffprobe gives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Phone;
using Com.Google.Android.Exoplayer2.Extractor;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;
using Build = Android.OS.Build;
using Uri = Android.Net.Uri;

namespace Com.Google.Android.Exoplayer2
{
    public partial interface IPlayerEventListener
    {
        void OnPlayerStateChanged(bool playWhenReady, int playbackState);
    }

    public static partial class Player
    {
        public const int StateIdle = 1, StateBuffering = 2, StateReady = 3, StateEnded = 4;
    }

    public static partial class ExoPlayerFactory
    {
        /// <summary>
        /// Both arguments are ignored here and a bare player is returned, whereas ExoPlayer builds
        /// its player around the given track selector.
        /// </summary>
        public static SimpleExoPlayer NewSimpleInstance(Context context, TrackSelector trackSelector) => new SimpleExoPlayer();
    }

    public partial class SimpleExoPlayer : Java.Lang.Object
    {
        readonly List<IPlayerEventListener> listeners = new List<IPlayerEventListener>();
        readonly SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
        readonly Stopwatch clock = new Stopwatch();
        long basePosition, duration = long.MaxValue;
        int state = Player.StateIdle;
        bool playWhenReady, released;
        Timer timer;

        public void AddListener(IPlayerEventListener listener) => listeners.Add(listener);
        public void RemoveListener(IPlayerEventListener listener) => listeners.Remove(listener);
        public long CurrentPosition => Math.Min(basePosition + clock.ElapsedMilliseconds, duration);
        public bool PlayWhenReady { get => playWhenReady; set => Change(() => playWhenReady = value); }
        public void Stop() => Change(() => state = Player.StateIdle);
        /// <summary>
        /// A seek reports no state change here and leaves an ENDED player ended, whereas ExoPlayer
        /// leaves ENDED and buffers again from the new position.
        /// </summary>
        public void SeekTo(long positionMs) => Change(() => basePosition = positionMs, false);
        public void Release() { released = true; timer?.Dispose(); clock.Stop(); }

        public void Prepare(IMediaSource mediaSource)
        {
            var source = (ExtractorMediaSource)mediaSource;
            Change(() => { state = Player.StateBuffering; basePosition = 0; });
            // ExoPlayer streams through its extractors and turns READY once enough is buffered.
            // This stub first copies the whole source to a temporary file and turns READY only
            // after ffprobe has measured it.
            Task.Run(() =>
            {
                var file = Path.GetTempFileName();
                try
                {
                    var dataSource = source.Factory.CreateDataSource();
                    dataSource.Open(new DataSpec(source.Uri));
                    using (var output = File.Create(file))
                    {
                        var buffer = new byte[65536];
                        for (int read; (read = dataSource.Read(buffer, 0, buffer.Length)) != -1;)
                            output.Write(buffer, 0, read);
                    }
                    dataSource.Close();
                    var seconds = double.Parse(System.Text.Encoding.UTF8.GetString(Host.Run("ffprobe", "-v", "error", "-show_entries", "format=duration", "-of", "csv=p=0", file)).Trim(), CultureInfo.InvariantCulture);
                    context.Post(_ => { if (!released) Change(() => { duration = (long)(seconds * 1000); state = Player.StateReady; }); }, null);
                    timer = new Timer(_ => context.Post(__ => { if (!released && state == Player.StateReady && CurrentPosition >= duration) Change(() => state = Player.StateEnded); }, null), null, 100, 100);
                }
                catch (Exception e)
                {
                    // A failed source is only logged here and the state stays BUFFERING, whereas
                    // ExoPlayer reports the error to its listeners and goes back to IDLE.
                    Host.Log("E", "ExoPlayer", "Source error: " + e);
                }
                finally
                {
                    File.Delete(file);
                }
            });
        }

        void Change(Action change, bool report = true)
        {
            basePosition = CurrentPosition;
            clock.Reset();
            change();
            if (state == Player.StateReady && playWhenReady)
                clock.Start();
            if (report)
                foreach (var listener in listeners.ToList())
                    listener.OnPlayerStateChanged(playWhenReady, state);
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Source
{
    public partial interface IMediaSource { }

    public partial class ExtractorMediaSource : Java.Lang.Object, IMediaSource
    {
        internal readonly Uri Uri;
        internal readonly IDataSourceFactory Factory;
        /// <summary>
        /// The extractors factory, event handler and event listener are ignored here.
        /// </summary>
        public ExtractorMediaSource(Uri uri, IDataSourceFactory dataSourceFactory, IExtractorsFactory extractorsFactory, global::Android.OS.Handler eventHandler, Java.Lang.Object eventListener) { Uri = uri; Factory = dataSourceFactory; }
    }
}

namespace Com.Google.Android.Exoplayer2.Extractor
{
    public partial interface IExtractorsFactory { }
    public partial class DefaultExtractorsFactory : Java.Lang.Object, IExtractorsFactory { }
}

namespace Com.Google.Android.Exoplayer2.Trackselection
{
    public partial interface ITrackSelectionFactory { }
    public abstract partial class TrackSelector : Java.Lang.Object { }
    public partial class DefaultTrackSelector : TrackSelector { public DefaultTrackSelector(ITrackSelectionFactory adaptiveTrackSelectionFactory) { } }

    public partial class AdaptiveTrackSelection : Java.Lang.Object
    {
        public partial class Factory : Java.Lang.Object, ITrackSelectionFactory { public Factory(Upstream.IBandwidthMeter bandwidthMeter) { } }
    }
}

namespace Com.Google.Android.Exoplayer2.Upstream
{
    public partial interface IBandwidthMeter { }
    public partial interface ITransferListener { }
    public partial class DefaultBandwidthMeter : Java.Lang.Object, IBandwidthMeter { }

    public partial class DataSpec : Java.Lang.Object
    {
        public DataSpec(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
    }

    public partial interface IDataSource
    {
        Uri Uri { get; }
        long Open(DataSpec dataSpec);
        int Read(byte[] buffer, int offset, int readLength);
        void Close();
    }

    public partial interface IDataSourceFactory
    {
        IDataSource CreateDataSource();
    }

    public partial class FileDataSourceFactory : Java.Lang.Object, IDataSourceFactory
    {
        public FileDataSourceFactory(ITransferListener listener) { }
        public IDataSource CreateDataSource() => new FileDataSource();
    }

    public partial class FileDataSource : Java.Lang.Object, IDataSource
    {
        Stream stream;
        public Uri Uri { get; private set; }
        public long Open(DataSpec dataSpec) { Uri = dataSpec.Uri; stream = File.OpenRead(Uri.Path); return stream.Length; }
        public int Read(byte[] buffer, int offset, int readLength) { int read = stream.Read(buffer, offset, readLength); return read == 0 ? -1 : read; }
        public void Close() => stream?.Dispose();
    }

    public partial class DefaultHttpDataSource : Java.Lang.Object, IDataSource
    {
        static readonly HttpClient client = new HttpClient();
        readonly string userAgent;
        HttpResponseMessage response;
        Stream stream;

        public DefaultHttpDataSource(string userAgent, Util.IPredicate contentTypePredicate, ITransferListener listener) { this.userAgent = userAgent; }
        public Uri Uri { get; private set; }
        public int Read(byte[] buffer, int offset, int readLength) { int read = stream.Read(buffer, offset, readLength); return read == 0 ? -1 : read; }
        public void Close() { stream?.Dispose(); response?.Dispose(); }

        public long Open(DataSpec dataSpec)
        {
            Uri = dataSpec.Uri;
            var request = new HttpRequestMessage(HttpMethod.Get, Uri.ToString());
            request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
            response = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).Result.EnsureSuccessStatusCode();
            stream = response.Content.ReadAsStreamAsync().Result;
            return response.Content.Headers.ContentLength ?? -1;
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Util
{
    public partial interface IPredicate { }

    public static partial class Util
    {
        /// <summary>
        /// ExoPlayer builds this string from the app's version name, the Android release and its
        /// library version. This stub uses the package name and the SDK level instead.
        /// </summary>
        public static string GetUserAgent(Context context, string applicationName) => $"{applicationName}/{context.PackageName} (Linux;Android {(int)Build.VERSION.SdkInt}) ExoPlayerLib";
    }
}
