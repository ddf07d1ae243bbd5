/*
 * Lets the user choose which Facebook photos to use: their own photos, either at random or from
 * one album, or photos they are tagged in. On load it tests the stored access token with an album
 * request; if no token is set or the request throws, it shows an authorisation dialog and cancels
 * itself unless that dialog returns a usable token. The combo boxes' change handlers fetch the
 * album list, and UpdatePanels shows or hides the mode and album rows and shrinks the form to fit.
 * On OK the choices are written into a new PhotoSet that the caller reads back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    public class FacebookDialog : DialogBase
    {
        private IContainer components;
        private GroupBox _group_box;
        private Button _refresh_button;
        private Panel _album_panel;
        private ComboBox _album_combo;
        private Label _album_label;
        private ComboBox _mode_combo;
        private Label _mode_label;
        private Button _ok_button;
        private Button _cancel_button;
        /// <summary>
        /// Replaced by a new instance on OK, so a caller must read PhotoSet again after the dialog
        /// closes rather than keep the object it passed in.
        /// </summary>
        private FacebookPhotoSet _photoset = new FacebookPhotoSet();
        /// <summary>
        /// Kept in the same order as the album combo's items, so a combo index can be used directly
        /// as an index into this list.
        /// </summary>
        private List<FacebookAlbum> _albums = new List<FacebookAlbum>();

        private BackgroundSwitcherConnectionSettings _connection_settings;
        private FacebookAccessToken _token;

        private List<FacebookUser> _users = new List<FacebookUser>();
        private Panel _mode_panel;
        private FlowLayoutPanel _flow_panel;
        /// <summary>
        /// Form size taken in Load once the token is settled, before any combo index is set;
        /// UpdatePanels computes every height from it.
        /// </summary>
        private Size _original_size;
        private BackgroundSwitcherSettings _settings;
        private LinkLabel _link;
        private Panel _source_panel;
        private ComboBox _source_combo;
        private Label _source_label;

        public FacebookDialog()
        {
            InitializeComponent();
        }

        #region Properties

        public FacebookPhotoSet PhotoSet
        {
            get { return _photoset; }
            set { _photoset = value; }
        }

        public FacebookAccessToken AccessToken
        {
            get { return _token; }
            set { _token = value; }
        }

        public BackgroundSwitcherConnectionSettings ConnectionSettings
        {
            // Read in Load for the proxy and handed on to the authorisation dialog, so it should
            // be set before the dialog is shown.
            set { _connection_settings = value; }
        }

        public BackgroundSwitcherSettings Settings
        {
            set { _settings = value; }
        }

        protected override string TopicURL
        {
            get
            {
                return Help.FacebookDialog;
            }
        }

        #endregion

        private void FacebookDialog_Load(object sender, EventArgs e)
        {
            // First, check whether the stored token still works.

            bool worked = false;

            // A token that is missing or not set skips the test call and goes straight to
            // authorisation.
            if (_token != null && _token.IsSet)
            {
                Cursor = Cursors.WaitCursor;
                try
                {
                    // The album request serves only as a check that the token and proxy work; its
                    // result is discarded.
                    using (Facebook f = new Facebook(_token, WebConnection.GetCustomProxy(_connection_settings)))
                    {
                        f.GetAlbumsForUser(_token.UserId);
                        worked = true;
                    }
                }
                catch (FacebookException)
                {
                    // OK, it's not meant to be.
                }
                Cursor = Cursors.Default;
            }

            if (!worked)
            {
                // OK, none of that worked, revert to showing an authorisation dialog...
                AuthorisationDialog ad = new AuthorisationDialog();
                ad.Settings = _settings;
                ad.ConnectionSettings = _connection_settings;
                ad.Mode = AuthorisationDialog.ActiveMode.Facebook;
                if (ad.ShowDialog() == DialogResult.OK)
                {
                    // An OK result with no usable token is treated like a cancel.
                    if (ad.FacebookAccessToken != null && ad.FacebookAccessToken.IsSet)
                        _token = ad.FacebookAccessToken;
                    else
                    {
                        DialogResult = DialogResult.Cancel;
                        return;
                    }
                }
                else
                {
                    DialogResult = DialogResult.Cancel;
                    return;
                }
            }

            // Initialise things
            _original_size = this.Size;

            //
            // Source panel
            //

            _source_combo.Items.Add(Resources.MyPhotos);
            _source_combo.Items.Add(Resources.PhotosOfMe);

            //
            // Mode panel
            //

            _mode_combo.Items.Add (Resources.Random);
            _mode_combo.Items.Add(Resources.PickAnAlbum);

            // Setting the index fires _mode_combo_SelectedIndexChanged, which calls UpdatePanels;
            // this relies on _original_size having been set above.
            _mode_combo.SelectedIndex = 0;

            // Text from resources

            this.Text = Extensions.FormatQuick(Resources.AddEditXPhotos, Facebook.Source);
            SetTextAndTooltip(_source_label, Resources.ChooseFrom, null);
            SetTextAndTooltip(_album_label, Resources.AlbumLabel, null);
            SetTextAndTooltip(_mode_label, Resources.ModeLabel, null);
            SetTextAndTooltip(_ok_button, Resources.OKButtonText, null);
            SetTextAndTooltip(_cancel_button, Resources.Cancel, null);
            SetTextAndTooltip(_refresh_button, null, Resources.RefreshText);
            SetTextAndTooltip(_group_box, Resources.ChooseFromFacebook, null);
            SetTextAndTooltip(_link, Extensions.FormatQuick(Resources.GoToX, "facebook.com"), Resources.HomepageLinkTooltip);

            // The link spans the whole text, and its LinkData is the URL that _link_LinkClicked
            // launches.
            _link.Links.Add(0, _link.Text.Length, URLsAndKeys.FacebookURL);

            // Now select the current settings
            switch (PhotoSet.Source)
            {
                case FacebookSource.TaggedWithMe:
                    // Setting the source index fires _source_combo_SelectedIndexChanged, which
                    // calls UpdatePanels.
                    _source_combo.SelectedIndex = 1;
                    break;
                case FacebookSource.Mine:
                default:
                    _source_combo.SelectedIndex = 0;
                    // Runs after the source index is 0, so the album list fetched when ChooseAlbum
                    // changes the mode goes through the "Mine" path.
                    ChooseAlbum();
                    break;
            }

            // Show or hide panels
            UpdatePanels();
            CenterToParent();
        }

        /// <summary>
        /// Selecting mode 1 fires _mode_combo_SelectedIndexChanged, which fills _albums and the
        /// album combo before the loop below searches them. If no album matches, the album combo
        /// stays unselected and ValidateUserInput will ask for one on OK.
        /// </summary>
        private void ChooseAlbum()
        {
            if (PhotoSet.Mode == FacebookMode.SpecificAlbum)
            {
                _mode_combo.SelectedIndex = 1;
                for (int i = 0; i < _albums.Count; i++)
                {
                    if (PhotoSet.Album == _albums[i])
                    {
                        _album_combo.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        private void _mode_combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;

            // Index 1 is "pick an album"; the list is fetched again each time this mode is chosen.
            if (_mode_combo.SelectedIndex == 1)
            {
                PopulateAlbumList();
            }
            UpdatePanels();

            Cursor = Cursors.Default;
        }

        private void _source_combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;

            // Albums are fetched only for the user's own photos in album mode; other combinations
            // only change which panels show.
            if (_mode_combo.SelectedIndex == 1 && _source_combo.SelectedIndex == 0)
            {
                PopulateAlbumList();
            }

            UpdatePanels();

            Cursor = Cursors.Default;
        }

        #region Event handlers

        private void _link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchURL(e.Link.LinkData.ToString());
        }

        #endregion

        private void UpdatePanels()
        {
            // Visible reads false until the form is shown, so the height below goes by these, not
            // by it.
            bool mode = (_source_combo.SelectedIndex == 0);
            bool album = (_mode_combo.SelectedIndex == 1 && _source_combo.SelectedIndex == 0);
            // Mode panel is only shown when viewing your own photos
            _mode_panel.Visible = mode;

            // Album panel
            _album_panel.Visible = album;
            // With no albums loaded, for example after a failed fetch, the album row shows but
            // cannot be used.
            _album_panel.Enabled = (_album_combo.Items.Count > 0);
            _refresh_button.Visible = album;

            // Set the height
            int new_height = _original_size.Height;
            // The designer heights are 26 for the mode panel and 24 for the album panel. Tagged
            // photos hide both, so the form height becomes the original minus 50; own photos at
            // random hide only the album row, minus 24; own photos from an album keep the original
            // height.
            if (!mode)
                new_height -= _mode_panel.Height;
            if (!album)
                new_height -= _album_panel.Height;

            // The width is reset too, so any width change the user made is undone on each update.
            this.Width = _original_size.Width;
            this.Height = new_height;
        }

        private void _refresh_button_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;

            PopulateAlbumList();
            UpdatePanels();

            Cursor = Cursors.Default;
        }

        private void PopulateAlbumList()
        {
            // Cleared before the request, so if it throws the combo is left empty while _albums
            // keeps its previous contents.
            _album_combo.Items.Clear();
            try
            {
                using (Facebook f = new Facebook(this.AccessToken, WebConnection.GetCustomProxy(_connection_settings)))
                {
                    string user_id = this.AccessToken.UserId;
                    // The albums of the user the token belongs to; _albums is replaced only when
                    // this call returns.
                    _albums = f.GetAlbumsForUser(user_id);
                    foreach (FacebookAlbum album in _albums)
                    {
                        // Each entry reads as title and size in brackets, for example "Holiday
                        // (12)", formatted with the invariant culture.
                        _album_combo.Items.Add(string.Format(CultureInfo.InvariantCulture, "{0} ({1})", album.Title, album.Size));
                    }
                }
            }
            catch (FacebookException fe)
            {
                // Facebook errors are shown to the user and not rethrown, so callers see an empty
                // album list instead of an exception.
                MessageBox.Show(fe.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void _ok_button_Click(object sender, EventArgs e)
        {
            // The OK button's designer DialogResult would close the form, so a failed check sets
            // DialogResult to None to keep it open.
            if (ValidateUserInput())
            {
                // Only the Enabled flag carries over from the old set; every other field is
                // rebuilt from the controls.
                bool enabled = PhotoSet.Enabled;
                PhotoSet = new FacebookPhotoSet();
                PhotoSet.Enabled = enabled;

                switch (_source_combo.SelectedIndex)
                {
                    case 0:
                        PhotoSet.Source = FacebookSource.Mine;
                        if (_mode_combo.SelectedIndex == 1)
                        {
                            PhotoSet.Mode = FacebookMode.SpecificAlbum;
                            // ValidateUserInput has ensured an album is selected, and the combo
                            // and _albums share the same order, so this index picks the album
                            // shown.
                            PhotoSet.Album = _albums[_album_combo.SelectedIndex];
                        }
                        break;
                    case 1:
                        PhotoSet.Source = FacebookSource.TaggedWithMe;
                        break;
                }
                this.DialogResult = DialogResult.OK;
            }
            else
                DialogResult = DialogResult.None;
        }

        private bool ValidateUserInput()
        {
            string msg = string.Empty;

            // The album check applies only while the album row is visible, that is, for the user's
            // own photos in album mode.
            if (_album_panel.Visible && _album_combo.SelectedIndex < 0)
                msg = Resources.ChooseAlbumFromList;

            if (string.IsNullOrEmpty(msg))
                return true;
            MessageBox.Show(msg, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._group_box = new System.Windows.Forms.GroupBox();
            this._flow_panel = new System.Windows.Forms.FlowLayoutPanel();
            this._source_panel = new System.Windows.Forms.Panel();
            this._source_combo = new System.Windows.Forms.ComboBox();
            this._source_label = new System.Windows.Forms.Label();
            this._mode_panel = new System.Windows.Forms.Panel();
            this._mode_label = new System.Windows.Forms.Label();
            this._mode_combo = new System.Windows.Forms.ComboBox();
            this._refresh_button = new System.Windows.Forms.Button();
            this._album_panel = new System.Windows.Forms.Panel();
            this._album_combo = new System.Windows.Forms.ComboBox();
            this._album_label = new System.Windows.Forms.Label();
            this._ok_button = new System.Windows.Forms.Button();
            this._cancel_button = new System.Windows.Forms.Button();
            this._link = new System.Windows.Forms.LinkLabel();
            this._group_box.SuspendLayout();
            this._flow_panel.SuspendLayout();
            this._source_panel.SuspendLayout();
            this._mode_panel.SuspendLayout();
            this._album_panel.SuspendLayout();
            this.SuspendLayout();
            //
            // _group_box
            //
            this._group_box.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._group_box.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._group_box.Controls.Add(this._flow_panel);
            this._group_box.Location = new System.Drawing.Point(8, 3);
            this._group_box.Name = "_group_box";
            this._group_box.Size = new System.Drawing.Size(398, 109);
            this._group_box.TabIndex = 1;
            this._group_box.TabStop = false;
            this._group_box.Text = "###";
            //
            // _flow_panel
            //
            this._flow_panel.AutoSize = true;
            this._flow_panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._flow_panel.Controls.Add(this._source_panel);
            this._flow_panel.Controls.Add(this._mode_panel);
            this._flow_panel.Controls.Add(this._album_panel);
            this._flow_panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this._flow_panel.Location = new System.Drawing.Point(2, 19);
            this._flow_panel.Margin = new System.Windows.Forms.Padding(0);
            this._flow_panel.Name = "_flow_panel";
            this._flow_panel.Size = new System.Drawing.Size(393, 82);
            this._flow_panel.TabIndex = 0;
            //
            // _source_panel
            //
            this._source_panel.Controls.Add(this._source_combo);
            this._source_panel.Controls.Add(this._source_label);
            this._source_panel.Location = new System.Drawing.Point(1, 1);
            this._source_panel.Margin = new System.Windows.Forms.Padding(1);
            this._source_panel.Name = "_source_panel";
            this._source_panel.Size = new System.Drawing.Size(391, 26);
            this._source_panel.TabIndex = 0;
            //
            // _source_combo
            //
            this._source_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._source_combo.FormattingEnabled = true;
            this._source_combo.Location = new System.Drawing.Point(95, 2);
            this._source_combo.Name = "_source_combo";
            this._source_combo.Size = new System.Drawing.Size(241, 21);
            this._source_combo.TabIndex = 0;
            this._source_combo.SelectedIndexChanged += new System.EventHandler(this._source_combo_SelectedIndexChanged);
            //
            // _source_label
            //
            this._source_label.AutoSize = true;
            this._source_label.Location = new System.Drawing.Point(6, 5);
            this._source_label.Name = "_source_label";
            this._source_label.Size = new System.Drawing.Size(28, 13);
            this._source_label.TabIndex = 8;
            this._source_label.Text = "###";
            //
            // _mode_panel
            //
            this._mode_panel.Controls.Add(this._mode_label);
            this._mode_panel.Controls.Add(this._mode_combo);
            this._mode_panel.Controls.Add(this._refresh_button);
            this._mode_panel.Location = new System.Drawing.Point(1, 29);
            this._mode_panel.Margin = new System.Windows.Forms.Padding(1);
            this._mode_panel.Name = "_mode_panel";
            this._mode_panel.Size = new System.Drawing.Size(391, 26);
            this._mode_panel.TabIndex = 2;
            //
            // _mode_label
            //
            this._mode_label.AutoSize = true;
            this._mode_label.Location = new System.Drawing.Point(6, 5);
            this._mode_label.Name = "_mode_label";
            this._mode_label.Size = new System.Drawing.Size(28, 13);
            this._mode_label.TabIndex = 6;
            this._mode_label.Text = "###";
            //
            // _mode_combo
            //
            this._mode_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._mode_combo.FormattingEnabled = true;
            this._mode_combo.Location = new System.Drawing.Point(95, 2);
            this._mode_combo.Name = "_mode_combo";
            this._mode_combo.Size = new System.Drawing.Size(241, 21);
            this._mode_combo.TabIndex = 2;
            this._mode_combo.SelectedIndexChanged += new System.EventHandler(this._mode_combo_SelectedIndexChanged);
            //
            // _refresh_button
            //
            this._refresh_button.Image = global::BackgroundSwitcher.Images.refresh;
            this._refresh_button.Location = new System.Drawing.Point(338, 0);
            this._refresh_button.Name = "_refresh_button";
            this._refresh_button.Size = new System.Drawing.Size(28, 24);
            this._refresh_button.TabIndex = 3;
            this._refresh_button.UseVisualStyleBackColor = true;
            this._refresh_button.Click += new System.EventHandler(this._refresh_button_Click);
            //
            // _album_panel
            //
            this._album_panel.Controls.Add(this._album_combo);
            this._album_panel.Controls.Add(this._album_label);
            this._album_panel.Location = new System.Drawing.Point(1, 57);
            this._album_panel.Margin = new System.Windows.Forms.Padding(1);
            this._album_panel.Name = "_album_panel";
            this._album_panel.Size = new System.Drawing.Size(391, 24);
            this._album_panel.TabIndex = 3;
            //
            // _album_combo
            //
            this._album_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._album_combo.FormattingEnabled = true;
            this._album_combo.Location = new System.Drawing.Point(95, 0);
            this._album_combo.Name = "_album_combo";
            this._album_combo.Size = new System.Drawing.Size(241, 21);
            this._album_combo.TabIndex = 0;
            //
            // _album_label
            //
            this._album_label.AutoSize = true;
            this._album_label.Location = new System.Drawing.Point(6, 3);
            this._album_label.Name = "_album_label";
            this._album_label.Size = new System.Drawing.Size(28, 13);
            this._album_label.TabIndex = 8;
            this._album_label.Text = "###";
            //
            // _ok_button
            //
            this._ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._ok_button.Location = new System.Drawing.Point(254, 120);
            this._ok_button.Name = "_ok_button";
            this._ok_button.Size = new System.Drawing.Size(75, 23);
            this._ok_button.TabIndex = 2;
            this._ok_button.Text = "###";
            this._ok_button.Click += new System.EventHandler(this._ok_button_Click);
            //
            // _cancel_button
            //
            this._cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._cancel_button.Location = new System.Drawing.Point(332, 120);
            this._cancel_button.Name = "_cancel_button";
            this._cancel_button.Size = new System.Drawing.Size(75, 23);
            this._cancel_button.TabIndex = 3;
            this._cancel_button.Text = "###";
            //
            // _link
            //
            this._link.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._link.AutoSize = true;
            this._link.Location = new System.Drawing.Point(11, 123);
            this._link.Name = "_link";
            this._link.Size = new System.Drawing.Size(28, 13);
            this._link.TabIndex = 1;
            this._link.TabStop = true;
            this._link.Text = "###";
            this._link.VisitedLinkColor = System.Drawing.Color.Blue;
            this._link.LinkClicked += new LinkLabelLinkClickedEventHandler(this._link_LinkClicked);
            //
            // FacebookDialog
            //
            this.AcceptButton = this._ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancel_button;
            this.ClientSize = new System.Drawing.Size(415, 150);
            this.Controls.Add(this._link);
            this.Controls.Add(this._ok_button);
            this.Controls.Add(this._cancel_button);
            this.Controls.Add(this._group_box);
            this.Name = "FacebookDialog";
            this.ShowInTaskbar = false;
            this.Text = "###";
            this.Load += new System.EventHandler(this.FacebookDialog_Load);
            this._group_box.ResumeLayout(false);
            this._group_box.PerformLayout();
            this._flow_panel.ResumeLayout(false);
            this._source_panel.ResumeLayout(false);
            this._source_panel.PerformLayout();
            this._mode_panel.ResumeLayout(false);
            this._mode_panel.PerformLayout();
            this._album_panel.ResumeLayout(false);
            this._album_panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
