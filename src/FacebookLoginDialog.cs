/*
 * Runs a Facebook login in an embedded browser and captures the access token from the redirect. On
 * load it sets the title, turns off drag-drop and the context menu, points the browser at the auth
 * URL built from the client id and redirect URL, and then listens for navigations. When the
 * browser reaches the redirect URL, the token is read from the fragment into AccessToken with an
 * OK result; otherwise the dialog cancels.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    public partial class FacebookLoginDialog : DialogBase
    {
        public FacebookLoginDialog()
        {
            InitializeComponent();
        }

        public string AccessToken { get; set; }

        protected override string TopicURL {
            get {
                return Help.FacebookAuthDialog;
            }
        }

        private void FacebookLoginDialog_Load(object sender, EventArgs e)
        {
            this.Text = string.Format(CultureInfo.CurrentCulture, Resources.AuthorisationToFacebook, "Facebook");
            web.AllowWebBrowserDrop = false;
            web.IsWebBrowserContextMenuEnabled = false;
            web.Url = new Uri(string.Format(CultureInfo.InvariantCulture, URLsAndKeys.FacebookAuthURL, URLsAndKeys.FacebookClientId, URLsAndKeys.FacebookLoggedInURL));
            web.Navigated += web_Navigated;
        }

        private void web_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Prefix match ignoring case, so the redirect URL still matches when a fragment or
            // query follows it.
            if (e.Url.ToString().StartsWith(URLsAndKeys.FacebookLoggedInURL, StringComparison.OrdinalIgnoreCase))
            {
                string fragment = e.Url.Fragment;

                // No fragment means no token to read, so the dialog cancels without showing an
                // error.
                if (string.IsNullOrEmpty(fragment))
                {
                    DialogResult = DialogResult.Cancel;
                    return;
                }

                // The capture takes everything after access_token= up to the next & or the end.
                // For example, "#access_token=abc%2B1&expires_in=60" yields "abc%2B1", which is
                // decoded to "abc+1".
                Match m = Regex.Match(fragment, "access_token=([^&]*)");
                if (m.Success && m.Groups.Count > 1)
                {
                    AccessToken = HttpUtility.UrlDecode(m.Groups[1].Value);
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, "Facebook"), Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DialogResult = DialogResult.Cancel;
                }
            }
        }
    }
}
