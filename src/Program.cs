using System;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    static class Program
    {
        /// <summary>
        /// Starts the tray program. ChangeBackground starts a second copy with
        /// /transition "file" position to set a wallpaper and exit. A second start while the
        /// hidden window is there acts on already_running_behaviour and exits.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (sender, e) => ExceptionHandler.SendCrashReportAndExit(e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => ExceptionHandler.SendCrashReportAndExit((Exception)e.ExceptionObject);

            if (args.Length == 3 && args[0] == "/transition")
            {
                ChangeBackground.SetBackgroundActual(args[1], (Position)Enum.Parse(typeof(Position), args[2]));
                return;
            }

            IntPtr running = WinAPI.FindWindow(null, URLsAndKeys.HiddenWindowTitle);
            if (running != IntPtr.Zero)
            {
                AlreadyRunningBehaviour behaviour = Globals.Settings.already_running_behaviour;
                if (behaviour == AlreadyRunningBehaviour.AlwaysShowSettings
                    || (behaviour == AlreadyRunningBehaviour.AskToShowSettings
                        && MessageBox.Show(Resources.AlreadyRunningMessage, Resources.ApplicationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes))
                {
                    WinAPI.SendMessage(running, NotifyIconEx.WM_REQUEST_SETTINGS, IntPtr.Zero, new UIntPtr(1));
                }
                return;
            }

            Upgrade.RunUpgradeTasks();
            using (Switcher switcher = new Switcher())
            {
                // The Run entry written for auto_start_switch_and_exit passes /switchandexit: one
                // switch with no tray, after which SwitchCompleted exits.
                if (args.Length == 1 && args[0] == "/switchandexit")
                    switcher.NextImage();
                else
                    switcher.RunContinuously();
                Application.Run();
            }
        }
    }
}
