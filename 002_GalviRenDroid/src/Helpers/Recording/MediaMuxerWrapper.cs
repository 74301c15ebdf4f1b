/*
 * Records one take into a single MPEG-4 file at the given path through one MediaMuxer, with at
 * most one video encoder and one audio encoder registered by AddEncoder. Prepare, StartRecording
 * and StopRecording are passed on to whichever encoders are set. The encoders must add their
 * tracks before the muxer starts. Each encoder's Start call is counted, and the muxer starts only
 * when the count reaches the number of registered encoders. Each Stop call counts down, and the
 * last one stops and releases the muxer. WriteSampleData passes samples on only while the count is
 * above zero.
 */
using System;
using System.Threading;
using Android.Media;
using GalviRen.Helpers;
using Java.Nio;

namespace GalviRen.Droid.Helpers.Recording
{
    /// <summary>
    /// Owns the MediaMuxer of one take and its video and audio encoders. The muxer starts when
    /// every encoder has added its track and stops when all of them have stopped.
    /// </summary>
    public class MediaMuxerWrapper
    {
        private const string TAG = "MediaMuxerWrapper";
        private ILogger logger = new Logger();
        private MediaMuxer mediaMuxer;
        /// <summary>
        /// Number of filled encoder slots (0, 1 or 2). It is recomputed from both fields on every
        /// AddEncoder, so it cannot drift from them.
        /// </summary>
        private int encoderCount;
        /// <summary>
        /// Raised by Start and lowered by Stop. With two encoders it goes 1, 2 (the muxer starts),
        /// then 1, 0 (the muxer stops).
        /// </summary>
        private int startedCount;
        private bool isStarted;
        private MediaEncoder videoEncoder;
        private MediaEncoder audioEncoder;

        public MediaMuxerWrapper(string path)
        {
            mediaMuxer = new MediaMuxer(path, MuxerOutputType.Mpeg4);
        }

        public void SetOrientationHint(int degrees)
        {
            mediaMuxer.SetOrientationHint(degrees);
        }

        public void Prepare()
        {
            videoEncoder?.Prepare();
            audioEncoder?.Prepare();
        }

        public void StartRecording()
        {
            videoEncoder?.StartRecording();
            audioEncoder?.StartRecording();
        }

        /// <summary>
        /// Each field is cleared after its encoder stops, so a second call does nothing.
        /// encoderCount still keeps its old value.
        /// </summary>
        public void StopRecording()
        {
            videoEncoder?.StopRecording();
            videoEncoder = null;
            audioEncoder?.StopRecording();
            audioEncoder = null;
        }

        public bool IsStarted
        {
            get { lock (this) { return isStarted; } }
        }

        internal void AddEncoder(MediaEncoder encoder)
        {
            // An encoder of neither type fills no slot. A second encoder of the same type throws
            // instead of replacing the first.
            if (encoder is MediaVideoEncoder)
            {
                if (videoEncoder != null)
                {
                    throw new ArgumentException("Video encoder already added.");
                }
                videoEncoder = encoder;
            }
            else if (encoder is MediaAudioEncoder)
            {
                if (audioEncoder != null)
                {
                    throw new ArgumentException("Audio encoder already added.");
                }
                audioEncoder = encoder;
            }
            encoderCount = (videoEncoder != null ? 1 : 0) + (audioEncoder != null ? 1 : 0);
        }

        internal bool Start()
        {
            lock (this)
            {
                startedCount++;
                // The encoderCount > 0 check means the muxer never starts if no encoders were
                // added, even after Start calls.
                if (encoderCount > 0 && startedCount == encoderCount)
                {
                    mediaMuxer.Start();
                    isStarted = true;
                    // Wakes any thread in Monitor.Wait on this wrapper, now that the muxer is
                    // running.
                    Monitor.PulseAll(this);
                    logger.Log(TAG, "MediaMuxer started");
                }
                // Returns false to the first of two encoders and true to the one that completes
                // the count.
                return isStarted;
            }
        }

        internal void Stop()
        {
            lock (this)
            {
                startedCount--;
                // With two encoders, the first Stop only lowers the count to 1. The second reaches
                // 0, then stops and releases the muxer, so each wrapper serves one take.
                if (encoderCount > 0 && startedCount <= 0)
                {
                    mediaMuxer.Stop();
                    mediaMuxer.Release();
                    isStarted = false;
                    logger.Log(TAG, "MediaMuxer stopped");
                }
            }
        }

        internal int AddTrack(MediaFormat format)
        {
            lock (this)
            {
                // MediaMuxer accepts tracks only before Start, so a late track is rejected here
                // with a clear message.
                if (isStarted)
                {
                    throw new InvalidOperationException("muxer already started");
                }
                return mediaMuxer.AddTrack(format);
            }
        }

        internal void WriteSampleData(int trackIndex, ByteBuffer byteBuf, MediaCodec.BufferInfo bufferInfo)
        {
            // Samples that arrive before any Start, or after every encoder has stopped, are
            // dropped.
            if (startedCount > 0)
            {
                mediaMuxer.WriteSampleData(trackIndex, byteBuf, bufferInfo);
            }
        }
    }
}
