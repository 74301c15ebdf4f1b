/*
 * Runs one MediaCodec encoder on a dedicated thread and moves its output into a shared muxer.
 * Subclasses configure the codec in Prepare and feed input through Encode. Each FrameAvailableSoon
 * adds a drain request that wakes the thread, which pulls encoded buffers and writes them as
 * samples. StopRecording sets a flag that the thread acts on: it drains, queues end of stream,
 * drains to the end and releases the codec and muxer. The flags are shared across threads under
 * the sync monitor.
 */
using System;
using System.Threading;
using Android.Media;
using GalviRen.Helpers;
using Java.Nio;

namespace GalviRen.Droid.Helpers.Recording
{
    /// <summary>
    /// Shared encode and drain loop of one MediaCodec: it runs on its own thread, drains the codec
    /// into the muxer each time a frame is announced, and releases everything once stopped.
    /// </summary>
    public abstract class MediaEncoder
    {
        public interface IMediaEncoderListener
        {
            void OnPrepared(MediaEncoder encoder);
            void OnStopped(MediaEncoder encoder);
        }

        /// <summary>
        /// Each dequeue waits up to 10,000 microseconds, that is 10 ms.
        /// </summary>
        protected const int TIMEOUT_USEC = 10000;

        protected object sync = new object();
        protected ILogger logger = new Logger();
        protected IMediaEncoderListener listener;
        /// <summary>
        /// Capture loops read isCapturing and requestStop outside the lock, hence volatile.
        /// </summary>
        protected volatile bool isCapturing;
        protected volatile bool requestStop;
        protected bool isEOS;
        protected MediaCodec mediaCodec;
        private MediaMuxerWrapper muxer;
        /// <summary>
        /// Number of pending drain requests; the thread consumes one per pass.
        /// </summary>
        private int requestDrain;
        /// <summary>
        /// True once this encoder has added its track and asked the muxer to start.
        /// </summary>
        private bool muxerStarted;
        private int trackIndex;
        /// <summary>
        /// Timestamp of the last sample written, used to keep GetPTSUs from going backwards.
        /// </summary>
        private long prevOutputPTSUs;
        private MediaCodec.BufferInfo bufferInfo = new MediaCodec.BufferInfo();

        protected MediaEncoder(MediaMuxerWrapper muxer, IMediaEncoderListener listener)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }
            this.muxer = muxer;
            this.listener = listener;
            muxer.AddEncoder(this);
            lock (sync)
            {
                // The lock is held while the thread starts, so Run cannot take it and pulse before
                // Wait releases it. The constructor returns only after Run has begun.
                new Thread(Run) { Name = GetType().Name }.Start();
                Monitor.Wait(sync);
            }
        }

        /// <summary>
        /// Asks the thread to drain the codec; false once capture has stopped.
        /// </summary>
        public bool FrameAvailableSoon()
        {
            lock (sync)
            {
                if (!isCapturing || requestStop)
                {
                    return false;
                }
                // Counted rather than flagged, so several requests made while a drain runs lead to
                // as many further drains.
                requestDrain++;
                Monitor.PulseAll(sync);
            }
            return true;
        }

        private void Run()
        {
            lock (sync)
            {
                requestStop = false;
                requestDrain = 0;
                Monitor.PulseAll(sync);
            }
            while (true)
            {
                bool localRequestStop;
                bool localRequestDrain;
                // Reads the flags under the lock, then drains outside it, so callers of
                // FrameAvailableSoon are not blocked by codec work.
                lock (sync)
                {
                    localRequestStop = requestStop;
                    localRequestDrain = requestDrain > 0;
                    if (localRequestDrain)
                    {
                        requestDrain--;
                    }
                }
                if (localRequestStop)
                {
                    // Stop sequence: drain what is pending, queue end of stream, drain until the
                    // codec emits it, then release.
                    Drain();
                    SignalEndOfInputStream();
                    Drain();
                    Release();
                    break;
                }
                if (localRequestDrain)
                {
                    Drain();
                }
                else
                {
                    lock (sync)
                    {
                        // Rechecked under the lock so that a request made after the snapshot is
                        // not missed by waiting.
                        if (requestDrain == 0 && !requestStop)
                        {
                            Monitor.Wait(sync);
                        }
                    }
                }
            }
            lock (sync)
            {
                // Leaves the encoder marked as stopped, so later FrameAvailableSoon and
                // StopRecording calls do nothing.
                requestStop = true;
                isCapturing = false;
            }
        }

        internal abstract void Prepare();

        internal virtual void StartRecording()
        {
            lock (sync)
            {
                isCapturing = true;
                requestStop = false;
                Monitor.PulseAll(sync);
            }
        }

        internal virtual void StopRecording()
        {
            lock (sync)
            {
                // Ignored when not recording or already stopping, so the stop sequence runs once.
                if (!isCapturing || requestStop)
                {
                    return;
                }
                requestStop = true;
                Monitor.PulseAll(sync);
            }
        }

        protected virtual void Release()
        {
            // The listener is told before the codec and the muxer are stopped.
            listener?.OnStopped(this);
            isCapturing = false;
            if (mediaCodec != null)
            {
                mediaCodec.Stop();
                mediaCodec.Release();
                mediaCodec = null;
            }
            // Only an encoder that added a track and called the muxer's Start stops it.
            if (muxerStarted)
            {
                muxerStarted = false;
                muxer.Stop();
            }
        }

        protected virtual void SignalEndOfInputStream()
        {
            Encode(null, 0, GetPTSUs());
        }

        /// <summary>
        /// Queues raw data into the codec; a null buffer queues the end of stream.
        /// </summary>
        protected void Encode(byte[] buffer, int length, long presentationTimeUs)
        {
            // Retries while capturing when no input buffer frees up within the timeout; once
            // capture has ended, the data is not queued.
            while (isCapturing)
            {
                int inputIndex = mediaCodec.DequeueInputBuffer(TIMEOUT_USEC);
                if (inputIndex < 0)
                {
                    continue;
                }
                // A zero length also counts as end of stream, which is why Capture passes only
                // positive counts.
                if (buffer == null || length <= 0)
                {
                    isEOS = true;
                    mediaCodec.QueueInputBuffer(inputIndex, 0, 0, presentationTimeUs, MediaCodecBufferFlags.EndOfStream);
                }
                else
                {
                    ByteBuffer inputBuffer = mediaCodec.GetInputBuffer(inputIndex);
                    inputBuffer.Clear();
                    inputBuffer.Put(buffer, 0, length);
                    mediaCodec.QueueInputBuffer(inputIndex, 0, length, presentationTimeUs, 0);
                }
                break;
            }
        }

        /// <summary>
        /// Moves the codec's output to the muxer; the first format change adds this encoder's
        /// track and waits until the muxer has started with every track.
        /// </summary>
        protected void Drain()
        {
            if (mediaCodec == null)
            {
                return;
            }
            int count = 0;
            while (isCapturing)
            {
                int outputIndex = mediaCodec.DequeueOutputBuffer(bufferInfo, TIMEOUT_USEC);
                if (outputIndex == MediaCodec.InfoTryAgainLater)
                {
                    // Before end of stream, the loop gives up on the sixth timeout in a row, up to
                    // about 60 ms. After end of stream, it keeps waiting for the final buffer.
                    if (!isEOS && ++count > 5)
                    {
                        break;
                    }
                }
                else if (outputIndex == MediaCodec.InfoOutputFormatChanged)
                {
                    if (muxerStarted)
                    {
                        // A codec reports its output format once; a second change after the track
                        // was added is treated as an error.
                        throw new InvalidOperationException("format changed twice");
                    }
                    trackIndex = muxer.AddTrack(mediaCodec.OutputFormat);
                    muxerStarted = true;
                    // When Start returns false, this thread waits on the muxer, rechecking
                    // IsStarted every 100 ms until the muxer reports it has started.
                    if (!muxer.Start())
                    {
                        lock (muxer)
                        {
                            while (!muxer.IsStarted)
                            {
                                Monitor.Wait(muxer, 100);
                            }
                        }
                    }
                }
                else if (outputIndex >= 0)
                {
                    ByteBuffer encodedData = mediaCodec.GetOutputBuffer(outputIndex);
                    if ((bufferInfo.Flags & MediaCodecBufferFlags.CodecConfig) != 0)
                    {
                        // Codec config data is not written as a sample; setting the size to 0
                        // skips the write below while the buffer is still released.
                        bufferInfo.Size = 0;
                    }
                    if (bufferInfo.Size != 0)
                    {
                        count = 0;
                        if (!muxerStarted)
                        {
                            throw new InvalidOperationException("drain: muxer hasn't started");
                        }
                        muxer.WriteSampleData(trackIndex, encodedData, bufferInfo);
                        prevOutputPTSUs = bufferInfo.PresentationTimeUs;
                    }
                    // Every dequeued output buffer goes back to the codec, whether it was written
                    // or not.
                    mediaCodec.ReleaseOutputBuffer(outputIndex, false);
                    if ((bufferInfo.Flags & MediaCodecBufferFlags.EndOfStream) != 0)
                    {
                        // The end-of-stream buffer ends capture, which also ends the Encode and
                        // Drain loops.
                        isCapturing = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Presentation time in microseconds, never earlier than the last written sample.
        /// </summary>
        protected long GetPTSUs()
        {
            long result = Java.Lang.JavaSystem.NanoTime() / 1000L;
            // Example: if the last sample was written at 5,000,000 µs and the clock reads
            // 4,999,990 µs, 5,000,000 is returned.
            return result < prevOutputPTSUs ? prevOutputPTSUs : result;
        }
    }
}
