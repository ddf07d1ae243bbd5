using System.Linq;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    /// <summary>
    /// Flickr against the stand-in (stubs/webstandin/handlers/flickr.py): a picture's owner is the first
    /// word of its file name, its tags the words (mountain_sunrise_clouds is untagged), url_o is left
    /// out for green_forest_path and white_winter_forest.
    /// </summary>
    [Collection("WinForms")]
    public class FlickrTests
    {
        static void Fresh()
        {
            TestEnvironment.FreshSettings();
            TestEnvironment.UseStandIn();
            Utilities.TryDeleteDirectory(Globals.FlickrCacheFolder);   // lists and user lookups are kept for hours
        }

        [Fact]
        public void TagSearchIsParsedIntoPhotoInfos()
        {
            Fresh();
            FlickrPhotoInfo[] photos = new Flickr(null).SearchPhotos(10, null, "mountain, forest", null, FlickrTagMode.Any, FlickrSort.Recent)
                .Cast<FlickrPhotoInfo>().OrderBy(p => p.Title).ToArray();

            Assert.Equal(new[] { "Green Forest Path", "Snowy Mountain Lake", "White Winter Forest" }, photos.Select(p => p.Title));
            FlickrPhotoInfo lake = photos[1], forest = photos[2];
            Assert.Equal("snowy", lake.OwnerName);
            Assert.Equal(URLsAndKeys.FlickrPhotoBaseURL + "snowy/" + lake.Id + "/", lake.ExUrlToPhoto);
            Assert.Equal(new object[] { "snowy", "mountain", "lake" }, lake.ExTags.ToArray());
            Assert.NotEqual(System.DateTime.MinValue, lake.ExDateTaken);
            // url_l (1024 wide) and url_o (1920x1080): the original is found and sized.
            Assert.True(lake.OriginalFound);
            Assert.EndsWith("_o.jpg", lake.OriginalUrl);
            Assert.Equal(new[] { 1024, 576, 1920, 1080 }, new[] { lake.LWidth, lake.LHeight, lake.Width, lake.Height });
            // No url_o: the original is the large size until getSizes is asked.
            Assert.False(forest.OriginalFound);
            Assert.Equal(forest.LargeUrl, forest.OriginalUrl);
            Assert.Equal(new[] { 576, 1024 }, new[] { forest.Width, forest.Height });
        }

        [Fact]
        public void ProfileSwitchesToATaggedPictureSkippingIgnoredTags()
        {
            Fresh();
            Globals.Settings.flickr_profiles.Add(new FlickrProfile { flickr_mode = FlickrMode.Everyone, flickr_everyone_mode = FlickrEveryoneMode.Tag, flickr_everyone_tag = "forest" });
            Globals.Settings.flickr_ignore_certain_tags = true;
            Globals.Settings.flickr_tags_to_ignore = "winter";
            Globals.Settings.flickr_big_is_best = true;

            SwitchTests.Switch(SwitchAction.Next, new FlickrSwitcher());

            Assert.Matches("^https://www.flickr.com/photos/green/[0-9]+/$", Globals.CurrentPictures[0].Location);
        }

        [Fact]
        public void UserNameGroupUrlAndUnknownNamesResolve()
        {
            Fresh();
            Flickr flickr = new Flickr(null);
            string snowy = flickr.GetUserIdFromName("snowy");
            Assert.Equal(snowy, flickr.GetUserIdFromName("snowy@example.com"));
            Assert.Equal(snowy, FlickrUserLookup.Find("snowy"));
            FlickrSet set = flickr.GetPhotoSets(snowy).Cast<FlickrSet>().Single(s => s.Title == "Mountain");
            Assert.Equal(set.Count, flickr.GetPhotosFromSet(set.Id).Count);
            Assert.Equal(2, flickr.GetPhotosFromGroup(flickr.GetGroupIdFromURL(Flickr.GroupBaseURL + "night"), 50, null).Count);
            Assert.Throws<FlickrException>(() => flickr.GetUserIdFromName("nobody"));
            Assert.Throws<FlickrException>(() => flickr.GetGroupIdFromURL(Flickr.GroupBaseURL + "nothing"));
        }

        /// <summary>
        /// The stand-in signs in the first owner, autumn (autumn_leaves_park); a text search finds
        /// the beginning of a word, which is no tag.
        /// </summary>
        [Fact]
        public void SignedInAccountsOwnTextSearchSwitches()
        {
            Fresh();
            Globals.Settings.flickr_oauth_info = TestEnvironment.SignIn(AuthorisationDialog.ActiveMode.Flickr).FlickrAccessToken;
            Globals.Settings.flickr_profiles.Add(new FlickrProfile { flickr_mode = FlickrMode.Mine, flickr_me_search_mode = FlickrMeSearchMode.Text, flickr_me_text = "leav" });

            SwitchTests.Switch(SwitchAction.Next, new FlickrSwitcher());

            Assert.Matches("^https://www.flickr.com/photos/autumn/[0-9]+/$", Globals.CurrentPictures[0].Location);
        }
    }
}
