/*
 * A dialog that shows thumbnails for the pictures listed in a folder's file-list cache and returns
 * the ones chosen. Load restores the size, scales the thumbnail size and fills the list. For each
 * file that exists, PopulateThumbnailList adds three things at the same index: an empty item, a
 * path in the dictionary handed to ThumbnailListView, and a pair in _pictures. The OK button and
 * double-click share one handler, which copies the pairs for the selected indices into Pictures
 * and closes with OK. Closing saves the size for next time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace BackgroundSwitcher
  {
  public partial class ThumbnailSelectorDialog : DialogBase
    {
    /// <summary>
    /// multi_select is only stored here and is applied to the list in Load.
    /// </summary>
    public ThumbnailSelectorDialog(bool multi_select, string thumbnail_folder)
      {
      _multi_select = multi_select;
      _thumbnail_folder = thumbnail_folder;

      InitializeComponent();
      }

    /// <summary>
    /// The list is empty until a selection is confirmed.
    /// </summary>
    public List<Pair<string, string>> Pictures
      {
      get { return _selected_pictures; }
      }

    protected override string TopicURL
      {
      get { return Help.SelectPictureDialog; }
      }

    private void ThumbnailSelectorDialog_Load(object sender, EventArgs e)
      {
      this.Icon = Images.MainAppIcon;
      this.SetTextAndTooltip(this, Resources.SelectPicture, null);
      this.SetTextAndTooltip(_main_group_box, Resources.ChooseThePictureFromThoseBelow, null);
      this.SetTextAndTooltip(_ok_button, Resources.OKButtonText, null);
      this.SetTextAndTooltip(_cancel_button, Resources.Cancel, null);
      // MinimumSize is taken from the designer size before the saved size is applied, so a
      // restored size cannot be smaller.
      this.MinimumSize = this.Size;

      // Until a size is saved it is 0x0, which Windows raises to the minimum; Mono does not.
      if (Globals.ThumbnailSelectorDialogSize.Width > 0)
        this.Size = Globals.ThumbnailSelectorDialogSize;
      this.CenterToScreen();

      // Each 120-pixel designer dimension is passed through ScaleForDPI and capped at 256; a
      // result of 300 becomes 256. This must happen before items are drawn, because
      // ThumbnailListView sizes its thumbnails from ImageSize.
      _thumbnail_list.LargeImageList.ImageSize = new Size(Math.Min(256, _thumbnail_list.LargeImageList.ImageSize.Width.ScaleForDPI()), Math.Min(256, _thumbnail_list.LargeImageList.ImageSize.Height.ScaleForDPI()));
      _thumbnail_list.MultiSelect = _multi_select;

      this.PopulateThumbnailList();
      }

    private void PopulateThumbnailList()
      {
      var files = new List<Triple<string, string, string>>();
      FileListCache.FileListMap file_cache = FileListCache.FileListMap.LoadMap(_thumbnail_folder);

      // If the cache has no map, no items are added and the list stays empty.
      if (file_cache.map != null)
        {
        foreach (FileListCache.FileListMapEntry entry in file_cache.map)
          {
          var file = entry.file_name;

          // If the cached path is gone, the same file name is tried inside the thumbnail folder,
          // so "a.jpg" from an old folder becomes <folder>\a.jpg.
          if (!File.Exists(file))
            {
            file = Path.Combine(_thumbnail_folder, Path.GetFileName(file));
            }

          // First is the path to load. Second is original_location and Third is unique_identifier,
          // each falling back to file_name when empty.
          files.Add(new Triple<string, string, string>(file, String.IsNullOrEmpty(entry.original_location) ? entry.file_name : entry.original_location, String.IsNullOrEmpty(entry.unique_identifier) ? entry.file_name : entry.unique_identifier));
          }
        }

      if (files.Count > 0)
        {
        var file_list = new Dictionary<int, string>();
        int index = 0;

        foreach (var file in files)
          {
					// Index only advances for files that exist, which keeps item index, dictionary
					// key and _pictures position aligned. With three files and the second missing,
					// keys 0 and 1 map to the first and third.
					if (System.IO.File.Exists(file.First))
            {
						file_list.Add(index, file.First);
						// Item text is empty because ThumbnailListView draws only the thumbnail.
						_thumbnail_list.Items.Add(String.Empty);

						_pictures.Add(new Pair<string, string>(file.Second, file.Third));

						index++;
            }
          }

				_thumbnail_list.ImageFiles = file_list;
        }
      }

    private void ThumbnailSelectorDialog_FormClosing(object sender, FormClosingEventArgs e)
      {
      // This size is restored on the next Load.
      Globals.ThumbnailSelectorDialogSize = this.Size;
      }

    /// <summary>
    /// Also handles the OK button. With nothing selected, DialogResult None keeps the dialog open.
    /// </summary>
    private void _thumbnail_list_DoubleClick(object sender, EventArgs e)
      {
      if (_thumbnail_list.SelectedIndices.Count > 0)
        {
        foreach (int index in _thumbnail_list.SelectedIndices)
          {
          // Indices past the end of _pictures are skipped.
          if (index < _pictures.Count)
						{
            _selected_pictures.Add(_pictures[index]);
            }
          }
        
        // Setting DialogResult on a modal dialog closes it.
        this.DialogResult = DialogResult.OK;
        }
      else
        {
        MessageBox.Show(Resources.SelectToProceedError, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        // None cancels the close that a non-OK value would cause.
        this.DialogResult = DialogResult.None;
        }
      }

		private bool _multi_select;

    private List<Pair<string, string>> _pictures = new List<Pair<string, string>>();
    private List<Pair<string, string>> _selected_pictures = new List<Pair<string, string>>();

    private string _thumbnail_folder;
    private const int _maximum_picture_thumbnail_threads = 5;
    }
  }
