/*
 * Drives the app through Phone's text commands and reads back a textual screen dump. It checks the
 * start on the main screen, the category menu, pull-to-refresh, opening a video in the player, an
 * out-of-memory crash and an offline start. Each test gets its own Phone and data folder from the
 * constructor, while all tests share the one media service, and the Phone collection keeps them
 * from running in parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using GalviRen.Device;
using Xunit;

namespace GalviRen.Tests
{
    [Collection("Phone")]
    public class StartAndVideosTests : IDisposable
    {
        readonly Phone phone;

        public StartAndVideosTests()
        {
            TestService.EnsureStarted();
            // A fresh GUID folder per test means no test starts with app data left by another.
            Environment.SetEnvironmentVariable("GALVIREN_PHONE_DATA", Path.Combine(Path.GetTempPath(), "galviren-phone-" + Guid.NewGuid()));
            phone = Phone.Start();
        }

        public void Dispose() => phone.Dispose();

        /// <summary>
        /// Asks the phone to wait 0.1 and then dumps the screen, up to 50 times, until the text
        /// appears. It returns the last dump either way, so a miss shows up in the caller's
        /// assertion.
        /// </summary>
        string WaitFor(string text)
        {
            var screen = "";
            for (int i = 0; i < 50 && !screen.Contains(text); i++)
            {
                phone.Command("wait 0.1");
                screen = phone.Command("screen");
            }
            return screen;
        }

        [Fact]
        public void StartOpensTheMainScreenOnThePreloadedRecentVideos()
        {
            var screen = WaitFor("MainActivity");
            Assert.Contains("toolbar Toolbar: \"Ajoutés récemment\"", screen);
            Assert.Contains("title TextView: \"Poignée de punch #12\"", screen);
        }

        [Fact]
        public void MenuShowsTheVideosOfTheCategory()
        {
            WaitFor("MainActivity");
            phone.Command("menu menu_history");
            var screen = WaitFor("Battle de quartier : la revanche");
            Assert.Contains("toolbar Toolbar: \"Historique\"", screen);
            Assert.DoesNotContain("Poignée de punch #12", screen);
        }

        [Fact]
        public void PullDownloadsTheListAgain()
        {
            WaitFor("Poignée de punch #12");
            // The catalogue is in the service's shared copy of the data, so the finally block
            // restores it for the tests that follow.
            var catalogue = Path.Combine(TestService.DataFolder, "catalogue.json");
            var saved = File.ReadAllText(catalogue);
            try
            {
                File.WriteAllText(catalogue, saved.Replace("Poignée de punch #12", "Poignée de punch #12 bis"));
                phone.Command("pull refresherLayout");
                Assert.Contains("Poignée de punch #12 bis", WaitFor("#12 bis"));
            }
            finally
            {
                File.WriteAllText(catalogue, saved);
            }
        }

        [Fact]
        public void TappingAVideoLoadsItsIdIntoTheYouTubePlayer()
        {
            WaitFor("MainActivity");
            phone.Command("item list 1");
            Assert.Contains("youtube_view YouTubePlayerView: video Ve6jC1nYb4q", WaitFor("YoutubeActivity"));
        }

        [Fact]
        public void AnOutOfMemoryErrorInACauseOnTheMainThreadLeavesAHeapDumpAndStopsTheApp()
        {
            WaitFor("MainActivity");
            // The OutOfMemoryError is only the cause of the posted Throwable, so the app has to
            // look down the cause chain to write the heap dump.
            Android.Phone.Host.Post(() => throw new Java.Lang.Throwable("wrapped", new Java.Lang.OutOfMemoryError()));
            Assert.StartsWith("the app has stopped", phone.Command("screen"));
            Assert.True(File.Exists(Path.Combine(phone.DataFolder, "files", "out-of-memory.hprof")));
        }

        [Fact]
        public void OfflineTheAppEndsAfterTheSplash()
        {
            // Runs Device.dll as its own process with the network variable off, over redirected
            // stdin and stdout, so its first screen and its exit can be watched apart from the
            // constructor's Phone. It must end within 10 s, but no sooner than 1.5 s after the
            // start.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Device.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.Environment["GALVIREN_PHONE_NETWORK"] = "off";
            var clock = Stopwatch.StartNew();
            using (var device = Process.Start(start))
            {
                device.StandardInput.WriteLine("screen");
                Assert.Equal("activity: SplashActivity (Unspecified)", device.StandardOutput.ReadLine());
                Assert.True(device.WaitForExit(10000));
                Assert.True(clock.Elapsed.TotalSeconds >= 1.5, $"ended {clock.Elapsed.TotalSeconds} s after the start");
            }
        }
    }
}
