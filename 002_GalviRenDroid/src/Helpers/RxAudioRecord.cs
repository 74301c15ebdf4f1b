/*
 * Records 16-bit PCM audio from AudioRecord on a Java thread into a raw file, then wraps it as a
 * WAV file. Builder.Instance resets the settings to defaults and picks the highest sample rate the
 * device accepts; Build creates the recorder. Start opens the raw file, starts recording and
 * starts the thread. Run reads buffers, applies gain and writes little-endian bytes until Stop
 * clears the flag. It then closes the raw file, writes the WAV and raises OnEnd. Stop waits for
 * the thread to end, then releases the recorder. OnError is raised on either the caller's thread
 * or the recording thread.
 */
using Android.Media;
using GalviRen.Helpers;
using Java.IO;
using Java.Lang;
using Java.Nio;
using Java.Nio.Channels;
using System;
using System.IO;
using Exception = System.Exception;
using Math = System.Math;
using Thread = Java.Lang.Thread;

namespace GalviRen.Droid.Helpers
{
    public class RxAudioRecordEventArgs : System.EventArgs
    {
        public System.DateTime TimeStamp { get; set; }
        public string Message { get; set; }
        public int SampleRate { get; set; }
        public int Channels { get; set; }
        public int BitsPerSample { get; set; }
    }

    public class RxAudioRecord : Java.Lang.Object, Java.Lang.IRunnable
    {

        private string mFilePath;
        private string mRawFilePath;
        private int mSampleRate;
        private ChannelIn mChannels;
        private int mBitsPerSample;
        private AudioSource mAudioSource;
        private const string TAG = "RxAudioRecord";
        /// <summary>
        /// The Unix epoch, to which JavaSystem.CurrentTimeMillis is added to form UTC timestamps
        /// for the events.
        /// </summary>
        private static System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

        /// <summary>
        /// Builder is a single shared instance with static settings, so each Instance call
        /// overwrites what an earlier call set.
        /// </summary>
        public sealed class Builder
        {
            private RxAudioRecord rxAudioRecord;
            private static int mSampleRate;
            private static int mBitsPerSample;
            private static int mChannels;
            private static AudioSource mAudioSource;
            private static string mFilePath;
            private static readonly Builder instance = new Builder();
            private Builder()
            {
            }

            /// <summary>
            /// The rates are in ascending order; GetMaxSupportedSampleRate depends on this when it
            /// walks the array from the end.
            /// </summary>
            private static int[] validSampleRates = new int[] { 8000, 16000, 22050, 32000, 44100 };

            public static Builder Instance(string filePath)
            {
                mFilePath = filePath;
                mBitsPerSample = 16;
                mAudioSource = AudioSource.Default;
                mChannels = 1;
                // The rate is chosen after mChannels is set, because the probe uses mono or stereo
                // according to that field.
                mSampleRate = GetMaxSupportedSampleRate();
                return instance;
            }
            private static int GetMinSupportedSampleRate()
            {
                for (int a = 0; a < validSampleRates.Length; a++)
                {
                    int s = AudioRecord.GetMinBufferSize(validSampleRates[a], mChannels == 1 ? ChannelIn.Mono : ChannelIn.Stereo, Encoding.Pcm16bit);
                    if (s != (int)TrackStatus.ErrorBadValue && s != (int)TrackStatus.Error && s > 0)
                    {
                        return validSampleRates[a];
                    }
                }
                return -1;
            }
            /// <summary>
            /// The rates are tried from 44100 downward, and the first one with a positive minimum
            /// buffer size wins. For example, if 44100 returns an error, 32000 is tried next. If no
            /// rate is accepted, -1 is returned.
            /// </summary>
            private static int GetMaxSupportedSampleRate()
            {
                for (int a = validSampleRates.Length - 1; a >= 0; a--)
                {
                    int s = AudioRecord.GetMinBufferSize(validSampleRates[a], mChannels == 1 ? ChannelIn.Mono : ChannelIn.Stereo, Encoding.Pcm16bit);
                    if (s != (int)TrackStatus.ErrorBadValue && s != (int)TrackStatus.Error && s > 0)
                    {
                        return validSampleRates[a];
                    }
                }
                return -1;
            }

            public RxAudioRecord Build()
            {
                rxAudioRecord = new RxAudioRecord(mFilePath, mSampleRate, mChannels, mBitsPerSample, mAudioSource);
                return rxAudioRecord;
            }
        }

        private RxAudioRecord(string filePath, int sampleRate, int channels, int bitsPerSample, AudioSource audioSource)
        {

            this.mFilePath = filePath;
            // The raw file sits next to the target, e.g. "/x/take.wav" becomes "/x/take.raw".
            // Every ".wav" in the path is replaced.
            mRawFilePath = filePath.Replace(".wav",".raw");
            this.mSampleRate = sampleRate;
            this.mChannels = channels == 1 ? ChannelIn.Mono : ChannelIn.Stereo;
            this.mBitsPerSample = bitsPerSample;
            this.mAudioSource = audioSource;
            // bufferSize is the platform's minimum buffer in bytes. It also sizes the output
            // stream buffer and the short array in Run.
            bufferSize = AudioRecord.GetMinBufferSize(mSampleRate, mChannels, Encoding.Pcm16bit);
            if (bufferSize > 0)
            {
                logger.Log(TAG, $"Setup: source:{mAudioSource} - sampleRate: {mSampleRate}Hz - channels: {mChannels} - bufferSize: {bufferSize}");
                this.audioRecorder = new AudioRecord(mAudioSource, mSampleRate, mChannels, Encoding.Pcm16bit, bufferSize);
            }
            else
            {
                // On this path audioRecorder stays null, and Start checks for that before
                // recording.
                OnError(new RxAudioRecordEventArgs { TimeStamp = epoch.AddMilliseconds(JavaSystem.CurrentTimeMillis()), Message = "Unable to get minimum buffer size" });
            }
        }

        private AudioRecord audioRecorder;
        private int bufferSize;
        private bool isRecording;
        private Thread thread;
        private DataOutputStream mDataOutputStream;

        public event EventHandler<RxAudioRecordEventArgs> OnStartEventHandler;
        public event EventHandler<RxAudioRecordEventArgs> OnErrorEventHandler;
        public event EventHandler<RxAudioRecordEventArgs> OnEndEventHandler;
        private ILogger logger = new Logger();
        private float gain = 1.0f;

        public void Start(float pGain)
        {
            gain = pGain;
            // The raw file is created (or truncated) before the state check, so CompleteRecording
            // in the else branch has a stream to close. The recorder is null when the constructor
            // found no buffer size.
            mDataOutputStream = new DataOutputStream(new BufferedStream(new System.IO.FileStream(mRawFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite), bufferSize));
            if (audioRecorder != null && audioRecorder.State == State.Initialized)
            {
                // The rate the recorder actually uses is read back only for logging.
                int actualSampleRate = audioRecorder.SampleRate;
                logger.Log(TAG, $"Actual sample rate: {actualSampleRate}Hz - Gain set to {gain}");
                audioRecorder.StartRecording();
                // The flag is set before the thread starts, so the first check in Run sees it as
                // true.
                isRecording = true;
                thread = new Thread(this);
                thread.Start();
            }
            else
            {
                CompleteRecording();
                OnError(new RxAudioRecordEventArgs { TimeStamp = epoch.AddMilliseconds(JavaSystem.CurrentTimeMillis()), Message = "Unable to create AudioRecord instance" });
            }
        }

        public void Stop()
        {
            // Clearing the flag first lets Run leave its loop after the current read. The raw
            // stream is closed and converted on the recording thread, not here; the recorder is
            // released only once that thread has ended, so no read is still running on it.
            isRecording = false;
            if (audioRecorder != null)
            {
                if (audioRecorder.RecordingState == RecordState.Recording)
                {
                    audioRecorder.Stop();
                }
                // Join blocks the caller until Run has closed the raw file, written the WAV and
                // raised OnEnd.
                thread?.Join();
                if (audioRecorder.State == State.Initialized)
                {
                    audioRecorder.Release();
                }
            }
        }

        public void Run()
        {
            // The array length in shorts equals the byte size, so each read asks for up to twice
            // the minimum buffer. For example, bufferSize 3584 gives 3584 shorts, or 7168 bytes.
            short[] shorts = new short[bufferSize];
            System.DateTime startTime = System.DateTime.MinValue;
            bool isStarted = false;
            try
            {
                while (true)
                {
                    // OnStart is raised once, on the first pass of the loop, with the wall-clock
                    // start time.
                    if (!isStarted)
                    {
                        startTime = epoch.AddMilliseconds(JavaSystem.CurrentTimeMillis());
                        var args = new RxAudioRecordEventArgs { TimeStamp = startTime };
                        OnStart(args);
                        isStarted = true;
                    }
                    // The loop ends when Stop clears isRecording or when the recorder has left the
                    // recording state.
                    if (isRecording && audioRecorder.RecordingState == RecordState.Recording)
                    {
                        audioRecorder.Read(shorts, 0, shorts.Length);
                        WriteShortsToFile(shorts);
                    }
                    else
                    {
                        break;
                    }
                }

                // The raw stream is flushed and closed before conversion, because
                // ConvertFileToWave reads the whole raw file from disk.
                CompleteRecording();
                ConvertFileToWave();
                // The rate and channel count come from the recorder; bits per sample is fixed at
                // 16, matching Pcm16bit.
                OnEnd(new RxAudioRecordEventArgs { TimeStamp = epoch.AddMilliseconds(JavaSystem.CurrentTimeMillis()), SampleRate = audioRecorder.SampleRate, Channels = audioRecorder.ChannelCount, BitsPerSample = 16 });
            }
            catch (Exception ex) when (ex is InterruptedException || ex is System.IO.IOException)
            {
                // On this path no WAV is written; the raw file is just closed before OnError.
                CompleteRecording();
                OnError(new RxAudioRecordEventArgs { TimeStamp = epoch.AddMilliseconds(JavaSystem.CurrentTimeMillis()), Message = ex.Message });

            }
        }

        protected virtual void OnStart(RxAudioRecordEventArgs e)
        {
            OnStartEventHandler?.Invoke(this, e);
        }

        protected virtual void OnError(RxAudioRecordEventArgs e)
        {
            OnErrorEventHandler?.Invoke(this, e);
        }

        protected virtual void OnEnd(RxAudioRecordEventArgs e)
        {
            OnEndEventHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Runs when the Java peer is finalized; a recorder that is still initialized is stopped
        /// and released.
        /// </summary>
        protected override void JavaFinalize()
        {
            base.JavaFinalize();
            if (audioRecorder != null)
            {
                if (audioRecorder.State == State.Initialized)
                {
                    audioRecorder.Stop();
                    audioRecorder.Release();
                }
            }
            audioRecorder = null;
            thread = null;
        }

        /// <summary>
        /// The whole raw file is read into memory. A header is written using its byte length, one
        /// channel and mSampleRate, followed by the raw bytes.
        /// </summary>
        private void ConvertFileToWave()
        {
            try
            {
                byte[] audioData = System.IO.File.ReadAllBytes(mRawFilePath);
                using (var fileStream = new System.IO.FileStream(mFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write,System.IO.FileShare.ReadWrite))
                {
                    WaveWriter.WriteHeader(fileStream, audioData.Length, 1, mSampleRate);
                    fileStream.Write(audioData, 0, audioData.Length);
                    fileStream.Close();
                }
            }
            catch (System.IO.IOException ex)
            {
                // Conversion errors are only logged, so Run still goes on to raise OnEnd.
                logger.LogError(TAG, "Error converting...",new System.Exception(ex.Message));
            }
        }

        /*
	     * convert short to byte
	     */
        public void WriteShortsToFile(short[] shorts)
        {
            // Gain is applied in place, with results clamped to the 16-bit range. For example,
            // gain 2.0 turns 20000 into 32767 and -20000 into -32768.
            for (int i = 0; i < shorts.Length; i++)
            {
                //apply gain
                shorts[i] = (short)Math.Max(Math.Min((int)(shorts[i] * gain), short.MaxValue), short.MinValue);
            }

            mDataOutputStream.Write(Short2byte(shorts));
        }
        /// <summary>
        /// Converts to little-endian bytes. For example, 0x1234 becomes 0x34 then 0x12, and -2
        /// (0xFFFE) becomes 0xFE then 0xFF, because the shift keeps the sign bits and the cast
        /// keeps the low byte.
        /// </summary>
        private byte[] Short2byte(short[] sData)
        {
            int shortArrsize = sData.Length;
            byte[] bytes = new byte[shortArrsize * 2];
            for (int i = 0; i < shortArrsize; i++)
            {
                bytes[i * 2] = (byte)(sData[i] & 0x00FF);
                bytes[(i * 2) + 1] = (byte)(sData[i] >> 8);
                // Each sample is zeroed after it is copied, so the array handed back to Read
                // starts clean.
                sData[i] = 0;
            }
            return bytes;
        }

        public void WriteByteBufferToFile(ByteBuffer buf, IWritableByteChannel channel)
        {
            channel.Write(buf);
        }

        public void WriteBytesToFile(byte[] buf)
        {
            mDataOutputStream.Write(buf);
        }

        /// <summary>
        /// Buffered bytes are flushed before the close. This is called when Start fails, when Run
        /// ends normally and when Run catches an error.
        /// </summary>
        public void CompleteRecording()
        {
            mDataOutputStream.Flush();
            mDataOutputStream.Close();
        }
    }


}
