/*
 * Tests the update check by writing the reply the web server will give into a latest_version file
 * under StandInState, then calling CheckVersion directly and Switcher's private update-check
 * methods through reflection. The version compared with is read from the assembly's informational
 * version attribute, and a newer one is made from it by raising the revision. The second test puts
 * a TrayControl into Switcher's private tray field and reads the balloon texts back from the tray
 * log under HOME. Both tests delete the reply file in finally, so later tests don't find a reply
 * left behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    [Collection("WinForms")]
    public class CheckVersionTests
    {
        /// <summary>The program's own version, which CheckVersion compares with.</summary>
        static readonly Version _own = new Version(typeof(CheckVersion).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion);
        static readonly string _newer = new Version(_own.Major, _own.Minor, Math.Max(_own.Build, 0), Math.Max(_own.Revision, 0) + 1).ToString();

        /// <summary>Makes the stand-in answer the update check with these lines of STATE/latest_version.</summary>
        static void Answer(string latest)
        {
            TestEnvironment.UseStandIn();
            // The file's text is the whole reply, so each call replaces the one before.
            File.WriteAllText(Path.Combine(TestEnvironment.StandInState, "latest_version"), latest);
        }

        [Fact]
        public void NewerSameAndMalformedReplies()
        {
            try
            {
                Answer(_newer);
                Assert.True(CheckVersion.IsThereANewerVersionAvailable());
                CheckVersion latest = CheckVersion.GetLatest();
                Assert.Equal(_newer, latest.LatestRelease);
                Assert.Equal(_newer, latest.LatestBeta);
                // The download link is a fixed base with the newer version appended.
                Assert.Equal("https://www.example.com/backgroundswitcher/download/" + _newer, latest.ReleaseDownload);

                // An equal version does not count as newer.
                Answer(_own.ToString());
                Assert.False(CheckVersion.IsThereANewerVersionAvailable());

                // A second line makes the reply unparsable: GetLatest gives null and the check
                // reports no newer version rather than throwing.
                Answer(_newer + "\nmalformed");
                Assert.Null(CheckVersion.GetLatest());
                Assert.False(CheckVersion.IsThereANewerVersionAvailable());
            }
            finally
            {
                File.Delete(Path.Combine(TestEnvironment.StandInState, "latest_version"));
            }
        }

        /// <summary>
        /// Switcher's tray callback (the noisy check) and its timer's periodic check, with the tray
        /// that RunContinuously would make; the shell stand-in records the balloons.
        /// </summary>
        [Fact]
        public void NoisyCheckShowsTheResultAndThePeriodicOneOnlyANewerVersion()
        {
            TestEnvironment.FreshSettings();
            Switcher switcher = new Switcher();
            FieldInfo tray = typeof(Switcher).GetField("_tray_control", BindingFlags.NonPublic | BindingFlags.Instance);
            Type mode = typeof(Switcher).GetNestedType("CheckForUpdatesMode", BindingFlags.NonPublic);
            MethodInfo check = typeof(Switcher).GetMethod("CheckForUpdates", BindingFlags.NonPublic | BindingFlags.Instance);
            // CheckForUpdatesMode is a private nested enum, so its PeriodicCheck value is parsed
            // by name and passed boxed.
            Action periodic = () => check.Invoke(switcher, new[] { Enum.Parse(mode, "PeriodicCheck") });
            string log = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".winshell", "tray.log");
            // The control gets an array of null callbacks and is disposed after the test.
            using (TrayControl control = new TrayControl(new TrayControl.CallbackFunction[18]))
            {
                // With the control in the private field, Switcher's balloons go through it into
                // the log.
                tray.SetValue(switcher, control);
                try
                {
                    Answer(_own.ToString());
                    // The log keeps entries from earlier runs, so only the entries after this
                    // count are compared.
                    int before = Balloons(log).Length;
                    typeof(Switcher).GetMethod("CheckForUpdatesNow", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(switcher, null);
                    // Resetting the last-check time makes the periodic check due at once; with no
                    // newer version it adds no balloon.
                    Globals.LastCheckedForUpdate = Globals.DefaultDate;
                    periodic();
                    Assert.Equal(new[] { Resources.NoNewVersionAvailableAlert }, Balloons(log).Skip(before));

                    Answer(_newer);
                    // The periodic check just before stamped the check time, so this one is
                    // skipped and the newer version goes unseen.
                    periodic();     // checked a moment ago: not yet
                    Assert.False(Globals.NewVersionAvailable);
                    Globals.LastCheckedForUpdate = Globals.DefaultDate;
                    periodic();
                    Assert.True(Globals.NewVersionAvailable);
                    Assert.Equal(new[] { Resources.NoNewVersionAvailableAlert, Resources.NewVersionAvailableAlert }, Balloons(log).Skip(before));
                }
                finally
                {
                    File.Delete(Path.Combine(TestEnvironment.StandInState, "latest_version"));
                    // The flag is global, so it is cleared for the tests that follow.
                    Globals.NewVersionAvailable = false;
                }
            }
        }

        internal static string[] Balloons(string log)
        {
            // Keeps the tab-separated lines whose third field is "balloon" and that have at least
            // five fields, and takes the fifth as the text: "a\tb\tballoon\tc\tNo update" gives
            // "No update". A missing log gives no balloons.
            return File.Exists(log) ? File.ReadAllLines(log).Select(l => l.Split('\t')).Where(f => f.Length > 4 && f[2] == "balloon").Select(f => f[4]).ToArray() : new string[0];
        }
    }
}
