/*
 * Tests Globals' saved state, the never-show-again list, Switcher's switching-interval rule, the
 * random display mode's choice and the startup Run entry. The restart tests point XDG_CONFIG_HOME
 * and XDG_DATA_HOME at a fresh temporary folder and run each start in an AppDomain of its own,
 * which reports what it saw as a space-separated string in the domain's data. Private Switcher
 * members are reached through reflection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    public class GlobalsTests
    {
        /// <summary>
        /// Runs one start of the program's state in an AppDomain of its own, so Globals and
        /// NeverShowAgain begin with nothing cached, as after a restart. Gives what run passed to Seen.
        /// </summary>
        static string Start(CrossAppDomainDelegate run)
        {
            // The new domain uses this domain's setup, so it loads the same program and test
            // assemblies.
            AppDomain domain = AppDomain.CreateDomain("start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // run executes inside the new domain, whose statics start empty; what Seen stored
                // there is read before the domain goes.
                domain.DoCallBack(run);
                return (string)domain.GetData("seen");
            }
            finally
            {
                // Unloading in finally drops the domain and its statics even when run throws.
                AppDomain.Unload(domain);
            }
        }

        static void Seen(params object[] values)
        {
            // Values are joined with spaces, bools as True or False and enums by name: (true,
            // Position.tile) gives "True tile".
            AppDomain.CurrentDomain.SetData("seen", string.Join(" ", values));
        }

        /// <summary>Gives the program's folders a new, empty home (ApplicationData and LocalApplicationData under Mono).</summary>
        static void InFreshFolders(Action test)
        {
            // A GUID in "N" form gives a unique folder name without hyphens.
            string home = Path.Combine(Path.GetTempPath(), "globals-" + Guid.NewGuid().ToString("N"));
            string[] names = { "XDG_CONFIG_HOME", "XDG_DATA_HOME" };
            // The old values are kept so finally can restore them; a null restores an unset
            // variable.
            string[] old = Array.ConvertAll(names, Environment.GetEnvironmentVariable);
            try
            {
                Environment.SetEnvironmentVariable(names[0], Path.Combine(home, "config"));
                Environment.SetEnvironmentVariable(names[1], Path.Combine(home, "data"));
                test();
            }
            finally
            {
                Environment.SetEnvironmentVariable(names[0], old[0]);
                Environment.SetEnvironmentVariable(names[1], old[1]);
                // Deletes everything the starts wrote.
                Directory.Delete(home, true);
            }
        }

        [Fact]
        public void FirstStartWritesDefaultsAndChangesSurviveARestart()
        {
            InFreshFolders(() =>
            {
                string first = Start(() =>
                {
                    BackgroundSwitcherSettings settings = Globals.Settings;
                    // On the first start, reading Settings leaves the settings and status files on
                    // disk; the display mode begins as overscale and nothing is paused.
                    Seen(Globals.FirstTimeItsEverBeenRun, File.Exists(Globals.SettingsFile), File.Exists(Globals.StatusFile), settings.display_mode, Globals.Paused);
                    settings.display_mode = Position.tile;
                    settings.web_connection.proxy_port = "8080";
                    // Assigning Settings back, like the setters below, stores the change for the
                    // next start.
                    Globals.Settings = settings;
                    Globals.Paused = true;
                    Globals.SettingsDialogSize = new Size(640, 480);
                    Globals.CurrentPictures = new[] { new BackgroundSwitcherSettingsPicture { Location = "/p/a.jpg" } };
                });
                Assert.Equal("True True True overscale False", first);

                // The second start, in a new domain, can only know what the first one wrote to the
                // folders.
                string second = Start(() => Seen(Globals.FirstTimeItsEverBeenRun, Globals.Settings.display_mode, Globals.ConnectionSettings.proxy_port,
                                                 Globals.Paused, Globals.SettingsDialogSize.Width, Globals.CurrentPictures[0].Location));
                // proxy_port, set through web_connection, comes back through ConnectionSettings.
                Assert.Equal("False tile 8080 True 640 /p/a.jpg", second);
            });
        }

        [Fact]
        public void APictureNeverToShowAgainIsSkippedAfterARestart()
        {
            InFreshFolders(() =>
            {
                // as Switcher's never-show-again command does with the current picture
                Start(() => NeverShowAgain.Add("/p/banned.jpg"));

                // The location banned in one start is skipped in the next, and another location is
                // not.
                string seen = Start(() => Seen(new RSSSwitcher().ShouldThisPictureBeSkipped(new BackgroundSwitcherSettingsPicture { Location = "/p/banned.jpg" }),
                                               new RSSSwitcher().ShouldThisPictureBeSkipped(new BackgroundSwitcherSettingsPicture { Location = "/p/other.jpg" })));
                Assert.Equal("True False", seen);
            });
        }

        static bool IsChangeRequired(SwitchingInterval interval, bool at_midnight, string last_switch, string now)
        {
            BackgroundSwitcherSettings settings = TestEnvironment.FreshSettings();
            settings.switching_interval = interval;
            settings.switch_at_midnight = at_midnight;
            // Paused is global and another test may have left it set, so it is cleared first.
            Globals.Paused = false;
            // Switcher's timer asks this on every tick; it is private
            MethodInfo rule = typeof(Switcher).GetMethod("IsChangeRequired", BindingFlags.NonPublic | BindingFlags.Static);
            // Both times are parsed from the InlineData strings and passed to the private static
            // rule.
            return (bool)rule.Invoke(null, new object[] { DateTime.Parse(last_switch), DateTime.Parse(now) });
        }

        [Theory]
        // at midnight whole days count: switched at 23:50, due again at 00:00
        [InlineData(SwitchingInterval.Days1, true, "2024-03-01 23:50", "2024-03-02 00:00", true)]
        [InlineData(SwitchingInterval.Days1, false, "2024-03-01 23:50", "2024-03-02 00:00", false)]
        // below a day the midnight rule is not used
        [InlineData(SwitchingInterval.Hours12, true, "2024-03-01 23:50", "2024-03-02 00:00", false)]
        // an interval outside the enum counts as an hour, without the midnight rule
        [InlineData((SwitchingInterval)99, true, "2024-03-01 23:50", "2024-03-02 00:00", false)]
        [InlineData((SwitchingInterval)99, true, "2024-03-01 23:50", "2024-03-02 00:50", true)]
        public void IntervalAndMidnightRules(SwitchingInterval interval, bool at_midnight, string last_switch, string now, bool expected)
        {
            // For interval 99 and a switch at 23:50: at 00:00 only ten minutes have passed, false;
            // at 00:50 an hour has, true.
            Assert.Equal(expected, IsChangeRequired(interval, at_midnight, last_switch, now));
        }

        [Fact]
        public void RandomDisplayModeHonoursTheExclusions()
        {
            BackgroundSwitcherSettings settings = TestEnvironment.FreshSettings();
            settings.display_mode = Position.random;
            settings.exclude_scale_from_random_display_mode = true;
            settings.exclude_overscale_from_random_display_mode = true;
            settings.exclude_fourpicmontage_from_random_display_mode = true;
            settings.exclude_postcardpile_from_random_display_mode = true;
            settings.exclude_thumbnail_mosaic_from_random_display_mode = true;
            HashSet<Position> chosen = new HashSet<Position>();
            // The five exclusions leave collage and polaroidpile; sixty draws make it very likely
            // that both show up.
            for (int i = 0; i < 60; i++)
            {
                // While display_mode is random, each refresh draws a mode again.
                Globals.RefreshDisplayMode();
                chosen.Add(Globals.DisplayMode);
            }
            Assert.Equal(new HashSet<Position> { Position.collage, Position.polaroidpile }, chosen);

            // with every mode excluded the default is used
            settings.exclude_collage_from_random_display_mode = true;
            settings.exclude_polaroidpile_from_random_display_mode = true;
            Globals.RefreshDisplayMode();
            // With all modes excluded the draw falls back to overscale.
            Assert.Equal(Position.overscale, Globals.DisplayMode);
        }

        [Fact]
        public void RunEntryIsWrittenAndRemoved()
        {
            const string run_key = @"Software\Microsoft\Windows\CurrentVersion\Run";
            // The entry is read back from the current user's Run key under AutoRunTitle.
            Globals.RunALLARIAOnStartup(true, true);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(run_key))
            {
                // Program.cs makes one switch and exits on /switchandexit
                Assert.EndsWith(".exe\" /switchandexit", (string)key.GetValue(URLsAndKeys.AutoRunTitle));
            }

            // The key is still opened afterwards; only its value is gone.
            Globals.RunALLARIAOnStartup(false, false);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(run_key))
            {
                Assert.Null(key.GetValue(URLsAndKeys.AutoRunTitle));
            }
        }
    }
}
