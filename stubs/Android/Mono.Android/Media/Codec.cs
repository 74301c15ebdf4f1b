// Stand-in for the codecs of Mono.Android: MediaCodec passes data through, MediaMuxer writes a real MP4 through ffmpeg when stopped, ThumbnailUtils takes a frame with ffmpeg.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Phone;
using Java.Nio;

namespace Android.Media
{
    public enum MediaCodecCapabilities { Formatsurface = 2130708361 }
    public enum MediaCodecProfileType { Aacobjectlc = 2 }
    public enum MediaCodecConfigFlags { Encode = 1 }
    [Flags] public enum MediaCodecBufferFlags { None = 0, CodecConfig = 2, EndOfStream = 4 }
    public enum MuxerOutputType { Mpeg4 = 0 }
    public enum ThumbnailKind { MiniKind = 1 }

    public partial class MediaFormat : Java.Lang.Object
    {
        public const string KeyMime = "mime", KeyWidth = "width", KeyHeight = "height", KeySampleRate = "sample-rate", KeyChannelCount = "channel-count";
        public const string KeyColorFormat = "color-format", KeyBitRate = "bitrate", KeyFrameRate = "frame-rate", KeyIFrameInterval = "i-frame-interval", KeyAacProfile = "aac-profile", KeyChannelMask = "channel-mask";
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static MediaFormat CreateVideoFormat(string mime, int width, int height) { var format = new MediaFormat(); format.values[KeyMime] = mime; format.SetInteger(KeyWidth, width); format.SetInteger(KeyHeight, height); return format; }
        public static MediaFormat CreateAudioFormat(string mime, int sampleRate, int channelCount) { var format = new MediaFormat(); format.values[KeyMime] = mime; format.SetInteger(KeySampleRate, sampleRate); format.SetInteger(KeyChannelCount, channelCount); return format; }
        public void SetInteger(string name, int value) => values[name] = value;
        public int GetInteger(string name) => (int)values[name];
        public string GetString(string name) => values[name] as string;
    }

    public partial class MediaCodec : Java.Lang.Object
    {
        public const int InfoTryAgainLater = -1, InfoOutputFormatChanged = -2;

        public sealed partial class BufferInfo : Java.Lang.Object
        {
            public int Offset, Size;
            public long PresentationTimeUs;
            public MediaCodecBufferFlags Flags;
        }

        readonly BlockingCollection<(byte[] Data, long Pts, MediaCodecBufferFlags Flags)> output = new BlockingCollection<(byte[], long, MediaCodecBufferFlags)>();
        readonly ByteBuffer input = ByteBuffer.Allocate(1 << 16);
        ByteBuffer outputBuffer;
        bool formatSent, ended;

        /// <summary>
        /// Any type gives a pass-through codec here; Android throws for a type it has no encoder
        /// for.
        /// </summary>
        public static MediaCodec CreateEncoderByType(string type) => new MediaCodec();
        public MediaFormat OutputFormat { get; private set; }
        public void Configure(MediaFormat format, Android.Views.Surface surface, Java.Lang.Object crypto, MediaCodecConfigFlags flags) => OutputFormat = format;
        public Android.Views.Surface CreateInputSurface() => new Android.Views.Surface { Codec = this };
        public void Start() { }
        /// <summary>
        /// Index 0 is always free here; Android returns -1 when no input buffer frees up within the
        /// timeout.
        /// </summary>
        public int DequeueInputBuffer(long timeoutUs) => 0;
        public ByteBuffer GetInputBuffer(int index) => input;
        /// <summary>
        /// The queued bytes come out unencoded and in the same order; Android's encoder returns
        /// compressed data.
        /// </summary>
        public void QueueInputBuffer(int index, int offset, int size, long presentationTimeUs, MediaCodecBufferFlags flags) => Queue(input.Array.Skip(offset).Take(size).ToArray(), presentationTimeUs, flags);
        public void SignalEndOfInputStream() => Queue(new byte[0], 0, MediaCodecBufferFlags.EndOfStream);
        public ByteBuffer GetOutputBuffer(int index) => outputBuffer;
        public void ReleaseOutputBuffer(int index, bool render) { }
        public void Stop() { }
        public void Release() { }

        internal void Queue(byte[] data, long presentationTimeUs, MediaCodecBufferFlags flags)
        {
            lock (output)
            {
                if (!ended)
                    output.Add((data, presentationTimeUs, flags));
                ended |= flags.HasFlag(MediaCodecBufferFlags.EndOfStream);
            }
        }

        public int DequeueOutputBuffer(BufferInfo info, long timeoutUs)
        {
            if (!formatSent)
            {
                formatSent = true;
                return InfoOutputFormatChanged;
            }
            // A negative timeout such as -1 µs becomes 0 ms here, so the call returns at once;
            // Android waits indefinitely for a negative timeout.
            if (!output.TryTake(out var item, (int)(timeoutUs / 1000)))
                return InfoTryAgainLater;
            outputBuffer = ByteBuffer.Allocate(item.Data.Length).Put(item.Data, 0, item.Data.Length);
            info.Offset = 0;
            info.Size = item.Data.Length;
            info.PresentationTimeUs = item.Pts;
            info.Flags = item.Flags;
            return 0;
        }
    }

    public partial class MediaMuxer : Java.Lang.Object
    {
        readonly string path;
        readonly List<MediaFormat> tracks = new List<MediaFormat>();
        readonly MemoryStream pcm = new MemoryStream();
        long firstVideoUs = -1, lastVideoUs;
        int rotation;

        public MediaMuxer(string path, MuxerOutputType format) { this.path = path; }
        public void SetOrientationHint(int degrees) => rotation = degrees;
        public int AddTrack(MediaFormat format) { lock (tracks) { tracks.Add(format); return tracks.Count - 1; } }
        public void Start() { }
        public void Release() { }
        static bool IsVideo(MediaFormat format) => format.GetString(MediaFormat.KeyMime).StartsWith("video/");

        public void WriteSampleData(int trackIndex, ByteBuffer byteBuf, MediaCodec.BufferInfo bufferInfo)
        {
            lock (tracks)
            {
                // Video samples are dropped here; only their first and last timestamps are kept.
                // Stop then writes that span as black frames at 25 per second, plus 0.04 s (one
                // frame). Android muxes the samples themselves.
                if (!IsVideo(tracks[trackIndex]))
                    pcm.Write(byteBuf.Array, bufferInfo.Offset, bufferInfo.Size);
                else if (firstVideoUs < 0)
                    firstVideoUs = lastVideoUs = bufferInfo.PresentationTimeUs;
                else
                    lastVideoUs = Math.Max(lastVideoUs, bufferInfo.PresentationTimeUs);
            }
        }

        public void Stop()
        {
            var video = tracks.FirstOrDefault(IsVideo);
            var audio = tracks.FirstOrDefault(t => !IsVideo(t));
            var pcmFile = path + ".pcm";
            var args = new List<string> { "-y", "-v", "error" };
            if (video != null && firstVideoUs >= 0)
                args.AddRange(new[] { "-f", "lavfi", "-i", $"color=c=black:s={video.GetInteger(MediaFormat.KeyWidth)}x{video.GetInteger(MediaFormat.KeyHeight)}:r=25:d={((lastVideoUs - firstVideoUs) / 1e6 + 0.04).ToString(CultureInfo.InvariantCulture)}" });
            if (audio != null && pcm.Length > 0)
            {
                File.WriteAllBytes(pcmFile, pcm.ToArray());
                args.AddRange(new[] { "-f", "s16le", "-ar", audio.GetInteger(MediaFormat.KeySampleRate).ToString(), "-ac", audio.GetInteger(MediaFormat.KeyChannelCount).ToString(), "-i", pcmFile, "-c:a", "aac" });
            }
            args.AddRange(new[] { "-c:v", "libx264", "-preset", "ultrafast", "-pix_fmt", "yuv420p", "-f", "mp4", path + ".mp4" });
            Host.Run("ffmpeg", args.ToArray());
            Host.Run("ffmpeg", "-y", "-v", "error", "-i", path + ".mp4", "-c", "copy", "-metadata:s:v:0", "rotate=" + rotation, "-f", "mp4", path + ".part");
            File.Move(path + ".part", path, true);
            File.Delete(pcmFile);
            File.Delete(path + ".mp4");
        }
    }

    public static partial class ThumbnailUtils
    {
        public static Bitmap CreateVideoThumbnail(string filePath, ThumbnailKind kind)
        {
            var png = Host.Run("ffmpeg", "-v", "error", "-i", filePath, "-frames:v", "1", "-vf", "scale=512:-2", "-f", "image2pipe", "-c:v", "png", "-");
            return png.Length == 0 ? null : new Bitmap { Data = png };
        }
    }
}

namespace Android.Views
{
    public partial class Surface : Java.Lang.Object
    {
        internal Android.Media.MediaCodec Codec;
        public void Release() { }
    }
}

namespace Android.Phone
{
    public static partial class Host
    {
        public static byte[] Run(string program, params string[] arguments)
        {
            var info = new System.Diagnostics.ProcessStartInfo(program) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var argument in arguments)
                info.ArgumentList.Add(argument);
            using (var process = System.Diagnostics.Process.Start(info))
            using (var output = new MemoryStream())
            {
                process.StandardInput.Close();
                var errors = process.StandardError.ReadToEndAsync();
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();
                if (process.ExitCode != 0)
                    Log("E", program, errors.Result);
                return output.ToArray();
            }
        }
    }
}
