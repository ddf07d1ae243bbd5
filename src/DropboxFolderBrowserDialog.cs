/*
 * Lets the user pick a Dropbox folder for a DropboxSet, together with its recurse flag, in a modal
 * dialog. On Load it confirms the stored token with CheckAccess. If there is no token or the check
 * fails, it shows the AuthorisationDialog and cancels itself when that produces no usable token.
 * SetFolder lists the child folders of a path and records that path in _current_folder.
 * Double-click moves into a child or up through the "..." entry, and OK writes the chosen path and
 * Recurse back into _set. Each Dropbox client it creates writes a refreshed token back to
 * DropboxAuthStorer.
 */
using System;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    public partial class DropboxFolderBrowserDialog : DialogBase
    {
        #region Constructors

        public DropboxFolderBrowserDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The caller assigns the set to edit before showing the dialog and reads it back after OK;
        /// Load takes the starting folder and Recurse value from it.
        /// </summary>
        public DropboxSet Set
        {
            get => _set;
            set => _set = value;
        }

        /// <summary>
        /// Read during Load and by every folder request, so assign it before the dialog is shown.
        /// </summary>
        public BackgroundSwitcherConnectionSettings ConnectionSettings
        {
            set => _connection_settings = value;
        }

        public BackgroundSwitcherSettings Settings
        {
            set => _settings = value;
        }

        protected override string TopicURL => Help.DropboxDialog;

        #endregion

        #region Private Methods

        void DropboxFolderBrowserDialog_Resize(object sender, EventArgs e)
        {
            // The button height stands in for the width of the vertical scroll bar; for example a
            // 403-pixel list with a 23-pixel button gives a 380-pixel column.
            var scroll_width = _ok_button.Height;
            _folder_list.Columns[0].Width = _folder_list.Width - scroll_width;
        }

        void DropboxFolderBrowserDialog_Load(object sender, EventArgs e)
        {
            Icon = Images.MainAppIcon;
            // Pins the designer size as the smallest the user can resize the form to.
            MinimumSize = Size;
            Text = Resources.OpenFolder;
            SetTextAndTooltip(_link, Resources.GoToX.FormatQuick("dropbox.com"),
                Resources.HomepageLinkTooltip);
            SetTextAndTooltip(_ok_button, Resources.OKButtonText, null);
            SetTextAndTooltip(_cancel_button, Resources.Cancel, null);
            SetTextAndTooltip(_recurse, Resources.FolderRecurseCheckboxText, Resources.FolderRecurseCheckboxTooltip);
            _image_list.Images.Add(Images.dropboxfolder48);
            _folder_list.SmallImageList = _image_list;
            _folder_list.LargeImageList = _image_list;
            // The link covers the whole label text, and its LinkData carries the URL that
            // _link_LinkClicked hands to LaunchURL.
            _link.Links.Add(0, _link.Text.Length, URLsAndKeys.DropboxUrl);
            _recurse.Checked = _set.Recurse;

            var have_access = false;
            // The network check runs only when a non-empty token is stored; a DropboxException
            // leaves have_access false, so control falls through to the authorisation dialog.
            if (DropboxAuthStorer.Token != null && !DropboxAuthStorer.Token.IsEmpty())
            {
                Cursor = Cursors.WaitCursor;
                try
                {
                    using (var dropbox = new Dropbox(DropboxAuthStorer.Token, WebConnection.GetCustomProxy(_connection_settings)))
                    {
                        dropbox.CheckAccess();
                        have_access = true;
                        if (dropbox.TokenRefreshed)
                        {
                            DropboxAuthStorer.Token = dropbox.OauthInfo;
                        }
                    }
                }
                catch (DropboxException)
                {
                }

                Cursor = Cursors.Default;
            }

            if (!have_access)
            {
                var auth_mode_dialog = new AuthorisationDialog
                {
                    Settings = _settings,
                    ConnectionSettings = _connection_settings,
                    Mode = AuthorisationDialog.ActiveMode.Dropbox,
                };
                // An OK result alone is not enough; a token must also be stored. Setting
                // DialogResult during Load closes the modal dialog before it is used.
                if (auth_mode_dialog.ShowDialog() != DialogResult.OK || 
                    DropboxAuthStorer.Token == null ||
                    DropboxAuthStorer.Token.IsEmpty())
                {
                    DialogResult = DialogResult.Cancel;
                    return;
                }
            }

            try
            {
                // The saved folder is tried with throw_exception true so a failure lands in the
                // catch below rather than in a message box; the fallback then lists the root and
                // reports its own errors.
                SetFolder(_set.FolderName, true);
            }
            catch (DropboxException)
            {
                SetFolder("", false);
            }
        }

        /// <summary>
        /// An empty folder means the root, which is shown as "/". GetFolders runs before anything
        /// changes, so if it throws, the list and _current_folder keep their previous values. Names
        /// are cut to the part after the last slash, so "/Photos/2019" is listed as "2019". All
        /// items use image index 0.
        /// </summary>
        void SetFolder(string folder, bool throw_exception)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                using (var dropbox = new Dropbox(DropboxAuthStorer.Token, WebConnection.GetCustomProxy(_connection_settings)))
                {
                    var folders = dropbox.GetFolders(folder);
                    _current_folder = (String.IsNullOrEmpty(folder)) ? "/" : folder;
                    _folder.Text = _current_folder;
                    _folder_list.Items.Clear();
                    if (!String.IsNullOrEmpty(folder))
                    {
                        // The "..." entry goes first and exists only below the root, so the root
                        // has no way up.
                        _folder_list.Items.Add("...", 0);
                    }

                    foreach (var f in folders)
                    {
                        var the_folder = f;
                        var index = the_folder.LastIndexOf("/");
                        if (index != -1)
                        {
                            the_folder = the_folder.Substring(index + 1);
                        }
                        _folder_list.Items.Add(new ListViewItem(the_folder, 0));
                    }
                    if (dropbox.TokenRefreshed)
                    {
                        DropboxAuthStorer.Token = dropbox.OauthInfo;
                    }
                }
            }
            catch (DropboxException ex)
            {
                if (throw_exception)
                {
                    throw;
                }
                MessageBox.Show(ex.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            // Refits the column after the list contents change; the resize handler ignores its
            // arguments, so nulls are fine.
            DropboxFolderBrowserDialog_Resize(null, null);
        }

        void _link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchURL(e.Link.LinkData.ToString());
        }

        void _folder_list_DoubleClick(object sender, EventArgs e)
        {
            if (_folder_list.SelectedItems.Count > 0)
            {
                var selected_folder = _folder_list.SelectedItems[0].Text;
                if (String.Compare(selected_folder, "...", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Going up cuts at the last slash: "/Photos/2019" becomes "/Photos", and
                    // "/Photos" becomes "", which SetFolder treats as the root.
                    var lastslash = _current_folder.LastIndexOf("/");
                    if (lastslash != -1)
                    {
                        SetFolder(_current_folder.Substring(0, lastslash), false);
                    }
                }
                else
                {
                    var cur_folder = _current_folder;
                    // At the root _current_folder is "/", so the trailing slash is stripped first;
                    // this makes a child path "/2019" rather than "//2019".
                    if (cur_folder.EndsWith("/"))
                    {
                        cur_folder = cur_folder.Substring(0, cur_folder.LastIndexOf("/"));
                    }
                    SetFolder(cur_folder + "/" + selected_folder, false);
                }
            }
        }

        void _ok_button_Click(object sender, EventArgs e)
        {
            if (_folder_list.SelectedItems.Count > 0)
            {
                var selected_folder = _folder_list.SelectedItems[0].Text;
                if (String.Compare(selected_folder, "...", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // DialogResult None keeps the dialog open when "..." is selected, since it is
                    // not a folder that can be chosen.
                    DialogResult = DialogResult.None;
                    return;
                }

                var cur_folder = _current_folder;
                if (cur_folder.EndsWith("/"))
                {
                    cur_folder = cur_folder.Substring(0, cur_folder.LastIndexOf("/"));
                }
                _set.FolderName = cur_folder + "/" + selected_folder;
            }
            else
            {
                // With nothing selected, the folder being shown is chosen; at the root this stores
                // "/".
                _set.FolderName = _current_folder;
            }
            _set.Recurse = _recurse.Checked;

            DialogResult = DialogResult.OK;
        }

        #endregion

        #region Private Member Variables

        /// <summary>
        /// Holds "/" at the root and otherwise a path with no trailing slash, such as "/Photos";
        /// both navigation and OK depend on that form.
        /// </summary>
        string _current_folder = String.Empty;
        BackgroundSwitcherConnectionSettings _connection_settings;
        BackgroundSwitcherSettings _settings;

        #endregion
    }
}
