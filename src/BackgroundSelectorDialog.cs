using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Background selector dialog.
    /// </summary>
    public partial class BackgroundSelectorDialog : DialogBase
    {
        /// <summary>
        /// The background pictures folder.
        /// </summary>
        private BackgroundPicturesFolder _pictures;

        /// <summary>
        /// The maximum number of pictures to select.
        /// </summary>
        private int _max_pictures;

        /// <summary>
        /// Collection of selected pictures.
        /// </summary>
        private List<int> _selected = new List<int>();

        /// <summary>
        /// Multi-select or not?
        /// </summary>
        private bool _multi_select;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundSelectorDialog" /> class.
        /// </summary>
        /// <param name="multi_select">if set to <c>true</c> to create a multi selection dialog.</param>
        public BackgroundSelectorDialog(bool multi_select)
        {
            _multi_select = multi_select;

            InitializeComponent();
        }

        /// <summary>
        /// Gets the URL for the topic.
        /// </summary>
        /// <value>
        /// String containing the URL to the topic.
        /// </value>
        protected override string TopicURL
        {
            get
            {
                return Help.BackgroundSelectorDialog;
            }
        }

        /// <summary>
        /// Gets or sets the pictures folder.
        /// </summary>
        /// <value>
        /// The pictures.
        /// </value>
        public BackgroundPicturesFolder Pictures
        { 
            // The setter also resets the maximum to the folder's current picture count. Set
            // MaxPictures after Pictures, or that limit is lost.
            private get
            {
                return _pictures;
            }
            set
            {
                _pictures = value;

                _max_pictures = _pictures.Pictures.Count;
            }
        }

        /// <summary>
        /// Gets or sets the maximum pictures.
        /// </summary>
        /// <value>
        /// The maximum pictures.
        /// </value>
        public int MaxPictures
        {
            private get
            {
                return _max_pictures;
            }
            set
            {
                _max_pictures = value;
            }
        }

        /// <summary>
        /// Gets the selected pictures.
        /// </summary>
        /// <value>
        /// A list of indices in the <see cref="Pictures"/> for the pictures, selected by the user.
        /// </value>
        public List<int> SelectedPictures
        {
            get
            {
                return _selected;
            }
        }

        /// <summary>
        /// Handles the Load event of the BackgroundSelectorDialog control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void BackgroundSelectorDialog_Load(object sender, EventArgs e)
        {
            // The designer size becomes the minimum before the saved size is applied, so the
            // dialog can never be made smaller than its layout.
            MinimumSize = Size;
            Icon = Images.MainAppIcon;

            SetTextAndTooltip(this, Resources.BackgroundSelectorTitle);
            SetTextAndTooltip(_main_group_box, Resources.BackgroundSelectorHeadline);
            SetTextAndTooltip(_ok_button, Resources.OKButtonText);
            SetTextAndTooltip(_cancel_button, Resources.Cancel);

            Dictionary<int, string> image_files = new Dictionary<int,string>();

            // Only the first MaxPictures files are offered. The list position i is the key in
            // ImageFiles, so selected indices map back to the folder's picture list.
            for (int i = 0; i < Math.Min(MaxPictures, Pictures.Pictures.Count); ++i)
            {
                image_files.Add(i, Pictures.Pictures[i]);
                _thumbnail_list.Items.Add(string.Empty);
            }

            // An ImageList cannot exceed 256 pixels per side, so the scaled size is capped. If
            // scaling gives 300x225, the result is 256x225.
            _thumbnail_list.LargeImageList.ImageSize = new Size(Math.Min(256, _thumbnail_list.LargeImageList.ImageSize.Width.ScaleForDPI()), Math.Min(256, _thumbnail_list.LargeImageList.ImageSize.Height.ScaleForDPI()));
            _thumbnail_list.ImageFiles = image_files;
            _thumbnail_list.MultiSelect = _multi_select;

            // The saved size is applied before centring so that CenterToScreen uses the final
            // size.
            // Until a size is saved it is 0x0, which Windows raises to the minimum; Mono does not.
            if (Globals.BackgroundSelectorDialogSize.Width > 0)
                Size = Globals.BackgroundSelectorDialogSize;

            // With nothing selected, OK is refused below, so callers that get DialogResult.OK
            // always find at least one index in SelectedPictures.
            CenterToScreen();
        }

        /// <summary>
        /// Handles the Click event of the _ok_button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void _ok_button_Click(object sender, EventArgs e)
        {
            // This handler also runs on a thumbnail double-click.
            if (_thumbnail_list.SelectedIndices.Count > 0)
            {
                foreach (int index in _thumbnail_list.SelectedIndices)
                {
                    _selected.Add(index);
                }

                DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show(Resources.BackgroundSelectorChooseAPicture, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // None keeps the dialog open.
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Handles the FormClosing event of the BackgroundSelectorDialog control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.FormClosingEventArgs"/> instance containing the event data.</param>
        private void BackgroundSelectorDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The size is saved on every close, including Cancel.
            Globals.BackgroundSelectorDialogSize = this.Size;
        }
    }
}
