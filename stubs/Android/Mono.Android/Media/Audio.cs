// Stand-in for the audio of Mono.Android: AudioRecord reads the phone's microphone WAV (silence when unset) in real time; AudioManager answers from the headphones setting.
using System.Diagnostics;
using Android.Phone;

namespace Android.Media
{
    public enum AudioSource { Default = 0, Camcorder = 5 }
    public enum ChannelIn { Mono = 16, Stereo = 12 }
    public enum Encoding { Pcm16bit = 2 }
    public enum State { Uninitialized = 0, Initialized = 1 }
    public enum RecordState { Stopped = 1, Recording = 3 }
    public enum TrackStatus { Error = -1, ErrorBadValue = -2 }

    public partial class AudioRecord : Java.Lang.Object
    {
        byte[] pcm = new byte[0];
        long delivered;
        Stopwatch clock;

        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes) { SampleRate = sampleRateInHz; ChannelCount = channelConfig == ChannelIn.Stereo ? 2 : 1; }
        /// <summary>
        /// This is always a tenth of a second of 16-bit audio here: 44100 Hz mono gives 4410 * 2 =
        /// 8820 bytes. Android gives its hardware's minimum, or a negative error for unsupported
        /// settings.
        /// </summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat) => sampleRateInHz / 10 * (channelConfig == ChannelIn.Stereo ? 4 : 2);
        public State State { get; private set; } = State.Initialized;
        public RecordState RecordingState { get; private set; } = RecordState.Stopped;
        public int SampleRate { get; }
        public int ChannelCount { get; }

        public void StartRecording()
        {
            if (Host.MicFile != null)
                pcm = Host.Run("ffmpeg", "-v", "error", "-i", Host.MicFile, "-f", "s16le", "-ac", ChannelCount.ToString(), "-ar", SampleRate.ToString(), "-");
            delivered = 0;
            clock = Stopwatch.StartNew();
            RecordingState = RecordState.Recording;
        }

        public int Read(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            long due = (delivered + sizeInBytes) * 1000 / (SampleRate * ChannelCount * 2) - clock.ElapsedMilliseconds;
            if (due > 0)
                System.Threading.Thread.Sleep((int)due);
            for (int i = 0; i < sizeInBytes; i++)
                audioData[offsetInBytes + i] = delivered + i < pcm.Length ? pcm[delivered + i] : (byte)0;
            delivered += sizeInBytes;
            return sizeInBytes;
        }

        public int Read(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            var bytes = new byte[sizeInShorts * 2];
            Read(bytes, 0, bytes.Length);
            System.Buffer.BlockCopy(bytes, 0, audioData, offsetInShorts * 2, bytes.Length);
            return sizeInShorts;
        }

        public void Stop() => RecordingState = RecordState.Stopped;
        public void Release() => State = State.Uninitialized;
    }

    public enum GetDevicesTargets { Outputs = 2 }
    public enum AudioDeviceType { BuiltinSpeaker = 2, WiredHeadset = 3, WiredHeadphones = 4, BluetoothSco = 7, BluetoothA2dp = 8, UsbHeadset = 22 }

    public partial class AudioDeviceInfo : Java.Lang.Object
    {
        public AudioDeviceType Type { get; internal set; }
    }

    public partial class AudioManager : Java.Lang.Object
    {
        public bool WiredHeadsetOn => Host.Headphones;
        /// <summary>
        /// This is always false here; Android reports whether audio is routed to a Bluetooth A2DP
        /// device.
        /// </summary>
        public bool BluetoothA2dpOn => false;
        public AudioDeviceInfo[] GetDevices(GetDevicesTargets flags) => Host.Headphones ? new[] { new AudioDeviceInfo { Type = AudioDeviceType.BuiltinSpeaker }, new AudioDeviceInfo { Type = AudioDeviceType.WiredHeadset } } : new[] { new AudioDeviceInfo { Type = AudioDeviceType.BuiltinSpeaker } };
    }
}
