/*
 * Lets the user choose one keyword filter for a Vladstudio picture set, returning the choice
 * through PictureSet. On load the dialog sets its localised texts and the site link, then fills
 * the keyword list from a live query. That query uses the credentials and proxy passed in through
 * Settings and ConnectionSettings, so both must be assigned before the dialog is shown. If the
 * query fails, the keyword panel and OK stay disabled until authorisation succeeds and the list is
 * fetched again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
	public partial class VladstudioDialog : DialogBase
	{
        #region Construction
        public VladstudioDialog ()
		{
            InitializeComponent();
		}
        #endregion

        #region Properties
        public VladPictureSet PictureSet
        {
            get { return _profile; }
            set { _profile = value; }
        }
        public BackgroundSwitcherSettings Settings
        {
            set { _settings = value; }
        }
        public BackgroundSwitcherConnectionSettings ConnectionSettings
        {
            set { _connection_settings = value; }
        }
        protected override string TopicURL
        {
            get { return Help.VladstudioDialog; }
        }
        #endregion

        #region Event handlers
        private void VladstudioDialog_Load(object sender, EventArgs e)
        {
            string language = Globals.UILanguage;
            if (language == "zh")
            {
                _auth_button.Height += 3;
            }
            Text = Resources.VladDialogTitle;
            SetTextAndTooltip(_auth_button, Resources.Authorisation);
            SetTextAndTooltip(_group_box, Resources.FilterWallpapersBelow);
            SetTextAndTooltip(_ok_button, Resources.OKButtonText);
            SetTextAndTooltip(_cancel_button, Resources.Cancel);
            SetTextAndTooltip(_keyword_label, Resources.Keyword);
            SetTextAndTooltip(_link, Resources.GoToX.FormatQuick(Vladstudio.Source));
            _link.Links.Add(0, _link.Text.Length, URLsAndKeys.VladstudioURL);
            // A label longer than 10 characters, not counting dots, drops the image, so a
            // 13-letter label shows text only; shorter labels keep the image, scaled.
            if (Resources.Authorisation.Replace(".", "").Length > 10)
            {
                _auth_button.Image = null;
            }
            else
            {
                _auth_button.Image = _auth_button.Image.GetScaledImage();
            }
            PopulateKeywordAndCategoryLists();
            // A saved keyword is reselected only if its text is non-empty; otherwise the index 0
            // chosen by PopulateKeywordAndCategoryLists stays selected.
            if (!string.IsNullOrEmpty(_profile.Keyword.KeyWord))
            {
                _keyword_combo.SelectedItem = _profile.Keyword;
            }
            CenterToParent();
        }
        private void _auth_button_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            AuthorisationDialog dlg = new AuthorisationDialog();
            dlg.Settings = _settings;
            dlg.ConnectionSettings = _connection_settings;
            dlg.Mode = AuthorisationDialog.ActiveMode.Vlad;
            // The new credentials reach the shared settings object only when the user presses OK.
            // The list is fetched again only if OK is disabled, which happens only after a failed
            // fetch.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                _settings.vladstudio_credentials = dlg.VladCredentials;
                if (!_ok_button.Enabled)
                {
                    PopulateKeywordAndCategoryLists();
                }
            }
            Cursor = Cursors.Default;
        }
        private void _link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchURL(e.Link.LinkData.ToString());
        }
        #endregion

        #region UI functions
        private void PopulateKeywordAndCategoryLists()
		{
            // Clearing first keeps a retry from adding duplicate entries. Index 0 is always the
            // all-keywords string rather than a VladKeyword, and GetKeyword depends on that.
            _keyword_combo.Items.Clear();
            try
            {
                using (Vladstudio vlad = new Vladstudio(_settings.vladstudio_credentials, WebConnection.GetCustomProxy(_connection_settings)))
                {
                    List<VladKeyword> keywords = vlad.GetKeywords();
                    _keyword_combo.Items.Add(Resources.AllKeywords);
                    foreach (var item in keywords)
                    {
                        _keyword_combo.Items.Add(item);
                    }
                    _keyword_combo.SelectedIndex = 0;
                }
                _keyword_panel.Enabled = true;
                _ok_button.Enabled = true;
            }
            catch (VladException ex)
            {
                // Only VladException is handled here; with the panel and OK disabled, the
                // authorisation button is the way to retry.
                _keyword_panel.Enabled = false;
                _ok_button.Enabled = false;
                MessageBox.Show(ex.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        private void _ok_button_Click(object sender, EventArgs e)
        {
            // A new set object is built rather than the current one edited; only Enabled and the
            // chosen keyword carry over.
            _profile = new VladPictureSet
            {
                Enabled = _profile.Enabled,
                Keyword = GetKeyword()
            };

            DialogResult = DialogResult.OK;
        }
        private VladKeyword GetKeyword()
        {
            // Index 0 holds the all-keywords string, so a default VladKeyword is stored in its
            // place.
            if (_keyword_combo.SelectedIndex == 0)
            {
                return new VladKeyword();
            }
            return _keyword_combo.SelectedItem as VladKeyword;
        }
        #endregion
    }
}
