/*
 * Lets the user choose which SmugMug photos to use. On load it checks the stored access token,
 * runs an authorisation dialog if that check fails, and then fills the combos from PhotoSet. The
 * two combos drive UpdatePanels, which shows or hides the user-name and album panels and shrinks
 * the window by their heights. Album mode fetches album titles into _album_combo and keeps the
 * matching SmugMugAlbum objects in _albums at the same indices. On OK the input is validated and a
 * new PhotoSet is built from the selections; ConnectionSettings, Settings and AccessToken are
 * meant to be set before the dialog is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using System.Drawing;

namespace BackgroundSwitcher
{
  public partial class SmugMugDialog : DialogBase
  {
    private BackgroundSwitcherConnectionSettings _connection_settings;

    private BackgroundSwitcherSettings _settings;

    private SmugMugPhotoSet _photoset = new SmugMugPhotoSet();
    public SmugMugPhotoSet PhotoSet
    {
      get { return _photoset; }
      set { _photoset = value; }
    }

    public BackgroundSwitcherConnectionSettings ConnectionSettings
    {
      set { _connection_settings = value; }
    }

    public BackgroundSwitcherSettings Settings
    {
      set { _settings = value; }
    }

    /// <summary>
    /// Parallel to the items of _album_combo: combo index i is _albums[i], and _ok_button_Click
    /// relies on that to turn the selected title back into an album.
    /// </summary>
    private List<SmugMugAlbum> _albums = new List<SmugMugAlbum>();

    /// <summary>
    /// Captured in Load after the texts are set and before any combo selection fires UpdatePanels,
    /// which subtracts the heights of hidden panels from it.
    /// </summary>
    private Size _original_size;

    private SmugMugOAuthInfo _token;
    public SmugMugOAuthInfo AccessToken
    {
      get{ return _token;}
      set{ _token = value;}
    }

    public SmugMugDialog()
    {
      InitializeComponent();
    }

    protected override string TopicURL { get { return Help.SmugMugDialog; } }

    private void SmugMugDialog_Load(object sender, EventArgs e)
    {
      bool access_granted = false;

      // The stored token is tried first; a SmugMugException from CheckAccess leaves access_granted
      // false, which falls through to authorisation.
      if (_token != null && !_token.IsEmpty())
      {
        Cursor = Cursors.WaitCursor;
        try
        {
          using (SmugMug mug = new SmugMug(_token, WebConnection.GetCustomProxy(_connection_settings)))
          {
            mug.CheckAccess();
            access_granted = true;
          }
        }
        catch (SmugMugException)
        { }

        // Reached after a swallowed SmugMugException too, so the wait cursor is cleared either
        // way.
        Cursor = Cursors.Default;
      }

      if (!access_granted)
      {
        // Ask for authorisation
        var auth_dlg = new AuthorisationDialog
                          {
                            Settings = _settings,
                            ConnectionSettings = _connection_settings,
                            Mode = AuthorisationDialog.ActiveMode.SmugMug
                          };
        if (auth_dlg.ShowDialog() == DialogResult.OK && auth_dlg.SmugMugAccessToken != null && ! auth_dlg.SmugMugAccessToken.IsEmpty())
          _token = auth_dlg.SmugMugAccessToken;
        else
        {
          // Closes the dialog as cancelled; returning here skips filling the controls.
          DialogResult = DialogResult.Cancel;
          return;
        }
      }

      _choose_combo.Items.Add(Resources.MyPhotos);
      _choose_combo.Items.Add(Resources.ModePerson);
      _mode_combo.Items.Add(Resources.Random);
      _mode_combo.Items.Add(Resources.PickAnAlbum);

      Text = Resources.SmugMugDialogTitle;
      SetTextAndTooltip(_choose_label, Resources.FlickrChooseLabel);
      SetTextAndTooltip(_album_label, Resources.AlbumLabel);
      SetTextAndTooltip(_username_label, Resources.UserNameLabel);
      SetTextAndTooltip(_url_label, URLsAndKeys.SmugMugSuffixLabel);
      SetTextAndTooltip(_mode_label, Resources.ModeLabel);
      SetTextAndTooltip(_ok_button, Resources.OKButtonText);
      SetTextAndTooltip(_cancel_button, Resources.Cancel);
      SetTextAndTooltip(_refresh_button, null, Resources.RefreshAlbumButtonTooltip);
      SetTextAndTooltip(_group_box, Resources.ChooseFromFacebook.Replace("Facebook", "SmugMug"));
      SetTextAndTooltip(_smugmug_link, Resources.SmugMugGotoLabel, Resources.HomepageLinkTooltip);
      _refresh_button.Image = _refresh_button.Image.GetScaledImage();
      _original_size = Size;

      _smugmug_link.Links.Add(0, _smugmug_link.Text.Length, URLsAndKeys.SmugMugURL);

      _username_edit.Text = PhotoSet.UserNickName;
      // A saved nickname selects the person item (index 1); an empty or null one selects own
      // photos (index 0).
      if (String.IsNullOrEmpty(PhotoSet.UserNickName))
        _choose_combo.SelectedIndex = 0;
      else
        _choose_combo.SelectedIndex = 1;

      switch (PhotoSet.Mode)
      {
      case (SmugMugMode.Random) :
          _mode_combo.SelectedIndex = 0;
          break;
      case (SmugMugMode.SpecificAlbum) :
          _mode_combo.SelectedIndex = 1;
          // The matching loop below needs _albums filled with the albums of the current choice.
          _refresh_button_Click(null, null);
          int index = 0;
          foreach (SmugMugAlbum album in _albums)
          {
            // If no album matches, the album combo stays unselected and OK validation will ask for
            // one.
            if (album == PhotoSet.Album)
            {
              _album_combo.SelectedIndex = index;
              break;
            }
            ++index;
          }
          break;
      default :
          _mode_combo.SelectedIndex = 0;
          break;
      }
      UpdatePanels();

      CenterToParent();
    }

    private void _mode_combo_SelectedIndexChanged(object sender, EventArgs e)
    {
      Cursor = Cursors.WaitCursor;
      // Index 1 is the pick-an-album item added in Load; switching to random leaves the last album
      // list in place.
      if (_mode_combo.SelectedIndex == 1 /* album */)
        PopulateAlbumList();
      UpdatePanels();
      Cursor = Cursors.Default;
    }

    private void _choose_combo_SelectedIndexChanged(object sender, EventArgs e)
    {
      UpdatePanels();
    }

    private void _smugmug_link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      LaunchURL(e.Link.LinkData.ToString());
    }

    private void UpdatePanels()
    {
      _album_panel.Visible = _mode_combo.SelectedIndex == 1 /* album */;
      // With no albums loaded, the panel stays visible but disabled.
      _album_panel.Enabled = _album_combo.Items.Count > 0;
      _refresh_button.Visible = _album_panel.Visible;
      _user_name_panel.Visible = _choose_combo.SelectedIndex == 1 /* person */;

      // Resize the window
      int height = _original_size.Height;
      // With the designer heights of 25 and 22, hiding both panels makes the window 47 pixels
      // shorter than _original_size.
      if (!_album_panel.Visible)
        height -= _album_panel.Height;
      if (!_user_name_panel.Visible)
        height -= _user_name_panel.Height;
      Width = _original_size.Width;
      Height = height;
    }

    private void _refresh_button_Click(object sender, EventArgs e)
    {
      Cursor = Cursors.WaitCursor;
      PopulateAlbumList();
      Cursor = Cursors.Default;

      UpdatePanels();
    }

    private void PopulateAlbumList()
    {
      _album_combo.Items.Clear();
      try
      {
        using (SmugMug mug = new SmugMug(_token, WebConnection.GetCustomProxy(_connection_settings)))
        {
          // Person mode lists that user's albums; otherwise an empty string is passed instead of a
          // nickname.
          if (_choose_combo.SelectedIndex == 1)
            _albums = mug.GetAlbums(_username_edit.Text);
          else
            _albums = mug.GetAlbums(string.Empty);

          foreach (var album in _albums)
          {
            _album_combo.Items.Add(album.Title);
          }
        }
      }
      catch (SmugMugException exception)
      {
        // The combo was already cleared, so after a failure the album panel is disabled and
        // validation blocks OK in album mode.
        MessageBox.Show(
          String.Format(CultureInfo.CurrentCulture, Resources.PhanfareUnableToGetAlbumList, Environment.NewLine, exception.Message),
          Resources.ApplicationTitle,
          MessageBoxButtons.OK,
          MessageBoxIcon.Information);
      }
    }

    private void _ok_button_Click(object sender, EventArgs e)
    {
      // The designer gives _ok_button DialogResult.OK, so a failed check must reset it to None to
      // keep the dialog open.
      if (ValidateUserInput())
      {
        // Only Enabled carries over; the fresh set drops any album or nickname left from an
        // earlier choice.
        bool enabled = PhotoSet.Enabled;
        PhotoSet = new SmugMugPhotoSet();
        PhotoSet.Enabled = enabled;
        switch (_mode_combo.SelectedIndex)
        {
          case 0 /* random */ :
            PhotoSet.Mode = SmugMugMode.Random;
            break;
          case 1 /* specific album */ :
            PhotoSet.Mode = SmugMugMode.SpecificAlbum;
            // The index is valid because validation rejects SelectedIndex below zero and _albums
            // follows the combo's order.
            PhotoSet.Album = _albums[_album_combo.SelectedIndex];
            break;
        }

        // For own photos UserNickName is left unset, which Load reads back as index 0.
        switch (_choose_combo.SelectedIndex)
        {
          case 1 /* person */:
            {
            PhotoSet.UserNickName = _username_edit.Text;
            break;
            }
        }

        DialogResult = DialogResult.OK;
      }
      else
        DialogResult = DialogResult.None;
    }

    private bool ValidateUserInput()
    {
      string error_message = String.Empty;

      if (_choose_combo.SelectedIndex == 1 && String.IsNullOrEmpty(_username_edit.Text))
        error_message = Resources.EnterUserNameToChoosePhotos;

      // Both checks run and this one overwrites the user-name message, so at most one message is
      // shown.
      if (_mode_combo.SelectedIndex == 1 && _album_combo.SelectedIndex < 0)
        error_message = Resources.ChooseAlbumFromList;

      if (String.IsNullOrEmpty(error_message))
        return true;

      MessageBox.Show(error_message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
      return false;
    }
  }
}
