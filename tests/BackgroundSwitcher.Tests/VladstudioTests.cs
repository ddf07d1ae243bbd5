/*
 * Tests for the Vladstudio client and its switcher, run against the test web service chosen by
 * TestEnvironment.UseStandIn. SignIn resets the settings, points requests at that service and
 * clears the Vladstudio cache before it trades an e-mail and password for a keycode. The first
 * test checks sign-in, account type and keyword filtering for a free and a premium account. The
 * second runs a full Next switch for a free account. Each test calls SignIn before it touches
 * Globals.Settings.
 */
using System.Linq;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    /// <summary>
    /// Vladstudio against the stand-in (stubs/webstandin/handlers/vladstudio.py): its accounts
    /// free@example.com (password free) and premium@example.com (premium); the free wallpapers are
    /// every other picture in file-name order.
    /// </summary>
    [Collection("WinForms")]
    public class VladstudioTests
    {
        /// <summary>
        /// Titles the free account must get from an unfiltered set, in this exact order; the switch
        /// test only checks that a picture's name is one of them.
        /// </summary>
        static readonly string[] _free = { "Autumn Leaves Park", "City Night Lights", "Green Forest Path", "Purple Night Sky", "Snowy Mountain Lake", "Yellow Flower Field" };

        static string SignIn(string email, string password)
        {
            TestEnvironment.FreshSettings();
            TestEnvironment.UseStandIn();
            // Without this, a list cached under an earlier sign-in could be served instead of one
            // fetched for this account.
            Utilities.TryDeleteDirectory(Globals.VladstudioCacheFolder);   // lists are kept for hours
            using (Vladstudio vlad = new Vladstudio(null))
                return vlad.GetKeycode(email, password);
        }

        [Fact]
        public void FreeAccountGetsOnlyFreeWallpapersAndPremiumChoosesByKeyword()
        {
            // A wrong password yields a null keycode rather than an exception.
            Assert.Null(SignIn("free@example.com", "wrong"));
            Vladstudio free = new Vladstudio(SignIn("free@example.com", "free"));
            Assert.False(free.GetUserInfo().IsPremium);
            Assert.Equal(_free, free.GetPhotos(new VladPictureSet()).Select(p => p.Title));
            VladPictureSet mountain = new VladPictureSet { Keyword = new VladKeyword { KeyWord = "mountain" } };
            // Keyword filtering keeps the free limit: premium gets two mountain pictures, but
            // "Mountain Sunrise Clouds" is not free, so only one is left here.
            Assert.Equal(new[] { "Snowy Mountain Lake" }, free.GetPhotos(mountain).Select(p => p.Title));

            Vladstudio premium = new Vladstudio(SignIn("premium@example.com", "premium"));
            Assert.True(premium.GetUserInfo().IsPremium);
            Assert.Contains(mountain.Keyword, premium.GetKeywords());
            Assert.Equal(new[] { "Mountain Sunrise Clouds", "Snowy Mountain Lake" }, premium.GetPhotos(mountain).Select(p => p.Title));
            // An unknown keycode makes GetUserInfo throw VladException instead of reporting a
            // non-premium user.
            Assert.Throws<VladException>(() => new Vladstudio("stale").GetUserInfo());
        }

        [Fact]
        public void FreeAccountsSetSwitchesToAFreeWallpaper()
        {
            string keycode = SignIn("free@example.com", "free");
            // SignIn resets Globals.Settings, so the keycode and set must be added after it
            // returns, and the switcher reads them from there.
            Globals.Settings.vladstudio_keycode = keycode;
            Globals.Settings.vladstudio_sets.Add(new VladPictureSet());

            SwitchTests.Switch(SwitchAction.Next, new VladstudioSwitcher());

            Assert.Contains(Globals.CurrentPictures[0].Name, _free);
        }
    }
}
