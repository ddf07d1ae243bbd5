/*
 * Reports a fatal exception to the user and then exits the application. Out-of-memory,
 * access-violation and missing-DLL failures get a plain message box, and any other exception goes
 * to a crash dialog.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    public class ExceptionHandler
    {
        public static void SendCrashReportAndExit(Exception ex)
        {
            Globals.Crashed = true;
            // Only one level of inner exception is checked for out-of-memory, so a more deeply
            // nested one falls through to the crash dialog.
            if (ex is OutOfMemoryException || (ex.InnerException != null && ex.InnerException is OutOfMemoryException) )
            {
                MessageBox.Show( string.Format( CultureInfo.CurrentCulture, Resources.OutOfMemoryError, Environment.NewLine ), Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
            else if (ex is AccessViolationException)
            {
                MessageBox.Show( string.Format(CultureInfo.CurrentCulture, Resources.AccessViolationError, Environment.NewLine, Resources.ALLARIAMustExit), Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (ex is DllNotFoundException)
            {
                MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + Resources.ALLARIAMustExit);
            }
            else
            {
                CrashDialog dlg = new CrashDialog("Background Switcher", "Scout-Submitted");
                dlg.Exception = ex;
                dlg.ShowDialog();
            }

            // Reached only after whichever dialog was shown has been closed.
            Application.Exit();
        }
    }
}
