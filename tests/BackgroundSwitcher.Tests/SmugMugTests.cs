using System.Globalization;
using System.Linq;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    /// <summary>
    /// SmugMug against the stand-in (stubs/webstandin/handlers/smugmug.py): every word of the library's
    /// file names is an album in a folder named after its first letter; the root holds 15 folders and
    /// "All pictures" (11 pictures); pages hold at most 10 items.
    /// </summary>
    [Collection("WinForms")]
    public class SmugMugTests
    {
        /// <summary>Signs in as AuthorisationDialog does, with the verifier the authorise page shows.</summary>
        static SmugMugOAuthInfo SignIn()
        {
            TestEnvironment.FreshSettings();
            TestEnvironment.UseStandIn();
            Utilities.TryDeleteDirectory(Globals.SmugMugCacheFolder);   // album lists are kept for hours
            Pair<string, string> request = new SmugMug(null).OAuthGetLoginTokens();
            string verifier = TestEnvironment.SignInCode(string.Format(CultureInfo.InvariantCulture, URLsAndKeys.SmugMugOAuthAuthoriseURL, request.First));
            return new SmugMug(null).OAuthGetAccess(request.First, request.Second, verifier);
        }

        [Fact]
        public void SignedRequestsNeedTheTokenSecret()
        {
            SmugMugOAuthInfo token = SignIn();
            Triple<string, string, string> user = new SmugMug(token).GetUserInfo();
            Assert.Equal("webstandin", user.Second);
            Assert.False(string.IsNullOrEmpty(user.Third));

            token.TokenSecret = "not-the-secret";
            Assert.Throws<SmugMugException>(() => new SmugMug(token).CheckAccess());
            Assert.Throws<SmugMugException>(() => new SmugMug(null).OAuthGetAccess("unknown", "secret", "123456"));
        }

        [Fact]
        public void NodesAlbumsAndImagesArePagedThrough()
        {
            SmugMug smugmug = new SmugMug(SignIn());
            var root = smugmug.GetNodeTree();
            Assert.Equal(16, root.Count);
            SmugMugNode all = root.Single(n => n.NodeType == SmugMugNodeType.Album);
            Assert.Equal("All pictures", all.Title);
            SmugMugNode folder = root.First(n => n.Title == "S");
            Assert.Equal(new[] { "Sand", "Sky", "Snowy", "Sunrise", "Sunset" }, smugmug.GetChildren(folder.NodeID).Select(n => n.Title).OrderBy(t => t));

            SmugMugNode sky = smugmug.GetChildren(folder.NodeID).Single(n => n.Title == "Sky");
            Assert.Equal(new[] { sky.NodeID, folder.NodeID, smugmug.GetUserInfo().Third }, smugmug.GetParents(sky.NodeID).Select(n => n.NodeID));
            smugmug.CheckNodeChildrenAccessible(folder.NodeID);
            Assert.Equal("Not Found", Assert.Throws<SmugMugException>(() => smugmug.CheckNodeChildrenAccessible("nosuchnode")).Message);
            Assert.Equal(31, smugmug.GetAlbums("webstandin").Count);

            // 11 pictures over two pages: the second page's sizes come only when _expand is added again.
            var photos = smugmug.GetPhotosFromAlbum(all.AlbumKey);
            Assert.Equal(11, photos.Count);
            Assert.All(photos, p => Assert.Contains("/O/", p.LargeURL));
        }

        [Fact]
        public void AlbumSetSwitchesToOneOfItsPictures()
        {
            SmugMugOAuthInfo token = SignIn();
            Globals.Settings.smugmug_auth_info = token;
            SmugMugAlbum forest = new SmugMug(token).GetAlbums("webstandin").Single(a => a.Title == "Forest");
            Globals.Settings.smugmug_photo_sets.Add(new SmugMugPhotoSet { Mode = SmugMugMode.SpecificAlbum, Album = forest });

            SwitchTests.Switch(SwitchAction.Next, new SmugMugSwitcher());

            Assert.Contains("/Forest/", Globals.CurrentPictures[0].Location);
        }
    }
}
