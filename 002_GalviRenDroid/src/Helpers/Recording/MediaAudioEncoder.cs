/*
 * Records microphone audio and encodes it to AAC through the shared MediaEncoder loop. Prepare
 * configures and starts a mono AAC-LC codec at 44.1 kHz and 64 kbit/s. StartRecording then spawns
 * a capture thread that reads PCM blocks, queues each into the codec with a timestamp and requests
 * a drain. OnStartEventHandler reports when the microphone started.
 */
using System;
using Android.Media;
using Java.Lang;

namespace GalviRen.Droid.Helpers.Recording
{
    /// <summary>
    /// Carries the JavaSystem.NanoTime value taken when audio capture began.
    /// </summary>
    public class MediaAudioEncoderEventArgs : EventArgs
    {
        public long TimeStampNano { get; set; }
    }

    /// <summary>
    /// AAC from the microphone: a capture thread reads 16-bit mono PCM and queues it into the
    /// codec while the take runs.
    /// </summary>
    public class MediaAudioEncoder : MediaEncoder
    {
        private const string TAG = "MediaAudioEncoder";
        private const string MIME_TYPE = "audio/mp4a-latm";
        private const int SAMPLE_RATE = 44100;
        private const int BIT_RATE = 64000;
        private const int SAMPLES_PER_FRAME = 1024;
        private const int FRAMES_PER_BUFFER = 25;

        public event EventHandler<MediaAudioEncoderEventArgs> OnStartEventHandler;

        public MediaAudioEncoder(MediaMuxerWrapper muxer, IMediaEncoderListener listener) : base(muxer, listener)
        {
        }

        internal override void Prepare()
        {
            // Cleared so a freshly prepared encoder does not start in the end-of-stream state.
            isEOS = false;
            var format = MediaFormat.CreateAudioFormat(MIME_TYPE, SAMPLE_RATE, 1);
            format.SetInteger(MediaFormat.KeyAacProfile, (int)MediaCodecProfileType.Aacobjectlc);
            format.SetInteger(MediaFormat.KeyChannelMask, (int)ChannelIn.Mono);
            format.SetInteger(MediaFormat.KeyBitRate, BIT_RATE);
            mediaCodec = MediaCodec.CreateEncoderByType(MIME_TYPE);
            mediaCodec.Configure(format, null, null, MediaCodecConfigFlags.Encode);
            mediaCodec.Start();
            logger.Log(TAG, "prepare finishing");
            listener?.OnPrepared(this);
        }

        internal override void StartRecording()
        {
            base.StartRecording();
            // The base call sets isCapturing before the thread starts, so the capture loop's
            // condition holds on its first check.
            new System.Threading.Thread(Capture) { Name = "AudioThread" }.Start();
        }

        private void Capture()
        {
            int minBufferSize = AudioRecord.GetMinBufferSize(SAMPLE_RATE, ChannelIn.Mono, Encoding.Pcm16bit);
            // The buffer is at least 1024 x 25 = 25600 bytes, or the platform minimum when that is
            // larger.
            var audioRecord = new AudioRecord(AudioSource.Camcorder, SAMPLE_RATE, ChannelIn.Mono, Encoding.Pcm16bit, Math.Max(minBufferSize, SAMPLES_PER_FRAME * FRAMES_PER_BUFFER));
            try
            {
                if (audioRecord.State != State.Initialized)
                {
                    logger.Log(TAG, "AudioRecord could not be initialized");
                    return;
                }
                // 1024 samples of 16-bit audio take 2048 bytes per read.
                var buffer = new byte[SAMPLES_PER_FRAME * 2];
                audioRecord.StartRecording();
                // Raised on the capture thread right after recording starts.
                OnStartEventHandler?.Invoke(this, new MediaAudioEncoderEventArgs { TimeStampNano = JavaSystem.NanoTime() });
                // Ends when capture stops, a stop is requested or end of stream has been queued.
                while (isCapturing && !requestStop && !isEOS)
                {
                    int read = audioRecord.Read(buffer, 0, buffer.Length);
                    if (read > 0)
                    {
                        Encode(buffer, read, GetPTSUs());
                        FrameAvailableSoon();
                    }
                }
                // This final request only takes effect if capture is still on and no stop was
                // requested, as FrameAvailableSoon checks.
                FrameAvailableSoon();
                audioRecord.Stop();
            }
            finally
            {
                // Runs even when initialization failed or a read threw, so the AudioRecord is
                // released in every case.
                audioRecord.Release();
            }
        }
    }
}
