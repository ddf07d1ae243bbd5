/*
 * Lets the user pick one Google Photos source for a GoogleSet. Load puts the current choice into
 * the controls, and OK writes a fresh set back to PhotoSet. Load fills the source list, selects
 * the entry that matches PhotoSet, then checks Google access and opens the authorisation dialog
 * when the stored token fails. Load, UpdatePanels, the album button and OK all branch on the same
 * list positions, so they must be changed together. Each selection change clears the album choice
 * and resizes the form.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;

namespace BackgroundSwitcher
{
  public class GoogleDialog : DialogBase
  {
    /// <summary>
    /// Both input and output: Load reads it to preselect the controls, and OK replaces it with a
    /// new set that callers read afterwards.
    /// </summary>
    private GoogleSet _photoset = new GoogleSet();
    private BackgroundSwitcherConnectionSettings _connection_settings;
    private BackgroundSwitcherSettings _settings;
    /// <summary>
    /// Id of the chosen album; empty means none is chosen, which OK rejects for the two album
    /// sources.
    /// </summary>
    private string _albumId = string.Empty;
    /// <summary>
    /// Size of the form on load, used by UpdatePanels as the height with every optional panel
    /// shown.
    /// </summary>
    private Size _original_size;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.LinkLabel _link;
    private System.Windows.Forms.Button _ok_button;
    private System.Windows.Forms.Button _cancel_button;
    private System.Windows.Forms.GroupBox _group_box;
    private System.Windows.Forms.FlowLayoutPanel _flow_panel;
    private System.Windows.Forms.Panel _source_panel;
    private System.Windows.Forms.Panel _album_panel;
    private System.Windows.Forms.Panel _category_panel;
    private System.Windows.Forms.ComboBox _source_combo;
    private System.Windows.Forms.Label _source_label;
    private System.Windows.Forms.ComboBox _category_combo;
    private System.Windows.Forms.Button _album_button;
    private System.Windows.Forms.TextBox _album_edit;



    public GoogleDialog()
    {
      InitializeComponent();
    }

    public GoogleSet PhotoSet
    {
      get
      {
        return _photoset;
      }
      set
      {
        _photoset = value;
      }
    }

    public BackgroundSwitcherConnectionSettings ConnectionSettings
    {
      set
      {
        _connection_settings = value;
      }
    }

    public BackgroundSwitcherSettings Settings
    {
      set
      {
        _settings = value;
      }
    }

    protected override string TopicURL
    {
      get
      {
        return Help.GooglePhotosDialog;
      }
    }


    private void GoogleDialog_Load(object sender, EventArgs e)
    {
      // Captured before any SelectedIndex assignment below, because each one runs UpdatePanels,
      // which starts from this height.
      _original_size = this.Size;

      SetTextAndTooltip(_link, Resources.GoToX.FormatQuick("Google Photos"), Resources.HomepageLinkTooltip);

      SetTextAndTooltip(_source_label, Resources.ChooseFrom);
      SetTextAndTooltip(_ok_button, Resources.OKButtonText);
      SetTextAndTooltip(_cancel_button, Resources.Cancel);

      var language = Globals.UILanguage;
      // For Hungarian UI text the controls shift 40 pixels right, and the album panel and the form
      // widen by the same amount.
      if (language == "hu")
      {
        this._source_combo.Left += 40;
        this._album_edit.Left += 40;
        this._album_button.Left += 40;
        this._category_combo.Left += 40;

        this._album_panel.Width += 40;
        this.Width += 40;
      }


      // The format is filled with an empty string, and the double space left where the placeholder
      // stood is collapsed to one.
      _source_combo.Items.Add(string.Format(CultureInfo.CurrentCulture, Resources.NewestXPhotos, "").Replace("  ", " "));
      _source_combo.Items.Add(Resources.FlickrMeModeFavourites);
      _source_combo.Items.Add(Resources.PickAnAlbum);
      _source_combo.Items.Add(Resources.PickASharedAlbum);
      _source_combo.Items.Add(Resources.FromACategory);
      _source_combo.Items.Add(Resources.OneYearAgo);
      _source_combo.Items.Add(Resources.TwoYearsAgo);
      _source_combo.Items.Add(Resources.FiveYearsAgo);
      _source_combo.Items.Add(Resources.TenYearsAgo);
      // The order of these items fixes the indexes used throughout: 0 recent, 1 favourites, 2
      // album, 3 shared album, 4 category, and 5 to 8 the one, two, five and ten years ago
      // entries.
      _source_combo.SelectedIndex = 0;

      var categories = Enum.GetValues(typeof(GoogleCategory));
      foreach (var c in categories)
      {
        _category_combo.Items.Add(c.ToString());
      }
      _category_combo.SelectedIndex = 0;

      if (PhotoSet.Source == GoogleMode.Favourites)
        _source_combo.SelectedIndex = 1;

      if (PhotoSet.Source == GoogleMode.SpecificAlbum && PhotoSet.Album.IsSet)
      {
        // The index is set before the text because the change handler it raises clears _album_edit
        // and _albumId. An album source whose album is not set matches no branch here and keeps
        // index 0.
        _source_combo.SelectedIndex = 2;
        _album_edit.Text = PhotoSet.Album.Title;
        _albumId = PhotoSet.Album.AlbumID;
      }
      if (PhotoSet.Source == GoogleMode.SharedAlbum && PhotoSet.Album.IsSet)
      {
        _source_combo.SelectedIndex = 3;
        _album_edit.Text = PhotoSet.Album.Title;
        _albumId = PhotoSet.Album.AlbumID;
      }
      if (PhotoSet.Source == GoogleMode.Category)
      {
        _source_combo.SelectedIndex = 4;
        // Matches the stored category by name, ignoring case; if none matches, the first category
        // stays selected.
        for (int i = 0; i < _category_combo.Items.Count; i++)
        {
          if (string.Compare(_category_combo.Items[i].ToString(), PhotoSet.Category.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
          {
            _category_combo.SelectedIndex = i;
            break;
          }
        }
      }
      if (PhotoSet.Source == GoogleMode.AYearAgo)
        _source_combo.SelectedIndex = 5;
      else if (PhotoSet.Source == GoogleMode.TwoYearsAgo)
        _source_combo.SelectedIndex = 6;
      else if (PhotoSet.Source == GoogleMode.FiveYearsAgo)
        _source_combo.SelectedIndex = 7;
      else if (PhotoSet.Source == GoogleMode.TenYearsAgo)
        _source_combo.SelectedIndex = 8;


      Text = Resources.AddEditXPhotos.FormatQuick(Google.Source);

      // Make the link with the correct URLs.
      _link.Links.Add(0, _link.Text.Length, URLsAndKeys.GooglePhotosUrl);

      // Authenticate with Google
      // We need to do this because we need to see if there is anything to select from.
      bool is_authorised = false;
      // A stored token is tested with CheckAccess first; a GoogleException leaves is_authorised
      // false, so the authorisation dialog below is shown. A refreshed token is written back to
      // GoogleAuthStorer.
      if (GoogleAuthStorer.Token != null && GoogleAuthStorer.Token.IsSet)
      {
        Cursor = Cursors.WaitCursor;
        try
        {
          using (Google google = new Google(GoogleAuthStorer.Token, WebConnection.GetCustomProxy(_connection_settings)))
          {
            google.CheckAccess();
            is_authorised = true;
            if (google.TokenRefreshed)
              GoogleAuthStorer.Token = google.OauthInfo;
          }
        }
        catch (GoogleException)
        {
        }
        Cursor = Cursors.Default;
      }

      if (!is_authorised)
      {
        AuthorisationDialog auth_dialog = new AuthorisationDialog();
        auth_dialog.Settings = _settings;
        auth_dialog.ConnectionSettings = _connection_settings;
        auth_dialog.Mode = AuthorisationDialog.ActiveMode.Google;
        // Setting DialogResult during Load closes the dialog as cancelled when authorisation is
        // declined or still leaves no usable token.
        if (auth_dialog.ShowDialog() != DialogResult.OK || GoogleAuthStorer.Token == null || GoogleAuthStorer.Token.IsSet == false)
        {
          DialogResult = DialogResult.Cancel;
          return;
        }
      }

      UpdatePanels();
      CenterToParent();
    }

    private void UpdatePanels()
    {
      // Visible reads false until the form is shown, so the height below goes by these, not by it.
      bool album = _source_combo.SelectedIndex == 2 || _source_combo.SelectedIndex == 3;
      bool category = _source_combo.SelectedIndex == 4;
      _album_panel.Visible = album;
      _category_panel.Visible = category;

      // Example: with both optional panels 26 pixels high, an album source gives the original
      // height minus 26 for the hidden category panel, and recent photos gives minus 52.
      int h = _original_size.Height;
      if (!album)
        h = h - _album_panel.Height;

      if (!category)
        h = h - _category_panel.Height;

      Height = h;
    }

    private void _album_button_Click(object sender, EventArgs e)
    {
      Cursor = Cursors.WaitCursor;
      // Albums can only be listed with a valid token, so without one the user is told and nothing
      // is fetched.
      if (GoogleAuthStorer.Token == null || !GoogleAuthStorer.Token.IsSet)
      {
        MessageBox.Show(Resources.FlickrSetAuthorisationPlease, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        Cursor = Cursors.Default;
        return;
      }

      try
      {
        var albums = new List<GoogleAlbum>();
        using (Google google = new Google(GoogleAuthStorer.Token, WebConnection.GetCustomProxy(_connection_settings)))
        {
          // Index 2 lists the user's own albums, otherwise shared albums; the button sits in the
          // album panel, which is shown only for indexes 2 and 3.
          if (_source_combo.SelectedIndex == 2)
            albums.AddRange(google.GetAllAlbums());
          else
            albums.AddRange(google.GetAllSharedAlbums());
          if (google.TokenRefreshed)
            GoogleAuthStorer.Token = google.OauthInfo;
        }

        using (PhotoSetDialog dlg = new PhotoSetDialog(new ArrayList(albums)))
        {
          // The picker is seeded with the current id and title. Both are copied back only when it
          // closes with OK, so cancelling keeps the earlier choice.
          dlg.SetId = _albumId;
          dlg.SetTitle = _album_edit.Text;
          dlg.Text = Resources.PickAnAlbum;
          if (dlg.ShowDialog() == DialogResult.OK)
          {
            _albumId = dlg.SetId;
            _album_edit.Text = dlg.SetTitle;
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure while fetching or picking, not only a GoogleException, is shown as a message
        // and leaves the album choice unchanged.
        MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.FlickrError, ex.Message), Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      Cursor = Cursors.Default;
    }

    private void _ok_button_Click(object sender, EventArgs e)
    {
      if (_source_combo.SelectedIndex == 2 || _source_combo.SelectedIndex == 3)
      {
        // An album source needs an id. DialogResult.None keeps the dialog open.
        if (string.IsNullOrEmpty(_albumId))
        {
          MessageBox.Show(Resources.PickAnAlbum, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
          DialogResult = DialogResult.None;
          return;
        }
      }

      // Only Enabled is carried over; a new GoogleSet is built so that album or category values
      // from the previous source do not linger.
      var enabled = PhotoSet.Enabled;

      PhotoSet = new GoogleSet();

      PhotoSet.Enabled = enabled;
      if (_source_combo.SelectedIndex == 1)
      {
        PhotoSet.Source = GoogleMode.Favourites;
      }
      else if (_source_combo.SelectedIndex == 2)
      {
        PhotoSet.Source = GoogleMode.SpecificAlbum;
        PhotoSet.Album.AlbumID = _albumId;
        PhotoSet.Album.Title = _album_edit.Text;
      }
      else if (_source_combo.SelectedIndex == 3)
      {
        PhotoSet.Source = GoogleMode.SharedAlbum;
        PhotoSet.Album.AlbumID = _albumId;
        PhotoSet.Album.Title = _album_edit.Text;
      }
      else if (_source_combo.SelectedIndex == 4)
      {
        PhotoSet.Source = GoogleMode.Category;
        // Parses the combo text without regard to case; this works because the category items are
        // the enum names added on load.
        PhotoSet.Category = (GoogleCategory)Enum.Parse(typeof(GoogleCategory), _category_combo.Text, true);
      }
      else if (_source_combo.SelectedIndex == 5)
      {
        PhotoSet.Source = GoogleMode.AYearAgo;
      }
      else if (_source_combo.SelectedIndex == 6)
      {
        PhotoSet.Source = GoogleMode.TwoYearsAgo;
      }
      else if (_source_combo.SelectedIndex == 7)
      {
        PhotoSet.Source = GoogleMode.FiveYearsAgo;
      }
      else if (_source_combo.SelectedIndex == 8)
      {
        PhotoSet.Source = GoogleMode.TenYearsAgo;
      }
      else
      {
        // Index 0, and any index not matched above, maps to recent photos.
        PhotoSet.Source = GoogleMode.RecentPhotos;
      }

      // Setting DialogResult to OK closes the modal dialog.
      DialogResult = DialogResult.OK;
    }

    private void _link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // LinkData holds the URL that Load attached to the whole link text.
      DialogBase.LaunchURL(e.Link.LinkData.ToString());
    }

    private void _source_combo_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Runs on every selection change, including those Load makes, so an album chosen for one
      // source is never kept after switching to another.
      _album_edit.Text = string.Empty;
      _albumId = string.Empty;
      UpdatePanels();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
          components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this._link = new System.Windows.Forms.LinkLabel();
      this._ok_button = new System.Windows.Forms.Button();
      this._cancel_button = new System.Windows.Forms.Button();
      this._group_box = new System.Windows.Forms.GroupBox();
      this._flow_panel = new System.Windows.Forms.FlowLayoutPanel();
      this._source_panel = new System.Windows.Forms.Panel();
      this._source_combo = new System.Windows.Forms.ComboBox();
      this._source_label = new System.Windows.Forms.Label();
      this._album_panel = new System.Windows.Forms.Panel();
      this._album_button = new System.Windows.Forms.Button();
      this._album_edit = new System.Windows.Forms.TextBox();
      this._category_panel = new System.Windows.Forms.Panel();
      this._category_combo = new System.Windows.Forms.ComboBox();
      this._group_box.SuspendLayout();
      this._flow_panel.SuspendLayout();
      this._source_panel.SuspendLayout();
      this._album_panel.SuspendLayout();
      this._category_panel.SuspendLayout();
      this.SuspendLayout();
      // 
      // _link
      // 
      this._link.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this._link.AutoSize = true;
      this._link.Location = new System.Drawing.Point(11, 127);
      this._link.Name = "_link";
      this._link.Size = new System.Drawing.Size(28, 13);
      this._link.TabIndex = 8;
      this._link.TabStop = true;
      this._link.Text = "###";
      this._link.VisitedLinkColor = System.Drawing.Color.Blue;
      this._link.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._link_LinkClicked);
      // 
      // _ok_button
      // 
      this._ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this._ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this._ok_button.Location = new System.Drawing.Point(254, 124);
      this._ok_button.Name = "_ok_button";
      this._ok_button.Size = new System.Drawing.Size(75, 23);
      this._ok_button.TabIndex = 10;
      this._ok_button.Text = "###";
      this._ok_button.Click += new System.EventHandler(this._ok_button_Click);
      // 
      // _cancel_button
      // 
      this._cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this._cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this._cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this._cancel_button.Location = new System.Drawing.Point(332, 124);
      this._cancel_button.Name = "_cancel_button";
      this._cancel_button.Size = new System.Drawing.Size(75, 23);
      this._cancel_button.TabIndex = 11;
      this._cancel_button.Text = "###";
      // 
      // _group_box
      // 
      this._group_box.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this._group_box.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this._group_box.Controls.Add(this._flow_panel);
      this._group_box.Location = new System.Drawing.Point(8, 5);
      this._group_box.Name = "_group_box";
      this._group_box.Size = new System.Drawing.Size(398, 111);
      this._group_box.TabIndex = 9;
      this._group_box.TabStop = false;
      // 
      // _flow_panel
      // 
      this._flow_panel.AutoSize = true;
      this._flow_panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this._flow_panel.Controls.Add(this._source_panel);
      this._flow_panel.Controls.Add(this._album_panel);
      this._flow_panel.Controls.Add(this._category_panel);
      this._flow_panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
      this._flow_panel.Location = new System.Drawing.Point(2, 19);
      this._flow_panel.Margin = new System.Windows.Forms.Padding(0);
      this._flow_panel.Name = "_flow_panel";
      this._flow_panel.Size = new System.Drawing.Size(393, 84);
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
      // _album_panel
      // 
      this._album_panel.Controls.Add(this._album_button);
      this._album_panel.Controls.Add(this._album_edit);
      this._album_panel.Location = new System.Drawing.Point(1, 29);
      this._album_panel.Margin = new System.Windows.Forms.Padding(1);
      this._album_panel.Name = "_album_panel";
      this._album_panel.Size = new System.Drawing.Size(391, 26);
      this._album_panel.TabIndex = 1;
      // 
      // _album_button
      // 
      this._album_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this._album_button.Location = new System.Drawing.Point(351, 1);
      this._album_button.Name = "_album_button";
      this._album_button.Size = new System.Drawing.Size(24, 22);
      this._album_button.TabIndex = 12;
      this._album_button.Text = "...";
      this._album_button.Click += new System.EventHandler(this._album_button_Click);
      // 
      // _album_edit
      // 
      this._album_edit.Location = new System.Drawing.Point(95, 2);
      this._album_edit.Name = "_album_edit";
      this._album_edit.ReadOnly = true;
      this._album_edit.Size = new System.Drawing.Size(252, 20);
      this._album_edit.TabIndex = 11;
      // 
      // _category_panel
      // 
      this._category_panel.Controls.Add(this._category_combo);
      this._category_panel.Location = new System.Drawing.Point(1, 57);
      this._category_panel.Margin = new System.Windows.Forms.Padding(1);
      this._category_panel.Name = "_category_panel";
      this._category_panel.Size = new System.Drawing.Size(391, 26);
      this._category_panel.TabIndex = 2;
      // 
      // _category_combo
      // 
      this._category_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this._category_combo.FormattingEnabled = true;
      this._category_combo.Location = new System.Drawing.Point(95, 3);
      this._category_combo.Name = "_category_combo";
      this._category_combo.Size = new System.Drawing.Size(241, 21);
      this._category_combo.TabIndex = 1;
      // 
      // GoogleDialog
      // 
      this.AcceptButton = this._ok_button;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this._cancel_button;
      this.ClientSize = new System.Drawing.Size(415, 152);
      this.Controls.Add(this._link);
      this.Controls.Add(this._ok_button);
      this.Controls.Add(this._cancel_button);
      this.Controls.Add(this._group_box);
      this.Name = "GoogleDialog";
      this.ShowInTaskbar = false;
      this.Text = "###";
      this.Load += new System.EventHandler(this.GoogleDialog_Load);
      this._group_box.ResumeLayout(false);
      this._group_box.PerformLayout();
      this._flow_panel.ResumeLayout(false);
      this._source_panel.ResumeLayout(false);
      this._source_panel.PerformLayout();
      this._album_panel.ResumeLayout(false);
      this._album_panel.PerformLayout();
      this._category_panel.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
