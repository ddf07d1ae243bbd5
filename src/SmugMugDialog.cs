/*
 * Lets the user pick SmugMug photos either at random or from one chosen album, and returns the
 * choice through PhotoSet. The caller sets Settings, ConnectionSettings, AccessToken and PhotoSet
 * before showing the dialog. Load first checks the token and falls back to the authorisation
 * dialog; the album button then opens SmugMugFolders with the stored node id. OK rebuilds PhotoSet
 * from the combo index and the _albumId and _nodeId fields, which are the real selection. The
 * read-only text box only shows the album title.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BackgroundSwitcher {
    public class SmugMugDialog : DialogBase {
        private BackgroundSwitcherConnectionSettings _connection_settings;
        private BackgroundSwitcherSettings _settings;
        /// <summary>
        /// Form size taken in Load before the mode is applied; UpdatePanels resizes from this
        /// baseline so that repeated mode switches never shrink or grow the form cumulatively.
        /// </summary>
        private System.Drawing.Size _original_size;
        private SmugMugOAuthInfo _token;
        /// <summary>
        /// The album key and node id of the current choice; both are emptied whenever album mode is
        /// chosen afresh.
        /// </summary>
        private string _albumId;
        private string _nodeId;
        private IContainer components;
        private GroupBox _group_box;
        private Panel _album_panel;
        private Label _album_label;
        private ComboBox _mode_combo;
        private Label _mode_label;
        private ComboBox _choose_combo;
        private Label _choose_label;
        private Button _ok_button;
        private Button _cancel_button;
        private Panel panel1;
        private FlowLayoutPanel _flow_panel;
        private LinkLabel _smugmug_link;
        private Panel panel2;
        private Panel panel3;
        private Button _album_button;
        private TextBox _album_edit;
        private SmugMugPhotoSet _photoset = new SmugMugPhotoSet();

        public SmugMugDialog() {
            InitializeComponent();
        }

        public SmugMugPhotoSet PhotoSet {
            get { return _photoset; }
            set { _photoset = value; }
        }

        public BackgroundSwitcherConnectionSettings ConnectionSettings {
            set { _connection_settings = value; }
        }

        public BackgroundSwitcherSettings Settings {
            set { _settings = value; }
        }

        public SmugMugOAuthInfo AccessToken { 
            get { return _token; } 
            set { _token = value; } 
        }

        protected override string TopicURL {
            get { return Help.SmugMugDialog; }
        }

        /// <summary>
        /// Closing the dialog by setting DialogResult here means it is never shown when no usable
        /// token can be got. Only SmugMugException from the access check is caught; any other
        /// exception propagates.
        /// </summary>
        private void SmugMugDialog_Load(object sender, EventArgs e) {
            bool ok = false;
            if (_token != null && !_token.IsEmpty()) {
                Cursor = Cursors.WaitCursor;
                try { // to check the user's token
                    using (var smugmug = new SmugMug(_token, WebConnection.GetCustomProxy(_connection_settings))) {
                        smugmug.CheckAccess();
                        ok = true;
                    }
                } catch (SmugMugException) {
                }
                Cursor = Cursors.Default;
            }
            // Reached when there was no token or the check threw; the new token replaces _token
            // and is then readable through AccessToken.
            if (!ok) { // Oops, we must start over
                var auth_dlg = new AuthorisationDialog();
                auth_dlg.Settings = _settings;
                auth_dlg.ConnectionSettings = _connection_settings;
                auth_dlg.Mode = AuthorisationDialog.ActiveMode.SmugMug;
                if (auth_dlg.ShowDialog() == DialogResult.OK && auth_dlg.SmugMugAccessToken != null &&
                                !auth_dlg.SmugMugAccessToken.IsEmpty()) {
                    _token = auth_dlg.SmugMugAccessToken;
                } else {
                    DialogResult = DialogResult.Cancel;
                    return;
                }
            }
            _choose_combo.Items.Add(Resources.MyPhotos);
            _mode_combo.Items.Add(Resources.Random);
            _mode_combo.Items.Add(Resources.PickAnAlbum);
            Text = Resources.SmugMugDialogTitle;
            SetTextAndTooltip(_choose_label, Resources.FlickrChooseLabel, null);
            SetTextAndTooltip(_album_label, Resources.AlbumLabel, null);
            SetTextAndTooltip(_mode_label, Resources.ModeLabel, null);
            SetTextAndTooltip(_ok_button, Resources.OKButtonText, null);
            SetTextAndTooltip(_cancel_button, Resources.Cancel, null);
            // Reuses another resource string with one word replaced, rather than a separate
            // resource.
            SetTextAndTooltip(_group_box, Resources.ChooseFromFacebook.Replace("Facebook", "SmugMug"), null);
            SetTextAndTooltip(_smugmug_link, Resources.SmugMugGotoLabel, Resources.HomepageLinkTooltip);
            // Captured while the album panel is still in its designed layout, so this is the full
            // height including that panel.
            _original_size = Size;
            _smugmug_link.Links.Add(0, _smugmug_link.Text.Length, URLsAndKeys.SmugMugURL);
            _choose_combo.SelectedIndex = 0;
            switch (PhotoSet.Mode) {
                case SmugMugMode.Random: {
                        _mode_combo.SelectedIndex = 0;
                        break;
                    }
                // Setting index 1 raises _mode_combo_SelectedIndexChanged, which empties the album
                // fields, so the saved album must be restored after that line, not before.
                case SmugMugMode.SpecificAlbum: {
                        _mode_combo.SelectedIndex = 1;
                        _albumId = PhotoSet.Album.AlbumKey;
                        _nodeId = PhotoSet.Album.NodeID;
                        _album_edit.Text = PhotoSet.Album.Title;
                        break;
                    }
                default: _mode_combo.SelectedIndex = 0;
                    break;
            }
            switch (Globals.UILanguage) {
                case "pt": {
                        // Shift things to the right a bit
                        _choose_combo.Left += 40;
                        _mode_combo.Left += 40;
                        // The edit box narrows by the same 40 it moves, so its right edge stays at
                        // 116 + 241 = 357, left of the button at 361.
                        _album_edit.Left += 40;
                        _album_edit.Width -= 40;
                        Width += 40;
                        break;
                    }
            }
            UpdatePanels();
            CenterToParent();
        }

        /// <summary>
        /// Choosing album mode always starts from an empty album, so ValidateUserInput fails until
        /// one is picked with the album button.
        /// </summary>
        private void _mode_combo_SelectedIndexChanged(object sender, EventArgs e) {
            if (_mode_combo.SelectedIndex == 1) {
                _album_edit.Text = string.Empty;
                _albumId = string.Empty;
                _nodeId = string.Empty;
            }
            UpdatePanels();
        }

        /// <summary>
        /// Succeeds when the user-info request returns without throwing; any exception counts as
        /// failure and its message is shown only when show_error is set.
        /// </summary>
        private bool CheckUser(bool show_error = true) {
            try {
                using (var smugmug = new SmugMug(AccessToken, WebConnection.GetCustomProxy(_connection_settings))) {
                    smugmug.GetUserInfo(""); // use default username
                }
                return true;
            } catch (Exception ex) {
                if (show_error) {
                    MessageBox.Show(ex.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            return false;
        }

        private void _smugmug_link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            LaunchURL(e.Link.LinkData.ToString());
        }

        /// <summary>
        /// With the album panel 25 px high, a form whose baseline height is H becomes H - 25 in
        /// Random mode and H in album mode.
        /// </summary>
        private void UpdatePanels() {
            // Visible reads false until the form is shown, so the height goes by this, not by it.
            bool album = (_mode_combo.SelectedIndex == 1);
            _album_panel.Visible = album;
            int height = _original_size.Height;
            if (!album) { height -= _album_panel.Height; }
            Width = _original_size.Width;
            Height = height;
        }


        /// <summary>
        /// The button has no DialogResult of its own, so setting OK here is what closes the dialog.
        /// </summary>
        private void _ok_button_Click(object sender, EventArgs e) {
            if (ValidateUserInput()) {
                bool enabled = PhotoSet.Enabled;
                // A fresh set is built rather than edited, so only the fields of the chosen mode
                // are assigned here; Enabled is the one value carried over.
                PhotoSet = new SmugMugPhotoSet();
                PhotoSet.Enabled = enabled; // we may have disabled it ourselves
                switch (_mode_combo.SelectedIndex) {
                    case 0: PhotoSet.Mode = SmugMugMode.Random;
                        break;
                    case 1: PhotoSet.Mode = SmugMugMode.SpecificAlbum;
                        PhotoSet.Album = new SmugMugAlbum() {
                            Title = _album_edit.Text,
                            AlbumKey = _albumId,
                            NodeID = _nodeId
                        };
                        break;
                }
                DialogResult = DialogResult.OK;
            } else {
                // None keeps the dialog open.
                DialogResult = DialogResult.None;
            }
        }

        private bool ValidateUserInput() {
            string error_message = string.Empty;
            // Album mode is the only case that can fail: it needs a non-empty album key, whatever
            // the text box shows.
            if (_mode_combo.SelectedIndex == 1 && string.IsNullOrEmpty(_albumId)) {
                error_message = Resources.ChooseAlbumFromList;
            }
            if (string.IsNullOrEmpty(error_message)) {
                return true;
            } else {
                MessageBox.Show(error_message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }

        private void _album_button_Click(object sender, EventArgs e) {
            if (CheckUser(true)) {
                using (var folders = new SmugMugFolders()) {
                    // With a key but no node id, the node id is looked up so the browser can open
                    // near that album; a failed lookup leaves it empty and the browser starts at
                    // the top.
                    if (!string.IsNullOrEmpty(_albumId) && string.IsNullOrEmpty(_nodeId)) { // No nodeid, so fetch it
                        try {
                            using (var smugmug = new SmugMug(AccessToken, WebConnection.GetCustomProxy(_connection_settings))) {
                                var album = smugmug.GetAlbum(_albumId);
                                _nodeId = album.NodeID;
                            }
                        } catch (Exception) { // No action
                        }
                    }
                    folders.AuthInfo = AccessToken;
                    folders.SelectedNodeID = _nodeId;
                    // Cancelling the browser leaves the previous album fields untouched.
                    if (folders.ShowDialog() == DialogResult.OK) {
                        _album_edit.Text = folders.SelectedAlbum.Title;
                        _albumId = folders.SelectedAlbum.AlbumKey;
                        _nodeId = folders.SelectedAlbum.NodeID;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this._group_box = new GroupBox();
            this._flow_panel = new FlowLayoutPanel();
            this.panel3 = new Panel();
            this.panel2 = new Panel();
            this._choose_label = new Label();
            this._choose_combo = new ComboBox();
            this.panel1 = new Panel();
            this._mode_label = new Label();
            this._mode_combo = new ComboBox();
            this._album_panel = new Panel();
            this._album_button = new Button();
            this._album_edit = new TextBox();
            this._album_label = new Label();
            this._ok_button = new Button();
            this._cancel_button = new Button();
            this._smugmug_link = new LinkLabel();
            this._group_box.SuspendLayout();
            this._flow_panel.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this._album_panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _group_box
            // 
            this._group_box.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._group_box.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this._group_box.Controls.Add(this._flow_panel);
            this._group_box.Location = new Point(8, 3);
            this._group_box.Name = "_group_box";
            this._group_box.Size = new System.Drawing.Size(403, 111);
            this._group_box.TabIndex = 1;
            this._group_box.TabStop = false;
            // 
            // _flow_panel
            // 
            this._flow_panel.AutoSize = true;
            this._flow_panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this._flow_panel.Controls.Add(this.panel3);
            this._flow_panel.Controls.Add(this.panel2);
            this._flow_panel.Controls.Add(this.panel1);
            this._flow_panel.Controls.Add(this._album_panel);
            this._flow_panel.FlowDirection = FlowDirection.TopDown;
            this._flow_panel.Location = new Point(2, 15);
            this._flow_panel.Margin = new Padding(0);
            this._flow_panel.Name = "_flow_panel";
            this._flow_panel.Size = new System.Drawing.Size(396, 89);
            this._flow_panel.TabIndex = 3;
            // 
            // panel3
            // 
            this.panel3.AutoSize = true;
            this.panel3.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panel3.Location = new Point(1, 1);
            this.panel3.Margin = new Padding(1, 1, 1, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(0, 0);
            this.panel3.TabIndex = 10;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this._choose_label);
            this.panel2.Controls.Add(this._choose_combo);
            this.panel2.Location = new Point(1, 6);
            this.panel2.Margin = new Padding(1);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(394, 26);
            this.panel2.TabIndex = 0;
            // 
            // _choose_label
            // 
            this._choose_label.AutoSize = true;
            this._choose_label.Location = new Point(6, 5);
            this._choose_label.Name = "_choose_label";
            this._choose_label.Size = new System.Drawing.Size(28, 13);
            this._choose_label.TabIndex = 1;
            this._choose_label.Text = "###";
            // 
            // _choose_combo
            // 
            this._choose_combo.DropDownStyle = ComboBoxStyle.DropDownList;
            this._choose_combo.FormattingEnabled = true;
            this._choose_combo.Location = new Point(116, 2);
            this._choose_combo.Name = "_choose_combo";
            this._choose_combo.Size = new System.Drawing.Size(197, 21);
            this._choose_combo.TabIndex = 2;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this._mode_label);
            this.panel1.Controls.Add(this._mode_combo);
            this.panel1.Location = new Point(1, 34);
            this.panel1.Margin = new Padding(1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(394, 27);
            this.panel1.TabIndex = 3;
            // 
            // _mode_label
            // 
            this._mode_label.AutoSize = true;
            this._mode_label.Location = new Point(6, 5);
            this._mode_label.Name = "_mode_label";
            this._mode_label.Size = new System.Drawing.Size(28, 13);
            this._mode_label.TabIndex = 6;
            this._mode_label.Text = "###";
            // 
            // _mode_combo
            // 
            this._mode_combo.DropDownStyle = ComboBoxStyle.DropDownList;
            this._mode_combo.FormattingEnabled = true;
            this._mode_combo.Location = new Point(116, 2);
            this._mode_combo.Name = "_mode_combo";
            this._mode_combo.Size = new System.Drawing.Size(197, 21);
            this._mode_combo.TabIndex = 2;
            this._mode_combo.SelectedIndexChanged += new EventHandler(this._mode_combo_SelectedIndexChanged);
            // 
            // _album_panel
            // 
            this._album_panel.Controls.Add(this._album_button);
            this._album_panel.Controls.Add(this._album_edit);
            this._album_panel.Controls.Add(this._album_label);
            this._album_panel.Location = new Point(1, 63);
            this._album_panel.Margin = new Padding(1);
            this._album_panel.Name = "_album_panel";
            this._album_panel.Size = new System.Drawing.Size(394, 25);
            this._album_panel.TabIndex = 4;
            // 
            // _album_button
            // 
            this._album_button.FlatStyle = FlatStyle.System;
            this._album_button.Location = new Point(361, 0);
            this._album_button.Name = "_album_button";
            this._album_button.Size = new System.Drawing.Size(24, 22);
            this._album_button.TabIndex = 14;
            this._album_button.Text = "...";
            this._album_button.Click += new EventHandler(this._album_button_Click);
            // 
            // _album_edit
            // 
            this._album_edit.Location = new Point(116, 1);
            this._album_edit.Name = "_album_edit";
            this._album_edit.ReadOnly = true;
            this._album_edit.Size = new System.Drawing.Size(241, 20);
            this._album_edit.TabIndex = 13;
            // 
            // _album_label
            // 
            this._album_label.AutoSize = true;
            this._album_label.Location = new Point(6, 3);
            this._album_label.Name = "_album_label";
            this._album_label.Size = new System.Drawing.Size(28, 13);
            this._album_label.TabIndex = 8;
            this._album_label.Text = "###";
            // 
            // _ok_button
            // 
            this._ok_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._ok_button.FlatStyle = FlatStyle.System;
            this._ok_button.Location = new Point(259, 122);
            this._ok_button.Name = "_ok_button";
            this._ok_button.Size = new System.Drawing.Size(75, 23);
            this._ok_button.TabIndex = 5;
            this._ok_button.Text = "###";
            this._ok_button.Click += new EventHandler(this._ok_button_Click);
            // 
            // _cancel_button
            // 
            this._cancel_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._cancel_button.DialogResult = DialogResult.Cancel;
            this._cancel_button.FlatStyle = FlatStyle.System;
            this._cancel_button.Location = new Point(337, 122);
            this._cancel_button.Name = "_cancel_button";
            this._cancel_button.Size = new System.Drawing.Size(75, 23);
            this._cancel_button.TabIndex = 6;
            this._cancel_button.Text = "###";
            // 
            // _smugmug_link
            // 
            this._smugmug_link.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this._smugmug_link.AutoSize = true;
            this._smugmug_link.Location = new Point(11, 125);
            this._smugmug_link.Name = "_smugmug_link";
            this._smugmug_link.Size = new System.Drawing.Size(28, 13);
            this._smugmug_link.TabIndex = 4;
            this._smugmug_link.TabStop = true;
            this._smugmug_link.Text = "###";
            this._smugmug_link.VisitedLinkColor = Color.Blue;
            this._smugmug_link.LinkClicked += new LinkLabelLinkClickedEventHandler(this._smugmug_link_LinkClicked);
            // 
            // SmugMugDialog
            // 
            this.AcceptButton = this._ok_button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this._cancel_button;
            this.ClientSize = new System.Drawing.Size(420, 152);
            this.Controls.Add(this._smugmug_link);
            this.Controls.Add(this._ok_button);
            this.Controls.Add(this._cancel_button);
            this.Controls.Add(this._group_box);
            this.Name = "SmugMugDialog";
            this.ShowInTaskbar = false;
            this.Text = "###";
            this.Load += new EventHandler(this.SmugMugDialog_Load);
            this._group_box.ResumeLayout(false);
            this._group_box.PerformLayout();
            this._flow_panel.ResumeLayout(false);
            this._flow_panel.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this._album_panel.ResumeLayout(false);
            this._album_panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
