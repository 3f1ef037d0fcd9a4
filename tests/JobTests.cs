/*
 * Drives the app end to end through a simulated phone and checks what it writes to the console and
 * shows on screen, while a local web site started once for the class answers the app's WebRequest
 * calls through the default proxy. The static constructor starts that site, and each instance
 * constructor empties the isolated store and captures console output. Start and Do move a mark to
 * the end of that output, so Expect only searches text written after the current step began. Later
 * Start calls within one test keep the store, so a run can read back what an earlier run saved,
 * and Count spans all runs of the test.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Windows.Media.Imaging;
using Microsoft.Devices;
using Microsoft.Extensions.Hosting;
using Microsoft.Phone.Marketplace;
using VimeoViewer.Example;
using VimeoViewer.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VimeoViewer.Tests
{
    /// <summary>
    /// Each job of the app, run through App, its frame and pages as example/ starts them, against the site stand-in
    /// started here and reached through the proxy setting. Each test starts with an empty isolated store.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Collects everything written to the console during one test; xUnit creates a new instance
        /// for each test, so each test gets a fresh writer.
        /// </summary>
        private readonly StringWriter output = new StringWriter();
        /// <summary>
        /// The app of the current run; each Start replaces it.
        /// </summary>
        private Phone phone;
        /// <summary>
        /// Length of the output when the latest Start or Do began; text from earlier steps cannot
        /// satisfy a new expectation.
        /// </summary>
        private int mark;

        /// <summary>
        /// Runs once for the class, so one site with one random signing key serves all its tests.
        /// </summary>
        static JobTests()
        {
            // Port 0 lets the system pick a free port; turning logging off keeps the site's log
            // lines out of the captured console text.
            var site = VideoSite.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "None" });
            site.Start();
            // The first bound address becomes the proxy for WebRequest, so the app's requests for
            // any host reach this site, which chooses its answer by the requested host name.
            WebRequest.DefaultWebProxy = new WebProxy(site.Urls.First());
        }

        public JobTests()
        {
            // Each test begins as on a phone where the app is new, and its console text goes to
            // this test's writer.
            ClearIsolatedStore();
            Console.SetOut(output);
        }

        /// <summary>Empties the app's isolated store and its settings, as on a phone where the app is new.</summary>
        internal static void ClearIsolatedStore()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (var file in store.GetFileNames()) store.DeleteFile(file);
            // Settings are kept apart from the store's files, so they are cleared separately.
            IsolatedStorageSettings.ApplicationSettings.Clear();
        }

        public void Dispose()
        {
            // Restores the static trial flag, so a paid test does not leave later code that never
            // calls Start running as paid.
            LicenseInformation.Trial = true;
        }

        private string Out => output.ToString();

        private string Screen => phone.Screen();

        /// <summary>
        /// Keeps only list items, shown as lines that start with two spaces and a dash, trimmed to
        /// forms such as "- image 133x100 | Caption | 00:02:05".
        /// </summary>
        private string[] Listed => Screen.Split('\n').Where(l => l.StartsWith("  - ")).Select(l => l.Trim()).ToArray();

        /// <summary>Starts the app, paid or a trial copy, with the person's answers to its message boxes.</summary>
        private void Start(string query = "", bool paid = false, params string[] answers)
        {
            LicenseInformation.Trial = !paid;
            // Each answer is one line of console input, read in the order given: "cancel", "ok"
            // declines the first message box and accepts the second.
            Console.SetIn(new StringReader(string.Join("\n", answers)));
            // Set before the phone is built, so text the app writes while starting can be
            // expected.
            mark = Out.Length;
            phone = new Phone(query);
        }

        private void Do(params string[] actions)
        {
            mark = Out.Length;
            foreach (var action in actions) phone.Do(action);
        }

        private void LookUp(string text) => Do("type EnteredUrl " + text, "key EnteredUrl Enter");

        /// <summary>
        /// Lets the phone run until the text appears in the output since the mark or on the current
        /// screen; on failure the whole output is shown.
        /// </summary>
        private void Expect(string text) => Assert.True(phone.RunUntil(() => Out.Substring(mark).Contains(text) || Screen.Contains(text)), "missing: " + text + "\n" + Out);

        /// <summary>
        /// Counts over the whole output, not just since the mark, so plays in several runs add up:
        /// "xAxA".Split("A") gives three parts, so the count is 2.
        /// </summary>
        private int Count(string text) => Out.Split(text).Length - 1;

        [Fact]
        public void StartShowsLastAddressAndTrialIntro()
        {
            Start();
            Assert.IsType<MainPage>(phone.App.RootFrame.Content);
            // On a new store the text box holds the default address, directly followed by the
            // trial intro.
            Assert.Contains("text box: http://vimeo.com/\nTrial version", Out);
            Assert.Contains("button: purchase full version", Out);
        }

        [Fact]
        public void HomePageClipIsFoundFetchedAndPlayed()
        {
            Start();
            // Enter looks up the address already in the text box.
            Do("key EnteredUrl Enter");
            Expect("City Lights | 01:02:05");
            // Durations are shown as hours:minutes:seconds, so 01:02:05 is 3725 seconds.
            Assert.Equal(new[] { "- image 133x100 | Morning Tide | 00:02:05", "- image 133x100 | City Lights | 01:02:05" }, Listed);
            // Fetching the list also saved an image for clip 1001 in the store that loads as a
            // bitmap.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var hub = store.OpenFile("/1001.hub.jpg", FileMode.Open))
            {
                var image = new BitmapImage();
                image.SetSource(hub);
                Assert.Equal(173, image.PixelHeight);
            }

            Do("pick FoundVideosList 0");
            // The player only gets the media address after the site accepts the signed play
            // request built from the load answer.
            Expect("Media player: http://vimeo.com/media/morning-tide.mp4");
            Assert.Contains("Media history: Morning Tide; videoID=1001", Out);
            // A new Storage reads from the store, so this shows the played clip and the looked-up
            // address were saved.
            Assert.Equal("1001", new Storage().RecentVideos.Single().VideoID);
            Assert.Equal("http://vimeo.com/", new Storage().RecentUrls.Single());
        }

        [Fact]
        public void LookupFindsEachPatternOnceAndTellsEachOutcome()
        {
            Start(paid: true);
            LookUp("http://films.example/");
            Expect("Forest");
            Assert.Equal(new[] { "Morning Tide", "City Lights", "Harbour", "Dunes", "Forest" }, Listed.Select(l => l.Split(" | ")[1]));

            LookUp("http://films.example/missing.html");
            Expect("The page could not be loaded.");
            LookUp("http://films.example/empty.html");
            Expect("No videos were found on this page.");
            // Checked without waiting, so an input that is not an address must be reported as soon
            // as Enter is handled.
            LookUp("not an address");
            Assert.Contains("The page could not be loaded.", Screen);
            LookUp("http://films.example/flv.html");
            // FLV media is not supported (see RuleTests), so a page with only such clips gets this
            // message.
            Expect("None of the videos on this page can be played on your phone.");
        }

        [Fact]
        public void VideoLinkOrClipNumberListsThatClip()
        {
            Start(paid: true);
            // A full link, a bare number and a link with a trailing slash each list just that
            // clip.
            LookUp("http://vimeo.com/2001");
            Expect("Harbour");
            Assert.Equal(new[] { "- image 133x100 | Harbour | 00:01:01" }, Listed);
            LookUp("2002");
            Expect("Dunes");
            Assert.Equal(new[] { "- image 133x100 | Dunes | 00:01:15" }, Listed);
            LookUp("http://vimeo.com/2003/");
            Expect("Forest");
        }

        [Fact]
        public void TrialAsksToPurchaseForAnyOtherAddress()
        {
            Start("", false, "cancel", "ok");
            LookUp("http://films.example/");
            Assert.Contains("MessageBox: Purchase Full Version?", Out);
            // The first answer, cancel, leaves the store page unopened.
            Assert.DoesNotContain("Marketplace", Out);
            // The same address again; this time the answer is ok.
            Do("key EnteredUrl Enter");
            Expect("Marketplace: details of this app");
            // Nothing is listed, whichever answer was given.
            Assert.Empty(Listed);
        }

        [Fact]
        public void ClipWithoutThumbnailPlaysAndAClipTheSiteDoesNotKnowOrRefusesCannotBeRetrieved()
        {
            // Written to the store before Start, so the app reads these as its recent videos.
            var recent = new KnownVideoCollection("recentVideos.csv");
            recent.InsertUnique(new KnownVideo { VideoID = "9999", ImageUri = "/9999.jpg", Caption = "Gone" });
            recent.InsertUnique(new KnownVideo { VideoID = "1005", ImageUri = "/1005.jpg", Caption = "Private Clip" });
            Start(paid: true);
            LookUp("http://films.example/lost.html");
            Expect("Lost Thumbnail");
            Do("pick FoundVideosList 0");
            Expect("Media player: http://vimeo.com/media/lost.mp4");
            // A clip whose thumbnail the site does not return must not be shown with an empty
            // image.
            Assert.DoesNotContain("image 0 bytes", Out);

            // The lost clip, just played, is at index 0, so indexes 1 and 2 are the seeded clips
            // 1005 and 9999.
            Do("pivot recent", "pick Recent 1");
            Expect("MessageBox: Could not retrieve video");
            Do("pick Recent 2");
            Expect("MessageBox: Could not retrieve video");
            // Neither seeded clip reached the player.
            Assert.Equal(1, Count("Media player"));
        }

        [Fact]
        public void RecentVideosAreKeptAcrossRunsAndPlayed()
        {
            Start();
            Do("key EnteredUrl Enter");
            Expect("City Lights");
            Do("pick FoundVideosList 1");
            Expect("Media player: http://vimeo.com/media/city-lights.mp4");

            // A second run on the same store.
            Start();
            Do("pivot recent");
            Assert.Equal(new[] { "- image 133x100 | City Lights | 01:02:05" }, Listed);
            Assert.DoesNotContain("There are no recent videos yet.", Screen);
            Do("pick Recent 0");
            // Count spans both runs, so 2 means the recent clip played again.
            Assert.True(phone.RunUntil(() => Count("Media player: http://vimeo.com/media/city-lights.mp4") == 2));
        }

        [Fact]
        public void RecentAddressIsRememberedAndLookedUpAgain()
        {
            Start(paid: true);
            LookUp("http://films.example/");
            Expect("Forest");
            LookUp("2001");
            Expect("Harbour | 00:01:01");

            Start(paid: true);
            // Recent addresses are newest first, so index 1 is the page looked up before 2001.
            Do("pivot addresses", "pick RecentUrls 1", "pivot new");
            Expect("Forest");
            // Picking the address looks the page up again and lists all five clips.
            Assert.Equal(5, Listed.Length);
            Start(paid: true);
            // The address looked up last is shown at the next start.
            Assert.Contains("text box: http://films.example/", Screen);
        }

        [Fact]
        public void FoundOrRecentClipIsSharedByEmail()
        {
            Start();
            Do("key EnteredUrl Enter");
            Expect("City Lights");
            Do("hold FoundVideosList 1 share via email");
            // The doubled backslashes match a literal backslash-n that the output shows for each
            // line break in the body.
            Assert.Contains("Email: to=; subject=City Lights on Vimeo; body=http://vimeo.com/1002\\n\\nvia WP7 Vimeo Viewer\n", Out);
            Do("pick FoundVideosList 0");
            Expect("Media player");
            // Playing clip 0 made it the only recent video, which is shared here from the recent
            // list.
            Do("pivot recent", "hold Recent 0 share via email");
            Assert.Contains("Email: to=; subject=Morning Tide on Vimeo; body=http://vimeo.com/1001\\n\\nvia WP7 Vimeo Viewer\n", Out);
        }

        [Fact]
        public void FeedbackRatingAndPurchase()
        {
            Start();
            Do("tap purchase full version");
            Assert.Contains("Marketplace: details of this app", Out);
            Do("pivot addresses", "tap send feedback", "tap rate this app");
            Assert.Contains("Email: to=feedback@developer.example; subject=Vimeo Viewer Feedback", Out);
            Assert.Contains("Marketplace: review of this app", Out);
        }

        [Fact]
        public void BackKeyReturnsToIntroOnlyFromFoundListOfFullVersion()
        {
            Start(paid: true);
            LookUp("2001");
            Expect("Harbour");
            // In the full version the first back leaves the found list for the intro, and the
            // second closes the app.
            Do("back");
            Assert.Contains("Type the address of a web page", Screen);
            Do("back");
            Assert.True(phone.Closed);

            Start();
            LookUp("http://vimeo.com/");
            Expect("City Lights");
            // A trial run closes on the first back.
            Do("back");
            Assert.True(phone.Closed);
        }

        [Fact]
        public void StartedFromMediaHistoryHubPlayPlaysOrGoesBack()
        {
            Start();
            Do("key EnteredUrl Enter");
            Expect("City Lights");
            Do("pick FoundVideosList 0");
            Expect("Media player");
            // Plays the last media history entry, which the count below shows is the clip just
            // played.
            Do("hub " + (MediaHistory.Instance.RecentPlays.Count - 1));
            Assert.True(phone.RunUntil(() => Count("Media player: http://vimeo.com/media/morning-tide.mp4") == 2));
            Assert.IsType<HubPlay>(phone.App.RootFrame.Content);

            // Starting with a clip query: a clip that cannot play and a clip the site does not
            // know each give a message and then the main page.
            Start("?videoID=1003");
            Expect("This video cannot be played on your phone");
            Assert.True(phone.RunUntil(() => phone.App.RootFrame.Content is MainPage));
            Start("?videoID=9999");
            Expect("MessageBox: Could not retrieve video");
            Assert.True(phone.RunUntil(() => phone.App.RootFrame.Content is MainPage));

            // HubPlay opened without a videoID query also ends on the main page.
            phone.App.RootFrame.Navigate(new Uri("/HubPlay.xaml", UriKind.Relative));
            Assert.True(phone.RunUntil(() => phone.App.RootFrame.Content is MainPage));
        }

        [Fact]
        public void UncaughtExceptionOffersErrorReport()
        {
            // The query uses id instead of videoID, which ends in a KeyNotFoundException; "ok"
            // accepts the error report.
            Start("?id=1001", true, "ok");
            Expect("The app has ended.");
            Assert.Contains("MessageBox: Send error report?", Out);
            Assert.Contains("Email: to=feedback@developer.example; subject=Error in Vimeo Viewer; body=System.Collections.Generic.KeyNotFoundException", Out);

            // Cancel still ends the app but sends no mail; both counts span both runs.
            Start("?id=1001", true, "cancel");
            Assert.Equal(2, Count("The app has ended."));
            Assert.Equal(1, Count("Email:"));
        }
    }
}
