using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    /// <summary>
    /// The Windows functions, messages and structures the program calls: the tray (shell32), the
    /// wallpaper and hot keys (user32), the Active Desktop COM object and Simple MAPI (mapi32).
    /// Strings go to the W entry points as UTF-16, except Simple MAPI, whose MAPISendMail is the
    /// ANSI one every MAPI client provides.
    /// </summary>
    public static class WinAPI
    {
        #region Hot keys

        public const int WM_HOTKEY = 0x0312;

        [Flags]
        public enum KeyModifiers
        {
            None = 0,
            Alt = 0x1,
            Control = 0x2,
            Shift = 0x4,
            Windows = 0x8
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hwnd, int id, KeyModifiers modifiers, Keys key);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hwnd, int id);

        #endregion

        #region Beeps, input and windows

        public enum MessageBeepType
        {
            Default = -1,
            Ok = 0x0,
            Error = 0x10,
            Question = 0x20,
            Warning = 0x30,
            Information = 0x40
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool MessageBeep(MessageBeepType type);

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetCursorPos(ref POINT p);

        /// <summary>
        /// dwTime is the tick count (milliseconds) of the last keyboard or mouse input. cbSize must
        /// hold the size of the structure (8) before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetLastInputInfo(ref LASTINPUTINFO info);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetForegroundWindow(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool TrackPopupMenuEx(IntPtr hmenu, uint flags, int x, int y, IntPtr hwnd, IntPtr tpm);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegisterWindowMessageW", SetLastError = true)]
        public static extern int RegisterWindowMessage(string name);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "FindWindowW", SetLastError = true)]
        public static extern IntPtr FindWindow(string class_name, string window_name);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "FindWindowExW", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr parent, IntPtr child_after, string class_name, string window_name);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wparam, UIntPtr lparam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32.dll")]
        public static extern bool InvalidateRect(IntPtr hwnd, IntPtr rect, bool erase);

        #endregion

        #region System parameters

        public enum SPI : uint
        {
            SPI_SETDESKWALLPAPER = 0x0014,
            SPI_GETSCREENSAVERRUNNING = 0x0072
        }

        [Flags]
        public enum SPIF : uint
        {
            None = 0x0,
            SPIF_UPDATEINIFILE = 0x1,
            SPIF_SENDCHANGE = 0x2
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SystemParametersInfoW", SetLastError = true)]
        public static extern bool SystemParametersInfo(SPI action, int param, string pv, SPIF flags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SystemParametersInfoW", SetLastError = true)]
        public static extern bool SystemParametersInfo(SPI action, int param, ref bool value, SPIF flags);

        #endregion

        #region Tray icon

        [Flags]
        public enum NotifyFlags
        {
            Message = 0x01,
            Icon = 0x02,
            Tip = 0x04,
            State = 0x08,
            Info = 0x10
        }

        public enum NotifyCommand
        {
            Add = 0,
            Modify = 1,
            Delete = 2
        }

        public const int NIIF_NONE = 0x0;
        public const int NIIF_INFO = 0x1;
        public const int NIIF_WARNING = 0x2;
        public const int NIIF_ERROR = 0x3;

        /// <summary>
        /// NOTIFYICONDATAW in its full (Vista and later) layout. A class, so it is passed by
        /// reference; cbSize is filled in here because the callers never set it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class NOTIFYICONDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uID;
            public NotifyFlags uFlags;
            public int uCallbackMessage;
            public IntPtr hIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szTip;
            public int dwState;
            public int dwStateMask;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szInfo;
            public int uTimeoutOrVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szInfoTitle;
            public int dwInfoFlags;
            public Guid guidItem;
            public IntPtr hBalloonIcon;

            public NOTIFYICONDATA()
            {
                cbSize = Marshal.SizeOf(typeof(NOTIFYICONDATA));
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "Shell_NotifyIconW", SetLastError = true)]
        public static extern bool Shell_NotifyIcon(NotifyCommand cmd, NOTIFYICONDATA data);

        #endregion

        #region Active Desktop

        public enum WallPaperStyle
        {
            WPSTYLE_CENTER = 0,
            WPSTYLE_TILE = 1,
            WPSTYLE_STRETCH = 2
        }

        [Flags]
        public enum AD_Apply
        {
            SAVE = 0x00000001,
            HTMLGEN = 0x00000002,
            REFRESH = 0x00000004,
            FORCE = 0x00000008,
            BUFFERED_REFRESH = 0x00000010,
            DYNAMICREFRESH = 0x00000020
        }

        /// <summary>
        /// dwSize must be the size of the structure, or GetWallpaperOptions refuses it, so the
        /// parameterless constructor that the callers use sets it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WALLPAPEROPT
        {
            public int dwSize;
            public WallPaperStyle dwStyle;

            public WALLPAPEROPT()
            {
                dwSize = Marshal.SizeOf(typeof(WALLPAPEROPT));
                dwStyle = WallPaperStyle.WPSTYLE_CENTER;
            }
        }

        /// <summary>
        /// The first five methods of IActiveDesktop (shlobj.h) in vtable order; the ones after
        /// SetWallpaperOptions are not called and are left out. A failing HRESULT throws
        /// COMException, which ActiveDesktopSetter turns into its own exception.
        /// </summary>
        [ComImport]
        [Guid("F490EB00-1240-11D1-9888-006097DEACF9")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IActiveDesktop
        {
            void ApplyChanges(AD_Apply flags);
            void GetWallpaper([MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder wallpaper, int wallpaper_length, int flags);
            void SetWallpaper([MarshalAs(UnmanagedType.LPWStr)] string wallpaper, int reserved);
            void GetWallpaperOptions(ref WALLPAPEROPT options, int reserved);
            void SetWallpaperOptions(ref WALLPAPEROPT options, int reserved);
        }

        /// <summary>
        /// Creates the shell's Active Desktop object (CLSID_ActiveDesktop) and releases it on
        /// Dispose. It must be used on an STA thread.
        /// </summary>
        public class ActiveDesktop : IDisposable
        {
            private static readonly Guid CLSID_ActiveDesktop = new Guid("75048700-EF1F-11D0-9888-006097DEACF9");

            private IActiveDesktop _desktop;

            public ActiveDesktop()
            {
                _desktop = (IActiveDesktop)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_ActiveDesktop, true));
            }

            public IActiveDesktop IDesktop
            {
                get { return _desktop; }
            }

            public void Dispose()
            {
                if (_desktop != null)
                {
                    Marshal.ReleaseComObject(_desktop);
                    _desktop = null;
                }
            }
        }

        #endregion

        #region Simple MAPI

        public const int MAPI_LOGON_UI = 0x1;
        public const int MAPI_DIALOG = 0x8;
        public const int SUCCESS_SUCCESS = 0;
        public const int MAPI_USER_ABORT = 1;

        /// <summary>
        /// lpOriginator, lpRecips and lpFiles point at MapiRecipDesc / MapiFileDesc arrays that
        /// the caller lays out in unmanaged memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class MapiMessage
        {
            public int ulReserved;
            public string lpszSubject;
            public string lpszNoteText;
            public string lpszMessageType;
            public string lpszDateReceived;
            public string lpszConversationID;
            public int flFlags;
            public IntPtr lpOriginator;
            public int nRecipCount;
            public IntPtr lpRecips;
            public int nFileCount;
            public IntPtr lpFiles;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class MapiRecipDesc
        {
            public int ulReserved;
            public int ulRecipClass;
            public string lpszName;
            public string lpszAddress;
            public int ulEIDSize;
            public IntPtr lpEntryID;
        }

        /// <summary>
        /// nPosition -1 lets the mail client place the attachment.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class MapiFileDesc
        {
            public int ulReserved;
            public int flFlags;
            public int nPosition = -1;
            public string lpszPathName;
            public string lpszFileName;
            public IntPtr lpFileType;
        }

        [DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
        public static extern int MAPISendMail(IntPtr session, IntPtr ui_param, MapiMessage message, int flags, int reserved);

        #endregion
    }
}
