/*
 * Lets the user choose which kind of last.fm list a photo set draws from, after making sure a
 * working session exists. On load it tries the stored token with a recent-tracks request; if that
 * fails, or no token is set, it opens AuthorisationDialog, and cancelling that closes this dialog
 * as cancelled. The combo box holds recent tracks at index 0 and top albums at index 1, and both
 * Load and the OK handler depend on that order. On OK the chosen type goes into a new PhotoSet,
 * and AccessToken holds any token obtained during authorisation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    public class LastFmDialog : DialogBase
    {
        BackgroundSwitcherConnectionSettings _connection_settings;
        LastFmAccessToken _token;
        LastFmPhotoSet _photoset = new LastFmPhotoSet();
        Size _original_size;
        BackgroundSwitcherSettings _settings;

        public LastFmDialog()
        {
            InitializeComponent();
        }

        public LastFmPhotoSet PhotoSet
        {
            get { return _photoset; }
            set { _photoset = value; }
        }
        public LastFmAccessToken AccessToken
        {
            get { return _token; }
            set { _token = value; }
        }
        /// <summary>
        /// Write-only; Load uses it for the proxy and passes it on to the authorisation dialog, so
        /// it needs to be set before the dialog is shown.
        /// </summary>
        public BackgroundSwitcherConnectionSettings ConnectionSettings
        {
            set { _connection_settings = value; }
        }
        public BackgroundSwitcherSettings Settings
        {
            set { _settings = value; }
        }

        protected override string TopicURL
        {
            get { return Help.LastFmDialog; }
        }

        private void LastFmDialog_Load(object sender, EventArgs e)
        {
            bool validated = false;

            // do some basic validation here, and if it fails, then spit out the permissions setting dialog
            if (_token != null && _token.IsSet)
            {
                this.Cursor = Cursors.WaitCursor;
                try
                {
                    // Any LastFmException from this test fetch leaves validated false, which leads
                    // to re-authorisation; the fetched photos are discarded.
                    using (LastFm fm = new LastFm(_token, WebConnection.GetCustomProxy(_connection_settings)))
                    {
                        List<LastFmPhoto> testphotos = fm.GetRecentTracks();
                        validated = true;
                    }
                }
                catch (LastFmException)
                {
                }
                this.Cursor = Cursors.Default;
            }

            if (!validated)
            {
                AuthorisationDialog dlg = new AuthorisationDialog();
                dlg.Settings = _settings;
                dlg.ConnectionSettings = _connection_settings;
                dlg.Mode = AuthorisationDialog.ActiveMode.LastFm;
                // Only an OK result that also carries a set token is accepted. Anything else
                // cancels this dialog and skips all the control setup below.
                if (dlg.ShowDialog() == DialogResult.OK &&
                    dlg.LastFmAccessToken != null && dlg.LastFmAccessToken.IsSet)
                {
                    _token = dlg.LastFmAccessToken;
                }
                else
                {
                    this.DialogResult = DialogResult.Cancel;
                    return;
                }
            }

            _original_size = this.Size;

            // initialize controls
            _source_combo.Items.Add(Resources.RecentTracks);
            // Index 1 maps to TopAlbums here, in the switch below and in _ok_button_Click.
            _source_combo.Items.Add(Resources.TopAlbums);

            this.Text = Resources.AddEditXPhotos.FormatQuick(LastFm.Source);

            SetTextAndTooltip(_source_label, Resources.ChooseFrom);
            SetTextAndTooltip(_ok_button, Resources.OKButtonText);
            SetTextAndTooltip(_cancel_button, Resources.Cancel);
            SetTextAndTooltip(_link, Resources.GoToX.FormatQuick("last.fm"), Resources.HomepageLinkTooltip);
            switch (Globals.UILanguage)
            {
                case "hu":
                    _source_combo.Left += 40;
                    break;
            }
            // The link spans the whole label text and carries the homepage URL as LinkData, which
            // _link_LinkClicked opens.
            _link.Links.Add(0, _link.Text.Length, URLsAndKeys.LastFmUrl);

            switch (PhotoSet.SearchType)
            {
                case LastFmSearchType.TopAlbums:
                    _source_combo.SelectedIndex = 1;
                    break;
                case LastFmSearchType.RecentTracks:
                default:
                    _source_combo.SelectedIndex = 0;
                    break;
            }

            UpdatePanels();

            CenterToParent();
        }

        private void _link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchURL(e.Link.LinkData.ToString());
        }

        private void _source_combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdatePanels();
        }

        private void UpdatePanels()
        {
            // no conditional controls right now
        }

        private void _ok_button_Click(object sender, EventArgs e)
        {
            if (ValidateUserInput())
            {
                bool enabled = PhotoSet.Enabled; // get this in case they were playing with the view
                // A fresh set is built, so only the chosen SearchType and the kept Enabled value
                // carry over.
                PhotoSet = new LastFmPhotoSet();
                PhotoSet.Enabled = enabled;

                // Any other index leaves the new set's default, RecentTracks.
                switch (_source_combo.SelectedIndex)
                {
                    case 0: PhotoSet.SearchType = LastFmSearchType.RecentTracks; break;
                    case 1: PhotoSet.SearchType = LastFmSearchType.TopAlbums; break;
                }

                this.DialogResult = DialogResult.OK;
            }
            else
            {
                // None keeps the dialog open.
                this.DialogResult = DialogResult.None;
            }
        }

        private bool ValidateUserInput()
        {
            return true;
        }

        /// <summary>
        /// Disposes the designer components before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout of the form and its controls. The texts assigned here are all
        /// overwritten in Load through SetTextAndTooltip and this.Text.
        /// </summary>
        private void InitializeComponent()
        {
            this._group_box = new System.Windows.Forms.GroupBox();
            this._flow_panel = new System.Windows.Forms.FlowLayoutPanel();
            this._source_panel = new System.Windows.Forms.Panel();
            this._source_combo = new System.Windows.Forms.ComboBox();
            this._source_label = new System.Windows.Forms.Label();
            this._ok_button = new System.Windows.Forms.Button();
            this._cancel_button = new System.Windows.Forms.Button();
            this._link = new System.Windows.Forms.LinkLabel();
            this._group_box.SuspendLayout();
            this._flow_panel.SuspendLayout();
            this._source_panel.SuspendLayout();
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
            this._group_box.Size = new System.Drawing.Size(398, 55);
            this._group_box.TabIndex = 1;
            this._group_box.TabStop = false;
            // 
            // _flow_panel
            // 
            this._flow_panel.AutoSize = true;
            this._flow_panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._flow_panel.Controls.Add(this._source_panel);
            this._flow_panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this._flow_panel.Location = new System.Drawing.Point(2, 19);
            this._flow_panel.Margin = new System.Windows.Forms.Padding(0);
            this._flow_panel.Name = "_flow_panel";
            this._flow_panel.Size = new System.Drawing.Size(393, 28);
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
            // _ok_button
            // 
            this._ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._ok_button.Location = new System.Drawing.Point(254, 66);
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
            this._cancel_button.Location = new System.Drawing.Point(332, 66);
            this._cancel_button.Name = "_cancel_button";
            this._cancel_button.Size = new System.Drawing.Size(75, 23);
            this._cancel_button.TabIndex = 3;
            this._cancel_button.Text = "###";
            // 
            // _link
            // 
            this._link.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._link.AutoSize = true;
            this._link.Location = new System.Drawing.Point(11, 69);
            this._link.Name = "_link";
            this._link.Size = new System.Drawing.Size(28, 13);
            this._link.TabIndex = 1;
            this._link.TabStop = true;
            this._link.Text = "###";
            this._link.VisitedLinkColor = System.Drawing.Color.Blue;
            this._link.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._link_LinkClicked);
            // 
            // LastFmDialog
            // 
            this.AcceptButton = this._ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancel_button;
            this.ClientSize = new System.Drawing.Size(415, 96);
            this.Controls.Add(this._link);
            this.Controls.Add(this._ok_button);
            this.Controls.Add(this._cancel_button);
            this.Controls.Add(this._group_box);
            this.Name = "LastFmDialog";
            this.ShowInTaskbar = false;
            this.Text = "###";
            this.Load += new System.EventHandler(this.LastFmDialog_Load);
            this._group_box.ResumeLayout(false);
            this._group_box.PerformLayout();
            this._flow_panel.ResumeLayout(false);
            this._source_panel.ResumeLayout(false);
            this._source_panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region Windows Form Designer generated code

        private IContainer components = null;
        private GroupBox _group_box;
        private Button _ok_button;
        private Button _cancel_button;
        private FlowLayoutPanel _flow_panel;
        private LinkLabel _link;
        private Panel _source_panel;
        private ComboBox _source_combo;
        private Label _source_label;
        #endregion
    }
}
