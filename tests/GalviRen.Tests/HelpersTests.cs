/*
 * Tests the Android-side helpers on a simulated phone: a realtime feed read from a JSON file, the
 * microphone recorder writing WAV files, a camera handler after invalidation, and a file observer.
 * The constructor makes a unique temporary data folder and uses ffmpeg to generate a loud
 * two-second tone to use as the microphone. It points the phone at that folder and tone, starts
 * the phone, and then clears the microphone variable. Dispose stops the phone after each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GalviRen.Device;
using GalviRen.Droid.Helpers;
using GalviRen.Droid.Helpers.Firebase;
using GalviRen.Droid.Helpers.grafika;
using Xunit;

namespace GalviRen.Tests
{
    [Collection("Phone")]
    public class HelpersTests : IDisposable
    {
        readonly Phone phone;

        public HelpersTests()
        {
            TestService.EnsureStarted();
            var data = Path.Combine(Path.GetTempPath(), "galviren-helpers-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            var mic = Path.Combine(data, "mic.wav");
            // Makes a 440 Hz sine lasting 2 s, multiplied by 4 in volume. WaitForExit makes sure
            // the file is complete before the phone starts.
            Process.Start("ffmpeg", new[] { "-v", "error", "-f", "lavfi", "-i", "sine=f=440:d=2", "-filter:a", "volume=4", mic }).WaitForExit();
            Environment.SetEnvironmentVariable("GALVIREN_PHONE_DATA", data);
            Environment.SetEnvironmentVariable("GALVIREN_PHONE_MIC", mic);
            phone = Phone.Start();
            // The variable is process-wide, so it is cleared once this phone has started and later
            // phones don't see this tone.
            Environment.SetEnvironmentVariable("GALVIREN_PHONE_MIC", null);
        }

        public void Dispose() => phone.Dispose();

        [Fact]
        public void SharedVideosComeNewestFirst()
        {
            Directory.CreateDirectory(Path.Combine(phone.DataFolder, "firebase"));
            // The feed holds three children. "c" is null, and "b" has a later moment than "a".
            File.WriteAllText(Path.Combine(phone.DataFolder, "firebase", "database.json"),
                "{\"sharedvideos\":{\"a\":{\"artistName\":\"Ana\",\"beatMakerName\":\"DJ\",\"moment\":\"2026-01-02T10:00:00\"},\"b\":{\"artistName\":\"Bob\",\"moment\":\"2026-03-04T10:00:00\"},\"c\":null}}");
            AddedEventArgs added = null;
            var feed = new FirebaseRTDatabase();
            feed.FirebaseItemAdded += (s, e) => added = e;
            feed.GetItems();
            // Polls for up to 50 × 100 ms = 5 s until the added event has arrived.
            for (int i = 0; i < 50 && added == null; i++)
                Thread.Sleep(100);
            // The null child is left out, and the items are ordered newest first, so Bob comes
            // before Ana.
            Assert.Equal(new[] { "Bob", "Ana" }, added.FirebaseItems.ConvertAll(x => x.ArtistName));
            // The JSON key beatMakerName is expected to fill BeatmakerName.
            Assert.Equal("DJ", added.FirebaseItems[1].BeatmakerName);
        }
    
        [Fact]
        public void MicrophoneIsRecordedToAWaveWithTheGainClamped()
        {
            var wav = Path.Combine(phone.DataFolder, "voice.wav");
            var recorder = RxAudioRecord.Builder.Instance(wav).Build();
            var ended = new ManualResetEventSlim();
            recorder.OnEndEventHandler += (s, e) => ended.Set();
            // Gain 4 applied to a tone that is already amplified pushes samples past the 16-bit
            // range.
            recorder.Start(4f);
            Thread.Sleep(1000);
            recorder.Stop();
            // Stop must lead to the end event within 5 s.
            Assert.True(ended.Wait(5000));
            var bytes = File.ReadAllBytes(wav);
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            // In the canonical 44-byte WAV header, offset 24 holds the sample rate and offset 40
            // holds the size of the data chunk. So the data size must equal the file length minus
            // 44.
            Assert.Equal(44100, BitConverter.ToInt32(bytes, 24));
            Assert.Equal(bytes.Length - 44, BitConverter.ToInt32(bytes, 40));
            // Reads every 16-bit little-endian sample that follows the header.
            var samples = Enumerable.Range(0, (bytes.Length - 44) / 2).Select(i => BitConverter.ToInt16(bytes, 44 + i * 2)).ToList();
            // The extremes must be exactly short.MaxValue and short.MinValue, so overflowing
            // samples are clamped to the limits rather than wrapped.
            Assert.Equal(short.MaxValue, samples.Max());
            Assert.Equal(short.MinValue, samples.Min());
        }

        [Fact]
        public void AFullDiskOrALostRawFileEndsTheRecordingWithoutACrash()
        {
            // Every write to /dev/full fails for lack of space, so the recorder must raise its
            // error event within 5 s, and the Stop that follows must not throw.
            var full = RxAudioRecord.Builder.Instance("/dev/full").Build();
            var error = new ManualResetEventSlim();
            full.OnErrorEventHandler += (s, e) => error.Set();
            full.Start(1f);
            Assert.True(error.Wait(5000));
            full.Stop();

            var wav = Path.Combine(phone.DataFolder, "lost.wav");
            var recorder = RxAudioRecord.Builder.Instance(wav).Build();
            recorder.Start(1f);
            // Deletes the .raw file kept beside the target while recording. The Stop that follows
            // must not crash and must produce no WAV.
            File.Delete(Path.ChangeExtension(wav, ".raw"));
            recorder.Stop();
            Assert.False(File.Exists(wav));
        }

        [Fact]
        public void AMessageToAnInvalidatedCameraHandlerIsDropped()
        {
            // Passes only if HandleMessage returns without throwing after InvalidateHandler; there
            // is no assertion.
            var handler = new CameraHandler(null);
            handler.InvalidateHandler();
            handler.HandleMessage(handler.ObtainMessage(CameraHandler.MSG_RECORDING_STARTED, 0L));
        }

        [Fact]
        public void WritingTheWatchedFileReportsItsSize()
        {
            // Watches only take.mp4 in the data folder.
            var observer = new RecordingFileObserver(phone.DataFolder, "take.mp4");
            FileModifiedEventArgs modified = null;
            observer.OnFileModified += (s, e) => modified = e;
            observer.StartWatching();
            // Written first so that a report for other.mp4 would be caught first and fail the Path
            // assertion.
            File.WriteAllText(Path.Combine(phone.DataFolder, "other.mp4"), "x");
            File.WriteAllText(Path.Combine(phone.DataFolder, "take.mp4"), "12345");
            for (int i = 0; i < 50 && modified == null; i++)
                Thread.Sleep(100);
            observer.StopWatching();
            Assert.Equal("take.mp4", modified.Path);
            // 5 is the byte length of "12345".
            Assert.Equal(5, modified.FileSize);
        }
    }
}
