/*
 * Tests for the Wallhaven client and WallhavenSwitcher against the test web service. Fresh resets
 * the settings, selects that service, sets an API key and empties the Wallhaven cache folder so
 * results come from the service. Set builds a WallhavenSet from two axes: Anime and People share
 * one flag, and Sketchy and NSFW share another. The tests cover paged search and the URL shapes of
 * a photo. They check that the four category and purity sets split the pictures. They also run a
 * full switch through SwitchEngine, where a search with no match ends in an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    [Collection("WinForms")]
    public class WallhavenTests
    {
        static BackgroundSwitcherSettings Fresh()
        {
            BackgroundSwitcherSettings settings = TestEnvironment.FreshSettings();
            TestEnvironment.UseStandIn();
            settings.wallhaven_api_key = "a key";
            // Only files are deleted; subfolders of the cache folder are left alone.
            Array.ForEach(Directory.GetFiles(Globals.WallhavenCacheFolder), File.Delete);
            return settings;
        }

        static WallhavenSet Set(bool general, bool anime_people, bool sfw, bool sketchy_nsfw)
        {
            return new WallhavenSet { General = general, Anime = anime_people, People = anime_people, SFW = sfw, Sketchy = sketchy_nsfw, NSFW = sketchy_nsfw };
        }

        [Fact]
        public void SearchIsReadPageByPageUntilAnEmptyPage()
        {
            Fresh();
            string page_size = Path.Combine(TestEnvironment.StandInState, "page_size");
            // Written into the service's state folder, this asks for pages of four, so the search
            // has to cross several pages; the finally deletes it so other tests get the default
            // page size.
            File.WriteAllText(page_size, "4");
            try
            {
                List<WallhavenPhoto> photos = new Wallhaven("a key", null).Search(Set(true, true, true, true));
                int pictures = Directory.GetFiles(Path.Combine(TestEnvironment.RepositoryRoot, "stubs", "webstandin", "photos")).Length;
                Assert.Equal(pictures, photos.Select(p => p.PhotoId).Distinct().Count());
                // The distinct count equal to the file count shows no picture was skipped; the
                // plain count being equal too shows no page was read twice.
                Assert.Equal(pictures, photos.Count);

                WallhavenPhoto photo = photos[0];
                Assert.Equal("https://wallhaven.cc/w/" + photo.PhotoId, photo.OriginalLocation);
                // The thumbnail folder is the first two characters of the id: an id "abc123" gives
                // .../lg/ab/abc123.jpg.
                Assert.Equal(string.Format("https://th.wallhaven.cc/lg/{0}/{1}.jpg", photo.PhotoId.Substring(0, 2), photo.PhotoId), photo.Thumbnail);
                // Only the prefix is checked, since the file extension differs from picture to
                // picture.
                Assert.StartsWith(string.Format("https://w.wallhaven.cc/full/{0}/wallhaven-{1}.", photo.PhotoId.Substring(0, 2), photo.PhotoId), photo.FullSize);
                Assert.True(photo.Width > 0 && photo.Created.Year > 2000);
            }
            finally
            {
                File.Delete(page_size);
            }
        }

        /// <summary>
        /// The four sets split every picture by category (general or not) and purity (SFW or not):
        /// each finds its own part, and the parts make up the whole.
        /// </summary>
        [Fact]
        public void SwitcherGetPhotosHonoursTheSetsCategoriesAndPurity()
        {
            BackgroundSwitcherSettings settings = Fresh();
            // Each call replaces the set list with one set and builds a new switcher, which must
            // be initialised before GetPhotos.
            Func<WallhavenSet, string[]> ids = set =>
            {
                settings.wallhaven_photo_sets = new List<WallhavenSet> { set };
                WallhavenSwitcher switcher = new WallhavenSwitcher();
                switcher.Initialise();
                return switcher.GetPhotos().Cast<WallhavenPhoto>().Select(p => p.PhotoId).ToArray();
            };
            // In order: general and SFW, general and sketchy or NSFW, anime or people and SFW,
            // anime or people and sketchy or NSFW.
            string[][] parts = { ids(Set(true, false, true, false)), ids(Set(true, false, false, true)), ids(Set(false, true, true, false)), ids(Set(false, true, false, true)) };
            Assert.All(parts, part => Assert.NotEmpty(part));
            // Both sides are sorted because the order may differ; equal sequences also prove the
            // parts do not overlap, since a shared id would make the joined list longer.
            Assert.Equal(ids(Set(true, true, true, true)).OrderBy(i => i), parts.SelectMany(part => part).OrderBy(i => i));
        }

        [Fact]
        public void SwitchSetsAPictureOfTheSetAndNoMatchEndsInTheProgramsMessage()
        {
            BackgroundSwitcherSettings settings = Fresh();
            settings.wallhaven_photo_sets.Add(new WallhavenSet { SearchTerms = "city" });
            // PerformAction runs on this thread; the BackgroundWorker is only passed as an
            // argument.
            new SwitchEngine(new List<SwitcherBase> { new WallhavenSwitcher() }).PerformAction(new BackgroundWorker(), new DoWorkEventArgs(SwitchAction.Next));
            // Single requires "city" to match exactly one picture, so the switch had no other
            // picture to choose.
            WallhavenPhoto city = new Wallhaven("a key", null).Search(settings.wallhaven_photo_sets[0]).Single();
            Assert.EndsWith(".jpg", city.FullSize);
            Assert.Equal(city.OriginalLocation, Globals.CurrentPictures[0].OriginalLocation);

            settings.wallhaven_photo_sets[0].SearchTerms = "zebra";
            // "zebra" matches nothing, and the engine reports this with the program's
            // FailedToGetPhotos message.
            SwitcherException error = Assert.Throws<SwitcherException>(() =>
                new SwitchEngine(new List<SwitcherBase> { new WallhavenSwitcher() }).PerformAction(new BackgroundWorker(), new DoWorkEventArgs(SwitchAction.Next)));
            Assert.Equal(Resources.FailedToGetPhotos, error.Message);
        }
    }
}
