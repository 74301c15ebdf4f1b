/*
 * Drives the recordings list and the player screen through phone commands. The tests check list
 * order and word labels, playing, tap-to-rewind and completion, deletion behind a confirmation, a
 * player opened with no recording, and export through a folder picker. Each test starts its own
 * phone through PlayerPhone and disposes it at the end.
 */
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Phone;
using GalviRen.Droid;
using GalviRen.RecordingDb;
using Xunit;

namespace GalviRen.Tests
{
    [Collection("Phone")]
    public class PlayerRecordingsTests
    {
        [Fact]
        public void ListShowsNewestFirstAndOpensTheTappedRecording()
        {
            // Recording 0 is older and has no words; recording 1 is newer and has two words.
            using (var phone = PlayerPhone.Start(0, 2))
            {
                var screen = phone.Command("screen");
                // Newest first: row 0 is "beat 1", labelled as having words, and row 1 is "beat
                // 0", labelled as having none. Track names are shown without ".mp3".
                Assert.Matches("row 0:[\\s\\S]*?\"beat 1\"\\s*recordingWords TextView: \"Avec mots\"\\s*row 1:[\\s\\S]*?\"beat 0\"\\s*recordingWords TextView: \"Sans mots\"", screen);

                // Row 1 holds the older recording, so freestyle-0 opens. The player then waits
                // paused at 200 ms of its 1000 ms.
                phone.Command("item android:id/list 1");
                Assert.Contains("playvideo VideoView: freestyle-0.mp4 paused 200/1000 ms", PlayerPhone.WaitFor(phone, "playvideo VideoView: freestyle"));
            }
        }

        [Fact]
        public void PlayTapToRewindAndCompletionBringTheButtonsBack()
        {
            using (var phone = PlayerPhone.Start(0))
            {
                phone.Command("item android:id/list 0");
                PlayerPhone.WaitFor(phone, "playvideo VideoView: freestyle");

                phone.Command("tap play");
                var playing = phone.Command("screen");
                Assert.Contains("playing", playing);
                // The share button is hidden while the video plays.
                Assert.DoesNotContain("gm5share", playing);

                phone.Command("touch playvideo");
                // Touching the video pauses it and puts it back at 200 ms.
                Assert.Contains("paused 200/1000 ms", phone.Command("screen"));

                phone.Command("tap play");
                // 1.3 s is longer than the rest of the one-second video, so playback completes,
                // and completion restores the paused frame and the buttons.
                phone.Command("wait 1.3");
                var ended = phone.Command("screen");
                Assert.Contains("paused 200/1000 ms", ended);
                Assert.Contains("gm5share", ended);
                Assert.Contains("play ImageView", ended);
            }
        }

        [Fact]
        public async Task DeleteAsksThenRemovesFilesRowAndWords()
        {
            using (var phone = PlayerPhone.Start(2))
            {
                var files = Path.Combine(phone.DataFolder, "files");
                phone.Command("item android:id/list 0");
                PlayerPhone.WaitFor(phone, "playvideo VideoView: freestyle");

                phone.Command("tap delete");
                Assert.Contains("dialog: \"Supprimer\" \"Supprimer cet enregistrement ?\" [Oui] [Non]", phone.Command("screen"));
                phone.Command("button Non");
                // Answering "Non" keeps the video file.
                Assert.True(File.Exists(Path.Combine(files, "Videos", "freestyle-0.mp4")));

                phone.Command("tap delete");
                phone.Command("button Oui");
                Assert.Contains("activity: MainActivity", PlayerPhone.WaitFor(phone, "MainActivity"));
                var database = new RecordingsDatabase(Path.Combine(files, "Databases", "recordings"));
                Assert.False(File.Exists(Path.Combine(files, "Videos", "freestyle-0.mp4")));
                Assert.False(File.Exists(Path.Combine(files, "Images", "thumb-freestyle-0.png")));
                // After "Oui", the video, the thumbnail and the database row are all gone, and the
                // player returns to the main activity.
                Assert.Empty(await database.GetRecordingItemsAsync());
                // Looks up the word rows under recording id 1, which must now be empty.
                Assert.Empty(await database.GetRecordingWordItemsAsync(1));
            }
        }

        [Fact]
        public void APlayerOpenedWithoutARecordingIgnoresItsShareAndExportButtons()
        {
            using (var phone = PlayerPhone.Start(0))
            {
                // Opens PlayActivity from the top activity with an intent that carries no extras.
                Host.Post(() => Host.Top.StartActivity(new Intent(Host.Top, typeof(PlayActivity))));
                PlayerPhone.WaitFor(phone, "PlayActivity");
                foreach (var button in new[] { "facebook", "photos", "gm5share" })
                {
                    // "ok" only means the tap was delivered; the checks below show that nothing
                    // was started.
                    Assert.Equal("ok", phone.Command("tap " + button));
                }
                var screen = phone.Command("screen");
                Assert.DoesNotContain("activity request", screen);
                Assert.DoesNotContain("popup:", screen);
            }
        }

        [Fact]
        public void ExportCopiesTheVideoIntoThePickedFolder()
        {
            using (var phone = PlayerPhone.Start(0))
            {
                // Creating sdcard/Movies lets the picker result "Movies" name an existing folder.
                var movies = Directory.CreateDirectory(Path.Combine(phone.DataFolder, "sdcard", "Movies")).FullName;
                phone.Command("item android:id/list 0");
                PlayerPhone.WaitFor(phone, "playvideo VideoView: freestyle");

                phone.Command("tap photos");
                Assert.Contains("activity request: android.intent.action.OPEN_DOCUMENT_TREE", phone.Command("screen"));
                phone.Command("result OK Movies");
                // The export must be a byte-for-byte copy of the recording.
                Assert.Equal(File.ReadAllBytes(Path.Combine(phone.DataFolder, "files", "Videos", "freestyle-0.mp4")), File.ReadAllBytes(Path.Combine(movies, "freestyle-0.mp4")));

                phone.Command("tap photos");
                phone.Command("result CANCELED");
                // Cancelling the picker shows no dialog.
                Assert.DoesNotContain("dialog:", phone.Command("screen"));

                phone.Command("tap photos");
                phone.Command("result OK NoSuchFolder");
                // A picked folder that doesn't exist ends in this error dialog.
                Assert.Contains("dialog: \"Erreur\" \"Export impossible : aucun dossier choisi.\"", phone.Command("screen"));
            }
        }
    }
}
