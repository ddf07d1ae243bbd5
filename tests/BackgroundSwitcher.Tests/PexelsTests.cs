using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    [Collection("WinForms")]
    public class PexelsTests
    {
        static BackgroundSwitcherSettings Fresh()
        {
            BackgroundSwitcherSettings settings = TestEnvironment.FreshSettings();
            TestEnvironment.UseStandIn();
            Array.ForEach(Directory.GetFiles(Globals.PexelsCacheFolder), File.Delete);
            Array.ForEach(Directory.GetFiles(Globals.PexelsCollectionCacheFolder), File.Delete);
            return settings;
        }

        [Fact]
        public void CuratedSearchAndCollectionsAreReadPageByPage()
        {
            Fresh();
            string page_size = Path.Combine(TestEnvironment.StandInState, "page_size");
            File.WriteAllText(page_size, "4");
            try
            {
                Pexels pexels = new Pexels(null);
                List<PexelsPhoto> curated = pexels.GetCurated();
                int pictures = Directory.GetFiles(Path.Combine(TestEnvironment.RepositoryRoot, "stubs", "webstandin", "photos")).Length;
                Assert.Equal(pictures, curated.Select(p => p.PhotoId).Distinct().Count());
                Assert.Equal(pictures, curated.Count);

                PexelsPhoto lake = pexels.SearchForPhotos("mountain").Single(p => p.Title == "Snowy Mountain Lake");
                Assert.Equal("https://images.pexels.com/photos/snowy_mountain_lake.jpg", lake.FullSize);
                // The medium size and the thumbnail are the full size URL with width and height,
                // or height alone, added as a query.
                Assert.Equal("https://images.pexels.com/photos/snowy_mountain_lake.jpg?w=1880&h=1300", lake.MediumSize);
                Assert.Equal("https://images.pexels.com/photos/snowy_mountain_lake.jpg?h=350", lake.ThumbNail);
                Assert.Equal(1920, lake.Width);
                Assert.StartsWith("https://www.pexels.com/photo/snowy-mountain-lake-", lake.OriginalLocation);

                List<PexelsCollection> collections = pexels.GetFeaturedCollections();
                Assert.Equal(new[] { "Forest", "Mountain", "Night" }, collections.Select(c => c.Title));
                // Collections come in the order Forest, Mountain, Night, so index 2 is Night; its
                // titles are sorted before comparing.
                Assert.Equal(new[] { "City Night Lights", "Purple Night Sky" },
                    pexels.GetPhotosFromCollection(collections[2]).Select(p => p.Title).OrderBy(t => t));
            }
            finally
            {
                File.Delete(page_size);
            }
        }

        [Fact]
        public void SwitchSetsAPictureOfTheSetAndNoMatchEndsInTheProgramsMessage()
        {
            BackgroundSwitcherSettings settings = Fresh();
            settings.pexels_photo_sets.Add(new PexelsPhotoSet { SearchType = PexelsSearchType.SearchTerms, SearchTerms = "ocean" });
            new SwitchEngine(new List<SwitcherBase> { new PexelsSwitcher() }).PerformAction(new BackgroundWorker(), new DoWorkEventArgs(SwitchAction.Next));
            Assert.StartsWith("https://www.pexels.com/photo/blue-ocean-waves-", Globals.CurrentPictures[0].OriginalLocation);

            // "zebra" matches nothing, so the next switch has no picture to set.
            settings.pexels_photo_sets[0].SearchTerms = "zebra";
            SwitcherException error = Assert.Throws<SwitcherException>(() =>
                new SwitchEngine(new List<SwitcherBase> { new PexelsSwitcher() }).PerformAction(new BackgroundWorker(), new DoWorkEventArgs(SwitchAction.Next)));
            Assert.Equal(Resources.FailedToGetPhotos, error.Message);
        }
    }
}
