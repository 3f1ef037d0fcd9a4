/*
 * Checks the rules behind the jobs directly on the model classes: how the stored lists order,
 * limit and read back entries, and which media counts as playable. Each test starts from an empty
 * isolated store, the same store JobTests uses.
 */
using System;
using System.Linq;
using VimeoViewer.Model;
using Xunit;

namespace VimeoViewer.Tests
{
    /// <summary>The rules the jobs rest on: the stored lists and which clips play.</summary>
    public class RuleTests
    {
        public RuleTests()
        {
            // Safe to share only because test parallelization is turned off for the assembly.
            JobTests.ClearIsolatedStore();
        }

        [Fact]
        public void StoredVideosReadBackNewestFirstWithoutBadLinesAndAtMostFifteen()
        {
            var videos = new KnownVideoCollection("videos.csv");
            // Sixteen inserts into a list kept at fifteen drop the oldest, clip 0.
            for (var i = 0; i < 16; i++)
                videos.InsertUnique(new KnownVideo { VideoID = i.ToString(), ImageUri = "/" + i + ".jpg", Duration = i, Caption = "Clip " + i });
            videos.InsertUnique(new KnownVideo { VideoID = "tab", ImageUri = "/tab.jpg", Caption = "A\ttab" });
            // An existing ID moves to the front with its new values instead of being added twice.
            videos.InsertUnique(new KnownVideo { VideoID = "3", ImageUri = "/3.jpg", Duration = 33, Caption = "Clip 3 again" });

            // Clip 1 is missing too, so the tab entry counted on write (3, tab, 15 down to 4, 2
            // make fifteen) and was dropped on read, leaving fourteen.
            var read = new KnownVideoCollection("videos.csv");
            Assert.Equal(new[] { "3", "15", "14", "13", "12", "11", "10", "9", "8", "7", "6", "5", "4", "2" }, read.Select(v => v.VideoID));
            Assert.Equal(("/3.jpg", 33, "Clip 3 again"), (read[0].ImageUri, read[0].Duration, read[0].Caption));
        }

        [Fact]
        public void StoredAddressesReadBackEachOnceNewestFirst()
        {
            var urls = new StringCollection();
            urls.InsertUnique("http://a.example/");
            urls.InsertUnique("http://b.example/");
            urls.InsertUnique("http://a.example/");
            // A fresh collection reads the saved list; the repeated address moved to the front
            // instead of appearing twice.
            Assert.Equal(new[] { "http://a.example/", "http://b.example/" }, new StringCollection());
        }

        [Fact]
        public void FlvInAnyCaseWithAQueryIsNotSupported()
        {
            // The FLV check ignores letter case and the query part.
            Assert.False(new VideoInfo { Media = new Uri("http://vimeo.com/media/Clip.FLV?q=1") }.IsSupported);
            Assert.True(new VideoInfo { Media = new Uri("http://vimeo.com/media/clip.mp4?q=1") }.IsSupported);
        }
    }
}
