/*
 * Tests the Dropbox client against the web server that UseStandIn selects. SignIn resets the
 * settings, clears the listing cache, and goes from the auth URL through the shown code to a
 * token. The tests check folder and picture listings across pages, a switch through
 * DropboxSwitcher after the tokens are expired, and the exceptions for a refused code or unknown
 * tokens.
 */
using System.Linq;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    /// <summary>
    /// Dropbox against the stand-in (stubs/webstandin/handlers/dropbox.py): its root holds the folders
    /// Forest, Mountain and Night (two pictures each) and five pictures, four entries a page.
    /// </summary>
    [Collection("WinForms")]
    public class DropboxTests
    {
        /// <summary>Signs in as AuthorisationDialog does with the code the sign-in page shows.</summary>
        static Dropbox SignIn()
        {
            TestEnvironment.FreshSettings();
            TestEnvironment.UseStandIn();
            // Cleared so listings come from the server and not from an earlier test.
            Utilities.TryDeleteDirectory(Globals.DropboxCacheFolder);   // listings are kept for hours
            Dropbox dropbox = new Dropbox(null, null);
            // SignInCode reads the code from the page at the auth URL, which is then traded for
            // the token.
            dropbox.OauthInfo = dropbox.GetTokenFromCode(TestEnvironment.SignInCode(dropbox.GetAuthUrl()));
            return dropbox;
        }

        [Fact]
        public void ListingFollowsTheCursorAcrossPagesAndIntoSubFolders()
        {
            Dropbox dropbox = SignIn();
            // Only folders are listed, each as a path from the root.
            Assert.Equal(new[] { "/Forest", "/Mountain", "/Night" }, dropbox.GetFolders("/"));
            Assert.Equal(new[] { "/autumn_leaves_park.jpg", "/blue_ocean_waves.jpg", "/desert_sand_dunes.jpg", "/red_sunset_beach.jpg", "/yellow_flower_field.jpg" },
                dropbox.GetPhotosFromFolder("/").Select(p => p.Link));
            // Recursively there are five root pictures plus three folders of two, so 11; the
            // root's eight entries span two pages of four, so stopping after the first page would
            // fail this.
            Assert.Equal(11, dropbox.GetPhotosFromFolder("/", true).Count);
            // A fresh token is never refreshed.
            Assert.False(dropbox.TokenRefreshed);
        }

        [Fact]
        public void ExpiredTokenIsRefreshedAndTheSwitchGoesOn()
        {
            DropboxAuthInfo signed_in = SignIn().OauthInfo;
            // The switcher takes its token from DropboxAuthStorer, not from the client.
            DropboxAuthStorer.Token = signed_in;
            // The access token is expired on the server, so the switch only goes on if it is
            // refreshed.
            TestEnvironment.ExpireTokens("dropbox");
            Globals.Settings.dropbox_photo_sets.Add(new DropboxSet { FolderName = "/Night" });

            SwitchTests.Switch(SwitchAction.Next, new DropboxSwitcher());

            Assert.StartsWith("/Night/", Globals.CurrentPictures[0].Identifier);
            Assert.NotEqual(signed_in.AccessToken, DropboxAuthStorer.Token.AccessToken);
            // The refresh gives a new access token and keeps the refresh token.
            Assert.Equal(signed_in.RefreshToken, DropboxAuthStorer.Token.RefreshToken);
        }

        [Fact]
        public void RefusedCodeOrRefreshTokenGivesNoToken()
        {
            Dropbox dropbox = SignIn();
            Assert.Throws<DropboxException>(() => dropbox.GetTokenFromCode("not-a-code"));
            // With both tokens unknown the refresh fails too, so the listing throws with the
            // revoked-authentication message.
            dropbox.OauthInfo = new DropboxAuthInfo { AccessToken = "unknown", RefreshToken = "unknown" };
            DropboxException revoked = Assert.Throws<DropboxException>(() => dropbox.GetFolders("/"));
            Assert.Equal(Resources.AuthenticationRevokedError, revoked.Message);
        }
    }
}
