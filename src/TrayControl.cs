using System;
using System.Drawing;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    /// <summary>
    /// The tray icon, its tip and its menu. The callbacks come in the order Switcher passes them;
    /// the sixth (pausing) is null, because pausing only flips Globals.Paused, which is done here.
    /// State may be set from the timer's thread: the shell and menu calls do not mind which thread
    /// makes them, and the lock keeps two refreshes from interleaving.
    /// </summary>
    public class TrayControl : IDisposable
    {
        public delegate void CallbackFunction();

        /// <summary>
        /// The positions of the callbacks.
        /// </summary>
        enum Command
        {
            Settings, Exit, Next, Previous, Clear, Pause, Save, CheckForUpdates, GoToCurrent, GoToPrevious,
            SendToEmail, SendToTwitter, Refresh, Help, Cancel, BrowseDownloaded, Shuffle, NeverShowAgain
        }

        const int _balloon_timeout = 10000;

        CallbackFunction[] _callbacks;
        MenuItem[] _items = new MenuItem[18];
        MenuItem _send_to;
        MenuItem _cancel_separator = new MenuItem("-");
        ContextMenu _menu;
        NotifyIconEx _notify_icon;
        TrayControlState _state = TrayControlState.Enabled;
        EventHandler _balloon_click;
        string _icon_key;
        object _lock = new object();

        public TrayControl(params CallbackFunction[] callbacks)
        {
            _callbacks = callbacks;

            for (int i = 0; i < _items.Length; i++)
            {
                Command command = (Command)i;
                _items[i] = new MenuItem("", delegate { Run(command); });
            }

            // Shown in bold, as the item a double-click on the icon opens.
            Item(Command.Settings).DefaultItem = true;
            _send_to = new MenuItem("", new MenuItem[] { Item(Command.SendToEmail), Item(Command.SendToTwitter) });

            _menu = new ContextMenu(new MenuItem[] {
                Item(Command.Cancel), _cancel_separator,
                Item(Command.Settings), new MenuItem("-"),
                Item(Command.Next), Item(Command.Previous), Item(Command.Refresh), Item(Command.Shuffle), Item(Command.Clear), new MenuItem("-"),
                Item(Command.GoToCurrent), Item(Command.GoToPrevious), Item(Command.NeverShowAgain), Item(Command.Save), _send_to, Item(Command.BrowseDownloaded), new MenuItem("-"),
                Item(Command.Pause), Item(Command.CheckForUpdates), Item(Command.Help), new MenuItem("-"),
                Item(Command.Exit) });

            _notify_icon = new NotifyIconEx();
            _notify_icon.ContextMenu = _menu;
            _notify_icon.DoubleClick += delegate { Run(Command.Settings); };

            // Requests sent to the hidden window (another copy of the program, the hotkeys, other
            // threads) go to their callbacks even while busy, unlike the greyed menu: Switcher's
            // hotkey flags are cleared only by the callbacks themselves. Next is the exception:
            // while busy it is dropped, as the greyed item and the timer do, since a second switch
            // over the running one clashes with it.
            _notify_icon.ShowSettings += delegate { Run(Command.Settings); };
            _notify_icon.ViewCurrentPicture += delegate { Run(Command.GoToCurrent); };
            _notify_icon.Next += delegate { if (_state == TrayControlState.Enabled) Run(Command.Next); };
            _notify_icon.ViewPreviousPicture += delegate { Run(Command.GoToPrevious); };
            _notify_icon.Clear += delegate { Run(Command.Clear); };

            RefreshMenuAndIcon();
        }

        /// <summary>
        /// The menu and the icon follow the state at once.
        /// </summary>
        public TrayControlState State
        {
            get { return _state; }
            set
            {
                _state = value;
                RefreshMenuAndIcon();
            }
        }

        MenuItem Item(Command command)
        {
            return _items[(int)command];
        }

        void Run(Command command)
        {
            if (command == Command.Pause)
            {
                Globals.Paused = !Globals.Paused;
                RefreshMenuAndIcon();
            }
            else if (_callbacks[(int)command] != null)
            {
                _callbacks[(int)command]();
            }
        }

        /// <summary>
        /// Texts are set here rather than once, so that a changed language or a found update shows
        /// after the settings dialog. While busy only Exit, Help and pausing stay enabled: they
        /// never clash with the running action. Cancel shows only while an action can be or is
        /// being cancelled. Twitter has no text among the resources (URLsAndKeys.Twitter is its
        /// address): the service's name is not translated.
        /// </summary>
        public void RefreshMenuAndIcon()
        {
            lock (_lock)
            {
                bool idle = _state == TrayControlState.Enabled;
                bool paused = Globals.Paused;
                bool update = Globals.NewVersionAvailable;

                string[] texts = {
                    Resources.TrayMenuSettings, Resources.TrayMenuExit, Resources.TrayMenuNext, Resources.TrayMenuPrevious,
                    Resources.TrayMenuClear, paused ? Resources.TrayMenuResume : Resources.TrayMenuPause, Resources.TrayMenuSave,
                    update ? Resources.TrayMenuGetNewVersion : Resources.TrayMenuCheckForUpdates, Resources.TrayMenuGoto,
                    Resources.TrayMenuGotoPrevious, Resources.TrayMenuSendToEmail, "Twitter...", Resources.TrayMenuRedraw,
                    Resources.TrayMenuHelp, Resources.Cancel, Resources.TrayMenuBrowseDownloadedPictures, Resources.TrayMenuShuffle,
                    Resources.TrayMenuNeverShowAgain };

                for (int i = 0; i < _items.Length; i++)
                {
                    _items[i].Text = texts[i];
                    _items[i].Enabled = idle || i == (int)Command.Exit || i == (int)Command.Help || i == (int)Command.Pause;
                }

                _send_to.Text = Resources.TrayMenuSendTo;
                _send_to.Enabled = idle;

                Item(Command.Cancel).Visible = _cancel_separator.Visible = _state == TrayControlState.BusyAndCancellable || _state == TrayControlState.Cancelling;
                Item(Command.Cancel).Enabled = _state == TrayControlState.BusyAndCancellable;

                IconName icon = paused ? (update ? IconName.PausedUpdateIcon : IconName.PausedIcon) : (update ? IconName.UpdateIcon : IconName.RunningIcon);
                string tip = paused ? (update ? Resources.ApplicationTitlePausedAndNewVersion : Resources.ApplicationTitlePaused)
                                    : (update ? Resources.ApplicationTitleNewVersion : Resources.ApplicationTitle);

                if (_state == TrayControlState.BusyAndCancellable)
                {
                    icon = IconName.BusyCancellableIcon;
                    tip = Resources.ApplicationTitleWorking;
                }
                else if (_state == TrayControlState.Cancelling)
                {
                    icon = IconName.BusyIcon;
                    tip = Resources.ApplicationTitleCancelling;
                }
                else if (_state == TrayControlState.Busy)
                {
                    icon = IconName.BusyIcon;
                    tip = Resources.ApplicationTitleBusy;
                }

                if (Globals.Settings.show_tray_icon)
                {
                    // The tip goes first, so that the icon is added to the tray with it.
                    _notify_icon.Text = tip;

                    // The high-DPI icon takes the system's small-icon size, the other the classic
                    // 16 pixels. An icon is loaded only when it changes; the old one is freed once
                    // the shell has the new one.
                    string icon_key = icon.ToString() + Globals.Settings.use_high_dpi_tray_icon;
                    if (icon_key != _icon_key)
                    {
                        _icon_key = icon_key;
                        Icon old = _notify_icon.Icon;
                        using (Icon loaded = (Icon)Images.ResourceManager.GetObject(icon.ToString(), Images.Culture))
                        {
                            _notify_icon.Icon = new Icon(loaded, Globals.Settings.use_high_dpi_tray_icon ? SystemInformation.SmallIconSize : new Size(16, 16));
                        }
                        if (old != null)
                            old.Dispose();
                    }

                    _notify_icon.Visible = true;
                }
                else
                {
                    _notify_icon.Visible = false;
                }
            }
        }

        public void ShowPopupMessage(string message)
        {
            ShowPopupMessage(message, null);
        }

        /// <summary>
        /// Clicking the balloon calls on_click. NotifyIconEx adds each handler to those of earlier
        /// balloons (a null one clears them all), so the previous handler is taken off first.
        /// </summary>
        public void ShowPopupMessage(string message, EventHandler on_click)
        {
            lock (_lock)
            {
                if (_balloon_click != null)
                    _notify_icon.BalloonClick -= _balloon_click;

                _balloon_click = on_click;
                _notify_icon.ShowBalloonTip(_balloon_timeout, Resources.ApplicationTitle, message, ToolTipIcon.Info, on_click);
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            // Disposing the NotifyIconEx takes the icon out of the tray.
            _notify_icon.Dispose();
            if (_notify_icon.Icon != null)
                _notify_icon.Icon.Dispose();

            _menu.Dispose();
        }
        #endregion
    }
}
