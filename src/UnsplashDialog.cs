/*
 * Lets the user choose which Unsplash photos a photo set draws from: newest, popular, a search
 * with a colour filter, or a named user's newest, popular, liked photos or one of their
 * collections. Load fills the three combo boxes in fixed orders, presets them from PhotoSet, and
 * checks or refreshes the stored OAuth token, showing the authorisation dialog if needed. Each
 * selection change calls UpdatePanels, which shows only the rows the choice needs and shrinks the
 * form to fit. The OK handler validates the input, then builds a new PhotoSet from the combo
 * indices. The item orders in Load, the index switches in Load and the OK handler, and the index
 * tests in UpdatePanels and ValidateUserInput must all stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    public partial class UnsplashDialog : DialogBase
    {
        /// <summary>
        /// Load reads this to preset the controls; the OK handler replaces it with a fresh
        /// instance, so callers should read it again after OK.
        /// </summary>
        private UnsplashPhotoSet _photoset = new UnsplashPhotoSet();
        public UnsplashPhotoSet PhotoSet
        {
            get => _photoset;
            set => _photoset = value;
        }

        /// <summary>
        /// The collection picked in the collection dialog or copied from PhotoSet at load.
        /// UpdatePanels resets it to an empty, unset collection on any selection change after
        /// loading, and validation requires IsSet when collection mode is selected.
        /// </summary>
        private UnsplashCollection CurrentCollection = new UnsplashCollection();

        /// <summary>
        /// Used for the proxy of every Unsplash client this dialog creates, and passed on to the
        /// authorisation dialog.
        /// </summary>
        private BackgroundSwitcherConnectionSettings _connection_settings;
        public BackgroundSwitcherConnectionSettings ConnectionSettings { set => _connection_settings = value; }

        /// <summary>
        /// Form size before any panel is hidden; UpdatePanels always takes its height from this,
        /// not from the current height, so repeated calls never shrink the form twice.
        /// </summary>
        private System.Drawing.Size _original_size;
        private BackgroundSwitcherSettings _settings;

        public BackgroundSwitcherSettings Settings
        {
            set => _settings = value;
        }

        /// <summary>
        /// True while Load sets combo indices; those assignments fire the SelectedIndexChanged
        /// handlers, and this flag stops UpdatePanels from wiping the collection just loaded from
        /// PhotoSet.
        /// </summary>
        private bool _loading;

        public UnsplashDialog()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// Overrides the base class's help topic with the entry for this dialog.
        /// </summary>
        protected override string TopicURL
        {
            get { return Help.UnsplashDialog; }
        }

        private void UnsplashDialog_Load(object sender, EventArgs e)
        {
            _loading = true;
            // Must be captured before the first SelectedIndex assignment below, because that fires
            // UpdatePanels, which reads it.
            _original_size = Size;

            // Item order fixes the source indices used everywhere: 0 newest, 1 popular, 2 search
            // terms, 3 a user's photos.
            _source_combo.Items.Add(string.Format(Resources.NewestXPhotos, Unsplash.MaxPhotos));
            _source_combo.Items.Add(Resources.PopularPhotos);
            _source_combo.Items.Add(Resources.FlickrUserModeText);
            _source_combo.Items.Add(Resources.ModePerson);
            
            // Item order fixes the user sort indices: 0 newest, 1 popular, 2 liked, 3 a
            // collection.
            _sort_combo.Items.Add(Resources.FreshPhotos);
            _sort_combo.Items.Add(Resources.PopularPhotos);
            _sort_combo.Items.Add(Resources.FlickrUserModeFavourites);
            _sort_combo.Items.Add(Resources.ChooseCollection);
            _sort_combo.SelectedIndex = 0;
            
            // Index i here matches case i in the colour switches in Load and the OK handler, from
            // 0 for Any through 11 for Blue.
            _colour_combo.Items.Add(UnsplashColourTransformer.ForDisplay(UnsplashColour.Any));
            _colour_combo.Items.Add(UnsplashColourTransformer.ForDisplay(UnsplashColour.BlackAndWhite));
            _colour_combo.Items.Add(UnsplashColourTransformer.ForDisplay(UnsplashColour.Black));
            _colour_combo.Items.Add(UnsplashColourTransformer.ForDisplay(UnsplashColour.White));
            _colour_combo.Items.Add(UnsplashColourTransformer.ForDisplay(UnsplashColour.Yellow));
            _colour_combo.Items.Add(UnsplashColourTransformer.ForDisplay(UnsplashColour.Orange));
            _colour_combo.Items.Add(UnsplashColourTransformer.ForDisplay(UnsplashColour.Red));
            _colour_combo.Items.Add(UnsplashColourTransformer.ForDisplay(UnsplashColour.Purple));
            _colour_combo.Items.Add(UnsplashColourTransformer.ForDisplay(UnsplashColour.Magenta));
            _colour_combo.Items.Add(UnsplashColourTransformer.ForDisplay(UnsplashColour.Green));
            _colour_combo.Items.Add(UnsplashColourTransformer.ForDisplay(UnsplashColour.Teal));
            _colour_combo.Items.Add(UnsplashColourTransformer.ForDisplay(UnsplashColour.Blue));
            _colour_combo.SelectedIndex = 0;

            Text = Resources.AddEditXPhotos.FormatQuick(Unsplash.Source);

            SetTextAndTooltip(_source_label, Resources.ChooseFrom, null);
            SetTextAndTooltip(_search_label, Resources.ModeLabel, null);
            SetTextAndTooltip(_user_label, Resources.UserNameLabel, null);
            SetTextAndTooltip(_show_label, Resources.ModeLabel, null);

            SetTextAndTooltip(_ok_button, Resources.OKButtonText, null);
            SetTextAndTooltip(_cancel_button, Resources.Cancel, null);

            SetTextAndTooltip(_search_label, Resources.SearchTerms, null);
            SetTextAndTooltip(_colour_label, Resources.PictureColour, null);

            SetTextAndTooltip(_link, Resources.GoToX.FormatQuick("unsplash.com"), Resources.HomepageLinkTooltip);
            
            _user_check_button.Image = Images.tick.GetScaledImage();

            // For these interface languages the labels need more room, so the input controls move
            // 40 pixels right and the form and two row panels widen by 40 to match.
            switch (Globals.UILanguage)
            {
                case "hu": case "uk": case "pl": case "pt":
                    _source_combo.Left += 40;
                    _search_text.Left += 40;
                    _user_text.Left += 40;
                    _colour_combo.Left += 40;
                    _user_check_button.Left += 40;
                    _sort_combo.Left += 40;
                    Width += 40;
                    _user_panel.Width += 40;
                    _collection_edit.Left += 40;
                    _collection_button.Left += 40;
                    _collection_panel.Width += 40;
                    break;
            }

            // Makes the whole label text one link whose LinkData is the URL opened in
            // _link_LinkClicked.
            _link.Links.Add(0, _link.Text.Length, URLsAndKeys.UnsplashUrl);
            // Maps the stored source back onto the combos; every user source selects index 3 and
            // differs only in the sort index. An unlisted value falls back to newest.
            switch (PhotoSet.SearchType)
            {
                case UnsplashSource.Newest: // Newest
                    _source_combo.SelectedIndex = 0;
                    break;
                case UnsplashSource.Popular: // Popular
                    _source_combo.SelectedIndex = 1;
                    break;
                case UnsplashSource.SearchTerms: // Search
                    _source_combo.SelectedIndex = 2;
                    _search_text.Text = PhotoSet.SearchTerms;
                    break;
                case UnsplashSource.UserNewest: // User: Newest
                    _source_combo.SelectedIndex = 3;
                    _user_text.Text = PhotoSet.UserName;
                    _sort_combo.SelectedIndex = 0;
                    break;
                case UnsplashSource.UserPopular: // User: Popular
                    _source_combo.SelectedIndex = 3;
                    _user_text.Text = PhotoSet.UserName;
                    _sort_combo.SelectedIndex = 1;
                    break;
                case UnsplashSource.UserLikes: // User: Favourites
                    _source_combo.SelectedIndex = 3;
                    _user_text.Text = PhotoSet.UserName;
                    _sort_combo.SelectedIndex = 2;
                    break;
                case UnsplashSource.UserCollection: // User: Photosets
                    _source_combo.SelectedIndex = 3;
                    _user_text.Text = PhotoSet.UserName;
                    // Set before the sort index below fires UpdatePanels; since _loading is still
                    // true, that call keeps this collection instead of clearing it.
                    CurrentCollection = PhotoSet.FeaturedCollection;
                    if (PhotoSet.FeaturedCollection.IsSet)
                    {
                        _collection_edit.Text = PhotoSet.FeaturedCollection.Title;
                    }
                    _sort_combo.SelectedIndex = 3;
                    break;
                default:
                    _source_combo.SelectedIndex = 0;
                    break;
            }

            // No default case, so an unlisted colour keeps index 0 (Any) chosen earlier.
            switch (PhotoSet.SearchColour)
            {
                case UnsplashColour.Any:
                    _colour_combo.SelectedIndex = 0;
                    break;
                case UnsplashColour.BlackAndWhite:
                    _colour_combo.SelectedIndex = 1;
                    break;
                case UnsplashColour.Black:
                    _colour_combo.SelectedIndex = 2;
                    break;
                case UnsplashColour.White:
                    _colour_combo.SelectedIndex = 3;
                    break;
                case UnsplashColour.Yellow:
                    _colour_combo.SelectedIndex = 4;
                    break;
                case UnsplashColour.Orange:
                    _colour_combo.SelectedIndex = 5;
                    break;
                case UnsplashColour.Red:
                    _colour_combo.SelectedIndex = 6;
                    break;
                case UnsplashColour.Purple:
                    _colour_combo.SelectedIndex = 7;
                    break;
                case UnsplashColour.Magenta:
                    _colour_combo.SelectedIndex = 8;
                    break;
                case UnsplashColour.Green:
                    _colour_combo.SelectedIndex = 9;
                    break;
                case UnsplashColour.Teal:
                    _colour_combo.SelectedIndex = 10;
                    break;
                case UnsplashColour.Blue:
                    _colour_combo.SelectedIndex = 11;
                    break;
            }

            // Check if the user has already got an OAuth token from Unsplash
            bool is_logged_in = false;
            // A stored, non-empty token is tried first; CheckAccess throwing UnsplashException
            // leaves is_logged_in false and falls through to a fresh login.
            if (UnsplashAuthStorer.Token != null && !UnsplashAuthStorer.Token.IsEmpty())
            {
                Cursor = Cursors.WaitCursor;
                try
                {
                    using (var unsplash = new Unsplash(UnsplashAuthStorer.Token, WebConnection.GetCustomProxy(_connection_settings)))
                    {
                        unsplash.CheckAccess();
                        is_logged_in = true;

                        // If the client refreshed the token during the check, the new token is
                        // saved back so later clients use it.
                        if (unsplash.TokenRefreshed)
                        {
                            UnsplashAuthStorer.Token = unsplash.OauthInfo;
                        }
                    }
                }
                catch (UnsplashException) {}
                Cursor = Cursors.Default;
            }
            
            // Time to login again
            if (!is_logged_in)
            {
                // Shown modally; success is judged only by whether a non-empty token has been
                // stored afterwards, as well as by its OK result.
                var oauth_dlg = new AuthorisationDialog
                {
                    Settings = _settings,
                    ConnectionSettings = _connection_settings,
                    Mode = AuthorisationDialog.ActiveMode.Unsplash
                };
                
                // Setting DialogResult while the form is shown modally closes it, and the early
                // return skips UpdatePanels and leaves _loading set.
                if (oauth_dlg.ShowDialog() != DialogResult.OK || UnsplashAuthStorer.Token == null || UnsplashAuthStorer.Token.IsEmpty())
                {
                    // Didn't work, bail out
                    DialogResult = DialogResult.Cancel;
                    return;
                }
            }
            // Runs once more after all presets, still with _loading true, so the loaded collection
            // survives and the height matches the final selections.
            UpdatePanels();

            _loading = false;
            CenterToParent();
        }
        
        /// <summary>
        /// On success this closes the dialog with OK, because setting DialogResult on a modal form
        /// closes it.
        /// </summary>
        private void _ok_button_Click(object sender, EventArgs e)
        {
            if (ValidateUserInput())
            {
                // Only Enabled carries over from the old set; every other field starts at its
                // default, so for example the user name is empty for non-user sources.
                var enabled = PhotoSet.Enabled;
                PhotoSet = new UnsplashPhotoSet();
                PhotoSet.Enabled = enabled;

                // Same index order as the items added in Load; the colour is stored only for the
                // search source.
                switch (_source_combo.SelectedIndex)
                {
                    case 0: // 5 newest photos
                        PhotoSet.SearchType = UnsplashSource.Newest;
                        break;
                    case 1: // Browse popular photos
                        PhotoSet.SearchType = UnsplashSource.Popular;
                        break;
                    case 2: // Search
                        PhotoSet.SearchType = UnsplashSource.SearchTerms;
                        PhotoSet.SearchTerms = _search_text.Text;
                        switch (_colour_combo.SelectedIndex)
                        {
                            case 0:
                                PhotoSet.SearchColour = UnsplashColour.Any;
                                break;
                            case 1:
                                PhotoSet.SearchColour = UnsplashColour.BlackAndWhite;
                                break;
                            case 2:
                                PhotoSet.SearchColour = UnsplashColour.Black;
                                break;
                            case 3:
                                PhotoSet.SearchColour = UnsplashColour.White;
                                break;
                            case 4:
                                PhotoSet.SearchColour = UnsplashColour.Yellow;
                                break;
                            case 5:
                                PhotoSet.SearchColour = UnsplashColour.Orange;
                                break;
                            case 6:
                                PhotoSet.SearchColour = UnsplashColour.Red;
                                break;
                            case 7:
                                PhotoSet.SearchColour = UnsplashColour.Purple;
                                break;
                            case 8:
                                PhotoSet.SearchColour = UnsplashColour.Magenta;
                                break;
                            case 9:
                                PhotoSet.SearchColour = UnsplashColour.Green;
                                break;
                            case 10:
                                PhotoSet.SearchColour = UnsplashColour.Teal;
                                break;
                            case 11:
                                PhotoSet.SearchColour = UnsplashColour.Blue;
                                break;
                        }
                        break;
                    case 3: // User
                        // Sort indices 0 to 3 map to the four user sources; only the collection
                        // case stores CurrentCollection.
                        switch (_sort_combo.SelectedIndex)
                        {
                            case 0: // Newest sort
                                PhotoSet.SearchType = UnsplashSource.UserNewest;
                                break;
                            case 1: // Popular sort
                                PhotoSet.SearchType = UnsplashSource.UserPopular;
                                break;
                            case 2: // Favourites sort
                                PhotoSet.SearchType = UnsplashSource.UserLikes;
                                break;
                            case 3: // Photosets sort
                                PhotoSet.SearchType = UnsplashSource.UserCollection;
                                PhotoSet.FeaturedCollection = CurrentCollection;
                                break;
                        }
                        // Stored for every user source, whichever sort was chosen.
                        PhotoSet.UserName = _user_text.Text;
                        break;
                }

                DialogResult = DialogResult.OK;
            }
            else
            {
                // None keeps the dialog open after a failed check.
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Returns true when no check fails; otherwise shows one message box and returns false.
        /// Visible is read here, after the form is shown, so it reflects UpdatePanels.
        /// </summary>
        private bool ValidateUserInput()
        {
            // Each failing check overwrites this, so only the message of the last failing check is
            // shown.
            var message = string.Empty;
            if (_search_panel.Visible && string.IsNullOrEmpty(_search_text.Text))
            {
                message = Resources.EnterSearchTermsMessage;
            }
            if (_user_panel.Visible)
            {
                if (string.IsNullOrEmpty(_user_text.Text))
                {
                    message = Resources.EnterUserNameToChoosePhotos;
                }
                // Test for username
                try
                {
                    // Checks that the user exists by fetching their newest photos; any exception,
                    // such as an unknown name, becomes the message.
                    using (var unsplash = new Unsplash(UnsplashAuthStorer.Token, WebConnection.GetCustomProxy(_connection_settings)))
                    {
                        var _ = unsplash.GetUsersNewestPhotos(_user_text.Text);
                    }
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                }
            }
            // Collection mode means source 3 with sort 3, matching the test in UpdatePanels.
            if (!CurrentCollection.IsSet)
            {
                if ((_source_combo.SelectedIndex == 3 && _sort_combo.SelectedIndex == 3) || _source_combo.SelectedIndex == 4)
                {
                    message = Resources.ChooseAlbumFromList;
                }
            }

            if (string.IsNullOrEmpty(message))
            {
                return true;
            }
            MessageBox.Show(message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return false;
        }

        /// <summary>
        /// LinkData is the URL attached in Load.
        /// </summary>
        private void _link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchURL(e.Link.LinkData.ToString());
        }

        private void _source_combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdatePanels();
        }

        /// <summary>
        /// Shows the rows the current source and sort need, then sets the form height to the loaded
        /// height less the height of each hidden row. With the 26-pixel rows, choosing Search hides
        /// sort, user and collection rows and takes off 78 pixels. The flow panel lays its visible
        /// rows out top-down and grows or shrinks with them.
        /// </summary>
        private void UpdatePanels()
        {
            // Any change after loading invalidates the chosen collection, since it belonged to the
            // previous user or mode.
            if (!_loading)
            {
                _collection_edit.Text = string.Empty;
                CurrentCollection = new UnsplashCollection();
            }
            // Visible reads false until the form is shown, so the height below goes by these, not
            // by it.
            bool search = _source_combo.SelectedIndex == 2;
            bool user = _source_combo.SelectedIndex == 3;
            // The collection row shows for source index 4 or for a user with sort 3 (a
            // collection).
            bool collection = _source_combo.SelectedIndex == 4 || (user && _sort_combo.SelectedIndex == 3);
            _search_panel.Visible = search;
            _colour_panel.Visible = search;

            _sort_panel.Visible = user;
            _user_panel.Visible = user;
            _collection_panel.Visible = collection;
            var height = _original_size.Height;
            if (!search)
            {
                height -= _search_panel.Height;
            }
            if (!search)
            {
                height -= _colour_panel.Height;
            }
            if (!user)
            {
                height -= _sort_panel.Height;
            }
            if (!user)
            {
                height -= _user_panel.Height;
            }
            if (!collection)
            {
                height -= _collection_panel.Height;
            }
            // Row margins are not subtracted, so a 2-pixel gap per hidden row stays in the form.
            Height = height;
        }

        /// <summary>
        /// Tests the typed user name by fetching their newest photos and reports success or the
        /// error in a message box.
        /// </summary>
        private void _user_check_button_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            var user_name = _user_text.Text;
            try
            {
                // An empty name is turned into an exception so it reaches the same error box as a
                // failed lookup.
                if (string.IsNullOrEmpty(user_name))
                {
                    throw new UnsplashException(Resources.EnterUserNameToChoosePhotos);
                }
                using (var unsplash = new Unsplash(UnsplashAuthStorer.Token, WebConnection.GetCustomProxy(_connection_settings)))
                {
                    var _ = unsplash.GetUsersNewestPhotos(user_name);
                }
                MessageBox.Show(Resources.TestSuccessful, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.FlickrError, ex.Message), Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Every exception is caught above, so the cursor is always restored here.
            Cursor = Cursors.Default;
        }
        
        /// <summary>
        /// Fetches the collections to choose from, lets the user pick one in PhotoSetDialog, and
        /// stores it in CurrentCollection and the read-only text box.
        /// </summary>
        private void _collection_button_Click(object sender, EventArgs e)
        {
            try
            {
                var the_sets = new List<UnsplashCollection>();
                using (var unsplash = new Unsplash(UnsplashAuthStorer.Token, WebConnection.GetCustomProxy(_connection_settings)))
                {
                    // With the user source the list is that user's collections; otherwise it is
                    // the featured collections.
                    if (_source_combo.SelectedIndex == 3)
                    {
                        if (string.IsNullOrEmpty(_user_text.Text))
                        {
                            throw new UnsplashException(Resources.InvalidUserCredentials);
                        }
                        the_sets.AddRange(unsplash.GetUserCollections(_user_text.Text));
                    }
                    else
                    {
                        the_sets.AddRange(unsplash.GetFeaturedCollections());
                    }
                }
                // The dialog is preset with the current collection's Id and Title so it can mark
                // the existing choice.
                using (var dlg = new PhotoSetDialog(new ArrayList(the_sets)))
                {
                    dlg.SetId = CurrentCollection.Id;
                    dlg.SetTitle = CurrentCollection.Title;
                    dlg.Text = Resources.PickAnAlbum;
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // Matches the returned Id case-insensitively; if none matches, First
                        // throws and the catch below shows the error.
                        CurrentCollection = the_sets.Where(@set => string.Compare(@set.Id, dlg.SetId, StringComparison.InvariantCultureIgnoreCase) == 0).First();
                        _collection_edit.Text = CurrentCollection.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.FlickrError, ex.Message), Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// A sort change can show or hide the collection row and clears any chosen collection once
        /// loading is done.
        /// </summary>
        private void _sort_combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdatePanels();
        }
    }
}
