using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    /// <summary>
    /// The texts of an error report: the exception, the environment and the loaded assemblies.
    /// </summary>
    public static class BugReport
    {
        /// <summary>
        /// Type, message and stack of the exception and of each inner exception.
        /// </summary>
        public static string GetExceptionDescription(Exception e)
        {
            StringBuilder sb = new StringBuilder();
            for (Exception ex = e; ex != null; ex = ex.InnerException)
            {
                if (ex != e)
                {
                    sb.AppendLine();
                    sb.AppendLine("Inner exception:");
                }
                sb.AppendLine(ex.GetType().FullName + ": " + ex.Message);
                sb.AppendLine(ex.StackTrace);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Program version, time, system and settings context; with include_sensitive also the
        /// machine, the user and the program's folders.
        /// </summary>
        public static string GetExtraInformation(Exception e, bool include_sensitive)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Version: " + Application.ProductVersion);
            sb.AppendLine("Time: " + DateTime.Now.ToString("u", CultureInfo.InvariantCulture));
            sb.AppendLine("Culture: " + CultureInfo.CurrentCulture.Name + " / " + CultureInfo.CurrentUICulture.Name);
            sb.AppendLine("Exception source: " + (e == null ? string.Empty : e.Source));
            sb.AppendLine("System:");
            sb.Append(EnvironmentInfo.GetSystemInformation());
            sb.AppendLine("Screens: " + Screen.AllScreens.Length);
            if (include_sensitive)
            {
                sb.AppendLine("Machine: " + Environment.MachineName);
                sb.AppendLine("User: " + Environment.UserName);
                sb.AppendLine("Program folders: " + Globals.ApplicationPath + " ; " + Globals.RoamingAppPath);
            }
            return sb.ToString();
        }

        /// <summary>
        /// One line per loaded assembly, with its version when with_versions is set.
        /// </summary>
        public static string AssemblyList(bool with_versions)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            sb.AppendLine("Assemblies:");
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                AssemblyName name = assembly.GetName();
                sb.AppendLine(with_versions ? name.Name + " " + name.Version : name.Name);
            }
            return sb.ToString();
        }
    }
}
