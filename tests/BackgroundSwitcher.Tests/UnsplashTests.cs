/*
 * Signs in to Unsplash through a local web server reached via the proxy setting, then checks how
 * replies become objects. Search, collection and user replies must turn into UnsplashPhoto and
 * UnsplashCollection values, and an unknown user must raise UnsplashException. A switch from a
 * user's likes must still succeed after the stored access token expires, and the stored token must
 * then be a new one.
 */
using System.Linq;
using System.Net;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    /// <summary>
    /// Unsplash against the stand-in (stubs/webstandin/handlers/unsplash.py): users are file-name
    /// words, and a word that two pictures share is a collection.
    /// </summary>
    [Collection("WinForms")]
    public class UnsplashTests
    {
        /// <summary>Signs in as AuthorisationDialog does with the code the sign-in page shows.</summary>
        static UnsplashAuthInfo SignIn()
        {
            TestEnvironment.FreshSettings();
            TestEnvironment.UseStandIn();
            Utilities.TryDeleteDirectory(Globals.UnsplashCacheFolder);   // lists are kept for hours
            // The cast picks the IWebProxy constructor, since a bare null would match the
            // UnsplashAuthInfo one too.
            Unsplash unsplash = new Unsplash((IWebProxy)null);
            return unsplash.GetTokenFromCode(TestEnvironment.SignInCode(unsplash.GetAuthUrl()));
        }

        [Fact]
        public void RepliesBecomePhotosAndCollections()
        {
            Unsplash unsplash = new Unsplash(SignIn());

            // Assert.Single checks that there is exactly one result and returns it.
            UnsplashPhoto photo = Assert.Single(unsplash.SearchForPhotos("sunset", UnsplashColour.Red));
            Assert.Equal("red_sunset_beach", photo.PhotoId);
            Assert.Equal(1600, photo.Width);
            Assert.Equal(1200, photo.Height);
            Assert.Equal("Red Sunset Beach", photo.CaptionText);
            Assert.Equal("Red", photo.UserFullName);
            Assert.Equal("https://unsplash.com/photos/red_sunset_beach", photo.Link);
            Assert.EndsWith("/red_sunset_beach.jpg", photo.FullSize);
            Assert.EndsWith("?w=1080", photo.MediumSize);
            Assert.EndsWith("?w=200", photo.Thumbnail);
            Assert.EndsWith("/photos/red_sunset_beach/download", photo.DownloadPing);
            // A word that no red picture has gives an empty result, not an exception.
            Assert.Empty(unsplash.SearchForPhotos("forest", UnsplashColour.Red));

            UnsplashCollection night = Assert.Single(unsplash.GetUserCollections("night"));
            Assert.Equal(new object[] { "Night", 2, "night", "Night" }, new object[] { night.Title, night.PhotoCount, night.UserName, night.CreatedBy });
            // Sorting the ids makes the check independent of the order of the reply.
            Assert.Equal(new[] { "city_night_lights", "purple_night_sky" }, unsplash.GetPhotosFromCollection(night).Select(p => p.PhotoId).OrderBy(id => id));
            Assert.Equal("Couldn't find User", Assert.Throws<UnsplashException>(() => unsplash.GetUsersLikes("nobody")).Message);
            Assert.Equal("Couldn't find User", Assert.Throws<UnsplashException>(() => unsplash.GetUserCollections("nobody")).Message);
        }

        [Fact]
        public void UsersLikesSwitchAfterTheExpiredTokenIsRefreshed()
        {
            UnsplashAuthInfo signed_in = SignIn();
            // The token is stored where the switcher reads it, then expired, so the switch's first
            // request must fail and be retried after a refresh.
            UnsplashAuthStorer.Token = signed_in;
            TestEnvironment.ExpireTokens("unsplash");
            Globals.Settings.unsplash_photo_sets.Add(new UnsplashPhotoSet { SearchType = UnsplashSource.UserLikes, UserName = "night" });

            SwitchTests.Switch(SwitchAction.Next, new UnsplashSwitcher());

            string[] likes = { "autumn_leaves_park", "desert_sand_dunes", "mountain_sunrise_clouds", "snowy_mountain_lake", "yellow_flower_field" };
            // Identifier holds the photo's page link, and the fixed prefix is cut off to leave the
            // photo id.
            Assert.Contains(Globals.CurrentPictures[0].Identifier.Substring("https://unsplash.com/photos/".Length), likes);
            // A changed stored token proves that the refresh ran and its result was kept.
            Assert.NotEqual(signed_in.AccessToken, UnsplashAuthStorer.Token.AccessToken);
        }
    }
}
