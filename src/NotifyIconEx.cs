/*
 * Puts an icon in the system tray by calling Shell_NotifyIcon directly, and raises mouse, balloon
 * and request events much as a control would. All instances share one static hidden form whose
 * window handle is the callback target. That form's DefWndProc turns shell callbacks and custom
 * request messages into its own events, which each instance filters by icon id and re-raises. An
 * icon is added only when the component is visible, outside design mode and with an icon set; an
 * id of 0 means nothing is currently added. When the taskbar is recreated, the icon is added again
 * under the same id.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Globalization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Simple wrapper around NOTIFYICONDATA struct to 
    /// provide access to the System Tray Icon from a 
    /// managed application with semantics close to 
    /// that of a System.Windows.Form.Control
    /// </summary>
    public class NotifyIconEx: Component
    {
        /// <summary>
        /// These message numbers are public so other code can send them to the hidden window.
        /// DefWndProc acts on each one only when LParam equals 1.
        /// </summary>
        public const int WM_REQUEST_SETTINGS = 1314;
        public const int WM_REQUEST_VIEW_CURRENT = 1315;
        public const int WM_REQUEST_NEXT = 1316;
        public const int WM_REQUEST_VIEW_PREVIOUS = 1317;
        public const int WM_REQUEST_CLEAR = 1318;

        /// <summary>
        /// This is the id the shell knows this icon by; 0 means no icon is currently added. Ids
        /// come from m_nextId, which starts at 1, so a real id is never 0.
        /// </summary>
        private int m_id;
        /// <summary>
        /// This is the shared hidden window's handle. It is sent as hWnd in every NOTIFYICONDATA,
        /// so shell callbacks for every instance arrive at that one window.
        /// </summary>
        private IntPtr m_handle;

        private Icon m_icon;
        private ContextMenu m_contextMenu;
        private string m_text = "";
        private bool m_visible;
        /// <summary>
        /// OnDoubleClick sets this so the button-up that follows a double-click does not also raise
        /// Click. OnClick clears it again.
        /// </summary>
        private bool m_doubleClick;

        public event System.EventHandler Click;
        public event System.EventHandler DoubleClick;
        /// <summary>
        /// ShowBalloonTip either adds to this event or clears it.
        /// </summary>
        public event System.EventHandler BalloonClick;
        public event System.EventHandler ShowSettings;
        public event System.EventHandler ViewCurrentPicture;
        public event System.EventHandler Next;
        public event System.EventHandler ViewPreviousPicture;
        public event System.EventHandler Clear;

        private const int WM_USER = 0x0400;
        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONUP = 0x0202;
        private const int WM_LBUTTONDBLCLK = 0x0203;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_RBUTTONUP = 0x0205;
        private const uint TPM_VERTICAL = 0x0040;

        /// <summary>
        /// This is the callback message registered with the shell. It equals WM_USER, and the NIN_
        /// balloon codes below arrive in its LParam.
        /// </summary>
        private const int WM_NOTIFYCALLBACK = WM_USER;
        private const int NIN_BALLOONSHOW = WM_USER + 2;
        private const int NIN_BALLOONHIDE = WM_USER + 3;
        private const int NIN_BALLOONTIMEOUT = WM_USER + 4;
        private const int NIN_BALLOONUSERCLICK = WM_USER + 5;

        /// <summary>
        /// Static, so one hidden window serves every instance. Each constructor subscribes the new
        /// instance to all of its events.
        /// </summary>
        private static NotifyIconTarget m_messageSink = new NotifyIconTarget();
        /// <summary>
        /// Incremented each time CreateOrUpdate adds an icon for the first time. Ids are not
        /// reused: after Remove, the next add takes a fresh number.
        /// </summary>
        private static int m_nextId = 1;


        public NotifyIconEx()
        {
            m_messageSink.ClickNotify += new NotifyIconTarget.NotifyIconHandler(OnClick);
            m_messageSink.DoubleClickNotify += new NotifyIconTarget.NotifyIconHandler(OnDoubleClick);
            m_messageSink.RightClickNotify += new NotifyIconTarget.NotifyIconHandler(OnRightClick);

            m_messageSink.ClickBalloonNotify += new NotifyIconTarget.NotifyIconHandler(OnClickBalloon);
            m_messageSink.TaskbarCreated += new EventHandler(OnTaskbarCreated);
            m_messageSink.ShowSettingsRequested += new EventHandler(OnShowSettingsRequested);
            m_messageSink.ViewCurrentPictureRequested += new EventHandler(OnViewCurrentPictureRequested);
            m_messageSink.NextRequested += new EventHandler(OnNextRequested);
            m_messageSink.ViewPreviousPictureRequested += new EventHandler(OnViewPreviousPictureRequested);
            m_messageSink.ClearRequested += new EventHandler(OnClearRequested);

            // Reading Handle makes the hidden window create its native handle if it has none yet,
            // so the value is valid before the first Shell_NotifyIcon call.
            m_handle = m_messageSink.Handle;
        }

        public string Text
        {
            get { return m_text; }
            set
            {
                // Skips the shell call when the text has not changed.
                if (m_text != value)
                {
                    m_text = value;
                    CreateOrUpdate();
                }
            }
        }

        public Icon Icon
        {
            get { return m_icon; }
            // Unlike Text, every assignment goes to the shell. When the component is already
            // visible, the first non-null icon is what actually adds it to the tray.
            set { m_icon = value; CreateOrUpdate(); }
        }

        public ContextMenu ContextMenu
        {
            get { return m_contextMenu; }
            // Only stored here. The menu is looked up when the next right-click arrives.
            set { m_contextMenu = value; }
        }

        public bool Visible
        {
            get { return m_visible; }
            set
            {
                // Showing adds or updates the icon. Hiding calls Remove, which resets m_id, so
                // showing again later creates the icon under a new id.
                if (m_visible != value)
                {
                    m_visible = value;
                    if (m_visible)
                    {
                        CreateOrUpdate();
                    }
                    else
                    {
                        Remove();
                    }
                }
            }
        }

        private void CreateOrUpdate()
        {
            // Skipped in the designer so that no tray icon appears at design time, and while the
            // component is not visible.
            if (DesignMode || !m_visible)
            {
                return;
            }

            // With no id yet, the icon is added only once m_icon is set, because Create needs its
            // handle. For example, Visible = true with no icon does nothing; a later Icon
            // assignment then calls Create(1) for the first instance.
            if (m_id == 0)
            {
                if (m_icon != null)
                {
                    Create(m_nextId++);
                }
            }
            else
            {
                Update();
            }
        }

        /// <summary>
        /// Takes the id as a parameter so OnTaskbarCreated can re-add an existing icon with its old
        /// id. Unlike Update, it also registers the callback message.
        /// </summary>
        private void Create(int id)
        {
            WinAPI.NOTIFYICONDATA notifyIconData = new WinAPI.NOTIFYICONDATA();

            // fill in the notifyIconData object with appropriate values
            notifyIconData.hWnd = m_handle;
            // The id is stored before the shell call, so Update, Remove and the click filters all
            // use the same value.
            m_id = id;
            notifyIconData.uID = m_id; // reference icon by its id
            notifyIconData.uCallbackMessage = WM_NOTIFYCALLBACK;
            notifyIconData.uFlags |= WinAPI.NotifyFlags.Message;
            
            notifyIconData.hIcon = m_icon.Handle;
            notifyIconData.uFlags |= WinAPI.NotifyFlags.Icon;
            
            notifyIconData.szTip = m_text;
            notifyIconData.uFlags |= WinAPI.NotifyFlags.Tip;
            
            // interact with the shell to add the icon in the status area
            WinAPI.Shell_NotifyIcon(WinAPI.NotifyCommand.Add, notifyIconData);
        }

        private void Update()
        {
            WinAPI.NOTIFYICONDATA notifyIconData = new WinAPI.NOTIFYICONDATA();
            notifyIconData.hWnd = m_handle;
            notifyIconData.uID = m_id; // reference icon by its id

            notifyIconData.hIcon = m_icon.Handle;
            notifyIconData.uFlags |= WinAPI.NotifyFlags.Icon;
            
            notifyIconData.szTip = m_text;
            notifyIconData.uFlags |= WinAPI.NotifyFlags.Tip;

            // The Message flag is not set, so this Modify leaves the callback registration made in
            // Create as it is.
            notifyIconData.uFlags |= WinAPI.NotifyFlags.State;
            
            WinAPI.Shell_NotifyIcon(WinAPI.NotifyCommand.Modify, notifyIconData);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Sits inside try so base.Dispose still runs if Remove throws.
                Remove();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Deletes the shell icon only if one was added, then resets m_id. m_visible is left
        /// unchanged, so a later Text or Icon change while Visible is true adds the icon again
        /// under a new id.
        /// </summary>
        public void Remove()
        {
            if (m_id != 0)
            {
                WinAPI.NOTIFYICONDATA notifyIconData = new WinAPI.NOTIFYICONDATA();
                notifyIconData.hWnd = m_handle;
                notifyIconData.uID = m_id;
                WinAPI.Shell_NotifyIcon(WinAPI.NotifyCommand.Delete, notifyIconData);
                m_id = 0;
            }
        }

        public void ShowBalloonTip(int timeout, string tipTitle, string tipText, ToolTipIcon tipIcon, System.EventHandler clickHandler)
        {
            // Only a negative timeout is rejected; zero passes.
            if (timeout < 0)
            {
                throw new ArgumentException("The parameter must be positive", "timeout");
            }

	        // A null handler removes every balloon-click handler. A non-null one is added to the
	        // existing handlers, so handlers from earlier tips stay subscribed.
	        if (clickHandler == null)
	        {
		        BalloonClick = null;
	        }
	        else
	        {
		        BalloonClick += clickHandler;
	        }

	        WinAPI.NOTIFYICONDATA notifyIconData = new WinAPI.NOTIFYICONDATA();
            notifyIconData.hWnd = m_handle;
	        notifyIconData.uID = m_id;
	        // uFlags is assigned rather than combined, so this Modify changes only the balloon
	        // fields and leaves the icon and tip untouched.
	        notifyIconData.uFlags = WinAPI.NotifyFlags.Info;
	        notifyIconData.uTimeoutOrVersion = timeout;
	        notifyIconData.szInfoTitle = tipTitle;
	        notifyIconData.szInfo = tipText;

	        // There is no default case, so any other ToolTipIcon value leaves dwInfoFlags at the
	        // struct's default.
	        switch (tipIcon)
	        {
	            case ToolTipIcon.None:
                    notifyIconData.dwInfoFlags = WinAPI.NIIF_NONE;
                    break;

                case ToolTipIcon.Info:
                    notifyIconData.dwInfoFlags = WinAPI.NIIF_INFO;
                    break;

                case ToolTipIcon.Warning:
                    notifyIconData.dwInfoFlags = WinAPI.NIIF_WARNING;
                    break;

                case ToolTipIcon.Error:
                    notifyIconData.dwInfoFlags = WinAPI.NIIF_ERROR;
                    break;
            }

			WinAPI.Shell_NotifyIcon(WinAPI.NotifyCommand.Modify, notifyIconData);
        }


        private void OnClick(object sender, int id)
        {
            // The shared hidden window sends every icon's clicks to every instance, so only a
            // matching id is handled here.
            if (id == m_id)
            {
                if (!m_doubleClick && Click != null)
                {
                    Click(this, EventArgs.Empty);
                }
                m_doubleClick = false;
            }
        }

        private void OnDoubleClick(object sender, int id)
        {
            if (id == m_id)
            {
                m_doubleClick = true;
                if (DoubleClick != null)
                {
                    DoubleClick(this, EventArgs.Empty);
                }
            }
        }

        private void OnClickBalloon(object sender, int id)
        {
            if (id == m_id)
            {
                if (BalloonClick != null)
                {
                    BalloonClick(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the cursor position and brings the hidden window to the foreground. It then runs
        /// the menu's non-public OnPopup through reflection so Popup handlers can update the items.
        /// Finally it shows the menu at the cursor, owned by the hidden window.
        /// </summary>
        private void OnRightClick(object sender, int id)
        {
            if (id == m_id)
            {
                try
                {
                    if (m_contextMenu != null)
                    {
                        WinAPI.POINT p = new WinAPI.POINT();
                        WinAPI.GetCursorPos(ref p);
                        WinAPI.SetForegroundWindow(m_handle);
                        m_contextMenu.GetType().InvokeMember("OnPopup", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic, null, m_contextMenu, new Object[] { EventArgs.Empty }, CultureInfo.InvariantCulture);
                        WinAPI.TrackPopupMenuEx(m_contextMenu.Handle, TPM_VERTICAL, p.x, p.y, m_handle, IntPtr.Zero);
                    }
                }

                // sometimes the context menu implementation has focus-related 
                // bugs that cause an exception in Control.FromChildHandleInternal
                // we just silently swallow this one
                catch (NullReferenceException)
                {
                }
            }
        }

        /// <summary>
        /// When the taskbar is recreated, icons added earlier are gone, so an icon that had been
        /// added is added again with its existing id.
        /// </summary>
        private void OnTaskbarCreated(object sender, System.EventArgs e)
        {
            if (m_id != 0)
            {
                Create(m_id);
            }
        }

        private void OnShowSettingsRequested(object sender, System.EventArgs e)
        {
            // The request handlers below do no id check, so every instance raises its event for
            // each request.
            if (ShowSettings != null)
            {
                ShowSettings(this, EventArgs.Empty);
            }
        }

        private void OnViewCurrentPictureRequested(object sender, System.EventArgs e)
        {
            if (ViewCurrentPicture != null)
            {
                ViewCurrentPicture(this, EventArgs.Empty);
            }
        }

        private void OnViewPreviousPictureRequested(object sender, System.EventArgs e)
        {
            if (ViewPreviousPicture != null)
            {
                ViewPreviousPicture(this, EventArgs.Empty);
            }
        }

        private void OnNextRequested(object sender, System.EventArgs e)
        {
            if (Next != null)
            {
                Next(this, EventArgs.Empty);
            }
        }

        private void OnClearRequested(object sender, System.EventArgs e)
        {
            if (Clear != null)
            {
                Clear(this, EventArgs.Empty);
            }
        }



        // this private class is a helper that provides a messagepump that 
        // is used to get notifyicon specific messages from the shell.
        private class NotifyIconTarget : Form
        {
            /// <summary>
            /// The four Notify events pass the icon id taken from the callback's WParam.
            /// </summary>
            public event NotifyIconHandler ClickNotify;
            public event NotifyIconHandler DoubleClickNotify;
            public event NotifyIconHandler RightClickNotify;
            public event NotifyIconHandler ClickBalloonNotify;
            public event System.EventHandler TaskbarCreated;
            public event System.EventHandler ShowSettingsRequested;
            public event System.EventHandler ViewCurrentPictureRequested;
            public event System.EventHandler NextRequested;
            public event System.EventHandler ViewPreviousPictureRequested;
            public event System.EventHandler ClearRequested;

            // delegate here solely to supress the need for a compiler warning explanation
            public delegate void NotifyIconHandler(object sender, int id);

            public NotifyIconTarget() : base()
            {
                // Gives the hidden window the application icon and a fixed title from resources.
                Icon = Images.MainAppIcon;
                Text = URLsAndKeys.HiddenWindowTitle;
            }

            /// <summary>
            /// A recognised message is handled here and not passed to base.DefWndProc. That
            /// includes a request message whose LParam is not 1, which is silently dropped.
            /// </summary>
            protected override void DefWndProc(ref Message msg)
            {
                if (msg.Msg == WM_REQUEST_SETTINGS)
                {
                    int lparam = (int)msg.LParam;
                    if (lparam == 1)
                    {
                        if (ShowSettingsRequested != null)
                        {
                            ShowSettingsRequested(this, EventArgs.Empty);
                        }
                    }
                }
                else if (msg.Msg == WM_REQUEST_VIEW_CURRENT)
                {
                    int lparam = (int)msg.LParam;
                    if (lparam == 1)
                    {
                        if (ViewCurrentPictureRequested != null)
                        {
                            ViewCurrentPictureRequested(this, EventArgs.Empty);
                        }
                    }
                }
                else if (msg.Msg == WM_REQUEST_VIEW_PREVIOUS)
                {
                    if ((int)msg.LParam == 1)
                    {
                        if (ViewPreviousPictureRequested != null)
                        {
                            ViewPreviousPictureRequested(this, EventArgs.Empty);
                        }
                    }
                }
                else if (msg.Msg == WM_REQUEST_NEXT)
                {
                    if ((int)msg.LParam == 1)
                    {
                        if (NextRequested != null)
                        {
                            NextRequested(this, EventArgs.Empty);
                        }
                    }
                }
                else if (msg.Msg == WM_REQUEST_CLEAR)
                {
                    if ((int)msg.LParam == 1)
                    {
                        if (ClearRequested != null)
                        {
                            ClearRequested(this, EventArgs.Empty);
                        }
                    }
                }

                else if (msg.Msg == WM_NOTIFYCALLBACK)
                {
                    // LParam carries the mouse or balloon event, and WParam the icon id.
                    int notify_event = (int)msg.LParam;
                    int icon_id = (int)msg.WParam;

                    // Only button-up, left double-click and balloon-click raise events; mouse
                    // move, button-down and the other balloon notifications are ignored. A
                    // double-click arrives as up, double-click, up, which raises ClickNotify,
                    // DoubleClickNotify, then ClickNotify again for OnClick to suppress.
                    switch (notify_event)
                    {
                        case WM_MOUSEMOVE:
                            break;

                        case WM_LBUTTONDOWN:
                            break;

                        case WM_RBUTTONDOWN:
                            break;

                        case NIN_BALLOONSHOW:
                            break;

                        case NIN_BALLOONHIDE:
                            break;

                        case NIN_BALLOONTIMEOUT:
                            break;

                        case WM_LBUTTONUP:
                            if (ClickNotify != null)
                            {
                                ClickNotify(this, icon_id);
                            }
                            break;

                        case WM_LBUTTONDBLCLK:
                            if (DoubleClickNotify != null)
                            {
                                DoubleClickNotify(this, icon_id);
                            }
                            break;

                        case WM_RBUTTONUP:
                            if (RightClickNotify != null)
                            {
                                RightClickNotify(this, icon_id);
                            }
                            break;

                        case NIN_BALLOONUSERCLICK:
                            if (ClickBalloonNotify != null)
                            {
                                ClickBalloonNotify(this, icon_id);
                            }
                            break;
                    }
                }
                else if(msg.Msg == WinAPI.RegisterWindowMessage("TaskbarCreated"))
                {
                    // The shell broadcasts the TaskbarCreated message when the taskbar is
                    // recreated. RegisterWindowMessage returns the same id for the same string, so
                    // the comparison in the condition above matches it.
                    if (TaskbarCreated != null)
                    {
                        TaskbarCreated(this, EventArgs.Empty);
                    }
                }
                else
                {
                    // Only messages none of the branches above recognised reach the default window
                    // procedure.
                    base.DefWndProc(ref msg);
                }
            }
        }

    }
}
