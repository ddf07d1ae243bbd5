/*
 * Runs a tray-resident wallpaper switcher. RunContinuously wires up system events, the tray menu
 * callbacks and the global hotkeys, then starts a timer whose ticks decide when to redraw or
 * change the desktop background. A change runs on a fresh BackgroundWorker that hands the usable
 * picture sources to a SwitchEngine. SwitchCompleted then records the switch time, reports errors
 * and re-enables the tray. Most tray actions mark the tray Busy while they work and set it back to
 * Enabled afterwards, and the timer skips its switching work while the tray is not Enabled.
 * Settings, pause state, last-switch time and the current picture arrays live in Globals and are
 * shared with the rest of the program.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Web;
using Microsoft.Win32;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Disposing releases the timer, tray control and hotkey sink that RunContinuously creates, and
    /// detaches the system event handlers.
    /// </summary>
    public class Switcher : IDisposable
    {
        /// <summary>
        /// Null until RunContinuously creates it. Methods that can run without it check for null,
        /// and SwitchCompleted takes a null tray as the signal to exit once the switch is done.
        /// </summary>
        TrayControl _tray_control;
        /// <summary>
        /// Lets RestartSwitching run its startup-only branch once: the settings dialog on the first
        /// ever run, or the startup refresh. It is cleared on the first call.
        /// </summary>
        bool _first_time = true;

        /// <summary>
        /// Drives TimerTickHandler. It starts at 1000 ms so the first check comes quickly, then
        /// stays at _timer_interval. It is stopped around long operations so ticks don't run while
        /// a dialog or refresh is active.
        /// </summary>
        AlteMex _timer;

        /// <summary>
        /// Set by RestartSwitching(true). The next unpaused tick switches at once, whatever the
        /// interval, then clears it.
        /// </summary>
        bool _restarted;

        /// <summary>
        /// Steady tick period in milliseconds, so after startup the switch conditions are checked
        /// every 6 seconds.
        /// </summary>
        const int _timer_interval = 6000;
        /// <summary>
        /// Gates ShowBalloonMessage. It is turned off briefly around the startup refresh so no
        /// change message pops up, and it is exposed as WarningsEnabled.
        /// </summary>
        bool _balloon_messages_enabled = true;

        /// <summary>
        /// Every picture source, in the order SetupWorker passes the usable ones to SwitchEngine.
        /// </summary>
        List<SwitcherBase> _switchers;
        /// <summary>
        /// Window that receives global hotkey presses. It stays null when hotkeys are disabled, and
        /// then RegisterHotkeys does nothing.
        /// </summary>
        HotkeySinkDialog _hotkey_sink;
        /// <summary>
        /// Set by the next-picture hotkey and consumed by the timer tick, which switches and clears
        /// it. While it is set, repeated presses are ignored.
        /// </summary>
        bool _next_hotkey_pressed;
        /// <summary>
        /// Set when the settings hotkey fires, so further presses are ignored until ShowSettings
        /// finishes and clears it.
        /// </summary>
        bool _settings_hotkey_pressed;

        /// <summary>
        /// Guards against repeated view-hotkey presses. Cleared when GoToCurrentPicture or
        /// GoToPreviousPicture finishes, and also by RegisterHotkeys.
        /// </summary>
        bool _view_current_hotkey;
        bool _view_previous_hotkey;

        /// <summary>
        /// One-shot arming for GoToLatestVersionPage, so a popup click or menu choice opens the
        /// download page at most once per arming.
        /// </summary>
        bool _goto_latest_version_enabled;

        /// <summary>
        /// Worker for the switch in progress. CancelOperation cancels it, and SwitchCompleted sets
        /// it back to null.
        /// </summary>
        BackgroundWorker _current_worker;
        /// <summary>
        /// Start of the wait_before_starting_switching delay. ShowSettings sets it to
        /// DateTime.MinValue so the delay counts as long over.
        /// </summary>
        DateTime _startup_time;
        /// <summary>
        /// Rebuilt for every switch from the sources that can switch at that moment.
        /// </summary>
        SwitchEngine _engine;
        /// <summary>
        /// The UI language is applied to the tick's thread only on the first tick that runs.
        /// </summary>
        bool _timer_thread_language_set;
        /// <summary>
        /// MinValue makes the first tick with transparent icon text enabled repaint straight away.
        /// </summary>
        DateTime _last_time_icon_text_made_transparent = DateTime.MinValue;

        /// <summary>
        /// Registers every picture source up front; each source's CanSwitch decides per switch
        /// whether it is used. The Google source is added only on Windows 8 or above, so it never
        /// appears on older systems.
        /// </summary>
        public Switcher()
        {
            _switchers = new List<SwitcherBase>();
            _switchers.Add(new PictureListSwitcher());
            _switchers.Add(new FolderSwitcher());
            _switchers.Add(new FlickrSwitcher());
            _switchers.Add(new SmugMugSwitcher());
            _switchers.Add(new RSSSwitcher());
            _switchers.Add(new VladstudioSwitcher());
            _switchers.Add(new PixabaySwitcher());
            _switchers.Add(new LastFmSwitcher());
            _switchers.Add(new DropboxSwitcher());
            _switchers.Add(new UnsplashSwitcher());
            _switchers.Add(new OneDriveSwitcher());
            _switchers.Add(new WallhavenSwitcher());
            _switchers.Add(new PexelsSwitcher());

            if (Globals.Windows8OrAbove) {
                _switchers.Add(new GoogleSwitcher());
            }
        }

        /// <summary>
        /// Shares the flag that ShowBalloonMessage checks, so setting it false silences both
        /// balloons and message boxes.
        /// </summary>
        public bool WarningsEnabled
        {
            get { return _balloon_messages_enabled; }
            set { _balloon_messages_enabled = value; }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void RunContinuously()
        {
            // If the read throws, the thread sleeps 7 seconds, discards the exception and
            // continues with the rest of startup without retrying.
            try
            {
                // may needs this to read this value in the correct thread - just trying to fix "blocking" issue
                bool x = Globals.Settings.hotkeys_enabled;
            }
            catch
            {
                Thread.Sleep(7000);
            }
            
            if (Globals.NewVersionAvailable)
                Globals.LastCheckedForUpdate = Globals.DefaultDate; // force check next time round

            // The handler is a static Globals method, so Dispose can detach it by building an
            // equal delegate.
            SystemEvents.DisplaySettingsChanged += new EventHandler(Globals.DisplaySettingsChangedHandler);

            try
            {
                SystemEvents.SessionSwitch += new SessionSwitchEventHandler(Globals.SessionSwitchHandler);
            }
            catch
            {
                // don't bother
                // some servers won't allow read permissions on the windows key that this uses, so can't use this function
            }

            // The tray is created before the hotkeys, RestartSwitching and the timer, because
            // ShowSettings and every tick read _tray_control.State. The callbacks are passed by
            // position, and the null leaves one slot with no action.
            _tray_control = new TrayControl(new TrayControl.CallbackFunction(ShowSettings),
                                            new TrayControl.CallbackFunction(ExitApplication),
                                            new TrayControl.CallbackFunction(NextImage),
                                            new TrayControl.CallbackFunction(PreviousImage),
                                            new TrayControl.CallbackFunction(ClearImage),
                                            null,
                                            new TrayControl.CallbackFunction(SaveImage),
                                            new TrayControl.CallbackFunction(CheckForUpdatesNow),
                                            new TrayControl.CallbackFunction(GoToCurrentPicture),
                                            new TrayControl.CallbackFunction(GoToPreviousPicture),
                                            new TrayControl.CallbackFunction(SendToEmail),
                                            new TrayControl.CallbackFunction(SendToTwitter),
                                            new TrayControl.CallbackFunction(RefreshImage),
                                            new TrayControl.CallbackFunction(ShowHelp),
                                            new TrayControl.CallbackFunction(CancelOperation),
                                            new TrayControl.CallbackFunction(BrowseDownloadedPictures),
                                            new TrayControl.CallbackFunction(ShuffleBackgrounds),
                                            new TrayControl.CallbackFunction(NeverShowPictureAgain));

            // Applies the run-on-startup settings on each launch; ShowSettings does the same after
            // saved changes.
            Globals.RunALLARIAOnStartup(Globals.Settings.run_on_startup, Globals.Settings.auto_start_switch_and_exit);

            // The result of hotkey registration is not checked. An SEHException leaves the sink
            // created but possibly without hotkeys.
            if (Globals.Settings.hotkeys_enabled)
            {
                try
                {
                    _hotkey_sink = new HotkeySinkDialog();

                    _hotkey_sink.HotKeyPressed += new HotkeySinkDialog.CallbackFunction(HotkeyPressed);

                    RegisterHotkeys();
                }
                catch (SEHException)
                {
                    // can fail in remote application server mode
                    // drop through anyway
                }
            }

            // The wait_before_starting_switching delay counts from here.
            _startup_time = DateTime.Now;

            _balloon_messages_enabled = true;

            _timer = new AlteMex();
            // First tick after one second; the tick handler then moves the interval to
            // _timer_interval.
            _timer.Interval = 1000;
            _timer.Tick += TimerTickHandler;

            // Runs after the timer exists but before it starts. ShowSettings reads _timer.Enabled,
            // so a first-run settings dialog or the startup refresh finishes before any tick can
            // switch.
            RestartSwitching(Globals.Settings.switch_on_startup);

            _timer.Start();
        }

        /// <summary>
        /// Each tick sets the thread language once and repaints icon text when due. Only when the
        /// tray is Enabled and nothing has crashed does it go on to the update check, the startup
        /// delay, a redraw after display changes or a new calendar day, and finally the interval
        /// switch. Any exception other than ObjectDisposedException ends in a crash report and
        /// exit.
        /// </summary>
        void TimerTickHandler(object state)
        {
            try
            {
                if (!_timer_thread_language_set)
                {
                    _timer_thread_language_set = true;
                    Utilities.SetThreadUILanguage();
                }

                // Repaints once the configured minutes have passed. For example, with 10 minutes
                // and the last repaint at 12:00, the tick at 12:10:03 repaints and resets the
                // stamp.
                if (Globals.Settings.make_desktop_icon_text_transparent
                    && DateTime.Now - _last_time_icon_text_made_transparent > new TimeSpan(0, Globals.Settings.minutes_between_icon_text_transparent_repaint, 0))
                {
                    _last_time_icon_text_made_transparent = DateTime.Now;

                    Globals.MakeDesktopIconTextTransparent();
                }

                try
                {
                    // A Busy or cancellable tray means a switch or dialog is active, so the tick
                    // does nothing more. This also keeps a second switch from starting on top of
                    // one already running.
                    if (_tray_control.State != TrayControlState.Enabled
                        || Globals.Crashed)
                        return;

                    // Periodic mode respects check_for_updates and the day interval, so most ticks
                    // return from CheckForUpdates without checking.
                    CheckForUpdates(CheckForUpdatesMode.PeriodicCheck);

                    // For example, with a 30-second wait, ticks in the first 30 seconds after
                    // _startup_time return here and also skip the interval reset at the end.
                    if (Globals.Settings.wait_before_starting_switching &&
                        DateTime.Now - _startup_time < new TimeSpan(0, 0, Globals.Settings.seconds_to_wait_before_starting_switching))
                        return;

                    // workaround drawing problem with multiple monitors
                    if (Screen2.MonitorCount > 1)
                    {
                        // find my virtual screen
                        IScreen[] temp = Screen2.AllScreens;
                    }

                    // A redraw is needed only when BackgroundRedrawRequired has been set and the
                    // user chose to refresh after display changes.
                    bool lost_background = Globals.BackgroundRedrawRequired && Globals.Settings.refresh_background_after_display_changes;

                    // Operator precedence matters here: the && binds before ?:, so this reads as
                    // (draw_calendar && current pictures && Year >= last drawn Year) ? Day differs
                    // : false. With the calendar off, or no pictures for RefreshImage to redraw
                    // (the first switch draws the calendar), the result is always false.
                    bool bCalendarNeedsRefresh = Globals.Settings.draw_calendar && BackgroundPictures.Current.Pictures.Count > 0 && Globals.CurrentPictures != null && Globals.CurrentPictures.Length != 0
                        && DateTime.Today.Year >= Globals.CalendarLastDrawn.Year ? DateTime.Today.Day != Globals.CalendarLastDrawn.Day : false;

                    // Equivalent to !Paused || !all_stop_when_paused. While paused, redraws and
                    // switches still run unless the user chose to stop everything when paused.
                    if (!Globals.Paused || (Globals.Paused && !Globals.Settings.all_stop_when_paused))
                    {
                        if (lost_background || bCalendarNeedsRefresh)
                        {
                            // During a remote desktop session with that option on, the redraw is
                            // skipped and the tick goes on to the switch test.
                            if (!Globals.Settings.stop_if_over_remote_desktop || !Globals.IsRemoteDesktop())
                            {
                                // While a listed program is running, the tick returns before
                                // redrawing. The redraw conditions stay true, so the redraw
                                // happens on a later tick once the program closes.
                                if (Globals.Settings.programs_to_stop_switching_for != null
                                 && Globals.Settings.programs_to_stop_switching_for.Count > 0
                                 && Utilities.IsProgramInThisListRunningJustNow(Globals.Settings.programs_to_stop_switching_for))
                                    return;

                                // The timer is stopped for the refresh so no tick runs during it,
                                // then restarted at the steady interval. The tick returns so a
                                // redraw and a switch never happen on the same tick.
                                _timer.Stop();
                                RefreshImage(); // to the default maybe a little too abrupt better to do with a screen refresh
                                Globals.BackgroundRedrawRequired = false;
                                _timer.Interval = _timer_interval;
                                _timer.Start();

                                return;
                            }
                        }

                        DateTime now = DateTime.Now;
                        // Switches when a restart is pending and not paused, when IsChangeRequired
                        // reports the interval has passed, or when the next hotkey was pressed.
                        // The hotkey bypasses both the interval and IsChangeRequired's pause
                        // check.
                        if ((_restarted && !Globals.Paused)
                        || IsChangeRequired(Globals.LastSwitch, now)
                        || _next_hotkey_pressed)
                        {
                            // Same program check as for the redraw. Returning leaves _restarted
                            // and _next_hotkey_pressed set, so the switch happens once the program
                            // exits.
                            if (Globals.Settings.programs_to_stop_switching_for != null
                             && Globals.Settings.programs_to_stop_switching_for.Count > 0
                             && Utilities.IsProgramInThisListRunningJustNow(Globals.Settings.programs_to_stop_switching_for))
                                return;

                            // On the main thread NextImage returns once its worker has started, so
                            // the timer restarts straight away. Later ticks return early while the
                            // tray is not Enabled.
                            _timer.Stop();
                            NextImage();
                            _restarted = false;
                            _next_hotkey_pressed = false;

                            _timer.Interval = _timer_interval;
                            _timer.Start();
                        }
                    }

                    // Moves the 1000 ms startup or post-settings interval to the steady 6000 ms
                    // once a tick gets this far.
                    if (_timer.Interval != _timer_interval)
                        _timer.Interval = _timer_interval;
                }
                catch (ObjectDisposedException)
                {
                    // fails occasionally - just carry on until singleton gets destroyed
                }
            }
            catch (System.Exception e)
            {
                // An unexpected exception from any step is reported and the application exits.
                ExceptionHandler.SendCrashReportAndExit(e);
            }

        }

        /// <summary>
        /// Called at startup with switch_on_startup and after settings are saved with Shift-OK.
        /// trigger_restart makes the next tick switch. The first-call branches show settings on the
        /// first ever run, or otherwise refresh the current wallpaper on startup.
        /// </summary>
        void RestartSwitching(bool trigger_restart)
        {
            if (trigger_restart)
                _restarted = true;

            if (_first_time && Globals.FirstTimeItsEverBeenRun)
            {
                _first_time = false;

                // go to settings box on the first application of use of the program
                ShowSettings();
            }
            else if (_first_time && Globals.Settings.refresh_background_on_application_startup)
            {
                // Same pause rule as the timer tick.
                if (!Globals.Paused || (Globals.Paused && !Globals.Settings.all_stop_when_paused))
                {
                    _balloon_messages_enabled = false; // don't want the image change message at startup

                    RefreshImage(); // probably not necessary as the next timer event will trigger it, but just to make sure

                    _balloon_messages_enabled = true;
                }
            }

            _first_time = false;
        }
        /// <summary>
        /// Returns true when the configured interval has passed since last_time, and false whenever
        /// paused or switching is not okay. With switch_at_midnight and a span of a day or more,
        /// only calendar dates count. For example, with a 1-day interval and the last switch at
        /// 23:50, the first check after midnight sees one day between the dates and switches.
        /// Otherwise the full 24 hours must elapse.
        /// </summary>
        static bool IsChangeRequired(DateTime last_time, DateTime now)
        {
            if (Globals.Paused || !Globals.OkayToSwitchBackground())
                return false;

            bool answer = false;

            bool valid;
            // valid reports whether switching_interval could be turned into a span. When it is
            // false, the else branch still compares the elapsed time with the span that came back.
            TimeSpan time_between = Globals.GetSwitchTimeSpan(Globals.Settings.switching_interval, out valid);

            if (Globals.Settings.switch_at_midnight & valid)
            {
                if (time_between.Days > 0) // if less than a day don't use the switch at midnight
                {
                    // Time of day is dropped from both sides, so the difference is a whole number
                    // of days.
                    DateTime last_day = new DateTime(last_time.Year, last_time.Month, last_time.Day, 0, 0, 0);
                    DateTime now_day = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);

                    if (now_day - last_day >= time_between)
                        answer = true;
                }
            }
            else
            {
                if (now - last_time >= time_between)
                    answer = true;
            }

            return answer;
        }

        void ExitApplication()
        {
            Application.Exit();
        }

        /// <summary>
        /// Shows the settings dialog only when none is showing and the tray is idle. The tray is
        /// Busy and the timer stopped for the whole dialog. On OK the new settings are stored, the
        /// tray and hotkeys refreshed, and the timer set to tick after one second so the changes
        /// take effect quickly.
        /// </summary>
        void ShowSettings()
        {
            if (!Globals.SettingsShowing && _tray_control.State == TrayControlState.Enabled)
            {
                TrayControlState curr = _tray_control.State;
                _tray_control.State = TrayControlState.Busy;

                BackgroundSwitcherSettings settings = null;
                BackgroundSwitcherConnectionSettings connectionsettings = null;
                try
                {
                    // Reading either settings object can throw SwitcherException. The message is
                    // shown and the tray state restored before anything else changes.
                    settings = Globals.Settings;
                    connectionsettings = Globals.ConnectionSettings;
                }
                catch (SwitcherException e)
                {
                    ShowBalloonMessage(e.DisplayMessage);
                    _tray_control.State = curr;
                    return;
                }

                bool running = _timer.Enabled;
                if (running)
                    _timer.Stop();

                // Captured before the dialog so a change from on to off can be detected
                // afterwards.
                bool old_set_logon_background = settings.set_logon_background;

                SettingsDialog2 dlg = new SettingsDialog2();

                dlg.Settings = settings;
                dlg.ConnectionSettings = connectionsettings;
                // With an update already known, checks again silently, refreshing
                // Globals.NewVersionAvailable and the check time without a popup.
                if (Globals.NewVersionAvailable)
                    CheckForUpdates(CheckForUpdatesMode.SilentForcedCheck);

                bool done_dialog = false;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    done_dialog = true;
                    bool bOkay = true;

                    if (Globals.FirstTimeItsEverBeenRun == true
                     && Globals.WinVistaOrAbove == false)
                    {
                        ChangeBackground.SetBackgroundToNone(); // first background change in XP and below takes 30 seconds normally, so prevent that by explicitly changing it before time - this helps greatly!
                    }

                    try
                    {
                        // Assignment can throw. On failure a message box is shown and every
                        // follow-up step is skipped, though the timer and tray state are still
                        // restored below.
                        Globals.Settings = dlg.Settings;
                        Globals.ConnectionSettings = dlg.ConnectionSettings;
                    }
                    catch (Exception e)
                    {
                        bOkay = false;
                        MessageBox.Show(Resources.FailedToSaveSettings + Environment.NewLine + Environment.NewLine + e.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }

                    if (bOkay)
                    {
                        _tray_control.RefreshMenuAndIcon();

                        // Shift held while pressing OK restarts switching fully; otherwise the
                        // current wallpaper is only redrawn.
                        if (dlg.ShiftOkayed)
                        {
                            // so restart always occurs completely
                            // otherwise when switching interval is changed will appear to be a higher number sometimes, as it isn't guaranteed to get picked up!

                            _startup_time = DateTime.MinValue;

                            RestartSwitching(true);
                        }
                        else
                        {
                            // e.g. redraw calendar just to update per changed settings
                            RefreshImage(true, true);
                        }

                        // Registered again because the hotkey keys may have changed; this also
                        // clears the pressed flags.
                        RegisterHotkeys();

                        Globals.RunALLARIAOnStartup(Globals.Settings.run_on_startup, Globals.Settings.auto_start_switch_and_exit);

                        // Only the change from on to off is acted on here.
                        if (old_set_logon_background == true && Globals.Settings.set_logon_background == false)
                            LogonScreen.Disable();

                        // Ticks after one second; the tick handler then moves the interval back to
                        // 6000 ms.
                        _timer.Interval = 1000;
                    }
                }

                // Saved whether or not the dialog was confirmed.
                GoogleAuthStorer.Save();
                OneDriveAuthStorer.Save();
                DropboxAuthStorer.Save();
                UnsplashAuthStorer.Save();

                // Lets the settings hotkey work again.
                _settings_hotkey_pressed = false;

                // Reminds the user that switching is paused, but only after a confirmed dialog.
                if (Globals.Paused && done_dialog)
                    ShowBalloonMessage(Resources.PausedStatus);

                if (running)
                    _timer.Start();

                _tray_control.State = curr;
            }
        }

        /// <summary>
        /// Shuffles the stored pictures, then rotates the current array by one place. Each swap
        /// carries the first element down one slot, so [A, B, C] becomes [B, A, C] and then [B, C,
        /// A]. An empty or one-item array is unchanged. The wallpaper is then redrawn abruptly with
        /// errors shown, and a SwitcherException appears as a balloon.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void ShuffleBackgrounds()
        {
            try
            {
                BackgroundPictures.Current.ShufflePictures();

                // also shuffle the current list so the user can see the effect 
                // (otherwise it will take two switches to see it)

                BackgroundSwitcherSettingsPicture[] pictures = Globals.CurrentPictures;

                for (int i = 0; i < pictures.Length - 1; i++)
                {
                    BackgroundSwitcherSettingsPicture temp = pictures[i];
                    pictures[i] = pictures[i + 1];
                    pictures[i + 1] = temp;
                }

                // Written back so the rotated order is stored in Globals.
                Globals.CurrentPictures = pictures;

                RefreshImage(false, true);
            }
            catch (SwitcherException e)
            {
                ShowBalloonMessage(e.DisplayMessage);
            }
        }

        /// <summary>
        /// Marks the chosen current pictures never to be shown again, flushes them from the cache
        /// and switches. With thumbnails (first picture has no Location), the user picks from the
        /// cached map and each pair's Second is recorded. Otherwise one picture is used directly,
        /// or several are chosen by index, and UniqueIdentifier is recorded. Cancelling a dialog
        /// restores Enabled and stops.
        /// </summary>
        void NeverShowPictureAgain()
        {
            if (Globals.CurrentPictures.Length > 0)
            {
                if (_tray_control != null)
                    _tray_control.State = TrayControlState.Busy;

                List<string> names = new List<string>();

                if (Globals.CurrentPictures.Length != 0
                 && string.IsNullOrEmpty(Globals.CurrentPictures[0].Location))
                {
                    // thumbnail images

                    FileListCache.FileListMap map = FileListCache.FileListMap.LoadMap(Globals.CurrentThumbnailCacheFolder);

                    // With no entries in the thumbnail map no dialog is shown, names stays empty,
                    // and the tray is re-enabled below.
                    if (map.map != null && map.map.Length > 0)
                    {
                        ThumbnailSelectorDialog dlg = new ThumbnailSelectorDialog(true, Globals.CurrentThumbnailCacheFolder);

                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            if (dlg.Pictures.Count > 0)
                            {
                                foreach (Pair<string, string> pair in dlg.Pictures)
                                    names.Add(pair.Second);
                            }
                        }
                        else
                        {
                            if (_tray_control != null)
                                _tray_control.State = TrayControlState.Enabled;

                            return;
                        }
                    }

                }
                else
                {
                    // not thumbnail images

                    List<int> pictures_to_show = new List<int>();

                    // With one current picture no dialog appears and index 0 is used.
                    pictures_to_show.Add(0); // default if only one picture

                    if (Globals.CurrentPictures.Length > 1)
                    {
                        bool cancelled = false;

                        // Replaces the default list, so an empty selection yields no names.
                        pictures_to_show = GetCurrentPicturesToShow(ref cancelled);

                        if (cancelled)
                        {
                            if (_tray_control != null)
                                _tray_control.State = TrayControlState.Enabled;

                            return;
                        }
                    }

                    foreach (int pic in pictures_to_show)
                        names.Add(Globals.CurrentPictures[pic].UniqueIdentifier);
                }

                // NextImage keeps the tray busy until the switch completes, so Enabled is set here
                // only when nothing was selected.
                if (names.Count > 0)
                {
                    foreach (string name in names)
                    {
                        NeverShowAgain.Add(name); // so pic doesn't get picked up next time anyway
                        SwitcherBase.FlushPictureFromCache(name);
                    }

                    // don't even bother reshuffling current set as it will be refreshed anyway next time round
                    NextImage();
                }
                else if (_tray_control != null)
                {
                    _tray_control.State = TrayControlState.Enabled;
                }
            }
        }

        /// <summary>
        /// Redraws abruptly and shows any SwitcherException.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void RefreshImage()
        {
            RefreshImage(false, true);
        }

        /// <summary>
        /// Redraws the current wallpaper through SwitcherBase and shows a SwitcherException unless
        /// supress_errors. The post-switching command runs and the tray returns to Enabled even
        /// after an error.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        void RefreshImage(bool supress_errors, bool abrupt)
        {
            try
            {
                SwitcherBase.RefreshImage(abrupt);
            }
            catch (SwitcherException e)
            {
                if (!supress_errors)
                    ShowBalloonMessage(e.DisplayMessage);
            }

            RunPostSwitchingCommand();

            if (_tray_control != null)
                _tray_control.State = TrayControlState.Enabled;
        }

        /// <summary>
        /// From another thread the request goes to Globals.InvokeNext. On the main thread it
        /// refreshes the post-process filter and display mode, builds a worker and starts it with
        /// SwitchAction.Next. The tray stays BusyAndCancellable until SwitchCompleted.
        /// </summary>
        public void NextImage()
        {
            if (!Globals.IsMainThread)
            {
                Globals.InvokeNext();
            }
            else
            {
                if (_tray_control != null)
                    _tray_control.State = TrayControlState.Busy;

                RefreshPostProcessEffect();
                Globals.RefreshDisplayMode();
                SetupWorker();

                // Becomes cancellable only once the worker exists, since CancelOperation acts on
                // _current_worker.
                if (_tray_control != null)
                    _tray_control.State = TrayControlState.BusyAndCancellable;

                _current_worker.RunWorkerAsync(SwitchAction.Next);
            }
        }

        /// <summary>
        /// Like NextImage but with SwitchAction.Previous, no thread check and no display-mode
        /// refresh.
        /// </summary>
        public void PreviousImage()
        {
            if (_tray_control != null)
                _tray_control.State = TrayControlState.BusyAndCancellable;

            RefreshPostProcessEffect();
            SetupWorker();
            _current_worker.RunWorkerAsync(SwitchAction.Previous);
        }

        /// <summary>
        /// Each switch gets a new SwitchEngine over the sources whose CanSwitch is true now, in
        /// _switchers order. It also gets a new BackgroundWorker that passes the RunWorkerAsync
        /// argument to the engine's PerformAction and reports to SwitchCompleted. Cancellation
        /// support lets CancelOperation call CancelAsync.
        /// </summary>
        void SetupWorker()
        {
            List<SwitcherBase> current = new List<SwitcherBase>();

            foreach (SwitcherBase switcher in _switchers)
            {
                if (switcher.CanSwitch)
                    current.Add(switcher);
            }

            _engine = new SwitchEngine(current);

            _current_worker = new BackgroundWorker();
            _current_worker.DoWork += _engine.PerformAction;
            _current_worker.RunWorkerCompleted += SwitchCompleted;

            _current_worker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Reads the effect setting afresh before each switch, passed through
        /// ImageUtilities.CleanseFilter.
        /// </summary>
        static void RefreshPostProcessEffect()
        {
            Globals.CurrentPostProcessEffect = ImageUtilities.CleanseFilter(Globals.Settings.post_process_effect);
        }

        /// <summary>
        /// Runs when the worker finishes, whether it completed, failed or was cancelled.
        /// </summary>
        void SwitchCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared first so CancelOperation finds no worker once the switch is over.
            _current_worker = null;

            // A null tray means RunContinuously has not run. The switch time is recorded and the
            // application exits.
            if (_tray_control == null)
            {
                Globals.BackgroundRedrawRequired = false;
                Globals.LastSwitch = DateTime.Now;
                Application.Exit();
                return;
            }

            // The error is logged first. A SwitcherException is shown as a message; anything else
            // is rethrown here.
            if (e.Error != null)
            {
                LogError(e.Error);

                if (e.Error is SwitcherException)
                {
                    ShowBalloonMessage((e.Error as SwitcherException).DisplayMessage);
                }
                else
                    throw e.Error;
            }

            // Recording LastSwitch restarts the interval that IsChangeRequired measures. Clearing
            // the redraw flag stops the tick from redrawing straight after a switch.
            Globals.BackgroundRedrawRequired = false;
            Globals.LastSwitch = DateTime.Now;

            RunPostSwitchingCommand();

            GC.Collect(); // because the thread may be disposed, and native code in GIF reader etc. need cleaning up  

            _tray_control.State = TrayControlState.Enabled;
        }

        /// <summary>
        /// Appends a timestamped description and extra details to the popup log when
        /// log_all_popup_messages is on. Any failure, including reading settings or opening the
        /// file, is swallowed, so logging never throws.
        /// </summary>
        public static void LogError(Exception exception)
        {
            try
            {
                if (Globals.Settings.log_all_popup_messages)
                {
                    // File.AppendText creates the file if needed, and the using block closes it
                    // after each entry.
                    using (StreamWriter s = File.AppendText(Globals.PopupLogFile))
                    {
                        string desc = BugReport.GetExceptionDescription(exception);
                        string extra = BugReport.GetExtraInformation(exception, false);
                        // {2} is the newline and is used twice, putting the date and time, the
                        // description and the extra details on separate lines.
                        s.WriteLine("Exception: {0} {1}{2}{3}{2}{4}", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString(), Environment.NewLine, desc, extra);
                        s.WriteLine("");
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Saves one current picture as JPEG. It needs a first stored file on disk and at least one
        /// current picture. With several pictures the user picks an index, which selects both the
        /// name from Globals.CurrentPictures and the file from BackgroundPictures.Current.Pictures.
        /// </summary>
        void SaveImage()
        {
            if (BackgroundPictures.Current.Pictures.Count == 0 || File.Exists(BackgroundPictures.Current.Pictures[0]) == false || Globals.CurrentPictures.Length == 0)
                ShowBalloonMessage(Resources.CurrentPictureDoesntExist);
            else
            {
                _tray_control.State = TrayControlState.Busy;
                try
                {
                    int current_picture = 0;

                    if (Globals.CurrentPictures.Length > 1)
                    {
                        bool cancelled = false;

                        current_picture = GetCurrentPictureToShow(ref cancelled);

                        if (cancelled)
                        {
                            _tray_control.State = TrayControlState.Enabled;
                            return;
                        }
                    }

                    SaveFileDialog save_dlg = new SaveFileDialog();
                    // ImageFileTypeJPG is a format string whose {0} receives the filter pattern.
                    save_dlg.Filter = string.Format(CultureInfo.InvariantCulture, Resources.ImageFileTypeJPG, "(*.jpg)|*.jpg");
                    save_dlg.FilterIndex = 1;
                    save_dlg.Title = Resources.SaveDialogTitle;

                    // strip characters that aren't allowed in file names from the suggested title

                    #region caveat
                    char[] invalid = Path.GetInvalidFileNameChars();

                    // Characters invalid in file names are removed; for example "Rain: day?"
                    // becomes "Rain day" on Windows.
                    string suggested_title = Globals.CurrentPictures[current_picture].Name;

                    if (!string.IsNullOrEmpty(suggested_title))
                    {
                        foreach (char c in invalid)
                            suggested_title = suggested_title.Replace(c.ToString(), "");
                    }

                    save_dlg.FileName = suggested_title;
                    #endregion

                    if (save_dlg.ShowDialog() == DialogResult.OK)
                    {
                        string outfile = save_dlg.FileName;

                        // Read from the stored file and re-encoded as JPEG, whatever its source
                        // format.
                        using (Image image = ImageUtilities.GetImageFromFile(BackgroundPictures.Current.Pictures[current_picture]))
                        {
                            ImageUtilities.SaveImage(image, outfile, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure while picking, reading or writing appears in a balloon, and the
                    // tray is re-enabled either way.
                    ShowBalloonMessage(string.Format(CultureInfo.CurrentCulture, Resources.FailedToSavePicture, e.Message));
                }

                _tray_control.State = TrayControlState.Enabled;
            }
        }

        /// <summary>
        /// Clears the wallpaper and shows any exception's message, then runs the post-switching
        /// command like the other background changes.
        /// </summary>
        public void ClearImage()
        {
            if (_tray_control != null)
                _tray_control.State = TrayControlState.Busy;

            try
            {
                ChangeBackground.ClearBackground();
            }
            catch (Exception e)
            {
                ShowBalloonMessage(e.Message);
            }

            RunPostSwitchingCommand();

            if (_tray_control != null)
                _tray_control.State = TrayControlState.Enabled;
        }

        /// <summary>
        /// If an update is already known, arms and opens the download page directly; otherwise
        /// checks now and reports either outcome.
        /// </summary>
        void CheckForUpdatesNow()
        {
            if (Globals.NewVersionAvailable)
            {
                _goto_latest_version_enabled = true;
                GoToLatestVersionPage(null, null);
            }
            else
                CheckForUpdates(CheckForUpdatesMode.NoisyForcedCheck);
        }

        /// <summary>
        /// Single-selection picker that returns index 0 when nothing was selected, so callers check
        /// cancelled separately.
        /// </summary>
        int GetCurrentPictureToShow(ref bool cancelled)
        {
            List<int> sel = GetPicturesToShow(false, ref cancelled, BackgroundPictures.Current, Globals.CurrentPictures);

            if (sel.Count > 0)
                return sel[0];
            else
                return 0;
        }

        List<int> GetCurrentPicturesToShow(ref bool cancelled)
        {
            return GetPicturesToShow(true, ref cancelled, BackgroundPictures.Current, Globals.CurrentPictures);
        }

        /// <summary>
        /// Stops the timer while the modal selector is open and restarts it only if it was running
        /// before. Returns the selected indices, possibly none, and sets cancelled when the dialog
        /// is not confirmed.
        /// </summary>
        List<int> GetPicturesToShow(bool multi_select, ref bool cancelled, BackgroundPicturesFolder folder, BackgroundSwitcherSettingsPicture[] pictures)
        {
            bool running = _timer != null && _timer.Enabled;
            if (running)
                _timer.Stop();

            List<int> sel = new List<int>();
            cancelled = false;

            using (BackgroundSelectorDialog dlg = new BackgroundSelectorDialog(multi_select))
            {
                dlg.Pictures = folder;
                dlg.MaxPictures = pictures.Length;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    if (dlg.SelectedPictures.Count > 0)
                        sel.AddRange(dlg.SelectedPictures);
                }
                else
                {
                    cancelled = true;
                }
            }

            if (running)
                _timer.Start();

            return sel;
        }

        /// <summary>
        /// Opens a previous picture, or copies its location when Shift is held. ViewingPrevious is
        /// set only while this runs. Errors appear as balloons, and the view hotkey guard is
        /// cleared at the end.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public void GoToPreviousPicture()
        {
            Globals.ViewingPrevious = true;

            try
            {
                GoToPicture(Globals.PreviousPictures,
                            BackgroundPictures.Previous,
                            Globals.PreviousThumbnailCacheFolder);
            }
            catch (Exception e)
            {
                ShowBalloonMessage(e.Message);
            }

            Globals.ViewingPrevious = false;
            _view_previous_hotkey = false;
        }

        /// <summary>
        /// Same as GoToPreviousPicture, for the current pictures, with ViewingCurrent and the
        /// current-view hotkey guard.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public void GoToCurrentPicture()
        {
            Globals.ViewingCurrent = true;

            try
            {
                GoToPicture(Globals.CurrentPictures,
                            BackgroundPictures.Current,
                            Globals.CurrentThumbnailCacheFolder);
            }
            catch (Exception e)
            {
                ShowBalloonMessage(e.Message);
            }

            Globals.ViewingCurrent = false;
            _view_current_hotkey = false;

        }

        /// <summary>
        /// Finds one target location and opens it with the shell, or, with Shift held, copies it to
        /// the clipboard and beeps. Pictures that have a Location are picked by index from the
        /// array; otherwise the thumbnail cache is used and the chosen pair's First is taken. An
        /// empty array shows a message instead.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public void GoToPicture(BackgroundSwitcherSettingsPicture[] pictures, BackgroundPicturesFolder folder, string thumbnail_folder)
        {
            if (_tray_control != null)
                _tray_control.State = TrayControlState.Busy;

            // Read on entry, so Shift must be held when the command starts, before any dialog
            // appears.
            bool copy_mode = Control.ModifierKeys == Keys.Shift;

            if (pictures.Length > 0)
            {
                string target = string.Empty;

                if (!string.IsNullOrEmpty(pictures[0].Location))
                {
                    int current_picture = 0;

                    if (pictures.Length > 1)
                    {
                        bool cancelled = false;
                        List<int> sel = GetPicturesToShow(false, ref cancelled, folder, pictures);
                        // Index 0 when nothing is selected; cancellation is checked right after.
                        current_picture = sel.Count > 0 ? sel[0] : 0;

                        if (cancelled)
                        {
                            if (_tray_control != null)
                                _tray_control.State = TrayControlState.Enabled;

                            return;
                        }

                    }
                    target = pictures[current_picture].Location;
                }
                else
                {
                    FileListCache.FileListMap map = FileListCache.FileListMap.LoadMap(thumbnail_folder);

                    if (map.map != null && map.map.Length > 0)
                    {
                        ThumbnailSelectorDialog dlg = new ThumbnailSelectorDialog(false, thumbnail_folder);

                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            if (dlg.Pictures.Count > 0)
                                target = dlg.Pictures[0].First;
                        }
                    }
                }

                // An empty target, from no thumbnail chosen or an empty cache, does nothing.
                if (!string.IsNullOrEmpty(target))
                {
                    try
                    {
                        if (copy_mode)
                        {
                            // Passing true keeps the data on the clipboard after the application
                            // exits.
                            Clipboard.SetDataObject(target, true);
                            WinAPI.MessageBeep(WinAPI.MessageBeepType.Warning);
                        }
                        else
                        {
                            Process.Start(target);
                        }
                    }
                    catch (Exception e)
                    {
                        ShowBalloonMessage(e.Message);
                    }
                }
            }
            else
                ShowBalloonMessage(Resources.CannotGoToCurrentPicture);

            if (_tray_control != null)
                _tray_control.State = TrayControlState.Enabled;
        }

        /// <summary>
        /// E-mails one current picture. When Globals.WinNTOrBelow is true, a mailto link is used
        /// and the picture needs a Location. Otherwise the picture is saved to a temporary JPEG and
        /// attached through EmailHandler, falling back to the mailto link if MAPI fails.
        /// </summary>
        void SendToEmail()
        {
            _tray_control.State = TrayControlState.Busy;
            if (Globals.CurrentPictures.Length > 0)
            {
                int current_picture = 0;

                if (Globals.CurrentPictures.Length > 1)
                {
                    bool cancelled = false;

                    current_picture = GetCurrentPictureToShow(ref cancelled);

                    if (cancelled)
                    {
                        _tray_control.State = TrayControlState.Enabled;
                        return;
                    }
                }

                try
                {
                    BackgroundSwitcherSettingsPicture pic = Globals.CurrentPictures[current_picture];

                    // Body placeholders: {0} is the name wrapped as " - 'Lake' -" for a picture
                    // named Lake, or empty; {1} is a newline; {2} is the location or the Unknown
                    // text.
                    string body = string.Format(CultureInfo.InvariantCulture, Resources.EmailPictureToBody,
                                      Utilities.IsStringEmpty(pic.Name) ? "" : " - '" + pic.Name + "' -",
                                      Environment.NewLine,
                                      string.IsNullOrEmpty(pic.Location) ? Resources.Unknown : pic.Location
                                      );

                    if (Globals.WinNTOrBelow)
                    {
                        if (string.IsNullOrEmpty(pic.Location))
                            throw new SwitcherException(Resources.NoLinkToSendInEmail);

                        SendOldeWorldeEmail(pic);
                    }
                    else
                    {
                        // The same index selects the file here as selected the picture above.
                        using (Image image = ImageUtilities.GetImageFromFile(BackgroundPictures.Current.Pictures[current_picture]))
                        {
                            ImageUtilities.SaveImage(image, Globals.TempPictureToEmail, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }

                        try
                        {
                            using (EmailHandler handler = new EmailHandler())
                            {
                                handler.AddAttachment(Globals.TempPictureToEmail);
                                handler.SendMailPopup(Resources.SendPictureTitle, body);
                            }
                        }
                        catch (MAPIException)
                        {
                            // some error arose in doing this the MAPI way...

                            if (string.IsNullOrEmpty(pic.Location))
                                throw new SwitcherException(Resources.NoLinkToSendInEmail);

                            SendOldeWorldeEmail(pic);
                        }
                    }
                }
                catch (Exception e)
                {
                    ShowBalloonMessage(e.Message);
                }
                finally
                {
                    // Runs after success, failure and the fallback alike, so the temporary
                    // attachment is not left behind.
                    Utilities.TryDeleteFile(Globals.TempPictureToEmail);
                }
            }
            else
                ShowBalloonMessage(Resources.NoPictureToSend);

            _tray_control.State = TrayControlState.Enabled;
        }

        /// <summary>
        /// Builds a mailto link from the title, a body naming the picture, and its location, then
        /// opens it with the shell. This route carries no attachment.
        /// </summary>
        static void SendOldeWorldeEmail(BackgroundSwitcherSettingsPicture picture)
        {
            string contents = string.Format(CultureInfo.CurrentCulture, Resources.EmailPictureToBody2,
                                            Utilities.IsStringEmpty(picture.Name) ? "" : " - '" + picture.Name + "' -");

            string mailto_link = string.Format(CultureInfo.InvariantCulture, URLsAndKeys.MailToLink, Resources.SendPictureTitle, contents, picture.Location);

            Process.Start(mailto_link);
        }

        /// <summary>
        /// SendToUrl fills {0} with the encoded location and {1} with the encoded title.
        /// </summary>
        void SendToTwitter()
        {
            SendToUrl("http://twitter.com/share?text={1}&url={0}");
        }

        /// <summary>
        /// Shares a web picture by opening a link built from formatted_link. Only absolute,
        /// non-file URIs qualify. The check looks at the first current picture or the first
        /// thumbnail entry, and a local source shows WebSourcesOnly and sends nothing.
        /// </summary>
        void SendToUrl(string formatted_link)
        {
            _tray_control.State = TrayControlState.Busy;
            if (Globals.CurrentPictures.Length > 0)
            {
                BackgroundSwitcherSettingsPicture pic = null;

                if (!string.IsNullOrEmpty(Globals.CurrentPictures[0].Location))
                {
                    Uri u;
                    if (Uri.TryCreate(Globals.CurrentPictures[0].Location, UriKind.Absolute, out u) && u.IsFile == false)
                    {
                        int current_picture = 0;

                        if (Globals.CurrentPictures.Length > 1)
                        {
                            bool cancelled = false;

                            current_picture = GetCurrentPictureToShow(ref cancelled);

                            if (cancelled)
                            {
                                _tray_control.State = TrayControlState.Enabled;
                                return;
                            }
                        }

                        pic = Globals.CurrentPictures[current_picture];
                    }
                    else
                        ShowBalloonMessage(Resources.WebSourcesOnly);
                }
                else
                {
                    // thumbnails

                    string thumb_folder = Globals.CurrentThumbnailCacheFolder;

                    FileListCache.FileListMap map = FileListCache.FileListMap.LoadMap(thumb_folder);

                    if (map.map != null && map.map.Length > 0)
                    {
                        Uri u;
                        // The web check uses only the first cached entry's original location.
                        if (Uri.TryCreate(map.map[0].original_location, UriKind.Absolute, out u) && u.IsFile == false)
                        {

                            ThumbnailSelectorDialog dlg = new ThumbnailSelectorDialog(false, thumb_folder);

                            if (dlg.ShowDialog() == DialogResult.OK)
                            {
                                if (dlg.Pictures.Count > 0)
                                {
                                    pic = new BackgroundSwitcherSettingsPicture();
                                    // Thumbnail picks carry only a location, so the title falls
                                    // back to the plain SendPictureTitle.
                                    pic.Location = dlg.Pictures[0].First;
                                }
                            }
                        }
                        else
                            ShowBalloonMessage(Resources.WebSourcesOnly);
                    }
                }

                if (pic != null)
                {
                    try
                    {
                        // SendPictureTitleWithName receives the picture name as {0}.
                        string title = Utilities.IsStringEmpty(pic.Name) ? Resources.SendPictureTitle : 
                                       string.Format(CultureInfo.InvariantCulture, Resources.SendPictureTitleWithName, pic.Name);

                        // Both values are URL-encoded before insertion, so spaces or & in a title
                        // do not break the query string.
                        string link = string.Format(CultureInfo.InvariantCulture, formatted_link, HttpUtility.UrlEncode(pic.Location), HttpUtility.UrlEncode(title));

                        Process.Start(link);
                    }
                    catch (Exception e)
                    {
                        ShowBalloonMessage(e.Message);
                    }
                }
            }
            else
                ShowBalloonMessage(Resources.NoPictureToSend);

            _tray_control.State = TrayControlState.Enabled;
        }

        void ShowHelp()
        {
            try
            {
                Globals.ShowHelpTopic(null);
            }
            catch (SwitcherException e)
            {
                ShowBalloonMessage(e.DisplayMessage);
                // show balloon, no rethrowing needed
            }
        }

        /// <summary>
        /// Acts only while a switch is BusyAndCancellable. With a worker, the state becomes
        /// Cancelling and cancellation is requested, and SwitchCompleted later restores Enabled.
        /// Without a worker, or if the worker reference is gone, BackToNormal resets at once.
        /// </summary>
        void CancelOperation()
        {
            if (_tray_control.State == TrayControlState.BusyAndCancellable)
            {
                if (_current_worker != null)
                {
                    // Set before CancelAsync, so a second cancel request is ignored because the
                    // method acts only in BusyAndCancellable.
                    _tray_control.State = TrayControlState.Cancelling;

                    try // as it may have finished by now - this is only a problem on very slowly visited FTP sites, but it gets an exception anyway
                    {
                        _current_worker.CancelAsync();
                    }
                    catch (NullReferenceException)
                    {
                        BackToNormal();
                    }
                }
                else
                    BackToNormal();
            }
        }

        /// <summary>
        /// Same reset as the end of SwitchCompleted, without error reporting or the post-switching
        /// command. Recording LastSwitch makes the next interval switch count from now.
        /// </summary>
        private void BackToNormal()
        {
            Globals.BackgroundRedrawRequired = false;
            Globals.LastSwitch = DateTime.Now;
            GC.Collect(); // because the thread may be disposed, and native code in GIF reader etc. need cleaning up  
            if (_tray_control != null)
                _tray_control.State = TrayControlState.Enabled;
        }

        /// <summary>
        /// The tray stays Busy while the modal browser is open, so timer ticks skip their work.
        /// </summary>
        void BrowseDownloadedPictures()
        {
            _tray_control.State = TrayControlState.Busy;

            using (DownloadedPictureBrowserDialog dlg = new DownloadedPictureBrowserDialog())
            {
                dlg.ShowDialog();
            }

            _tray_control.State = TrayControlState.Enabled;
        }

        /// <summary>
        /// Registers all five hotkeys with Ctrl+Alt and clears the pressed flags. The &amp;&amp;
        /// chain stops at the first failed registration, so later hotkeys stay unregistered, and
        /// any exception returns false. Returns true when no sink exists.
        /// </summary>
        bool RegisterHotkeys()
        {
            if (_hotkey_sink != null)
            {
                _next_hotkey_pressed = false;
                _settings_hotkey_pressed = false;
                _view_current_hotkey = false;
                _view_previous_hotkey = false;

                try
                {
                    return _hotkey_sink.RegisterHotkey(WinAPI.KeyModifiers.Alt | WinAPI.KeyModifiers.Control, Globals.Settings.next_hotkey) &&
                           _hotkey_sink.RegisterHotkey(WinAPI.KeyModifiers.Alt | WinAPI.KeyModifiers.Control, Globals.Settings.settings_hotkey) &&
                           _hotkey_sink.RegisterHotkey(WinAPI.KeyModifiers.Alt | WinAPI.KeyModifiers.Control, Globals.Settings.clear_screen_hotkey) &&
                           _hotkey_sink.RegisterHotkey(WinAPI.KeyModifiers.Alt | WinAPI.KeyModifiers.Control, Globals.Settings.view_current_hotkey) &&
                           _hotkey_sink.RegisterHotkey(WinAPI.KeyModifiers.Alt | WinAPI.KeyModifiers.Control, Globals.Settings.view_previous_hotkey);
                }
                catch
                {
                    return false;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// Compares only the key, not the modifiers, and the first matching branch wins if two
        /// settings share a key. The next key only sets a flag for the timer tick. The settings and
        /// view keys go through Globals helpers, with flags that block repeats until cleared.
        /// </summary>
        void HotkeyPressed(WinAPI.KeyModifiers modifiers, Keys key)
        {
            if (Globals.Settings.hotkeys_enabled)
            {
                if (!_next_hotkey_pressed && key == Globals.Settings.next_hotkey)
                {
                    _next_hotkey_pressed = true;
                }
                else if (!_settings_hotkey_pressed && key == Globals.Settings.settings_hotkey)
                {
                    _settings_hotkey_pressed = true;
                    Globals.InvokeSettingsExternally();
                }
                else if (key == Globals.Settings.clear_screen_hotkey)
                {
                    // Clears the wallpaper at once, without ClearImage's tray state changes or
                    // post-switching command, and with no repeat guard.
                    ChangeBackground.SetBackgroundToNone();
                }
                else if (!_view_current_hotkey && key == Globals.Settings.view_current_hotkey)
                {
                    _view_current_hotkey = true;
                    Globals.InvokeViewCurrentPicture();
                }
                else if (!_view_previous_hotkey && key == Globals.Settings.view_previous_hotkey)
                {
                    _view_previous_hotkey = true;
                    Globals.InvokeViewPreviousPicture();
                }
            }
        }

        // shows a balloon if the tray control is running, otherwise a message box
        void ShowBalloonMessage(string message)
        {
            // Nothing is shown while messages are disabled here or in settings; without a tray, a
            // modal message box is used.
            if (_balloon_messages_enabled && !Globals.Settings.disable_popup_messages)
            {
                if (_tray_control == null)
                    MessageBox.Show(message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                else
                    _tray_control.ShowPopupMessage(message);
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Detaches the system event handlers using equal delegates, then disposes the timer, tray
        /// and hotkey sink. Each may be null if RunContinuously did not run.
        /// </summary>
        public void Dispose()
        {
            SystemEvents.DisplaySettingsChanged -= new EventHandler(Globals.DisplaySettingsChangedHandler);
            try
            {
                SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(Globals.SessionSwitchHandler);
            }
            catch
            {
                // don't bother
                // some servers won't allow read permissions on the windows key that this uses, so can't use this function
            }

            if (_timer != null)
                _timer.Dispose();

            if (_tray_control != null)
                _tray_control.Dispose();

            if (_hotkey_sink != null)
                _hotkey_sink.Dispose();
        }
        #endregion

        #region update checking
        /// <summary>
        /// PeriodicCheck obeys check_for_updates and UpdateCheckIntervalDays. SilentForcedCheck
        /// always checks but never pops up. NoisyForcedCheck always checks and reports either
        /// outcome.
        /// </summary>
        enum CheckForUpdatesMode
        {
            PeriodicCheck,
            SilentForcedCheck,
            NoisyForcedCheck
        }

        void CheckForUpdates(CheckForUpdatesMode mode)
        {
            if (Globals.Settings.check_for_updates == false && mode == CheckForUpdatesMode.PeriodicCheck)
                return;

            // For example, with a 7-day interval, a periodic tick checks when the last check was 8
            // days ago and does nothing at 3 days.
            if (mode == CheckForUpdatesMode.SilentForcedCheck
             || mode == CheckForUpdatesMode.NoisyForcedCheck
             || DateTime.Now - Globals.LastCheckedForUpdate >= new TimeSpan(Globals.UpdateCheckIntervalDays, 0, 0, 0))
            {
                // The tray is Busy during the check and its previous state restored afterwards, so
                // a check inside ShowSettings does not re-enable the tray early.
                TrayControlState curr = _tray_control.State;
                _tray_control.State = TrayControlState.Busy;

                Globals.NewVersionAvailable = CheckVersion.IsThereANewerVersionAvailable();
                Globals.LastCheckedForUpdate = DateTime.Now;

                // A click on the popup goes to GoToLatestVersionPage, which is armed just before.
                if (Globals.NewVersionAvailable && mode != CheckForUpdatesMode.SilentForcedCheck)
                {
                    _goto_latest_version_enabled = true;
                    _tray_control.ShowPopupMessage(Resources.NewVersionAvailableAlert, GoToLatestVersionPage);
                }
                else if (!Globals.NewVersionAvailable && mode == CheckForUpdatesMode.NoisyForcedCheck)
                {
                    _tray_control.ShowPopupMessage(Resources.NoNewVersionAvailableAlert);
                }

                _tray_control.State = curr;
            }
        }

        /// <summary>
        /// Opens the beta download if this is a beta build and one is listed, else the release
        /// download if listed, else SwitcherURL. If the launch fails, a popup shows the URL.
        /// </summary>
        void GoToLatestVersionPage(object sender, EventArgs e)
        {
            if (_goto_latest_version_enabled)
            {
                // Disarmed before anything can fail, so further clicks do nothing until
                // CheckForUpdates or CheckForUpdatesNow arms it again.
                _goto_latest_version_enabled = false;

                string url = URLsAndKeys.SwitcherURL;

                CheckVersion latest = CheckVersion.GetLatest();
                if (latest != null)
                {
                    if (Globals.BetaVersion && !string.IsNullOrEmpty(latest.BetaDownload))
                        url = latest.BetaDownload;
                    else
                    {
                        if (!string.IsNullOrEmpty(latest.ReleaseDownload))
                            url = latest.ReleaseDownload;
                    }
                }

                try
                {
                    Process.Start(url);
                }
                catch { _tray_control.ShowPopupMessage(string.Format(CultureInfo.CurrentCulture, Resources.FailedToLaunchUpdatePage, url)); }
            }
        }
        #endregion
        /// <summary>
        /// Runs a command, absorbs any errors
        /// </summary>
        static void RunPostSwitchingCommand()
        {
            try
            {
                // Runs only when enabled and the program file exists. Called after refreshes,
                // completed switches and clears.
                if (Globals.Settings.run_command_after_switching
                 && File.Exists(Globals.Settings.application_to_run_after_switching))
                {
                    Utilities.RunCommand(Globals.Settings.application_to_run_after_switching,
                                         Globals.Settings.arguments_for_run_after_switching);
                }
            }
            catch { }
        }

    }
}
