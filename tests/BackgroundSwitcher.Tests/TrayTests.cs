using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    /// <summary>
    /// Switcher's tray commands as the program runs them (RunContinuously with its timer,
    /// the TrayControl menu, the hotkey window), each in an AppDomain of its own so that the test's
    /// thread is the program's main thread (Globals) and owns the tray's hidden window, as in Main.
    /// </summary>
    [Collection("WinForms")]
    public class TrayTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>Runs test in a new AppDomain; its failure comes back as text (xunit's exceptions don't cross).</summary>
        static void InProgram(CrossAppDomainDelegate test)
        {
            AppDomain domain = AppDomain.CreateDomain("tray", null, AppDomain.CurrentDomain.SetupInformation);
            string failure;
            try
            {
                domain.DoCallBack(test);
                failure = (string)domain.GetData("failure");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
            Assert.Null(failure);
        }

        /// <summary>
        /// Inside the program's domain: starts it with a watch folder of two pictures, not paused,
        /// last switched now (the timer's first tick comes after a second), runs the test, lets a
        /// running action end and stops the program.
        /// </summary>
        static void Run(SwitchingInterval interval, Action<Switcher> test)
        {
            BackgroundSwitcherSettings settings = TestEnvironment.FreshSettings();
            settings.watch_folders.Add(new WatchFolder(SwitchTests.PictureFolder(new Size(800, 600), Color.Red, Color.Blue), true));
            settings.switching_interval = interval;
            settings.check_for_updates = false;
            Globals.Paused = false;
            Globals.LastSwitch = DateTime.Now;
            Switcher switcher = new Switcher();
            switcher.RunContinuously();
            try
            {
                test(switcher);
            }
            catch (Exception e)
            {
                AppDomain.CurrentDomain.SetData("failure", e.ToString());
            }
            PumpUntil(() => Idle(switcher), 30);
            switcher.Dispose();
        }

        static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, Private).GetValue(owner);
        }

        static TrayControl Tray(Switcher switcher)
        {
            return (TrayControl)Field(switcher, "_tray_control");
        }

        static MenuItem Item(Switcher switcher, string text)
        {
            foreach (MenuItem item in ((ContextMenu)Field(Tray(switcher), "_menu")).MenuItems)
                if (item.Text == text)
                    return item;
            throw new ArgumentException("no menu item " + text);
        }

        /// <summary>The wallpapers the shell stand-in was given so far.</summary>
        static int Switches()
        {
            string log = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".winshell", "wallpaper.log");
            return File.Exists(log) ? File.ReadAllLines(log).Length : 0;
        }

        /// <summary>Runs the main thread's messages, as Application.Run would, until done or timed out.</summary>
        static bool PumpUntil(Func<bool> done, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        static bool Idle(Switcher switcher)
        {
            return Tray(switcher).State == TrayControlState.Enabled;
        }

        [Fact]
        public void NextSwitchesWhileTheMenuIsGreyed()
        {
            InProgram(() => Run(SwitchingInterval.Hours1, switcher =>
            {
                int before = Switches();
                Item(switcher, Resources.TrayMenuNext).PerformClick();

                // While the switch runs only Cancel, Pause, Help and Exit can be chosen.
                Assert.Equal(TrayControlState.BusyAndCancellable, Tray(switcher).State);
                Assert.True(Item(switcher, Resources.Cancel).Visible && Item(switcher, Resources.Cancel).Enabled);
                Assert.False(Item(switcher, Resources.TrayMenuNext).Enabled || Item(switcher, Resources.TrayMenuSettings).Enabled || Item(switcher, Resources.TrayMenuSendTo).Enabled);
                Assert.True(Item(switcher, Resources.TrayMenuPause).Enabled && Item(switcher, Resources.TrayMenuHelp).Enabled && Item(switcher, Resources.TrayMenuExit).Enabled);

                Assert.True(PumpUntil(() => Idle(switcher), 30));
                Assert.Equal(before + 1, Switches());
                Assert.True(Item(switcher, Resources.TrayMenuNext).Enabled);
                Assert.False(Item(switcher, Resources.Cancel).Visible);

                // Busy (a dialog or a redraw) offers no Cancel; Cancelling shows it greyed.
                Tray(switcher).State = TrayControlState.Busy;
                Assert.False(Item(switcher, Resources.Cancel).Visible || Item(switcher, Resources.TrayMenuPrevious).Enabled);
                Tray(switcher).State = TrayControlState.Cancelling;
                Assert.True(Item(switcher, Resources.Cancel).Visible && !Item(switcher, Resources.Cancel).Enabled);
            }));
        }

        [Fact]
        public void PauseStopsTheTimedSwitchAndResumeRestartsIt()
        {
            InProgram(() => Run(SwitchingInterval.Seconds10, switcher =>
            {
                Globals.LastSwitch = DateTime.Now.AddHours(-1);
                int before = Switches();
                Item(switcher, Resources.TrayMenuPause).PerformClick();
                Assert.True(Globals.Paused);

                // The first tick, a second after the start, finds the switch due but paused.
                PumpUntil(() => false, 3);
                Assert.Equal(before, Switches());

                Item(switcher, Resources.TrayMenuResume).PerformClick();
                Assert.False(Globals.Paused);
                Assert.True(PumpUntil(() => Switches() > before && Idle(switcher), 20));
            }));
        }

        [Fact]
        public void NeverShowAgainKeepsThePictureOutOfTheNextSwitch()
        {
            InProgram(() => Run(SwitchingInterval.Hours1, switcher =>
            {
                Item(switcher, Resources.TrayMenuNext).PerformClick();
                Assert.True(PumpUntil(() => Idle(switcher), 30));
                string banned = Globals.CurrentPictures[0].Location;

                // With one picture on screen no picker opens: it is banned and the next one shown.
                Item(switcher, Resources.TrayMenuNeverShowAgain).PerformClick();
                Assert.True(PumpUntil(() => Idle(switcher), 30));
                Assert.Contains(banned, NeverShowAgain.All);
                string other = Globals.CurrentPictures[0].Location;
                Assert.NotEqual(banned, other);

                // Of two pictures the banned one is the only other choice, and it is not taken.
                Item(switcher, Resources.TrayMenuNext).PerformClick();
                Assert.True(PumpUntil(() => Idle(switcher), 30));
                Assert.Equal(other, Globals.CurrentPictures[0].Location);

                // Thumbnails on screen with no cached list to pick from: nothing is banned and the
                // tray is free again.
                File.Delete(Path.Combine(Globals.CurrentThumbnailCacheFolder, "CacheIndex.xml"));
                Globals.CurrentPictures = new[] { new BackgroundSwitcherSettingsPicture() };
                Item(switcher, Resources.TrayMenuNeverShowAgain).PerformClick();
                Assert.True(Idle(switcher));
            }));
        }

        [Fact]
        public void NextHotkeyMessageSwitchesOnTheNextTick()
        {
            InProgram(() => Run(SwitchingInterval.Hours1, switcher =>
            {
                int before = Switches();
                // WM_HOTKEY as Windows sends it: the modifiers in LParam's low word, the key in its high word.
                HotkeySinkDialog sink = (HotkeySinkDialog)Field(switcher, "_hotkey_sink");
                Message hotkey = Message.Create(sink.Handle, WinAPI.WM_HOTKEY, IntPtr.Zero,
                    new IntPtr(((int)Globals.Settings.next_hotkey << 16) | (int)(WinAPI.KeyModifiers.Control | WinAPI.KeyModifiers.Alt)));
                sink.WindowTarget.OnMessage(ref hotkey);

                Assert.True(PumpUntil(() => Switches() > before && Idle(switcher), 20));
            }));
        }

        /// <summary>With the calendar on and nothing shown yet, the due switch still comes and draws it.</summary>
        [Fact]
        public void FirstSwitchComesWithTheCalendarOn()
        {
            InProgram(() => Run(SwitchingInterval.Seconds10, switcher =>
            {
                Globals.Settings.draw_calendar = true;
                Globals.CurrentPictures = null;
                Globals.CalendarLastDrawn = DateTime.MinValue;
                Globals.LastSwitch = DateTime.Now.AddHours(-1);
                int before = Switches();

                Assert.True(PumpUntil(() => Switches() > before && Idle(switcher), 20));
                Assert.Equal(DateTime.Today, Globals.CalendarLastDrawn.Date);
            }));
        }

        /// <summary>A Next request sent to the hidden window while a switch runs is dropped, so no error balloon follows.</summary>
        [Fact]
        public void SecondNextRequestWhileSwitchingIsDropped()
        {
            InProgram(() => Run(SwitchingInterval.Hours1, switcher =>
            {
                string log = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".winshell", "tray.log");
                int before = Switches(), balloons = CheckVersionTests.Balloons(log).Length;
                Globals.InvokeNext();
                Globals.InvokeNext();

                Assert.True(PumpUntil(() => Switches() > before && Idle(switcher), 20));
                PumpUntil(() => false, 2);
                Assert.Equal(before + 1, Switches());
                Assert.Equal(balloons, CheckVersionTests.Balloons(log).Length);
            }));
        }
    }
}
