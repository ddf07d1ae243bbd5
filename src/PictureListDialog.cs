/*
 * Lets the user name a picture list and edit its pictures through a list view, with a thumbnail
 * preview of the single selected picture. The invariant the code depends on is that row i of the
 * list view shows PicturesList.pictures[i], so every add, remove and move changes both at the same
 * index. Bulk changes (load, add, drop, folder search, path toggle) set _lock_thumbnail_update so
 * the selection handler does nothing per row, then clear it and call the handler once to refresh
 * the thumbnail, tooltips and button states. The OK handler checks the name against Settings
 * before accepting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Globalization;

namespace BackgroundSwitcher
{
    public class PictureListDialog : DialogBase
    {
        /// <summary>
        /// Shared by the list view; its Delete entry runs the same handler as the remove button.
        /// </summary>
        private ContextMenu _picture_list_context_menu;
        /// <summary>
        /// While true, _compact_files_list_SelectedIndexChanged returns at once, so bulk selection
        /// changes skip loading a thumbnail for every row.
        /// </summary>
        private bool _lock_thumbnail_update;
        /// <summary>
        /// True only inside PopulatePictureList; AddFullPicture then skips the duplicate check and
        /// does not add to PicturesList.pictures, because it is drawing rows for pictures already
        /// in that list.
        /// </summary>
        private bool _initialising_picture_list;
        private BackgroundSwitcherSettings _settings;
        /// <summary>
        /// The list being edited; its pictures order must match the rows of _compact_files_list.
        /// </summary>
        private PicturesList _pictures_list = new PicturesList();
        /// <summary>
        /// Starts false so rows show compacted paths; once set it stays true for the life of the
        /// dialog.
        /// </summary>
        private bool _full_paths;
        private System.ComponentModel.IContainer components;
        private GroupBox _picture_list_group;
        private Panel panel1;
        private Label _preview_status_label;
        private PictureBox _thumbnail;
        private Label _picture_list_name_label;
        private Button _add_button;
        private Button _add_folder_button;
        private Button _remove_button;
        private Button _up_button;
        private Button _down_button;
        private Button _cancel_button;
        private Button _ok_button;
        private TextBox _picture_list_name_edit;
        private Button _full_paths_button;
        private ListView _compact_files_list;
        private ColumnHeader columnHeader1;

        /// <summary>
        /// Builds the controls, replaces the designer's text with localised strings and tooltips,
        /// sets the button images and attaches the context menu to the list view.
        /// </summary>
        public PictureListDialog()
        {
            InitializeComponent();
            Text = Resources.AddEditAPictureList;

            SetTextAndTooltip(_picture_list_name_label, Resources.Name, null);
            SetTextAndTooltip(_compact_files_list, null, Resources.EmptyFileListTooltip);
            SetTextAndTooltip(_add_button, null, Resources.AddButtonTooltip);
            SetTextAndTooltip(_add_folder_button, null, Resources.AddFolderButtonTooltip);
            SetTextAndTooltip(_remove_button, null, Resources.RemoveButtonTooltip);
            SetTextAndTooltip(_up_button, null, Resources.UpButtonTooltip);
            SetTextAndTooltip(_down_button, null, Resources.DownButtonTooltip);
            SetTextAndTooltip(_full_paths_button, null, Resources.ShowFullPicturePaths);
            SetTextAndTooltip(_thumbnail, null, "");
            SetTextAndTooltip(_ok_button, Resources.OKButtonText, Resources.OKSettingsButtonTooltip);
            SetTextAndTooltip(_cancel_button, Resources.Cancel, Resources.CancelSettingsButtonTooltip);

            _add_button.Image = Images.picture.GetScaledImage();
            _add_folder_button.Image = Images.folder.GetScaledImage();
            _remove_button.Image = Images.delete.GetScaledImage();
            _up_button.Image = Images.up.GetScaledImage();
            _down_button.Image = Images.down.GetScaledImage();
            _full_paths_button.Image = Images.viewcurrent.GetScaledImage();

            _picture_list_context_menu = new ContextMenu();
            _picture_list_context_menu.MenuItems.AddRange(new MenuItem[]{
				new IconMenuItem(Resources.SelectAll, _pictures_select_all_menu_item_Click),
				new IconMenuItem("-"),
				new IconMenuItem(Resources.Delete, _remove_button_Click, Images.delete)});
            _compact_files_list.ContextMenu = _picture_list_context_menu;

            return;
        }

        protected override string TopicURL
        {
            get
            {
                return Help.PictureSetsDialog;
            }
        }

        /// <summary>
        /// The setter builds a new PicturesList from the one passed in rather than storing that
        /// reference, so the caller reads the edited result back through the getter.
        /// </summary>
        public PicturesList PicturesList
        {
            get
            {
                return _pictures_list;
            }
            set
            {
                _pictures_list = new PicturesList(value);
            }
        }

        /// <summary>
        /// Must be set before OK is pressed, because IsDuplicatePictureListName iterates
        /// Settings.picture_lists.
        /// </summary>
        public BackgroundSwitcherSettings Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value;
            }
        }

        /// <summary>
        /// Shows the overlay label when no thumbnail was loaded: it says several pictures are
        /// selected when more than one row is, otherwise that there is no thumbnail.
        /// </summary>
        private void UpdateThumbnailView()
        {
            if (_thumbnail.Image == null)
            {
                if (_compact_files_list.SelectedIndices.Count > 1) _preview_status_label.Text = Resources.MultipleImagesSelected;
                else _preview_status_label.Text = Resources.NoThumbnail;
                _preview_status_label.Visible = true;
            }
            else
            {
                _preview_status_label.Visible = false;
            }
        }

        /// <summary>
        /// Moving needs exactly one selected row; removing needs at least one. Items.Count &gt; 0
        /// always holds when a row is selected, so it only guards the empty list.
        /// </summary>
        private void UpdateButtonStates()
        {
            _up_button.Enabled = (_compact_files_list.SelectedItems.Count == 1) && (_compact_files_list.Items.Count > 0);
            _down_button.Enabled = (_compact_files_list.SelectedItems.Count == 1) && (_compact_files_list.Items.Count > 0);
            _remove_button.Enabled = (_compact_files_list.Items.Count > 0) && (_compact_files_list.SelectedItems.Count > 0);

            SetPhotoSetContextMenuState(_picture_list_context_menu, _compact_files_list.SelectedItems.Count > 0);
        }

        /// <summary>
        /// Items whose text matches Add or Select All stay enabled; every other item, including the
        /// separator and Delete, follows the flag, so Delete is disabled when nothing is selected.
        /// </summary>
        private static void SetPhotoSetContextMenuState(
            ContextMenu menu, bool enabled)
        {
            foreach (MenuItem item in menu.MenuItems)
            {
                if
                    (String.Compare(item.Text, Resources.Add, StringComparison.Ordinal)
                    == 0 ||
                    String.Compare(item.Text, Resources.SelectAll, StringComparison.Ordinal)
                    == 0)
                    item.Enabled = true;
                else
                    item.Enabled = enabled;
            }
        }

        /// <summary>
        /// The first row is selected under the lock so no thumbnail loads yet; the final handler
        /// call loads it once, and also runs when the list is empty to set the empty-list tooltip
        /// and button states.
        /// </summary>
        private void PictureListDialog_Load(object sender, EventArgs e)
        {
            _picture_list_name_edit.Text = PicturesList.Name;

            _compact_files_list.Items.Clear();

            PopulatePictureList();

            _lock_thumbnail_update = true;

            if (_compact_files_list.Items.Count > 0)
            {
                _compact_files_list.SelectedItems.Clear();
                _compact_files_list.Items[0].Selected = true;
                _compact_files_list.Items[0].Focused = true;
                _compact_files_list.EnsureVisible(0);
                _compact_files_list.Select();
            }

            _lock_thumbnail_update = false;

            //update the selection anyway
            _compact_files_list_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Rebuilds every row from PicturesList.pictures and drops pictures that are missing or of
        /// an unsupported type, so the rows and the list stay index-aligned. The compact or full
        /// form of each path follows _full_paths.
        /// </summary>
        private void PopulatePictureList()
        {
            _initialising_picture_list = true;
            _lock_thumbnail_update = true;

            _compact_files_list.BeginUpdate();

            _compact_files_list.Items.Clear();

            // Bad entries are collected and removed after the loop, since removing from the list
            // during its own foreach would throw.
            List<BackgroundSwitcherSettingsPicture> faulty = new List<BackgroundSwitcherSettingsPicture>();

            foreach (BackgroundSwitcherSettingsPicture picture in PicturesList.pictures)
            {
                bool exists = false;

                // Any exception from the existence check counts the picture as missing, so it is
                // removed rather than stopping the load.
                try
                {
                    exists = ImageUtilities.DoesPictureExist(picture.Location);
                }
                catch
                {
                    //do nothing
                }

                if (exists)
                {
                    // AddFullPicture returns false only for an unsupported file type, which is
                    // also removed from the list.
                    if (!AddFullPicture(picture))
                    {
                        faulty.Add(picture);
                    }
                }
                else
                {
                    faulty.Add(picture);
                }
            }

            foreach (BackgroundSwitcherSettingsPicture picture in faulty) PicturesList.pictures.Remove(picture);

            _compact_files_list.EndUpdate();

            // A width of -1 makes the column fit its longest row; this is repeated after each
            // change to the rows.
            _compact_files_list.Columns[0].Width = -1;

            _lock_thumbnail_update = false;

            _initialising_picture_list = false;

            //update the selection anyway
            _compact_files_list_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// A Webshots file is expanded into the picture names it contains; any other file is added
        /// as itself. If reading the Webshots file throws, the exception is swallowed and nothing
        /// from it is added.
        /// </summary>
        private void AddAndExpandPicture(string file)
        {
            List<string> pictureFileNames = new List<string>();

            if (WebshotFileReader.IsWebshotsFile(file))
            {
                string file_name = FileWithContents.TrueFileName(file);

                try
                {
                    using (WebshotFileReader webshotFile = new WebshotFileReader(file_name))
                    {
                        pictureFileNames.AddRange(webshotFile.Contents());
                    }
                }
                catch
                {
                    //do nothing
                }
            }
            else
            {
                pictureFileNames.Add(file);
            }

            foreach (string pictureFileName in pictureFileNames)
            {
                AddFullPicture(NewPictureFromString(pictureFileName));
            }
        }

        /// <summary>
        /// Appends one picture as a new row and selects it, so after a batch the last added row is
        /// selected. Returns false only when the extension is unsupported; a duplicate is skipped
        /// but still returns true.
        /// </summary>
        private bool AddFullPicture(BackgroundSwitcherSettingsPicture picture)
        {
            if (!IsFileTypeValid(picture.Location)) return false;

            bool duplicate = false;

            // Duplicates are matched by Location ignoring case, so C:\A.jpg and c:\a.JPG count as
            // the same picture.
            if (!_initialising_picture_list)
            {
                for (int i = 0; i < PicturesList.pictures.Count; ++i)
                {
                    if (String.Compare(PicturesList.pictures[i].Location, picture.Location, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        duplicate = true;
                        break;
                    }
                }
            }

            if (!duplicate)
            {
                // During PopulatePictureList the picture is already in the list, so only the row
                // is added.
                if (!_initialising_picture_list)
                {
                    PicturesList.pictures.Add(picture);
                }

                ListViewItem lvi = new ListViewItem(CompactPath(picture.Location));
                _compact_files_list.Items.Add(lvi);

                _compact_files_list.SelectedItems.Clear();
                _compact_files_list.Items[_compact_files_list.Items.Count - 1].Selected = true;
                _compact_files_list.Items[_compact_files_list.Items.Count - 1].Focused = true;
                _compact_files_list.EnsureVisible(_compact_files_list.Items.Count - 1);
                _compact_files_list.Select();
            }

            return true;
        }

        /// <summary>
        /// The compacted form is limited to 50 characters, passed to Utilities.CompactPath.
        /// </summary>
        private string CompactPath(string path)
        {
            if (_full_paths) return path;
            else return Utilities.CompactPath(path, 50);
        }

        /// <summary>
        /// Builds a regex from ImageFileExtensions by dropping each "*." and turning ";" into "|":
        /// a list "*.jpg;*.png" would give \.(jpg|png)$, matched against the extension without
        /// regard to case.
        /// </summary>
        private static bool IsFileTypeValid(string fileName)
        {
            fileName = FileWithContents.TrueFileName(fileName);

            string extensions = "\\.(" + ImageUtilities.ImageFileExtensions.Replace("*.", "").Replace(";", "|") + ")$";

            return Regex.IsMatch(Path.GetExtension(fileName), extensions, RegexOptions.IgnoreCase);
        }

        private void _pictures_select_all_menu_item_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem lvi in _compact_files_list.Items)
            {
                lvi.Selected = true;
            }
        }

        /// <summary>
        /// Runs on every selection change and also directly, with null arguments, after bulk
        /// changes. It restores the previous cursor after showing the wait cursor.
        /// </summary>
        private void _compact_files_list_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_lock_thumbnail_update) return;

            if (_lock_thumbnail_update)
                return;

            Cursor cursor = Cursor;
            Cursor = Cursors.WaitCursor;

            // The old image is disposed before being cleared so its resources are released on each
            // selection change.
            if (_thumbnail.Image != null)
            {
                _thumbnail.Image.Dispose();
                _thumbnail.Image = null;
            }

            SetTextAndTooltip(_thumbnail, null, "");
            // The empty-list tooltip appears only when there are no rows.
            SetTextAndTooltip(_compact_files_list, null, _compact_files_list.Items.Count == 0 ? Resources.EmptyFileListTooltip : "");

            // The index is used directly in PicturesList.pictures, which relies on rows and list
            // being aligned.
            int picID = GetFirstSelectedImage();

            // A thumbnail is loaded only for exactly one selected row; with several selected,
            // UpdateThumbnailView shows the multiple-selection text instead.
            if (picID != -1 && picID < _compact_files_list.Items.Count && _compact_files_list.SelectedItems.Count == 1)
            {
                string picture = PicturesList.pictures[picID].Location;
                // A failure to find or decode the picture leaves no image, so UpdateThumbnailView
                // shows the no-thumbnail text.
                try
                {
                    if (ImageUtilities.DoesPictureExist(picture))
                    {
                        _thumbnail.Image = ImageUtilities.GenerateThumbnailFromImageFile(picture, _thumbnail.Width, _thumbnail.Height, Position.scale);

                        SetTextAndTooltip(_thumbnail, null, picture);
                        SetTextAndTooltip(_compact_files_list, null, "");
                    }
                }
                catch
                {
                    //do nothing
                }
            }

            UpdateButtonStates();
            UpdateThumbnailView();
            Cursor = cursor;
        }

        /// <summary>
        /// Returns the lowest selected row index, or -1 when nothing is selected.
        /// </summary>
        private int GetFirstSelectedImage()
        {
            ListView.SelectedIndexCollection items = _compact_files_list.SelectedIndices;

            if (items.Count > 0) return items[0];
            else return -1;
        }

        private static BackgroundSwitcherSettingsPicture NewPictureFromString(string picture)
        {
            BackgroundSwitcherSettingsPicture p = new BackgroundSwitcherSettingsPicture();
            p.Location = picture;
            return p;
        }

        /// <summary>
        /// Collects the pictures found under path and adds each through AddFullPicture, so
        /// unsupported types and duplicates are filtered there. The caller wraps this in
        /// BeginUpdate and the thumbnail lock.
        /// </summary>
        private void SearchFolderForPictures(string path)
        {
            ArrayList picture_folder_list = new ArrayList();

            FolderPictureFinder.AddPicturesInThisFolder(picture_folder_list, path, true);

            foreach (string file in picture_folder_list)
            {
                AddFullPicture(NewPictureFromString(file));
            }

            _compact_files_list.Columns[0].Width = -1;
        }

        private void _compact_files_list_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Each dropped path is checked for a supported extension before expanding, so
                // dropped folders are skipped here.
                string[] pictures = (string[])e.Data.GetData(DataFormats.FileDrop);

                if (pictures.Length > 0)
                {
                    _lock_thumbnail_update = true;

                    _compact_files_list.BeginUpdate();

                    foreach (string picture in pictures)
                    {
                        if (IsFileTypeValid(picture))
                        {
                            AddAndExpandPicture(picture);
                        }
                    }

                    _compact_files_list.EndUpdate();

                    _lock_thumbnail_update = false;

                    _compact_files_list.Columns[0].Width = -1;

                    //update the selection anyway
                    _compact_files_list_SelectedIndexChanged(null, null);
                }
            }
        }

        /// <summary>
        /// A single dropped item that is not an existing file, such as a folder, is refused;
        /// several items are accepted and filtered in the drop handler. Drops are refused when
        /// Globals.Crashed is set.
        /// </summary>
        private void _compact_files_list_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;

            if (e.Data.GetDataPresent(DataFormats.FileDrop) && !Globals.Crashed)
            {
                try
                {
                    string[] pictures = (string[])e.Data.GetData(DataFormats.FileDrop);

                    // in the case of a single file drag, see if it is a directory
                    if (pictures.Length == 1 && !File.Exists(pictures[0]))
                    {
                        e.Effect = DragDropEffects.None;
                    }
                    else
                    {
                        e.Effect = DragDropEffects.Copy;
                    }
                }
                catch (Exception)
                {
                    //do nothing
                }
            }
        }

        /// <summary>
        /// Delete runs the same path as the remove button, so holding Shift as well offers to clear
        /// the whole list.
        /// </summary>
        private void _compact_files_list_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                _remove_button_Click(null, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each chosen file goes through AddAndExpandPicture. If anything throws, the message is
        /// shown and the lock is released so later selection changes still update the preview.
        /// </summary>
        private void _add_button_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Filter = String.Format(CultureInfo.InvariantCulture, Resources.ImageFileTypes, ImageUtilities.ImageFileExtensions);

            ofd.FilterIndex = 1;
            ofd.Multiselect = true;

            try
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    _lock_thumbnail_update = true;

                    for (int i = 0; i < ofd.FileNames.Length; ++i)
                    {
                        AddAndExpandPicture(ofd.FileNames[i]);
                    }

                    _lock_thumbnail_update = false;
                    _compact_files_list.Columns[0].Width = -1;

                    //update the selection anyway
                    _compact_files_list_SelectedIndexChanged(null, null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                _lock_thumbnail_update = false;
            }
        }

        /// <summary>
        /// The folder browser starts at My Pictures and writes the chosen folder back into path.
        /// </summary>
        private void _add_folder_button_Click(object sender, EventArgs e)
        {
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

                if (Utilities.BrowseForFolder(ref path, Resources.FolderBrowserText, false, true, this))
                {
                    _lock_thumbnail_update = true;

                    _compact_files_list.BeginUpdate();

                    // The inner catch lets EndUpdate and the lock release run even when the search
                    // fails.
                    try
                    {
                        SearchFolderForPictures(path);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    _compact_files_list.EndUpdate();

                    _lock_thumbnail_update = false;
                    _compact_files_list.Columns[0].Width = -1;

                    //update the selection anyway
                    _compact_files_list_SelectedIndexChanged(null, null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// With Shift held and rows present, asks to clear every picture; otherwise removes the
        /// selected rows.
        /// </summary>
        private void _remove_button_Click(object sender, EventArgs e)
        {
            if (ModifierKeys == Keys.Shift && _compact_files_list.Items.Count > 0)
            {
                if (DialogResult.Yes == MessageBox.Show(Resources.AskRemoveAllPictures, Resources.ApplicationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    _compact_files_list.Items.Clear();
                    PicturesList.pictures.Clear();
                    _compact_files_list_SelectedIndexChanged(null, null);
                }
            }
            else
            {
                if (_compact_files_list.SelectedItems.Count > 1)
                {
                    _lock_thumbnail_update = true;

                    // Each item's Index is read before the row is removed, so the same index is
                    // removed from PicturesList.pictures and alignment holds.
                    foreach (ListViewItem lvi in _compact_files_list.SelectedItems)
                    {
                        PicturesList.pictures.RemoveAt(lvi.Index);
                        _compact_files_list.Items.Remove(lvi);
                    }

                    _lock_thumbnail_update = false;

                    //update the selection anyway
                    _compact_files_list_SelectedIndexChanged(null, null);
                }
                else
                {
                    // A single selection goes through RemovePicture, which then selects the
                    // neighbouring row; with none selected, -1 makes it only resize the column.
                    RemovePicture(GetFirstSelectedImage());
                }
            }

            UpdateButtonStates();
        }

        /// <summary>
        /// Moves the single selected picture one place up by removing it and reinserting it:
        /// selected 3 ends up at 2. Index 0 is excluded since it cannot move higher.
        /// </summary>
        private void _up_button_Click(object sender, EventArgs e)
        {
            int selected = GetFirstSelectedImage();

            if (selected > 0 && selected < _compact_files_list.Items.Count && selected < PicturesList.pictures.Count && selected != -1)
            {
                BackgroundSwitcherSettingsPicture spc = PicturesList.pictures[selected];

                RemovePicture(selected);

                AddPicture(selected - 1, spc);

                _compact_files_list.SelectedItems.Clear();
                _compact_files_list.Items[selected - 1].Selected = true;
                _compact_files_list.Items[selected - 1].Focused = true;
                _compact_files_list.EnsureVisible(selected - 1);
                _compact_files_list.Select();
            }
        }

        /// <summary>
        /// Moves the selected picture down one place: selected 1 in a list of 4 ends up at 2. The
        /// last row is excluded by the Count - 1 bounds.
        /// </summary>
        private void _down_button_Click(object sender, EventArgs e)
        {
            int selected = GetFirstSelectedImage();

            if (selected < _compact_files_list.Items.Count - 1 && selected < PicturesList.pictures.Count - 1 && selected != -1)
            {
                BackgroundSwitcherSettingsPicture spc = PicturesList.pictures[selected];

                RemovePicture(selected);

                AddPicture(selected + 1, spc);

                _compact_files_list.SelectedItems.Clear();
                _compact_files_list.Items[selected + 1].Selected = true;
                _compact_files_list.Items[selected + 1].Focused = true;
                _compact_files_list.EnsureVisible(selected + 1);
                _compact_files_list.Select();
            }
        }

        /// <summary>
        /// Inserts at the same index in the rows and in PicturesList.pictures. The row text is the
        /// Location as given, without compacting.
        /// </summary>
        private void AddPicture(int position, BackgroundSwitcherSettingsPicture picture)
        {
            ListViewItem lvi = new ListViewItem(picture.Location);

            _compact_files_list.Items.Insert(position, lvi);
            PicturesList.pictures.Insert(position, picture);

            _compact_files_list.Columns[0].Width = -1;
        }

        /// <summary>
        /// Out-of-range indices, including -1, remove nothing. After removal the row that slid into
        /// sel is selected, or the new last row if sel was the end: removing index 4 of 5 selects
        /// index 3.
        /// </summary>
        private void RemovePicture(int sel)
        {
            if (sel >= 0 && sel < _compact_files_list.Items.Count && sel < PicturesList.pictures.Count)
            {
                _compact_files_list.Items.RemoveAt(sel);
                PicturesList.pictures.RemoveAt(sel);

                if (sel < _compact_files_list.Items.Count)
                {
                    _compact_files_list.Items[sel].Selected = true;
                    _compact_files_list.Items[sel].Focused = true;
                    _compact_files_list.EnsureVisible(sel);
                    _compact_files_list.Select();
                }
                else if (_compact_files_list.Items.Count > 0)
                {
                    _compact_files_list.Items[_compact_files_list.Items.Count - 1].Selected = true;
                    _compact_files_list.Items[_compact_files_list.Items.Count - 1].Focused = true;
                    _compact_files_list.EnsureVisible(_compact_files_list.Items.Count - 1);
                    _compact_files_list.Select();
                }
            }

            _compact_files_list.Columns[0].Width = -1;
        }

        /// <summary>
        /// Setting DialogResult to None keeps the dialog open so the user can correct the name.
        /// </summary>
        private void _ok_button_Click(object sender, EventArgs e)
        {
            string picture_list_name = _picture_list_name_edit.Text;

            if (string.IsNullOrEmpty(picture_list_name))
            {
                MessageBox.Show(Resources.ProvideAPictureListName, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                DialogResult = DialogResult.None;
                return;
            }

            // The duplicate check runs only for a new list or a changed name, so keeping a list's
            // own name, even in different case, does not match itself in Settings.
            if (string.IsNullOrEmpty(PicturesList.Name) || string.Compare(PicturesList.Name, picture_list_name, true, CultureInfo.InvariantCulture) != 0)
            {
                // name changed

                if (IsDuplicatePictureListName(picture_list_name))
                {
                    MessageBox.Show(String.Format(CultureInfo.CurrentCulture, Resources.PictureSetDuplicatesWarning, Environment.NewLine), Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DialogResult = DialogResult.None;
                    return;
                }
            }

            PicturesList.Name = picture_list_name;
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Compares names ignoring case with invariant culture.
        /// </summary>
        private bool IsDuplicatePictureListName(string name)
        {
            foreach (PicturesList list in Settings.picture_lists)
            {
                if (String.Compare(list.Name, name, true, CultureInfo.InvariantCulture) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Switches rows to full paths once; the button is then disabled. Selection and focus are
        /// saved by index and restored after the rebuild.
        /// </summary>
        private void _full_paths_button_Click(object sender, EventArgs e)
        {
            int top_picture = 0;

            System.Collections.Generic.List<int> selected_pictures = new System.Collections.Generic.List<int>();

            foreach (ListViewItem lvi in _compact_files_list.Items)
            {
                if (lvi.Selected) selected_pictures.Add(lvi.Index);

                if (lvi.Focused) top_picture = lvi.Index;
            }

            _full_paths = true;
            _full_paths_button.Enabled = false;

            PopulatePictureList();

            _lock_thumbnail_update = true;

            _compact_files_list.SelectedIndices.Clear();

            foreach (int pos in selected_pictures)
            {
                // PopulatePictureList may drop missing pictures, leaving fewer rows, so saved
                // indices beyond the end are skipped.
                if (pos < _compact_files_list.Items.Count) _compact_files_list.Items[pos].Selected = true;
            }

            if (top_picture < _compact_files_list.Items.Count)
            {
                _compact_files_list.Items[top_picture].Focused = true;
            }

            _lock_thumbnail_update = false;

            //update the selection anyway
            _compact_files_list_SelectedIndexChanged(null, null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires their events; the text set here is replaced
        /// in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            _picture_list_group = new System.Windows.Forms.GroupBox();
            _full_paths_button = new System.Windows.Forms.Button();
            _picture_list_name_edit = new System.Windows.Forms.TextBox();
            panel1 = new System.Windows.Forms.Panel();
            _preview_status_label = new System.Windows.Forms.Label();
            _thumbnail = new System.Windows.Forms.PictureBox();
            _picture_list_name_label = new System.Windows.Forms.Label();
            _add_button = new System.Windows.Forms.Button();
            _add_folder_button = new System.Windows.Forms.Button();
            _remove_button = new System.Windows.Forms.Button();
            _up_button = new System.Windows.Forms.Button();
            _down_button = new System.Windows.Forms.Button();
            _cancel_button = new System.Windows.Forms.Button();
            _ok_button = new System.Windows.Forms.Button();
            _compact_files_list = new System.Windows.Forms.ListView();
            columnHeader1 = new ColumnHeader();
            _picture_list_group.SuspendLayout();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(_thumbnail)).BeginInit();
            SuspendLayout();
            // 
            // _picture_list_group
            // 
            _picture_list_group.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            _picture_list_group.Controls.Add(_full_paths_button);
            _picture_list_group.Controls.Add(_picture_list_name_edit);
            _picture_list_group.Controls.Add(panel1);
            _picture_list_group.Controls.Add(_picture_list_name_label);
            _picture_list_group.Controls.Add(_add_button);
            _picture_list_group.Controls.Add(_add_folder_button);
            _picture_list_group.Controls.Add(_remove_button);
            _picture_list_group.Controls.Add(_up_button);
            _picture_list_group.Controls.Add(_down_button);
            _picture_list_group.FlatStyle = System.Windows.Forms.FlatStyle.System;
            _picture_list_group.Location = new System.Drawing.Point(3, 3);
            _picture_list_group.Name = "_picture_list_group";
            _picture_list_group.Size = new System.Drawing.Size(585, 300);
            _picture_list_group.TabIndex = 35;
            _picture_list_group.TabStop = false;
            // 
            // _full_paths_button
            // 
            _full_paths_button.Location = new System.Drawing.Point(273, 268);
            _full_paths_button.Name = "_full_paths_button";
            _full_paths_button.Size = new System.Drawing.Size(30, 26);
            _full_paths_button.TabIndex = 6;
            _full_paths_button.UseVisualStyleBackColor = true;
            _full_paths_button.Click += _full_paths_button_Click;
            // 
            // _picture_list_name_edit
            // 
            _picture_list_name_edit.Location = new System.Drawing.Point(48, 15);
            _picture_list_name_edit.Name = "_picture_list_name_edit";
            _picture_list_name_edit.Size = new System.Drawing.Size(255, 20);
            _picture_list_name_edit.TabIndex = 0;
            // 
            // panel1
            // 
            panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            panel1.Controls.Add(_preview_status_label);
            panel1.Controls.Add(_thumbnail);
            panel1.Location = new System.Drawing.Point(309, 15);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(265, 279);
            panel1.TabIndex = 13;
            // 
            // _preview_status_label
            // 
            _preview_status_label.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            _preview_status_label.BackColor = System.Drawing.Color.Black;
            _preview_status_label.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _preview_status_label.ForeColor = System.Drawing.Color.White;
            _preview_status_label.Location = new System.Drawing.Point(4, 9);
            _preview_status_label.Name = "_preview_status_label";
            _preview_status_label.Size = new System.Drawing.Size(252, 258);
            _preview_status_label.TabIndex = 18;
            _preview_status_label.Text = "###";
            _preview_status_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            _preview_status_label.Visible = false;
            // 
            // _thumbnail
            // 
            _thumbnail.BackColor = System.Drawing.Color.Black;
            _thumbnail.Dock = System.Windows.Forms.DockStyle.Fill;
            _thumbnail.Location = new System.Drawing.Point(0, 0);
            _thumbnail.Name = "_thumbnail";
            _thumbnail.Size = new System.Drawing.Size(261, 275);
            _thumbnail.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            _thumbnail.TabIndex = 0;
            _thumbnail.TabStop = false;
            // 
            // _picture_list_name_label
            // 
            _picture_list_name_label.AutoSize = true;
            _picture_list_name_label.Location = new System.Drawing.Point(7, 18);
            _picture_list_name_label.Name = "_picture_list_name_label";
            _picture_list_name_label.Size = new System.Drawing.Size(28, 13);
            _picture_list_name_label.TabIndex = 0;
            _picture_list_name_label.Text = "###";
            // 
            // _add_button
            // 
            _add_button.Location = new System.Drawing.Point(273, 39);
            _add_button.Name = "_add_button";
            _add_button.Size = new System.Drawing.Size(30, 26);
            _add_button.TabIndex = 2;
            _add_button.UseVisualStyleBackColor = true;
            _add_button.Click += _add_button_Click;
            // 
            // _add_folder_button
            // 
            _add_folder_button.Location = new System.Drawing.Point(273, 65);
            _add_folder_button.Name = "_add_folder_button";
            _add_folder_button.Size = new System.Drawing.Size(30, 26);
            _add_folder_button.TabIndex = 3;
            _add_folder_button.UseVisualStyleBackColor = true;
            _add_folder_button.Click += _add_folder_button_Click;
            // 
            // _remove_button
            // 
            _remove_button.Location = new System.Drawing.Point(273, 91);
            _remove_button.Name = "_remove_button";
            _remove_button.Size = new System.Drawing.Size(30, 26);
            _remove_button.TabIndex = 4;
            _remove_button.UseVisualStyleBackColor = true;
            _remove_button.Click += _remove_button_Click;
            // 
            // _up_button
            // 
            _up_button.Location = new System.Drawing.Point(273, 242);
            _up_button.Name = "_up_button";
            _up_button.Size = new System.Drawing.Size(30, 26);
            _up_button.TabIndex = 5;
            _up_button.UseVisualStyleBackColor = true;
            _up_button.Visible = false;
            _up_button.Click += _up_button_Click;
            // 
            // _down_button
            // 
            _down_button.Location = new System.Drawing.Point(273, 268);
            _down_button.Name = "_down_button";
            _down_button.Size = new System.Drawing.Size(30, 26);
            _down_button.TabIndex = 8;
            _down_button.UseVisualStyleBackColor = true;
            _down_button.Visible = false;
            _down_button.Click += _down_button_Click;
            // 
            // _cancel_button
            // 
            _cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            _cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            _cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            _cancel_button.Location = new System.Drawing.Point(510, 310);
            _cancel_button.Name = "_cancel_button";
            _cancel_button.Size = new System.Drawing.Size(75, 23);
            _cancel_button.TabIndex = 8;
            _cancel_button.Text = "###";
            // 
            // _ok_button
            // 
            _ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            _ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            _ok_button.Location = new System.Drawing.Point(432, 310);
            _ok_button.Name = "_ok_button";
            _ok_button.Size = new System.Drawing.Size(75, 23);
            _ok_button.TabIndex = 7;
            _ok_button.Text = "###";
            _ok_button.Click += _ok_button_Click;
            // 
            // _compact_files_list
            // 
            _compact_files_list.AllowDrop = true;
            _compact_files_list.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            _compact_files_list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { columnHeader1 });
            _compact_files_list.FullRowSelect = true;
            _compact_files_list.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            _compact_files_list.HideSelection = false;
            _compact_files_list.Location = new System.Drawing.Point(12, 42);
            _compact_files_list.Name = "_compact_files_list";
            _compact_files_list.Size = new System.Drawing.Size(259, 253);
            _compact_files_list.TabIndex = 1;
            _compact_files_list.UseCompatibleStateImageBehavior = false;
            _compact_files_list.View = System.Windows.Forms.View.Details;
            _compact_files_list.DragEnter += _compact_files_list_DragEnter;
            _compact_files_list.DragDrop += _compact_files_list_DragDrop;
            _compact_files_list.SelectedIndexChanged += _compact_files_list_SelectedIndexChanged;
            _compact_files_list.KeyUp += _compact_files_list_KeyUp;
            // 
            // columnHeader1
            // 
            columnHeader1.Width = 25;
            // 
            // PictureListDialog
            // 
            AcceptButton = _ok_button;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = _cancel_button;
            ClientSize = new System.Drawing.Size(593, 341);
            Controls.Add(_compact_files_list);
            Controls.Add(_cancel_button);
            Controls.Add(_ok_button);
            Controls.Add(_picture_list_group);
            Name = "PictureListDialog";
            ShowInTaskbar = false;
            Text = "###";
            Load += PictureListDialog_Load;
            _picture_list_group.ResumeLayout(false);
            _picture_list_group.PerformLayout();
            panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(_thumbnail)).EndInit();
            ResumeLayout(false);
        }
    }
}
