using System;
using System.IO;
using System.Threading;
using GalviRen.Device;
using GalviRen.Droid.Helpers.Firebase;
using Xunit;

namespace GalviRen.Tests
{
    [Collection("Phone")]
    public class UnstartedPartsTests : IDisposable
    {
        readonly Phone phone;

        public UnstartedPartsTests()
        {
            TestService.EnsureStarted();
            Environment.SetEnvironmentVariable("GALVIREN_PHONE_DATA", Path.Combine(Path.GetTempPath(), "galviren-parts-" + Guid.NewGuid().ToString("N")));
            phone = Phone.Start();
        }

        public void Dispose() => phone.Dispose();

        [Fact]
        public void SharedVideosComeNewestFirst()
        {
            Directory.CreateDirectory(Path.Combine(phone.DataFolder, "firebase"));
            File.WriteAllText(Path.Combine(phone.DataFolder, "firebase", "database.json"),
                "{\"sharedvideos\":{\"a\":{\"artistName\":\"Ana\",\"beatMakerName\":\"DJ\",\"moment\":\"2026-01-02T10:00:00\"},\"b\":{\"artistName\":\"Bob\",\"moment\":\"2026-03-04T10:00:00\"},\"c\":null}}");
            AddedEventArgs added = null;
            var feed = new FirebaseRTDatabase();
            feed.FirebaseItemAdded += (s, e) => added = e;
            feed.GetItems();
            for (int i = 0; i < 50 && added == null; i++)
                Thread.Sleep(100);
            Assert.Equal(new[] { "Bob", "Ana" }, added.FirebaseItems.ConvertAll(x => x.ArtistName));
            Assert.Equal("DJ", added.FirebaseItems[1].BeatmakerName);
        }
    }
}
