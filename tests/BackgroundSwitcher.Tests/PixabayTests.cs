using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    [Collection("WinForms")]
    public class PixabayTests
    {
        static BackgroundSwitcherSettings Fresh()
        {
            BackgroundSwitcherSettings settings = TestEnvironment.FreshSettings();
            TestEnvironment.UseStandIn();
            Array.ForEach(Directory.GetFiles(Globals.PixabayCacheFolder), File.Delete);
            return settings;
        }

        static string[] Files(List<PixabayPhoto> photos)
        {
            return photos.Select(p => Path.GetFileName(new Uri(p.FullSize).AbsolutePath)).OrderBy(f => f).ToArray();
        }

        /// <summary>The stand-in's editors' choice are the odd-numbered pictures; snowy_mountain_lake is not safe for all.</summary>
        [Fact]
        public void EditorsChoiceWithAndWithoutStrictFilteringAndTheHitsSizes()
        {
            Fresh();
            Pixabay pixabay = new Pixabay(null);
            List<PixabayPhoto> all = pixabay.GetPhotos(new PixabayPhotoSet { SearchType = PixabaySearchType.Editors });
            Assert.Equal(new[] { "autumn_leaves_park.jpg", "desert_sand_dunes.jpg", "green_forest_path.jpg", "purple_night_sky.jpg",
                "red_sunset_beach.jpg", "snowy_mountain_lake.jpg" }, Files(all));
            // Strict mode may drop only snowy_mountain_lake.jpg; Where keeps the sorted order, so
            // both sides compare item by item.
            Assert.Equal(Files(all).Where(f => f != "snowy_mountain_lake.jpg"),
                Files(pixabay.GetPhotos(new PixabayPhotoSet { SearchType = PixabaySearchType.Editors, AdultMode = PixabayAdultMode.Strict })));

            PixabayPhoto path = all.Single(p => p.FullSize.Contains("green_forest_path"));
            Assert.Equal("https://cdn.pixabay.com/photo/green_forest_path.jpg?w=640&h=640", path.MediumSize);
            Assert.Equal("https://cdn.pixabay.com/photo/green_forest_path.jpg?w=150&h=150", path.ThumbNail);
            Assert.Equal(1600, path.Height);
            // The page link is built from the photo's id alone.
            Assert.Equal("https://pixabay.com/en/" + path.PhotoId, path.OriginalLocation);
        }

        [Fact]
        public void SwitchSetsAPictureOfTheSetAndNoMatchEndsInTheProgramsMessage()
        {
            BackgroundSwitcherSettings settings = Fresh();
            settings.pixabay_photo_sets.Add(new PixabayPhotoSet { SearchType = PixabaySearchType.SearchTerms, SearchTerms = "desert" });
            new SwitchEngine(new List<SwitcherBase> { new PixabaySwitcher() }).PerformAction(new BackgroundWorker(), new DoWorkEventArgs(SwitchAction.Next));
            // Asking for the set again with Single proves that "desert" matches exactly one
            // picture, and the switched picture must be that one.
            PixabayPhoto dunes = new Pixabay(null).GetPhotos(settings.pixabay_photo_sets[0]).Single();
            Assert.EndsWith("desert_sand_dunes.jpg", dunes.FullSize);
            Assert.Equal(dunes.OriginalLocation, Globals.CurrentPictures[0].OriginalLocation);

            // "zebra" matches nothing, so the next switch has no picture to set.
            settings.pixabay_photo_sets[0].SearchTerms = "zebra";
            SwitcherException error = Assert.Throws<SwitcherException>(() =>
                new SwitchEngine(new List<SwitcherBase> { new PixabaySwitcher() }).PerformAction(new BackgroundWorker(), new DoWorkEventArgs(SwitchAction.Next)));
            Assert.Equal(Resources.FailedToGetPhotos, error.Message);
        }
    }
}
