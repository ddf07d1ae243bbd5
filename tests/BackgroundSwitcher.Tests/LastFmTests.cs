using Xunit;

namespace BackgroundSwitcher.Tests
{
    /// <summary>
    /// Last.fm against the stand-in (stubs/webstandin/handlers/lastfm.py): every picture is an album of
    /// the account "webstandin"; its recent tracks are 120 scrobbles, 50 a page, every sixth without art.
    /// </summary>
    [Collection("WinForms")]
    public class LastFmTests
    {
        /// <summary>Signs in as AuthorisationDialog does, the user allowing the token on the sign-in page.</summary>
        static LastFmAccessToken SignIn()
        {
            TestEnvironment.FreshSettings();
            TestEnvironment.UseStandIn();
            Utilities.TryDeleteDirectory(Globals.LastFmCacheFolder);   // lists are kept for hours
            LastFm fm = new LastFm(null);
            string token = fm.GetAuthToken();
            Assert.Throws<LastFmException>(() => fm.GetSession(token));   // not allowed yet
            WebConnection.ResponseToString(WebConnection.MakeRequest(fm.GetLoginUrl() + "&token=" + token + "&allow=yes", null));
            return fm.GetSession(token);
        }

        [Fact]
        public void SignedRecentTracksArePagedThrough()
        {
            LastFmAccessToken token = SignIn();
            Assert.Equal("webstandin", token.UserName);
            // Three pages, each signed again with its page number; tracks without art are dropped.
            var tracks = new LastFm(token, null).GetRecentTracks();
            Assert.Equal(100, tracks.Count);
            Assert.All(tracks, t => Assert.Contains("/i/u/ar0/", t.Large));

            token.SessionKey = "unknown";
            Utilities.TryDeleteDirectory(Globals.LastFmCacheFolder);
            Assert.Throws<LastFmException>(() => new LastFm(token, null).GetTopAlbums());
        }

        [Fact]
        public void TopAlbumsSetSwitchesToAlbumArt()
        {
            LastFmAccessToken token = SignIn();
            Globals.Settings.lastfm_access_token = token;
            Globals.Settings.lastfm_photo_sets.Add(new LastFmPhotoSet { SearchType = LastFmSearchType.TopAlbums });

            SwitchTests.Switch(SwitchAction.Next, new LastFmSwitcher());

            Assert.StartsWith("https://www.last.fm/music/", Globals.CurrentPictures[0].Location);
        }
    }
}
