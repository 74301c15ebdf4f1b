/*
 * Prepares a player test phone. It writes the recordings database and ffmpeg-made media into a new
 * data folder before the phone starts, then opens the recordings menu and waits until the last row
 * is listed. WaitFor and WaitForFile are polling helpers that the player tests use after each
 * command.
 */
using System;
using System.Diagnostics;
using System.IO;
using GalviRen.Device;
using GalviRen.RecordingDb;
using GalviRen.RecordingDb.Model;

namespace GalviRen.Tests
{
    /// <summary>
    /// A phone on a fresh data folder holding one recording a given word count (oldest first),
    /// each a one-second video with its thumbnail, opened on "My recordings".
    /// </summary>
    static class PlayerPhone
    {
        /// <summary>
        /// One recording is created per entry. Recording i is dated one day later than recording i
        /// − 1, so higher indexes are newer.
        /// </summary>
        public static Phone Start(params int[] wordCounts)
        {
            var data = Path.Combine(Path.GetTempPath(), "galviren-player-" + Guid.NewGuid().ToString("N"));
            var files = Path.Combine(data, "files");
            // Set before Phone.Start, because the variable is process-wide and the phone is
            // started below.
            Environment.SetEnvironmentVariable("GALVIREN_PHONE_DATA", data);
            Directory.CreateDirectory(Path.Combine(files, "Databases"));
            var database = new RecordingsDatabase(Path.Combine(files, "Databases", "recordings"));
            for (int i = 0; i < wordCounts.Length; i++)
            {
                var item = new RecordingItem
                {
                    RecordingFilePath = Ffmpeg(Path.Combine(files, "Videos", $"freestyle-{i}.mp4"), "-f", "lavfi", "-i", "color=s=64x64:d=1", "-f", "lavfi", "-i", "anullsrc", "-t", "1"),
                    ThumbnailFilePath = Ffmpeg(Path.Combine(files, "Images", $"thumb-freestyle-{i}.png"), "-f", "lavfi", "-i", "color=s=64x64", "-frames:v", "1"),
                    RecordingDate = new DateTime(2026, 1, 1 + i, 20, 0, 0),
                    TrackName = $"beat {i}.mp3",
                    BeatmakerName = "DJ Test"
                };
                // item.ID is read right after this save for the word rows, so the recording has to
                // be stored before its words.
                database.SaveRecordingItemAsync(item).Wait();
                // Each word row, "mot0", "mot1" and so on, is linked to the recording through
                // RecordingItemId.
                for (int w = 0; w < wordCounts[i]; w++)
                {
                    database.SaveRecordingWordItemAsync(new RecordingWordItem { Word = "mot" + w, RecordingItemId = item.ID }).Wait();
                }
            }
            TestService.EnsureStarted();
            var phone = Phone.Start();
            WaitFor(phone, "activity: MainActivity");
            phone.Command("menu menu_recordings");
            // For Start(0, 2) this waits for "row 1:", meaning both recordings are listed.
            WaitFor(phone, "row " + (wordCounts.Length - 1) + ":");
            return phone;
        }

        public static string WaitFor(Phone phone, string text)
        {
            // Each poll appends a new screen dump. The returned text therefore holds every
            // snapshot, and callers' Contains checks match text seen at any point during the wait.
            var screen = phone.Command("screen");
            // Gives up silently after 40 waits of 0.1 s and returns whatever was captured.
            for (int i = 0; i < 40 && !screen.Contains(text); i++)
            {
                phone.Command("wait 0.1");
                screen += phone.Command("screen");
            }
            return screen;
        }

        public static void WaitForFile(Phone phone, string path)
        {
            // Waits up to 50 × 0.1 s and returns without error if the file never shows up.
            for (int i = 0; i < 50 && !File.Exists(path); i++)
            {
                phone.Command("wait 0.1");
            }
        }

        static string Ffmpeg(string output, params string[] input)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(output));
            // ArgumentList passes each argument unquoted, so paths with spaces are safe to use
            // here.
            var info = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true };
            foreach (var argument in input)
            {
                info.ArgumentList.Add(argument);
            }
            info.ArgumentList.Add(output);
            using (var process = Process.Start(info))
            {
                // stderr is drained before WaitForExit so a full pipe cannot block ffmpeg.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
            return output;
        }
    }
}
