/*
 * Unit tests of geometry paths, string and number extensions, media naming, upload status tracking
 * and item JSON. No phone or service is used, so this class is outside the "Phone" collection.
 */
using System;
using GalviRen.Entities;
using GalviRen.Helpers;
using GalviRen.Maths;
using Xunit;

namespace GalviRen.Tests
{
    public class LibraryHelpersTests
    {
        [Fact]
        public void PathsPlaceItemsByAngle()
        {
            // Read as radius 10 around (5, 5), 90° gives (5, 15): cos 90° = 0 and sin 90° = 1.
            var p = new Circle(10, 5, 5).GetItemPosition(90);
            // Checked to 6 decimal places because the trigonometry leaves floating-point error.
            Assert.Equal(5, p.x, 6);
            Assert.Equal(15, p.y, 6);
            // With half-axes 10 around (1, 1) at 37°, x ≈ 1 + 10 × 0.7986 = 8.99 and y ≈ 1 + 10 ×
            // 0.6018 = 7.02. The exact 8 and 7 expected below mean the position is truncated, not
            // rounded.
            var e = new Ellipse(new Point(1, 1), 10, 10).GetItemPosition(37);
            Assert.Equal(8, e.x);
            Assert.Equal(7, e.y);
        }

        [Fact]
        public void StringExtensionsWork()
        {
            Assert.Equal("Beat", "beat".FirstLetterToUpper());
            Assert.Equal("A", "a".FirstLetterToUpper());
            // Null input comes back as null instead of throwing.
            Assert.Null(((string)null).FirstLetterToUpper());
            // Only the last extension is removed, and a name that is only an extension is left
            // unchanged.
            Assert.Equal("a.b", "a.b.mp4".StripExtension());
            Assert.Equal(".mp4", ".mp4".StripExtension());
            Assert.Equal(Math.PI, 180.0.ConvertDegreesToRadians(), 10);
            Assert.Equal("y.mp4", "/x/y.mp4".GetFileNameFromPath());
            // A path whose only slash is the leading one is returned whole.
            Assert.Equal("/a", "/a".GetFileNameFromPath());
        }

        [Fact]
        public void ArtistNameDropsTheNumberAndExtension()
        {
            var m = new Media { ProviderMetaData = new ProviderMetaData { FileName = "beat #21.mp3" } };
            // "beat #21.mp3" loses everything from '#' on, extension included, and gets a capital
            // letter. The space before '#' is kept.
            Assert.Equal("Beat ", m.getArtistNameProper());
        }

        [Fact]
        public void UploadIsDoneOnlyWhenBothRequestsReported()
        {
            // The two numbers are the request codes whose completion is awaited: 1 for the video
            // and 2 for the image.
            var status = new UploadFirebaseStatus(1, 2, "v.mp4");
            status.SetRequestCompleted(1, "video-url");
            // Code 3 matches neither request, so it changes nothing.
            status.SetRequestCompleted(3, "other");
            Assert.False(status.IsCompleted());
            status.SetRequestCompleted(2, "image-url");
            Assert.True(status.IsCompleted());
            Assert.Equal("video-url", status.VideoDownloadUrl);
            Assert.Equal("image-url", status.ImageDownloadUrl);
        }

        [Fact]
        public void FirebaseItemRoundTripsUnderLowercaseKeys()
        {
            var item = new FirebaseItem { Id = 4, ArtistName = "MC", Moment = new DateTime(2020, 5, 1, 9, 3, 0), SocialMetrics = new Metrics { Views = 3, Likes = 2 } };
            var json = FirebaseItem.ToSerializedString(item);
            // The nested metrics object and every property are written with lowercase-first keys.
            Assert.Contains("\"metrics\":{\"views\":3,\"likes\":2}", json);
            Assert.Contains("\"artistName\":\"MC\"", json);
            var back = FirebaseItem.FromString(json);
            Assert.Equal(item.Moment, back.Moment);
            Assert.Equal("MC", back.ArtistName);
            Assert.Equal(2, back.SocialMetrics.Likes);
        }
    }
}
