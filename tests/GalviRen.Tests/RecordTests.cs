/*
 * Tests the record screen on a simulated phone. They cover the beat list grouped by beatmaker,
 * streaming a beat and then keeping it, a tutorial shown only once, word mode and switching
 * cameras, a full take composed into a video with its thumbnail and database row, and discarding
 * or abandoning a take. The constructor gives each test a new data folder, and Open starts the
 * phone on it. Dispose stops the phone and clears the microphone and headphone variables so they
 * don't reach the next test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GalviRen.Device;
using GalviRen.RecordingDb;
using Xunit;

namespace GalviRen.Tests
{
    [Collection("Phone")]
    public class RecordTests : IDisposable
    {
        /// <summary>
        /// Stays null until Open runs, which is why Dispose uses ?. on it.
        /// </summary>
        Phone phone;

        public RecordTests()
        {
            TestService.EnsureStarted();
            Environment.SetEnvironmentVariable("GALVIREN_PHONE_DATA", Path.Combine(Path.GetTempPath(), "galviren-phone-" + Guid.NewGuid()));
        }

        public void Dispose()
        {
            phone?.Dispose();
            Environment.SetEnvironmentVariable("GALVIREN_PHONE_MIC", null);
            Environment.SetEnvironmentVariable("GALVIREN_PHONE_HEADPHONES", null);
        }

        /// <summary>
        /// Builds a path under the app's files folder. Because this helper hides System.IO.File,
        /// the tests spell that class out in full.
        /// </summary>
        string File(params string[] path) => Path.Combine(new[] { phone.DataFolder, "files" }.Concat(path).ToArray());

        /// <summary>
        /// Polls up to 150 × 0.1 s = 15 s. Unlike PlayerPhone.WaitFor, it returns only the last
        /// screen dump, which is the first one that satisfies done if any does.
        /// </summary>
        string Until(Func<string, bool> done)
        {
            var screen = "";
            for (int i = 0; i < 150 && !done(screen = phone.Command("screen")); i++)
                phone.Command("wait 0.1");
            return screen;
        }

        /// <summary>
        /// Starts a phone, waits for the main menu and opens the requested menu. It then either
        /// dismisses six tutorial showcases, each of which must answer "ok", or waits for the
        /// record button when no tutorial is expected.
        /// </summary>
        string Open(string menu, bool tutorial = true)
        {
            phone = Phone.Start();
            Until(s => s.Contains("menu_record"));
            phone.Command("menu " + menu);
            Until(s => s.Contains(tutorial ? "showcase:" : "record ImageButton"));
            for (int i = 0; tutorial && i < 6; i++)
                Assert.Equal("ok", phone.Command("dismiss"));
            // For menus that don't end in "words" the predicate is true on the first poll; word
            // menus wait until ten word labels are shown.
            return Until(s => !menu.EndsWith("words") || Regex.Matches(s, "UIWordLabel").Count == 10);
        }

        static string Run(string program, string arguments)
        {
            // Only stdout is captured, which is where ffprobe writes its report. With -v error,
            // ffmpeg writes nothing there.
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true }))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void BeatsAreListedByBeatmakerStreamedThenKeptAndTheTutorialRunsOnce()
        {
            Open("menu_record");
            // After the six dismissals, no showcase is left.
            Assert.Equal("no showcase is shown", phone.Command("dismiss"));
            phone.Command("tap list");
            // Rows are grouped under a beatmaker header: "DJ Kourt" with "Bitume " (selected) and
            // "Nuit blanche ", followed by the "Le Labo Beats" group. Track names keep a trailing
            // space.
            Assert.Matches("\"DJ Kourt\"\\s+row 1:\\s+trackSelected ImageView.*\\s+trackName TextView: \"Bitume \"\\s+row 2:\\s+trackName TextView: \"Nuit blanche \"\\s+row 3:\\s+trackGroupName TextView: \"Le Labo Beats\"", phone.Command("screen"));
            phone.Command("child tracks_list_view 1 0");
            // Tapping play also closes the list, so no group header remains on screen.
            Assert.DoesNotContain("trackGroupName", phone.Command("tap play") + phone.Command("screen"));
            // Waits until the beat is playing and no longer buffering.
            Until(s => s.Contains("ic_pause") && !s.Contains("progressBar"));
            phone.Command("tap play");
            phone.Command("wait 4");
            // Four seconds in, the beat is not yet stored in Audio.
            Assert.False(System.IO.File.Exists(File("Audio", "trackid-104.mp3")));
            phone.Command("tap play");
            Until(s => s.Contains("ic_play_arrow"));
            // trackid-104.mp3 is expected in Audio once the play icon is back.
            Assert.True(System.IO.File.Exists(File("Audio", "trackid-104.mp3")));
            phone.Command("tap play");
            Until(s => !s.Contains("progressBar"));
            // No temporary streaming file is left in Temp.
            Assert.False(System.IO.File.Exists(File("Temp", "track.mp3")));
            // The new phone reuses the same data folder, so the tutorial must not be shown again.
            Open("menu_record", false);
            Assert.DoesNotContain("showcase:", phone.Command("screen"));
        }

        [Fact]
        public void WordModeShowsTenWordsTheSwitchTurnsThemOffAndOnAndTheCameraSwitches()
        {
            Open("menu_record_words");
            // The off switch removes every word label; the on switch brings back ten.
            Assert.DoesNotContain("UIWordLabel", phone.Command("tap ic_switch_off") + phone.Command("screen"));
            phone.Command("tap ic_switch_on");
            Until(s => Regex.Matches(s, "UIWordLabel").Count == 10);
            phone.Command("tap ic_switch");
            phone.Command("wait 0.5");
            // The camera switch is checked through the phone's log, which must report opening the
            // back camera.
            Assert.Contains("Opening camera 0 (Back)", System.IO.File.ReadAllText(Path.Combine(phone.DataFolder, "log.txt")));
        }

        [Fact]
        public async System.Threading.Tasks.Task AKeptTakeIsComposedWithItsThumbnailBeatAndTappedWord()
        {
            var mic = Path.Combine(Path.GetTempPath(), "galviren-mic-" + Guid.NewGuid() + ".wav");
            // A 30 s sine serves as the microphone input. The headphone variable is set for the
            // take below.
            Run("ffmpeg", $"-v error -f lavfi -i sine=duration=30 \"{mic}\"");
            Environment.SetEnvironmentVariable("GALVIREN_PHONE_MIC", mic);
            Environment.SetEnvironmentVariable("GALVIREN_PHONE_HEADPHONES", "1");
            // Takes the text of the first word label, which is written between single spaces.
            var word = Regex.Match(Open("menu_record_words"), "UIWordLabel: \" (\\S+) \"").Groups[1].Value;
            phone.Command("tap play");
            Until(s => !s.Contains("progressBar"));
            // Records for about 4 s and taps the word about 2 s in.
            phone.Command("tap record");
            phone.Command("wait 2");
            phone.Command("tap " + word);
            phone.Command("wait 2");
            phone.Command("tap record");
            Until(s => System.IO.File.Exists(File("Temp", "freestyle.mp4")));
            // The temporary take must exist before "Je garde !" keeps it.
            phone.Command("button Je garde !");
            Until(s => !s.Contains("progressBar"));
            var video = Directory.GetFiles(File("Videos")).Single();
            var probe = Run("ffprobe", $"-v error -show_entries stream=codec_name,width,height:format=duration -of compact \"{video}\"");
            // The kept video is portrait 720×1280 H.264 with AAC audio, and its duration is
            // between 3.5 and 6 s.
            Assert.Contains("stream|codec_name=h264|width=720|height=1280", probe);
            Assert.Contains("stream|codec_name=aac", probe);
            Assert.InRange(double.Parse(Regex.Match(probe, "duration=([0-9.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), 3.5, 6);
            // The thumbnail's name is the video's name with "freestyle" replaced by
            // "thumb-freestyle", plus ".png".
            Assert.True(System.IO.File.Exists(File("Images", Path.GetFileNameWithoutExtension(video).Replace("freestyle", "thumb-freestyle") + ".png")));
            var database = new RecordingsDatabase(File("Databases", "recordings"));
            Entities.RecordingWithWords saved = null;
            // The loop runs while saved is still null, because a null Count is never equal to 10.
            // It polls for up to 5 s until the row has all ten words.
            for (int i = 0; i < 50 && saved?.Words.Count != 10; i++)
            {
                phone.Command("wait 0.1");
                saved = (await database.GetRecordingsWithWordsAsync()).SingleOrDefault();
            }
            // The saved row records the beat in use, track 102 "bitume #02.mp3" by "DJ Kourt", and
            // the kept video's path.
            Assert.Equal((102, "bitume #02.mp3", "DJ Kourt", video), (saved.Recording.TrackId, saved.Recording.TrackName, saved.Recording.BeatmakerName, saved.Recording.RecordingFilePath));
            Assert.Equal(10, saved.Words.Count);
            // The tapped word's moment must fall between 1.5 and 8 s, which covers a tap about 2 s
            // after recording started.
            Assert.InRange(saved.Words.Single(w => w.Word == word).TapMoment.TotalSeconds, 1.5, 8);
            // After keeping, ten word labels are shown again.
            Until(s => Regex.Matches(s, "UIWordLabel").Count == 10);
        }

        [Fact]
        public void RetryKeepsNothingAndLeavingTheScreenStopsTheTake()
        {
            Open("menu_record");
            phone.Command("tap record");
            phone.Command("wait 1");
            phone.Command("tap record");
            phone.Command("wait 2");
            phone.Command("button Recommencer");
            // "Recommencer" discards the take, so no Videos folder is ever created.
            Assert.False(Directory.Exists(File("Videos")));
            phone.Command("tap record");
            phone.Command("wait 2");
            // Leaving for another menu while recording ends the take without opening the keep
            // dialog.
            phone.Command("menu menu_recent");
            Until(s => System.IO.File.Exists(File("Temp", "freestyle.mp4")));
            Assert.DoesNotContain("dialog:", phone.Command("screen"));
            // The temporary take is landscape 1280×720, while a kept take is composed as 720×1280.
            Assert.Contains("stream|codec_name=h264|width=1280|height=720", Run("ffprobe", $"-v error -show_entries stream=codec_name,width,height -of compact \"{File("Temp", "freestyle.mp4")}\""));
        }
    }
}
