/*
 * Lays out the dialog, then on load restores the saved size and reads the maps of the three cache
 * folders in order. Only entries whose cached file exists are kept, one per identifier, with each
 * entry's cached file and what it opens. After sorting, each picture's list index keys both
 * _locations and the file map that the thumbnail list draws from. Closing stores the size for the
 * next opening.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Browses the pictures kept in the download caches (the thumbnail, full-size and
    /// quarter-screen caches and their FileListCache maps), newest first, each picture once. View
    /// or a double-click opens the chosen picture's original location, or the cached file when
    /// the original is not known.
    /// </summary>
    public class DownloadedPictureBrowserDialog : DialogBase
    {
        /// <summary>
        /// What each list item opens, by item index.
        /// </summary>
        private List<string> _locations = new List<string>();
        private Label _description_label = new Label();
        private ThumbnailListView _thumbnail_list = new ThumbnailListView();
        private ImageList _thumbnails = new ImageList();
        private Button _view_button = new Button();
        private Button _close_button = new Button();

        public DownloadedPictureBrowserDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Text = Resources.PictureBrowserTitle;
            FormBorderStyle = FormBorderStyle.Sizable;
            ShowInTaskbar = true;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(600, 440);
            _description_label.SetBounds(8, 8, 584, 36);
            _description_label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _thumbnails.ColorDepth = ColorDepth.Depth32Bit;
            _thumbnails.ImageSize = new Size(120, 120);
            _thumbnail_list.LargeImageList = _thumbnails;
            _thumbnail_list.OwnerDraw = true;
            _thumbnail_list.MultiSelect = false;
            _thumbnail_list.SetBounds(8, 48, 584, 352);
            _thumbnail_list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _thumbnail_list.DoubleClick += _view_button_Click;
            _view_button.SetBounds(436, 408, 75, 23);
            _close_button.SetBounds(517, 408, 75, 23);
            _view_button.Anchor = _close_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _close_button.DialogResult = DialogResult.Cancel;
            _view_button.Click += _view_button_Click;
            CancelButton = _close_button;
            SetTextAndTooltip(_description_label, Resources.CacheBrowserModeDescription, null);
            SetTextAndTooltip(_view_button, Resources.View, null);
            SetTextAndTooltip(_close_button, Resources.Close, null);
            Controls.AddRange(new Control[] { _description_label, _thumbnail_list, _view_button, _close_button });
            ResumeLayout(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A width of zero means no size has been saved yet, so the size set in
            // InitializeComponent stays.
            if (Globals.PictureBrowserDialogSize.Width > 0)
            {
                Size = Globals.PictureBrowserDialogSize;
            }

            List<KeyValuePair<DateTime, string[]>> pictures = new List<KeyValuePair<DateTime, string[]>>();
            // Identifiers compare without case, and the first folder to list a picture wins, so a
            // thumbnail-cache entry hides a later full-size one.
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string folder in new string[] { Globals.ThumbnailCacheFolder, Globals.FullSizeCacheFolder, Globals.QuarterScreenCacheFolder })
            {
                FileListCache.FileListMap map = FileListCache.FileListMap.LoadMap(folder);
                if (map.map == null)
                {
                    continue;
                }
                foreach (FileListCache.FileListMapEntry entry in map.map)
                {
                    // The map may hold a full path or a name inside the cache folder.
                    string file = File.Exists(entry.file_name) ? entry.file_name : Path.Combine(folder, Path.GetFileName(entry.file_name));
                    // An entry without an identifier is told apart by its resolved file path.
                    string id = string.IsNullOrEmpty(entry.unique_identifier) ? file : entry.unique_identifier;
                    if (File.Exists(file) && seen.Add(id))
                    {
                        string location = string.IsNullOrEmpty(entry.original_location) ? file : entry.original_location;
                        pictures.Add(new KeyValuePair<DateTime, string[]>(entry.cached_time, new string[] { file, location }));
                    }
                }
            }
            // Comparing b to a sorts newest cached time first; List.Sort is unstable, so pictures
            // with equal times may come in any order.
            pictures.Sort((a, b) => b.Key.CompareTo(a.Key));

            Dictionary<int, string> files = new Dictionary<int, string>();
            foreach (KeyValuePair<DateTime, string[]> picture in pictures)
            {
                // The count before adding is the new item's index, so all three stay aligned: the
                // third picture gets key 2, _locations[2] and item 2.
                files.Add(_locations.Count, picture.Value[0]);
                _locations.Add(picture.Value[1]);
                _thumbnail_list.Items.Add(string.Empty);
            }
            _thumbnail_list.ImageFiles = files;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Globals.PictureBrowserDialogSize = Size;
            base.OnFormClosed(e);
        }

        private void _view_button_Click(object sender, EventArgs e)
        {
            if (_thumbnail_list.SelectedIndices.Count > 0)
            {
                // MultiSelect is off, so the first selected index is the only one; with nothing
                // selected nothing opens.
                LaunchURL(_locations[_thumbnail_list.SelectedIndices[0]]);
            }
        }
    }
}
