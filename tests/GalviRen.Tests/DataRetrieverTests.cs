/*
 * Tests for the data retriever, run against the shared local test service. They cover downloading
 * videos of a category, beats and their audio, and words, and they upload items and read them
 * back. They also check that an unreachable server gives empty lists and false instead of
 * exceptions. The constructor starts the service before every test. The class is in the "Phone"
 * collection, so it runs serially with the other classes that change process-wide environment
 * variables.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GalviRen.Entities;
using GalviRen.Helpers;
using GalviRen.Webservice;
using Xunit;

namespace GalviRen.Tests
{
    [Collection("Phone")]
    public class DataRetrieverTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own retriever.
        /// </summary>
        readonly DataRetriever retriever = new DataRetriever();

        public DataRetrieverTests()
        {
            TestService.EnsureStarted();
        }

        [Fact]
        public async Task DownloadsVideosOfACategory()
        {
            var videos = await retriever.DownloadData((int)VideoCategories.CinqHChrono);
            Assert.NotEmpty(videos);
            // Every returned video needs both a provider reference and a title, so one incomplete
            // entry fails the test.
            Assert.All(videos, v => Assert.False(string.IsNullOrEmpty(v.ProviderReference) || string.IsNullOrEmpty(v.ProviderMetaData.Title)));
        }

        [Fact]
        public async Task DownloadsBeatsAndTheirAudio()
        {
            var beats = await retriever.DownloadMp3((int)TracksCategories.Default);
            // The default beat category is expected to hold beats from exactly two distinct
            // authors.
            Assert.Equal(2, beats.Select(b => b.AuthorName).Distinct().Count());
            // Fetches the first beat's audio by id from the media endpoint. Its byte count is then
            // compared with the size of the file of the same name under the service's beats
            // folder.
            var bytes = await new HttpClient().GetByteArrayAsync($"{DataRetriever.MediaDownload}/{beats[0].Id}");
            Assert.Equal(new FileInfo(Path.Combine(TestService.DataFolder, "beats", beats[0].ProviderMetaData.FileName)).Length, bytes.Length);
        }

        [Fact]
        public async Task DownloadsWords()
        {
            var words = await retriever.DownloadWords(4);
            // Asking for 4 words must give 4 distinct ids, so the download returns no duplicates.
            Assert.Equal(4, words.Select(w => w.Id).Distinct().Count());
            Assert.All(words, w => Assert.False(string.IsNullOrEmpty(w.Word)));
        }

        [Fact]
        public async Task UploadedItemsComeBackAndRefusedOnesGiveFalse()
        {
            var item = new FirebaseItem { ArtistName = "MC Test", Moment = new DateTime(2020, 5, 1, 9, 3, 0), SocialMetrics = new Metrics { Likes = 2 } };
            Assert.True(await retriever.UploadFBItem(item));
            // A null item is refused with false rather than an exception.
            Assert.False(await retriever.UploadFBItem(null));
            // Single requires exactly one stored item with this artist name, and that item is
            // compared field by field with the uploaded one.
            var stored = (await retriever.DownloadFBItems()).Single(i => i.ArtistName == "MC Test");
            Assert.Equal(item.Moment, stored.Moment);
            Assert.Equal(2, stored.SocialMetrics.Likes);
        }

        [Fact]
        public async Task NoServerGivesEmptyListsAndFalse()
        {
            var root = Environment.GetEnvironmentVariable("GALVIREN_SERVER");
            // Nothing is expected to listen on loopback port 1, so every request fails to connect.
            // The saved value is restored in the finally block so the following tests reach the
            // real service again.
            Environment.SetEnvironmentVariable("GALVIREN_SERVER", "http://127.0.0.1:1/appmanager");
            try
            {
                // Each download turns the connection failure into an empty list, and the upload
                // turns it into false.
                Assert.Empty(await retriever.DownloadData());
                Assert.Empty(await retriever.DownloadMp3(8));
                Assert.Empty(await retriever.DownloadWords());
                Assert.Empty(await retriever.DownloadFBItems());
                Assert.False(await retriever.UploadFBItem(new FirebaseItem()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("GALVIREN_SERVER", root);
            }
        }

        [Fact]
        public async Task GetWordsWithoutOrphansDownloadsAndKeepsThem()
        {
            var db = RecordingsDatabaseTests.NewDatabase();
            // Asks for 3 words on a fresh database, then reads the database's orphan words for the
            // same count.
            var words = await WordsHelper.GetWords(db, 3, new WordsHelperTests.TestLogger());
            Assert.Equal(3, words.Count);
            var orphans = await RecordingsDatabaseTests.Orphans(db, 3);
            // Both id lists are sorted before comparing, so the downloaded words must be exactly
            // the ones kept in the database, in any order.
            Assert.Equal(words.Select(w => w.Id).OrderBy(i => i), orphans.Select(w => w.Id).OrderBy(i => i));
        }
    }
}
