/*
 * Covers the player's sharing paths. Facebook sharing goes through a feed dialog that writes a
 * post file. Community sharing needs a Google or Facebook sign-in, then uploads the thumbnail and
 * the video, with metadata, into the emulated storage folder. A last test checks that a second
 * player uploads only its own recording.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace GalviRen.Tests
{
    [Collection("Phone")]
    public class PlayerShareTests
    {
        [Fact]
        public void ShareToFacebookGoesThroughTheFeedDialog()
        {
            using (var phone = PlayerPhone.Start(0))
            {
                phone.Command("item android:id/list 0");
                PlayerPhone.WaitFor(phone, "playvideo VideoView: freestyle");

                phone.Command("tap facebook");
                // The share opens an external feed request, which the test then answers.
                Assert.Contains("activity request: com.facebook.share.FEED", phone.Command("screen"));
                phone.Command("result OK");
                Assert.Contains("toast: Partagé sur Facebook !", PlayerPhone.WaitFor(phone, "toast"));
                var post = Directory.GetFiles(Path.Combine(phone.DataFolder, "facebook", "posts")).Single();
                // The post file lists the video path, the hashtag and a final empty line.
                Assert.Equal(new[] { Path.Combine(phone.DataFolder, "files", "Videos", "freestyle-0.mp4"), "#fensatro", "" }, File.ReadAllLines(post));

                phone.Command("tap facebook");
                phone.Command("result CANCELED");
                Assert.Contains("toast: Partage Facebook annulé.", PlayerPhone.WaitFor(phone, "toast"));
            }
        }

        /// <summary>
        /// Runs once per sign-in provider. Each run has its own cancel toast, and the word count
        /// decides TypeOfVideo: two words give "Poignées" and none give "Freestyle".
        /// </summary>
        [Theory]
        [InlineData("logingoogle", "toast: Se connecter avec Google", 2, "Poignées")]
        [InlineData("loginfacebook", "toast: Connexion Facebook annulée.", 0, "Freestyle")]
        public void ShareToTheFeedSignsInThenUploadsThumbnailAndVideo(string login, string cancelToast, int words, string typeOfVideo)
        {
            using (var phone = PlayerPhone.Start(words))
            {
                phone.Command("item android:id/list 0");
                PlayerPhone.WaitFor(phone, "playvideo VideoView: freestyle");

                phone.Command("tap gm5share");
                Assert.Contains("popup:", phone.Command("screen"));
                phone.Command("tap " + login);
                phone.Command("result CANCELED");
                // Cancelling the sign-in only shows a toast, and the flow can start again.
                Assert.Contains(cancelToast, PlayerPhone.WaitFor(phone, "toast"));

                phone.Command("tap gm5share");
                phone.Command("tap " + login);
                // Signs in as "Ana", and that name becomes the prefix of the uploaded file names.
                phone.Command("result OK Ana");
                Assert.Contains("\"Partager ce freestyle avec la communauté ?\" [Oui] [Non]", PlayerPhone.WaitFor(phone, "dialog"));
                // The stored user file must exist before the share is confirmed.
                PlayerPhone.WaitForFile(phone, Path.Combine(phone.DataFolder, "firebase", "user"));
                phone.Command("button Oui");

                var storage = Path.Combine(phone.DataFolder, "firebase", "storage", "sample-project.example");
                var video = Path.Combine(storage, "videos", "Ana-freestyle-0.mp4");
                // The video's metadata file is awaited last; by then the thumbnail is expected to
                // be uploaded already.
                PlayerPhone.WaitForFile(phone, video + ".metadata.json");
                Assert.True(File.Exists(Path.Combine(storage, "thumbnails", "Ana-thumb-freestyle-0.png")));
                Assert.Equal(File.ReadAllBytes(Path.Combine(phone.DataFolder, "files", "Videos", "freestyle-0.mp4")), File.ReadAllBytes(video));
                var metadata = JsonDocument.Parse(File.ReadAllText(video + ".metadata.json")).RootElement.GetProperty("CustomMetadata");
                Assert.Equal("Ana", metadata.GetProperty("ArtistName").GetString());
                Assert.Equal("DJ Test", metadata.GetProperty("BeatmakerName").GetString());
                // The beat name is the saved track name "beat 0.mp3" without its extension.
                Assert.Equal("beat 0", metadata.GetProperty("BeatName").GetString());
                Assert.Equal(typeOfVideo, metadata.GetProperty("TypeOfVideo").GetString());
                // The video's metadata points at the uploaded thumbnail.
                Assert.EndsWith("/thumbnails/Ana-thumb-freestyle-0.png", metadata.GetProperty("ImageUrl").GetString());
                PlayerPhone.WaitFor(phone, "gm5share");
                Assert.DoesNotContain("dialog", phone.Command("screen"));

                // With the stored user file removed, the next share must still skip the login
                // popup and show exactly one confirmation question.
                File.Delete(Path.Combine(phone.DataFolder, "firebase", "user"));
                phone.Command("tap gm5share");
                var again = phone.Command("screen");
                Assert.DoesNotContain("popup:", again);
                Assert.Single(Regex.Matches(again, "Partager ce freestyle avec la communauté \\?"));
            }
        }

        [Fact]
        public void ASecondPlayerSharesItsOwnRecordingThroughItsLoginPopup()
        {
            // Both recordings are without words. Row 0 is the newer one (freestyle-1) and row 1
            // the older one (freestyle-0).
            using (var phone = PlayerPhone.Start(0, 0))
            {
                phone.Command("item android:id/list 0");
                PlayerPhone.WaitFor(phone, "playvideo VideoView: freestyle");
                phone.Command("tap gm5share");
                // The first back closes the popup and the second leaves the player, so the first
                // player never signs in.
                phone.Command("back");
                phone.Command("back");
                PlayerPhone.WaitFor(phone, "MainActivity");
                phone.Command("item android:id/list 1");
                PlayerPhone.WaitFor(phone, "playvideo VideoView: freestyle");

                phone.Command("tap gm5share");
                phone.Command("tap logingoogle");
                phone.Command("result OK Ana");
                PlayerPhone.WaitFor(phone, "dialog");
                PlayerPhone.WaitForFile(phone, Path.Combine(phone.DataFolder, "firebase", "user"));
                phone.Command("button Oui");
                var videos = Path.Combine(phone.DataFolder, "firebase", "storage", "sample-project.example", "videos");
                PlayerPhone.WaitForFile(phone, Path.Combine(videos, "Ana-freestyle-0.mp4.metadata.json"));
                // Only the second player's recording, freestyle-0, is uploaded; the abandoned
                // first player adds nothing.
                Assert.Equal(new[] { "Ana-freestyle-0.mp4" }, Directory.GetFiles(videos, "*.mp4").Select(Path.GetFileName));
            }
        }
    }
}
