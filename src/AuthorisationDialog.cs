using System;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Windows.Forms;
using BackgroundSwitcher.Providers.OneDrive;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Signs in to one service. For the OAuth services the Authorise button fetches the sign-in
    /// address, shows it (so it can be copied) and opens it; the user then pastes the code or
    /// verifier the service shows and presses OK, which exchanges it for a token. Dropbox, Google,
    /// Unsplash and OneDrive tokens go into their stores; the Last.fm, SmugMug and Flickr tokens
    /// and the Vladstudio keycode are read from this dialog's properties. Vladstudio signs in with
    /// e-mail and password. Cancel, or a sign-in that fails, leaves everything as it was.
    /// </summary>
    public class AuthorisationDialog : DialogBase
    {
        public enum ActiveMode
        {
            Dropbox,
            Vlad,
            Facebook,
            Google,
            Instagram,
            LastFm,
            Unsplash,
            SmugMug,
            Flickr,
            OneDrive
        }

        /// <summary>
        /// The Last.fm token or the SmugMug request token that the Authorise step got, and the
        /// SmugMug or Flickr request secret. OK exchanges them for the access token.
        /// </summary>
        private string _request_token;
        private string _request_secret;

        private Label _description_label = new Label();
        private Button _authorise_button = new Button();
        private TextBox _url_edit = new TextBox();
        private Label _code_label = new Label();
        private TextBox _code_edit = new TextBox();
        private Label _email_label = new Label();
        private TextBox _email_edit = new TextBox();
        private Label _password_label = new Label();
        private TextBox _password_edit = new TextBox();
        private Button _ok_button = new Button();
        private Button _cancel_button = new Button();

        public AuthorisationDialog()
        {
            InitializeComponent();
        }

        public ActiveMode Mode { get; set; }
        public BackgroundSwitcherSettings Settings { get; set; }
        public BackgroundSwitcherConnectionSettings ConnectionSettings { get; set; }

        public LastFmAccessToken LastFmAccessToken { get; private set; }
        public SmugMugOAuthInfo SmugMugAccessToken { get; private set; }
        public FlickrOAuthInfo FlickrAccessToken { get; private set; }

        /// <summary>
        /// Asked for by the dialogs of older versions; never set, since those modes cancel.
        /// </summary>
        public FacebookAccessToken FacebookAccessToken { get; private set; }
        public InstagramAccessToken InstagramAccessToken { get; private set; }
        public string VladKeycode { get; private set; }
        public bool VladPremium { get; private set; }

        private void InitializeComponent()
        {
            SuspendLayout();
            ClientSize = new Size(480, 156);
            _description_label.SetBounds(8, 8, 464, 48);
            _authorise_button.SetBounds(8, 60, 120, 23);
            _url_edit.SetBounds(136, 61, 336, 20);
            _url_edit.ReadOnly = true;
            _code_label.SetBounds(8, 93, 120, 20);
            _code_edit.SetBounds(136, 90, 336, 20);
            _email_label.SetBounds(8, 63, 120, 20);
            _email_edit.SetBounds(136, 60, 336, 20);
            _password_label.SetBounds(8, 93, 120, 20);
            _password_edit.SetBounds(136, 90, 336, 20);
            _password_edit.UseSystemPasswordChar = true;
            _ok_button.SetBounds(316, 124, 75, 23);
            _cancel_button.SetBounds(397, 124, 75, 23);
            _cancel_button.DialogResult = DialogResult.Cancel;
            _authorise_button.Click += _authorise_button_Click;
            _ok_button.Click += _ok_button_Click;
            AcceptButton = _ok_button;
            CancelButton = _cancel_button;
            Controls.AddRange(new Control[] { _description_label, _authorise_button, _url_edit, _code_label, _code_edit,
                _email_label, _email_edit, _password_label, _password_edit, _ok_button, _cancel_button });
            ResumeLayout(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Facebook and Instagram are services of older versions that no longer sign anyone in.
            if (Mode == ActiveMode.Facebook || Mode == ActiveMode.Instagram)
            {
                DialogResult = DialogResult.Cancel;
                return;
            }

            bool vlad = Mode == ActiveMode.Vlad;
            Text = Resources.Authorisation;
            SetTextAndTooltip(_description_label, vlad ? Resources.EnterLoginCredentialsEmailPass : Resources.OauthDescription, null);
            SetTextAndTooltip(_authorise_button, Resources.AuthAuthoriseButtonText, Mode == ActiveMode.Flickr ? Resources.FlickrAuthorisationButtonTooltip : Resources.AuthAuthoriseButtonTooltip);
            SetTextAndTooltip(_code_label, Resources.AuthLabel, null);
            SetTextAndTooltip(_email_label, Resources.EmailLabel, null);
            SetTextAndTooltip(_password_label, Resources.Password, null);
            SetTextAndTooltip(_ok_button, Resources.OKButtonText, null);
            SetTextAndTooltip(_cancel_button, Resources.Cancel, null);
            foreach (Control control in new Control[] { _authorise_button, _url_edit, _code_label, _code_edit })
            {
                control.Visible = !vlad;
            }
            foreach (Control control in new Control[] { _email_label, _email_edit, _password_label, _password_edit })
            {
                control.Visible = vlad;
            }
        }

        private IWebProxy Proxy
        {
            get { return WebConnection.GetCustomProxy(ConnectionSettings); }
        }

        private void _authorise_button_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                _url_edit.Text = GetSignInUrl();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            LaunchURL(_url_edit.Text);
            _code_edit.Focus();
        }

        private void _ok_button_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                if (SignIn())
                {
                    DialogResult = DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private string GetSignInUrl()
        {
            switch (Mode)
            {
                case ActiveMode.Dropbox:
                    using (Dropbox dropbox = new Dropbox(null, Proxy))
                    {
                        return dropbox.GetAuthUrl();
                    }
                case ActiveMode.Google:
                    using (Google google = new Google(Proxy))
                    {
                        return google.GetAuthUrl();
                    }
                case ActiveMode.Unsplash:
                    using (Unsplash unsplash = new Unsplash(Proxy))
                    {
                        return unsplash.GetAuthUrl();
                    }
                case ActiveMode.LastFm:
                    // The token is authorised on the sign-in page and then exchanged for a session.
                    using (LastFm fm = new LastFm(Proxy))
                    {
                        _request_token = fm.GetAuthToken();
                        return fm.GetLoginUrl() + "&token=" + Uri.EscapeDataString(_request_token);
                    }
                case ActiveMode.Flickr:
                    using (Flickr flickr = new Flickr(Proxy))
                    {
                        Pair<string, string> login = flickr.OAuthGetLoginURL();
                        _request_secret = login.Second;
                        return login.First;
                    }
                case ActiveMode.OneDrive:
                    return new OneDrive(null, Proxy).GetAuthUrl();
                default:
                    using (SmugMug smugmug = new SmugMug(null, Proxy))
                    {
                        Pair<string, string> tokens = smugmug.OAuthGetLoginTokens();
                        _request_token = tokens.First;
                        _request_secret = tokens.Second;
                        return string.Format(CultureInfo.InvariantCulture, URLsAndKeys.SmugMugOAuthAuthoriseURL, Uri.EscapeDataString(tokens.First));
                    }
            }
        }

        /// <summary>
        /// True once a usable token or keycode is stored. A missing entry or an empty token is
        /// told to the user; service errors come as exceptions.
        /// </summary>
        private bool SignIn()
        {
            string code = _code_edit.Text.Trim();
            if (Mode == ActiveMode.Vlad)
            {
                return VladSignIn(_email_edit.Text.Trim(), _password_edit.Text);
            }
            // Last.fm needs no code: the token from the Authorise step is exchanged once the user
            // has allowed it.
            if (Mode == ActiveMode.LastFm && code.Length == 0)
            {
                code = _request_token ?? string.Empty;
            }
            if (code.Length == 0)
            {
                MessageBox.Show(Resources.HaventEnteredAnAuthCode, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            bool signed_in;
            switch (Mode)
            {
                case ActiveMode.Dropbox:
                    using (Dropbox dropbox = new Dropbox(null, Proxy))
                    {
                        DropboxAuthInfo info = dropbox.GetTokenFromCode(code);
                        signed_in = !info.IsEmpty();
                        if (signed_in)
                        {
                            DropboxAuthStorer.Token = info;
                        }
                    }
                    break;
                case ActiveMode.Google:
                    using (Google google = new Google(Proxy))
                    {
                        GoogleAccessToken token = google.GetTokenFromCode(code);
                        signed_in = token.IsSet;
                        if (signed_in)
                        {
                            GoogleAuthStorer.Token = token;
                        }
                    }
                    break;
                case ActiveMode.Unsplash:
                    using (Unsplash unsplash = new Unsplash(Proxy))
                    {
                        UnsplashAuthInfo info = unsplash.GetTokenFromCode(code);
                        signed_in = !info.IsEmpty();
                        if (signed_in)
                        {
                            UnsplashAuthStorer.Token = info;
                        }
                    }
                    break;
                case ActiveMode.LastFm:
                    using (LastFm fm = new LastFm(Proxy))
                    {
                        LastFmAccessToken = fm.GetSession(code);
                        signed_in = LastFmAccessToken.IsSet;
                    }
                    break;
                case ActiveMode.Flickr:
                    // The parameters the browser ends at (oauth_token, oauth_verifier), also when
                    // the whole address is pasted.
                    using (Flickr flickr = new Flickr(Proxy))
                    {
                        FlickrAccessToken = flickr.OAuthGetAccess(code.Substring(code.IndexOf('?') + 1), _request_secret);
                        signed_in = !FlickrAccessToken.IsEmpty();
                    }
                    break;
                case ActiveMode.OneDrive:
                    {
                        OneDriveAccessToken token = new OneDrive(null, Proxy).GetTokenFromCode(code);
                        signed_in = !token.IsEmpty();
                        if (signed_in)
                        {
                            OneDriveAuthStorer.Token = token;
                        }
                    }
                    break;
                default:
                    using (SmugMug smugmug = new SmugMug(null, Proxy))
                    {
                        SmugMugAccessToken = smugmug.OAuthGetAccess(_request_token, _request_secret, code);
                        signed_in = !SmugMugAccessToken.IsEmpty();
                    }
                    if (signed_in)
                    {
                        // The account's own albums are listed by its nickname, which the token
                        // exchange does not give.
                        using (SmugMug smugmug = new SmugMug(SmugMugAccessToken, Proxy))
                        {
                            Triple<string, string, string> user = smugmug.GetUserInfo();
                            SmugMugAccessToken.Name = user.First;
                            SmugMugAccessToken.Nickname = user.Second;
                        }
                    }
                    break;
            }
            if (!signed_in)
            {
                MessageBox.Show(Resources.CheckTheCredentials, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return signed_in;
        }

        /// <summary>
        /// A keycode kept from a sign-in less than a day old is used again; otherwise the account's
        /// e-mail and password get a new one, which is kept. The account then says whether it is
        /// premium.
        /// </summary>
        private bool VladSignIn(string email, string password)
        {
            if (email.Length == 0 || password.Length == 0)
            {
                MessageBox.Show(Resources.EnterLoginCredentialsEmailPass, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            string keycode = VladUserTokens.FindUserToken(email, password);
            if (string.IsNullOrEmpty(keycode))
            {
                using (Vladstudio vlad = new Vladstudio(null, Proxy))
                {
                    keycode = vlad.GetKeycode(email, password);
                }
                if (string.IsNullOrEmpty(keycode))
                {
                    MessageBox.Show(Resources.InvalidUserCredentials, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                VladUserTokens.StoreSessionKey(email, password, keycode);
            }
            using (Vladstudio vlad = new Vladstudio(keycode, Proxy))
            {
                VladPremium = vlad.GetUserInfo().IsPremium;
            }
            VladKeycode = keycode;
            return true;
        }
    }
}
