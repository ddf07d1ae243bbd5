using System;
using System.Linq;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    /// <summary>
    /// Google Photos against the stand-in (stubs/webstandin/handlers/google.py): picture i of the library
    /// was taken 0, 1, 2, 5 or 10 years ago (i mod 5) give or take two days; five are favourites; the
    /// categories follow the file-name words; pages hold at most 5 items. Switcher offers Google only on
    /// Windows 8 and later, so these go through the Google client and GoogleSwitcher directly.
    /// </summary>
    [Collection("WinForms")]
    public class GoogleTests
    {
        /// <summary>Signs in as AuthorisationDialog does with the code the sign-in page shows.</summary>
        static Google SignIn()
        {
            TestEnvironment.FreshSettings().google_fall_back_to_file_name_for_title = true;
            TestEnvironment.UseStandIn();
            Utilities.TryDeleteDirectory(Globals.GoogleCacheFolder);   // searches are kept for hours
            Google google = new Google(null);
            google.OauthInfo = google.GetTokenFromCode(TestEnvironment.SignInCode(google.GetAuthUrl()));
            return google;
        }

        [Fact]
        public void SearchesFilterByDateCategoryAndFavouriteOverPages()
        {
            Google google = SignIn();
            foreach (int years in new[] { 1, 2, 5, 10 })
            {
                var photos = google.GetPhotosFromXYearsAgo(DateTime.Today, years);
                Assert.Equal(2, photos.Count);
                Assert.All(photos, p => Assert.InRange((p.TimeStamp.Date - DateTime.Today.AddYears(-years)).TotalDays, -3, 3));
            }
            Assert.Equal(new[] { "City Night Lights", "purple_night_sky.jpg" }, google.GetPhotosOfCategory(GoogleCategory.Night).Select(p => p.Title).OrderBy(t => t));
            Assert.Empty(google.GetPhotosOfCategory(GoogleCategory.Selfies));
            Assert.Equal(5, google.GetFavourites().Count);

            // Eleven pictures in three pages, newest first, followed by nextPageToken.
            var recent = google.GetRecentPhotos();
            Assert.Equal(11, recent.Select(p => p.Id).Distinct().Count());
            Assert.Equal(recent.OrderByDescending(p => p.TimeStamp).Select(p => p.Id), recent.Select(p => p.Id));
        }

        [Fact]
        public void SharedAlbumSetSwitchesWithARefreshedToken()
        {
            Google google = SignIn();
            GoogleAlbum album = google.GetAllSharedAlbums().Single(a => a.Title == "Snowy's photos");
            GoogleAuthStorer.Token = google.OauthInfo;
            TestEnvironment.ExpireTokens("google");
            Globals.Settings.google_photo_sets.Add(new GoogleSet { Source = GoogleMode.SharedAlbum, Album = album });

            SwitchTests.Switch(SwitchAction.Next, new GoogleSwitcher());

            Assert.Equal(google.GetPhotosFromAlbum(album.AlbumID).Single().PhotoURL, Globals.CurrentPictures[0].Location);
            Assert.NotEqual(google.OauthInfo.AccessToken, GoogleAuthStorer.Token.AccessToken);
            Assert.Throws<GoogleException>(() => google.GetTokenFromCode("refused"));
        }
    }
}
