/*
 * Lets the user choose which Instagram photos to show and returns the choice as an InstagramSet in
 * PhotoSet. On load it checks the stored access token against the API. When that check fails, or
 * no token is set, it runs AuthorisationDialog, and cancelling there closes this dialog with
 * Cancel. Labels, combo and size are set up only after a token is in hand, and the OK handler
 * builds a new InstagramSet from the combo while keeping the previous Enabled flag.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace BackgroundSwitcher
{
    public class InstagramDialog : DialogBase
    {
        InstagramSet                    _photoset = new InstagramSet();
        BackgroundSwitcherConnectionSettings _connection_settings;
        InstagramAccessToken            _token;
        Size                            _original_size;
        BackgroundSwitcherSettings           _settings;

        IContainer      components;
        LinkLabel       _link;
        Button          _ok_button;
        Button          _cancel_button;
        GroupBox        _group_box;
        FlowLayoutPanel _flow_panel;
        Panel           _source_panel;
        ComboBox        _source_combo;
        Label           _source_label;
        Panel           _tag_panel;
        Label           _tag_label;
        TextBox         _tag_edit;

        public InstagramDialog()
        {
            InitializeComponent();
        }

        public InstagramSet PhotoSet
        {
            get { return _photoset; }
            set { _photoset = value; }
        }

        public InstagramAccessToken AccessToken
        {
            get { return _token; }
            set { _token = value; }
        }

        /// <summary>
        /// Passed to GetCustomProxy and to AuthorisationDialog during Load, so it has to be set
        /// before the dialog is shown.
        /// </summary>
        public BackgroundSwitcherConnectionSettings ConnectionSettings
        {
            set { _connection_settings = value; }
        }

        /// <summary>
        /// Only forwarded to AuthorisationDialog during Load.
        /// </summary>
        public BackgroundSwitcherSettings Settings
        {
            set { _settings = value; }
        }

        protected override string TopicURL => Help.InstagramDialog;


        /// <summary>
        /// Only InstagramException from CheckAccess is caught, and it just leads to
        /// re-authorisation below. The wait cursor is restored in both outcomes.
        /// </summary>
        void
        InstagramDialog_Load(object sender, EventArgs e)
        {
            bool ok = false;
            if (_token != null && _token.IsSet == true)
            {
                this.Cursor = Cursors.WaitCursor;

                try
                {
                    using (Instagram instagram = new Instagram(_token, WebConnection.GetCustomProxy(_connection_settings)))
                    {
                        instagram.CheckAccess();
                        ok = true;
                    }
                }
                catch (InstagramException)
                {
                }

                this.Cursor = Cursors.Default;
            }

            if (ok == false)
            {
                AuthorisationDialog dlg = new AuthorisationDialog();
                dlg.Settings = _settings;
                dlg.ConnectionSettings = _connection_settings;
                dlg.Mode = AuthorisationDialog.ActiveMode.Instagram;
                // A token is accepted only when the user pressed OK and the returned token is
                // non-empty; otherwise Load stops here and the dialog closes as cancelled.
                if (dlg.ShowDialog() == DialogResult.OK && dlg.InstagramAccessToken != null && dlg.InstagramAccessToken.IsSet == true)
                {
                    _token = dlg.InstagramAccessToken;
                }
                else
                {
                    this.DialogResult = DialogResult.Cancel;
                    return;
                }
            }

            // Captured after authorisation and before UpdatePanels, so later resizes start from
            // the designer size and not from a shrunk one.
            _original_size = this.Size;

            _source_combo.Items.Add(Resources.MyPhotos);
            this.Text = Resources.AddEditXPhotos.FormatQuick(Instagram.Source);
            this.SetTextAndTooltip(_source_label, Resources.ChooseFrom, null);
            // The Facebook wording is reused here with the service name swapped in.
            this.SetTextAndTooltip(_group_box, Resources.ChooseFromFacebook.Replace("Facebook", "Instagram"), null);
            this.SetTextAndTooltip(_tag_label, Resources.Tag + ":", null);
            this.SetTextAndTooltip(_link, Resources.GoToX.FormatQuick("instagram.com"), Resources.HomepageLinkTooltip);
            this.SetTextAndTooltip(_ok_button, Resources.OKButtonText, null);
            this.SetTextAndTooltip(_cancel_button, Resources.Cancel, null);

            switch (Globals.UILanguage)
            {
                // For Hungarian the combo and tag box are moved 40 pixels to the right.
                case "hu":
                    _source_combo.Left += 40;
                    _tag_edit.Left += 40;
                    break;
                default:
                    break;
            }
            // The whole link text becomes one link, and its data is the URL that _link_LinkClicked
            // opens.
            _link.Links.Add(0, _link.Text.Length, URLsAndKeys.InstagramUrl);

            // Setting the index raises SelectedIndexChanged, which already calls UpdatePanels. The
            // second call does no harm, because it only sets visibility and size from fixed
            // values.
            _source_combo.SelectedIndex= 0;
            this.UpdatePanels();

            CenterToParent();
        }

        /// <summary>
        /// Shows the tag row only for combo index 4 and sizes the form from _original_size, taking
        /// off the tag panel height when the row is hidden. With the designer's 29-pixel panel, the
        /// form ends up 29 pixels shorter than its original height.
        /// </summary>
        void
        UpdatePanels()
        {
            _tag_panel.Visible = _source_combo.SelectedIndex == 4;
            int height = _original_size.Height;

            if (_tag_panel.Visible == false)
            {
                height -= _tag_panel.Height;
            }

            this.Width = _original_size.Width;
            this.Height = height;
        }

        void
        _link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            DialogBase.LaunchURL(e.Link.LinkData.ToString());
        }

        private void
        _source_combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdatePanels();
        }

        /// <summary>
        /// A tag with a space in it is refused. Setting DialogResult to None cancels the close that
        /// the OK button's own DialogResult would cause, so the dialog stays open for editing. The
        /// tag is trimmed first, so only inner spaces count.
        /// </summary>
        private void
        _ok_button_Click(object sender, EventArgs e)
        {
            if (_source_combo.SelectedIndex == 4)
            {
                string tag= _tag_edit.Text.Trim();
                if (tag.Contains(" "))
                {
                    MessageBox.Show(Resources.SingleTagWarning, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    this.DialogResult = DialogResult.None;
                    return;
                }
            }

            // PhotoSet is replaced rather than edited, so Enabled is copied across; without this a
            // disabled set would come back enabled through the new object's default.
            var enabled = this.PhotoSet.Enabled;
            this.PhotoSet = new InstagramSet();
            this.PhotoSet.Enabled = enabled;

            // Only index 0 maps to a source; any other index leaves the new set at its default of
            // MyFeed.
            switch (_source_combo.SelectedIndex)
            {
                case 0: this.PhotoSet.Source = InstagramSource.Mine;     break;
                default: break;
            }

            if (_source_combo.SelectedIndex == 4 && string.IsNullOrEmpty(_tag_edit.Text) == true)
            {
                this.PhotoSet.Source = InstagramSource.Mine;
            }
            this.DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void
        InitializeComponent()
        {
            _link = new LinkLabel();
            _ok_button = new Button();
            _cancel_button = new Button();
            _group_box = new GroupBox();
            _flow_panel = new FlowLayoutPanel();
            _source_panel = new Panel();
            _source_combo = new ComboBox();
            _source_label = new Label();
            _tag_panel = new Panel();
            _tag_edit = new TextBox();
            _tag_label = new Label();
            _group_box.SuspendLayout();
            _flow_panel.SuspendLayout();
            _source_panel.SuspendLayout();
            _tag_panel.SuspendLayout();
            this.SuspendLayout();

            _link.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            _link.AutoSize = true;
            _link.Location = new Point(11, 106);
            _link.Name = "_link";
            _link.Size = new Size(28, 13);
            _link.TabIndex = 5;
            _link.TabStop = true;
            _link.Text = "###";
            _link.VisitedLinkColor = Color.Blue;
            _link.LinkClicked += new LinkLabelLinkClickedEventHandler(_link_LinkClicked);

            _ok_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _ok_button.DialogResult = DialogResult.OK;
            _ok_button.FlatStyle = FlatStyle.System;
            _ok_button.Location = new Point(254, 103);
            _ok_button.Name = "_ok_button";
            _ok_button.Size = new Size(75, 23);
            _ok_button.TabIndex = 6;
            _ok_button.Text = "###";
            _ok_button.Click += new EventHandler(_ok_button_Click);

            _cancel_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancel_button.DialogResult = DialogResult.Cancel;
            _cancel_button.FlatStyle = FlatStyle.System;
            _cancel_button.Location = new Point(332, 103);
            _cancel_button.Name = "_cancel_button";
            _cancel_button.Size = new Size(75, 23);
            _cancel_button.TabIndex = 7;
            _cancel_button.Text = "###";

            _group_box.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _group_box.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _group_box.Controls.Add(_flow_panel);
            _group_box.Location = new Point(8, 5);
            _group_box.Name = "_group_box";
            _group_box.Size = new Size(398, 90);
            _group_box.TabIndex = 4;
            _group_box.TabStop = false;
            _group_box.Text = "###";

            _flow_panel.AutoSize = true;
            _flow_panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _flow_panel.Controls.Add(_source_panel);
            _flow_panel.Controls.Add(_tag_panel);
            _flow_panel.FlowDirection = FlowDirection.TopDown;
            _flow_panel.Location = new Point(2, 19);
            _flow_panel.Margin = new Padding(0);
            _flow_panel.Name = "_flow_panel";
            _flow_panel.Size = new Size(393, 59);
            _flow_panel.TabIndex = 0;

            _source_panel.Controls.Add(_source_combo);
            _source_panel.Controls.Add(_source_label);
            _source_panel.Location = new Point(1, 1);
            _source_panel.Margin = new Padding(1);
            _source_panel.Name = "_source_panel";
            _source_panel.Size = new Size(391, 26);
            _source_panel.TabIndex = 0;

            _source_combo.DropDownStyle = ComboBoxStyle.DropDownList;
            _source_combo.FormattingEnabled = true;
            _source_combo.Location = new Point(95, 2);
            _source_combo.Name = "_source_combo";
            _source_combo.Size = new Size(241, 21);
            _source_combo.TabIndex = 0;
            _source_combo.SelectedIndexChanged += new EventHandler(_source_combo_SelectedIndexChanged);

            _source_label.AutoSize = true;
            _source_label.Location = new Point(6, 5);
            _source_label.Name = "_source_label";
            _source_label.Size = new Size(28, 13);
            _source_label.TabIndex = 8;
            _source_label.Text = "###";

            _tag_panel.Controls.Add(_tag_edit);
            _tag_panel.Controls.Add(_tag_label);
            _tag_panel.Location = new Point(1, 29);
            _tag_panel.Margin = new Padding(1);
            _tag_panel.Name = "_tag_panel";
            _tag_panel.Size = new Size(391, 29);
            _tag_panel.TabIndex = 1;

            _tag_edit.Location = new Point(95, 4);
            _tag_edit.Name = "_tag_edit";
            _tag_edit.Size = new Size(241, 20);
            _tag_edit.TabIndex = 9;

            _tag_label.AutoSize = true;
            _tag_label.Location = new Point(6, 5);
            _tag_label.Name = "_tag_label";
            _tag_label.Size = new Size(28, 13);
            _tag_label.TabIndex = 8;
            _tag_label.Text = "###";

            this.AcceptButton = _ok_button;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = _cancel_button;
            this.ClientSize = new Size(415, 131);
            this.Controls.Add(_link);
            this.Controls.Add(_ok_button);
            this.Controls.Add(_cancel_button);
            this.Controls.Add(_group_box);
            this.Name = "InstagramDialog";
            this.Text = "###";
            this.Load += new EventHandler(InstagramDialog_Load);
            _group_box.ResumeLayout(false);
            _group_box.PerformLayout();
            _flow_panel.ResumeLayout(false);
            _source_panel.ResumeLayout(false);
            _source_panel.PerformLayout();
            _tag_panel.ResumeLayout(false);
            _tag_panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
