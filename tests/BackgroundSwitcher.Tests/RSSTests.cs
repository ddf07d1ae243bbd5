using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    [Collection("WinForms")]
    public class RSSTests
    {
        static List<RSSPhoto> Read(string feed)
        {
            TestEnvironment.FreshSettings();
            TestEnvironment.UseStandIn();
            // With the cache suppressed, each call fetches the feed again instead of reusing an
            // earlier test's copy.
            using (RSSFeed reader = new RSSFeed { SuppressFeedCache = true })
                return reader.GetPhotosFromURL("https://feeds.example.com/" + feed);
        }

        [Fact]
        public void MediaRssFeedListsItsPicturesAndASwitchSetsOne()
        {
            List<RSSPhoto> photos = Read("rss?q=night");
            Assert.Equal(new[] { "City Night Lights", "Purple Night Sky" }, photos.ConvertAll(p => p.Title));
            // The 1024 rendition is below rss_this_dimension_is_big_enough, so the full size wins;
            // the smallest thumbnail is the thumbnail.
            Assert.Equal("https://feeds.example.com/photos/city_night_lights.jpg", photos[0].LargeURL);
            // 1280 × 720 is the size of the full rendition that was chosen.
            Assert.Equal(new Size(1280, 720), new Size(photos[0].Width, photos[0].Height));
            Assert.EndsWith("w=75&h=75&crop=1", photos[0].ThumbURL);

            Globals.Settings.rss_feeds.Add(new RSSFeedSet("https://feeds.example.com/rss?q=purple", true));
            new SwitchEngine(new List<SwitcherBase> { new RSSSwitcher() }).PerformAction(new BackgroundWorker(), new DoWorkEventArgs(SwitchAction.Next));
            Assert.Equal("https://feeds.example.com/photo/purple_night_sky", Globals.CurrentPictures[0].OriginalLocation);
        }

        [Fact]
        public void GoogleAtomFeedIsReadThroughPicasaAndPlainAtomIsRefused()
        {
            // imgmax=800 asks for the picture sized to 800, so at least one of its sides must be
            // 800.
            List<RSSPhoto> photos = Read("google?q=ocean&imgmax=800");
            RSSPhoto photo = Assert.Single(photos);
            Assert.Equal("Blue Ocean Waves", photo.Title);
            Assert.Equal("https://feeds.example.com/photos/blue_ocean_waves.jpg?w=800&h=800", photo.LargeURL);
            Assert.Equal("https://feeds.example.com/photo/blue_ocean_waves", photo.PhotoURL);
            Assert.True(photo.Width == 800 || photo.Height == 800);

            // A plain Atom feed is refused with its own message rather than read as an empty list.
            RSSException error = Assert.Throws<RSSException>(() => Read("atom?q=ocean"));
            Assert.Equal(Resources.AtomFeedAndNotSupported, error.Message);
        }

        [Fact]
        public void FeedWithoutPicturesEndsInTheProgramsError()
        {
            // The feed parses but yields no pictures, so the switch through it finds nothing to
            // set.
            Assert.Empty(Read("text?q=desert"));
            Globals.Settings.rss_feeds.Add(new RSSFeedSet("https://feeds.example.com/text?q=desert", true));
            SwitcherException error = Assert.Throws<SwitcherException>(() =>
                new SwitchEngine(new List<SwitcherBase> { new RSSSwitcher() }).PerformAction(new BackgroundWorker(), new DoWorkEventArgs(SwitchAction.Next)));
            Assert.Equal(Resources.FailedToGetPhotos, error.Message);
        }
    }
}
