using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    /// <summary>
    /// A window that is never shown: it owns the global hotkeys and raises HotKeyPressed when
    /// Windows sends it WM_HOTKEY.
    /// </summary>
    public class HotkeySinkDialog : Form
    {
        public delegate void CallbackFunction(WinAPI.KeyModifiers modifiers, Keys key);

        public event CallbackFunction HotKeyPressed;

        /// <summary>
        /// The ids of the registered hotkeys. Each id is made from its key combination, which keeps
        /// it below 0xC000 as RegisterHotKey requires.
        /// </summary>
        List<int> _ids = new List<int>();

        public HotkeySinkDialog()
        {
            ShowInTaskbar = false;

            // Reading Handle creates the window without showing it.
            IntPtr handle = Handle;
        }

        /// <summary>
        /// Switcher registers all its keys again after each settings change, so a combination this
        /// window already holds is released and taken again instead of failing.
        /// </summary>
        public bool RegisterHotkey(WinAPI.KeyModifiers modifiers, Keys key)
        {
            int id = ((int)modifiers << 8) | ((int)key & 0xFF);

            if (_ids.Contains(id))
            {
                WinAPI.UnregisterHotKey(Handle, id);
                _ids.Remove(id);
            }

            if (!WinAPI.RegisterHotKey(Handle, id, modifiers, key))
                return false;

            _ids.Add(id);
            return true;
        }

        /// <summary>
        /// Windows packs the modifiers into the low word of LParam and the virtual key into the
        /// high word.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WinAPI.WM_HOTKEY)
            {
                long lparam = m.LParam.ToInt64();

                if (HotKeyPressed != null)
                    HotKeyPressed((WinAPI.KeyModifiers)(lparam & 0xFFFF), (Keys)((lparam >> 16) & 0xFFFF));
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && IsHandleCreated)
            {
                foreach (int id in _ids)
                    WinAPI.UnregisterHotKey(Handle, id);
            }
            _ids.Clear();

            base.Dispose(disposing);
        }
    }
}
