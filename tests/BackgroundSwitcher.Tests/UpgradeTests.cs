using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    /// <summary>
    /// Settings files of older versions, written with the element names that Upgrade.cs reads, are
    /// brought up to the current layout as the program does on start.
    /// </summary>
    public class UpgradeTests
    {
        /// <summary>Loads an old settings file as Globals does and runs the migration on it.</summary>
        static BackgroundSwitcherSettings Upgrade(string body)
        {
            string file = Path.Combine(Globals.ApplicationPath, "OldSettings.xml");
            File.WriteAllText(file, "<backgroundswitchersettings>" + body + "</backgroundswitchersettings>");
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            BackgroundSwitcherSettings settings = new BackgroundSwitcherSettings();
            settings.LoadFromXml(doc.DocumentElement);
            Assert.True(BackgroundSwitcher.Upgrade.RunUpgradeTasks(file, settings, new BackgroundSwitcherConnectionSettings()));
            return settings;
        }

        [Fact]
        public void TokensMoveToTheirStoresSetsAreConvertedAndRetiredCachesGo()
        {
            TestEnvironment.FreshSettings();
            TestEnvironment.UseStandIn();
            // The old version kept the Vladstudio keycode by e-mail and password, and the password
            // encrypted in the settings.
            string keycode = new Vladstudio(null).GetKeycode("free@example.com", "free");
            VladUserTokens.StoreSessionKey("free@example.com", "free", keycode);
            string[] retired = { "FacebookCache", "FiveHundredPxCache", "PhanfareCache", "InstagramCache" };
            foreach (string cache in retired)
            {
                Directory.CreateDirectory(Path.Combine(Globals.ApplicationPath, cache));
                File.WriteAllText(Path.Combine(Globals.ApplicationPath, cache, "photo.jpg"), "");
            }

            BackgroundSwitcherSettings settings = Upgrade("<schema>30</schema>" +
                "<dropbox_access_token><AccessToken>dropbox-access</AccessToken><RefreshToken>dropbox-refresh</RefreshToken></dropbox_access_token>" +
                "<unsplash_photo_sets><UnsplashPhotoSet><SearchType>CuratedNewest</SearchType><Enabled>true</Enabled></UnsplashPhotoSet>" +
                "<UnsplashPhotoSet><SearchType>SearchTerms</SearchType><SearchTerms>boats</SearchTerms><Enabled>true</Enabled></UnsplashPhotoSet></unsplash_photo_sets>" +
                "<vladstudio_credentials><Email>free@example.com</Email><KeyCode>" + EncryptionProvider.EncryptString("free") + "</KeyCode></vladstudio_credentials>" +
                "<vladstudio_sets><VladPictureSet><Keyword><KeyWord>ocean</KeyWord></Keyword></VladPictureSet></vladstudio_sets>");

            DropboxAuthInfo stored = new ObjectStorer<DropboxAuthInfo>(Globals.DropboxAuthFile).Map;
            Assert.Equal(new[] { "dropbox-access", "dropbox-refresh" }, new[] { stored.AccessToken, stored.RefreshToken });
            // The curated set is gone; a plain Newest set, off, stands in its place.
            Assert.Equal(new[] { "SearchTerms True", "Newest False" }, settings.unsplash_photo_sets.Select(s => s.SearchType + " " + s.Enabled));
            // A free account keeps its keycode and gets one blank set in place of its keyword sets.
            Assert.Equal(keycode, settings.vladstudio_keycode);
            Assert.False(settings.vladstudio_premium);
            Assert.Empty(settings.vladstudio_sets.Single().Keyword.KeyWord);
            Assert.DoesNotContain(retired, cache => Directory.Exists(Path.Combine(Globals.ApplicationPath, cache)));
        }

        /// <summary>
        /// The stand-in keeps an old token for each Flickr user; the upgrade trades it for an OAuth
        /// token, and the Mine profile then switches to that user's photos with no sign-in.
        /// </summary>
        [Fact]
        public void AnOldFlickrTokenBecomesAnOAuthTokenOfItsUser()
        {
            TestEnvironment.FreshSettings();
            TestEnvironment.UseStandIn();
            object state;
            Assert.True(SimpleJson.TryDeserializeObject(File.ReadAllText(Path.Combine(TestEnvironment.StandInState, "oauth1-flickr.json")), out state));
            JsonObject snowy = (JsonObject)((JsonObject)((JsonObject)state)["old"])["snowy"];
            string old = "<schema>17</schema><flickr_auth_info><Token>{0}</Token><UserId>" + snowy["nsid"] + "</UserId><Perms>read</Perms></flickr_auth_info>";
            Assert.True(Upgrade(string.Format(old, "unknown")).flickr_oauth_info.IsEmpty());

            Globals.Settings = Upgrade(string.Format(old, snowy["token"]));
            Assert.Equal(snowy["nsid"], Globals.Settings.flickr_oauth_info.UserId);
            Assert.NotEmpty(Globals.Settings.flickr_oauth_info.TokenSecret);
            TestEnvironment.UseStandIn();
            Globals.Settings.flickr_profiles.Add(new FlickrProfile { flickr_mode = FlickrMode.Mine, flickr_me_search_mode = FlickrMeSearchMode.All });
            SwitchTests.Switch(SwitchAction.Next, new FlickrSwitcher());
            Assert.Matches("^https://www.flickr.com/photos/snowy/[0-9]+/$", Globals.CurrentPictures[0].Location);
        }

        [Fact]
        public void SingleSourceSettingsBecomeTheUnifiedInterface()
        {
            TestEnvironment.FreshSettings();
            BackgroundSwitcherSettings settings = Upgrade("<schema>9</schema><mode>WatchAFolder</mode><watch_stretch_mode>tile</watch_stretch_mode>" +
                "<interval>45 minute(s)</interval><watch_folders><folder><Folder>/pictures</Folder></folder></watch_folders>" +
                "<flickr_profiles><FlickrProfile><Enabled>true</Enabled></FlickrProfile></flickr_profiles>");

            Assert.Equal(SwitchingInterval.Minutes30, settings.switching_interval);
            Assert.Equal(Position.tile, settings.display_mode);
            Assert.True(settings.watch_folders.Single().Enabled);
            Assert.False(settings.flickr_profiles.Single().Enabled);
        }
    }
}
