using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    [CollectionDefinition("WinForms", DisableParallelization = true)]
    public class WinFormsCollection
    {
    }

    /// <summary>
    /// Shared set-up: fresh settings, and the web stand-in (stubs/webstandin) that the program reaches
    /// through its own proxy setting. .ci/run starts the stand-in and exports WEBSTANDIN_PORT and
    /// WEBSTANDIN_STATE; without them the first test that needs it starts one and trusts its CA for
    /// this user (cert-sync --user).
    /// </summary>
    static class TestEnvironment
    {
        static readonly object _lock = new object();
        static int _port;
        static string _state = Environment.GetEnvironmentVariable("WEBSTANDIN_STATE");

        public static string RepositoryRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (dir != null && !Directory.Exists(Path.Combine(dir, "stubs")))
                    dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        public static BackgroundSwitcherSettings FreshSettings()
        {
            Globals.Settings = new BackgroundSwitcherSettings();
            return Globals.Settings;
        }

        /// <summary>The stand-in's state folder, where a test may write latest_version.</summary>
        public static string StandInState
        {
            get { StandInPort(); return _state; }
        }

        public static int StandInPort()
        {
            lock (_lock)
            {
                if (_port != 0)
                    return _port;
                string env = Environment.GetEnvironmentVariable("WEBSTANDIN_PORT");
                if (!string.IsNullOrEmpty(env) && _state != null)
                    return _port = int.Parse(env);

                _state = Path.Combine(Path.GetTempPath(), "webstandin-tests-" + Process.GetCurrentProcess().Id);
                Directory.CreateDirectory(_state);
                string port_file = Path.Combine(_state, "port");
                ProcessStartInfo info = new ProcessStartInfo("python3", string.Format("\"{0}\" --state \"{1}\" --port-file \"{2}\"",
                    Path.Combine(RepositoryRoot, "stubs", "webstandin", "server.py"), _state, port_file));
                info.UseShellExecute = false;
                Process server = Process.Start(info);
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => { try { server.Kill(); } catch { } };
                for (int i = 0; i < 300 && !File.Exists(port_file); i++)
                    Thread.Sleep(100);
                Process.Start("cert-sync", "--quiet --user \"" + Path.Combine(_state, "ca.crt") + "\"").WaitForExit();
                return _port = int.Parse(File.ReadAllText(port_file).Trim());
            }
        }

        /// <summary>Points the program's connection settings at the stand-in.</summary>
        public static void UseStandIn()
        {
            BackgroundSwitcherConnectionSettings connection = new BackgroundSwitcherConnectionSettings();
            connection.use_custom_proxy = true;
            connection.proxy_address = "127.0.0.1";
            connection.proxy_port = StandInPort().ToString();
            Globals.ConnectionSettings = connection;
        }

        /// <summary>The code that a stand-in sign-in page (stubs/webstandin/signin.py) shows at url.</summary>
        public static string SignInCode(string url)
        {
            string page = WebConnection.ResponseToString(WebConnection.MakeRequest(url, null));
            return WebUtility.HtmlDecode(Regex.Match(page, "id=\"code\">([^<]+)<").Groups[1].Value);
        }

        /// <summary>
        /// Signs in through the program's AuthorisationDialog: Authorise (the page it opens, where no
        /// desktop opener shows it, ends in the program's dialog, closed here), the code that page
        /// shows, OK.
        /// </summary>
        public static AuthorisationDialog SignIn(AuthorisationDialog.ActiveMode mode)
        {
            AuthorisationDialog dlg = new AuthorisationDialog { Mode = mode, Settings = Globals.Settings, ConnectionSettings = Globals.ConnectionSettings };
            Assert.Equal(DialogResult.OK, SettingsDialogTests.Run(dlg,
                () => SettingsDialogTests.Click(SettingsDialogTests.Get<Button>(dlg, "_authorise_button")),
                () => { if (SettingsDialogTests.Top != dlg) SettingsDialogTests.Top.Close(); },
                () =>
                {
                    SettingsDialogTests.Get<TextBox>(dlg, "_code_edit").Text = SignInCode(SettingsDialogTests.Get<TextBox>(dlg, "_url_edit").Text);
                    SettingsDialogTests.Click(SettingsDialogTests.Get<Button>(dlg, "_ok_button"));
                }));
            return dlg;
        }

        /// <summary>Expires every access token that the stand-in's sign-in of service has issued so far.</summary>
        public static void ExpireTokens(string service)
        {
            string path = Path.Combine(StandInState, "signin", service + ".expire");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "");
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
        }
    }
}
