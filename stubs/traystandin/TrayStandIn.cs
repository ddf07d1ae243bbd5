// Stand-in for the Windows shell's notification area, for running the program under Mono, where no
// shell draws its tray icon or opens its menu (the shell stand-in, stubs/winshell, only records them).
// A launcher: it runs the program's own Program.Main on this main thread with the arguments it was
// given, and stands for the icon with a small window at the screen's bottom-right corner showing the
// icon and its tip. Mouse clicks on it go to the program's hidden window as the shell's callback
// message (WM_USER, WParam the icon's id, LParam WM_LBUTTONUP, WM_LBUTTONDBLCLK or WM_RBUTTONUP), and
// after a right-click it shows the program's own menu at the cursor, as the shell does for
// TrackPopupMenuEx. NotifyIconEx's hidden window, icon id and menu are reached by reflection.
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace BackgroundSwitcher.TrayStandIn
{
    class IconWindow : Form
    {
        const int WM_USER = 0x0400;
        const int WM_LBUTTONUP = 0x0202;
        const int WM_LBUTTONDBLCLK = 0x0203;
        const int WM_RBUTTONUP = 0x0205;
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        readonly Control _sink = (Control)typeof(NotifyIconEx).GetField("m_messageSink", Hidden).GetValue(null);
        readonly ToolTip _tip = new ToolTip();
        readonly Timer _timer = new Timer { Interval = 500 };
        Icon _shown;

        [STAThread]
        static void Main(string[] args)
        {
            // The window comes once the program's messages run: Main sets the thread's exception
            // mode first, which no window may precede.
            EventHandler show = null;
            show = delegate
            {
                Application.Idle -= show;
                new IconWindow().Show();
            };
            Application.Idle += show;
            typeof(NotifyIconEx).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        IconWindow()
        {
            Text = "Notification area";
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Bounds = new Rectangle(area.Right - 32, area.Bottom - 32, 32, 32);
            BackgroundImageLayout = ImageLayout.Center;
            _timer.Tick += delegate { Follow(); };
            _timer.Start();
        }

        /// <summary>
        /// The icon in the tray: the newest NotifyIconEx added to it (id not 0), found among those
        /// listening to the hidden window.
        /// </summary>
        NotifyIconEx TrayIcon()
        {
            NotifyIconEx found = null;
            Delegate listeners = (Delegate)_sink.GetType().GetField("RightClickNotify", Hidden).GetValue(_sink);
            foreach (Delegate listener in listeners == null ? new Delegate[0] : listeners.GetInvocationList())
            {
                NotifyIconEx icon = listener.Target as NotifyIconEx;
                if (icon != null && Id(icon) != 0)
                    found = icon;
            }
            return found;
        }

        static int Id(NotifyIconEx icon)
        {
            return (int)typeof(NotifyIconEx).GetField("m_id", Hidden).GetValue(icon);
        }

        /// <summary>
        /// Shows the icon and tip while an icon is in the tray.
        /// </summary>
        void Follow()
        {
            NotifyIconEx icon = TrayIcon();
            Visible = icon != null;
            if (icon != null && icon.Icon != _shown)
            {
                _shown = icon.Icon;
                BackgroundImage = _shown == null ? null : _shown.ToBitmap();
            }
            _tip.SetToolTip(this, icon == null ? "" : icon.Text);
        }

        void Send(int mouse_message)
        {
            NotifyIconEx icon = TrayIcon();
            if (icon != null)
            {
                Message m = Message.Create(_sink.Handle, WM_USER, new IntPtr(Id(icon)), new IntPtr(mouse_message));
                _sink.WindowTarget.OnMessage(ref m);
                if (mouse_message == WM_RBUTTONUP && icon.ContextMenu != null)
                    icon.ContextMenu.Show(this, PointToClient(Cursor.Position));
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
                Send(e.Button == MouseButtons.Left ? WM_LBUTTONUP : WM_RBUTTONUP);
        }

        /// <summary>
        /// After the button's events, so that a dialog the double-click opens starts with the mouse free.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Button == MouseButtons.Left)
                BeginInvoke((MethodInvoker)delegate { Send(WM_LBUTTONDBLCLK); });
        }
    }
}
