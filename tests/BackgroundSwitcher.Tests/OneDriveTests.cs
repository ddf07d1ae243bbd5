using System;
using System.IO;
using System.Linq;
using BackgroundSwitcher.Providers.OneDrive;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    /// <summary>
    /// OneDrive against the stand-in (stubs/webstandin/handlers/onedrive.py): its root holds the
    /// folders Forest, Mountain and Night (two pictures each) and five pictures, four items a page.
    /// </summary>
    [Collection("WinForms")]
    public class OneDriveTests
    {
        /// <summary>Tokens from the stand-in's sign-in page, exchanged as AuthorisationDialog does.</summary>
        static OneDriveAccessToken SignIn()
        {
            TestEnvironment.FreshSettings();
            TestEnvironment.UseStandIn();
            Utilities.TryDeleteDirectory(Globals.OneDriveCacheFolder);   // listings are kept for hours
            OneDrive onedrive = new OneDrive(null, null);
            return onedrive.GetTokenFromCode(TestEnvironment.SignInCode(onedrive.GetAuthUrl()));
        }

        [Fact]
        public void ListingFollowsNextLinksAndSubFolders()
        {
            OneDrive onedrive = new OneDrive(SignIn(), null);
            // Without recursion, only the five root pictures come back and none of the folders; at
            // four items a page, the fifth picture arrives only by following the next link.
            Assert.Equal(new[] { "autumn_leaves_park.jpg", "blue_ocean_waves.jpg", "desert_sand_dunes.jpg", "red_sunset_beach.jpg", "yellow_flower_field.jpg" },
                onedrive.GetPhotosFromFolder("/", false).Select(p => p.Name));
            // Recursion adds the three folders with two pictures each: 5 + 3 × 2 = 11.
            Assert.Equal(11, onedrive.GetPhotosFromFolder("/", true).Count());
            OneDrivePhoto purple = onedrive.GetPhotosFromFolder("/Night", false).Last();
            Assert.Equal(new object[] { "purple_night_sky.jpg", 640, 480, "Purple" }, new object[] { purple.Name, purple.Width, purple.Height, purple.UserName });
            // The tokens are fresh from SignIn, so no refresh may have happened during these
            // listings.
            Assert.False(onedrive.TokenRefreshed);
        }

        [Fact]
        public void TokenMovedByTheSettingsUpgradeIsRefreshedAndTheSwitchGoesOn()
        {
            OneDriveAccessToken signed_in = SignIn();
            string old_settings = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // Writes a settings file in the schema 43 layout, with both tokens under
            // onedrive_access_token, for the upgrade to move into OneDriveAuthStorer.
            File.WriteAllText(old_settings, string.Format("<backgroundswitchersettings><schema>43</schema><onedrive_access_token><AccessToken>{0}</AccessToken>" +
                "<RefreshToken>{1}</RefreshToken></onedrive_access_token></backgroundswitchersettings>", signed_in.AccessToken, signed_in.RefreshToken));
            Globals.Settings.schema = 43;
            Upgrade.RunUpgradeTasks(old_settings, Globals.Settings, Globals.ConnectionSettings);
            Assert.Equal(signed_in.AccessToken, OneDriveAuthStorer.Token.AccessToken);
            // With the moved token expired, the switch below can only succeed after a refresh, and
            // the last assertion confirms this through a changed access token.
            TestEnvironment.ExpireTokens("onedrive");
            Globals.Settings.onedrive_photo_sets.Add(new OneDriveSet { FolderName = "/Mountain" });

            SwitchTests.Switch(SwitchAction.Next, new OneDriveSwitcher());

            Assert.Contains(Globals.CurrentPictures[0].Name, new[] { "mountain_sunrise_clouds.jpg", "snowy_mountain_lake.jpg" });
            Assert.NotEqual(signed_in.AccessToken, OneDriveAuthStorer.Token.AccessToken);
        }

        [Fact]
        public void SignInThroughTheDialogIsStoredAndAFolderSetSwitches()
        {
            SignIn();
            string before = OneDriveAuthStorer.Token.AccessToken;
            Assert.Throws<OneDriveException>(() => new OneDrive(null, null).GetTokenFromCode("wrong"));
            TestEnvironment.SignIn(AuthorisationDialog.ActiveMode.OneDrive);
            Assert.NotEqual(before, OneDriveAuthStorer.Token.AccessToken);
            Globals.Settings.onedrive_photo_sets.Add(new OneDriveSet { FolderName = "/Night" });

            SwitchTests.Switch(SwitchAction.Next, new OneDriveSwitcher());

            Assert.Contains(Globals.CurrentPictures[0].Name, new[] { "city_night_lights.jpg", "purple_night_sky.jpg" });
        }
    }
}
