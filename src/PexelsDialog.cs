/*
 * Lets the user choose where Pexels photos come from: curated photos, search terms, or a featured
 * collection. On Load the controls are filled from PhotoSet, and UpdatePanels shows only the row
 * the chosen source needs and shrinks the form to fit. The collection button fetches featured
 * collections through the connection settings and lets the user pick one into CurrentCollection.
 * OK validates the input, then replaces PhotoSet with a new instance built from the controls.
 * PhotoSet must be assigned before the form loads, because Load reads it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Linq;

namespace BackgroundSwitcher
{
    public partial class PexelsDialog : DialogBase
    {
        private BackgroundSwitcherConnectionSettings _connection_settings;
        /// <summary>
        /// Full form size with all three rows visible; UpdatePanels subtracts the hidden rows'
        /// heights from this.
        /// </summary>
        private Size _original_size;
        PexelsPhotoSet _photoset = new PexelsPhotoSet();
        BackgroundSwitcherSettings _settings;
        /// <summary>
        /// True only during Load, so the UpdatePanels calls made there keep the collection restored
        /// from PhotoSet instead of clearing it.
        /// </summary>
        bool _loading = false;
        /// <summary>
        /// Starts as an empty instance, so IsSet and Id can be read before any collection is
        /// picked.
        /// </summary>
        PexelsCollection CurrentCollection = new PexelsCollection();

        public PexelsDialog() { InitializeComponent(); }

        public PexelsPhotoSet PhotoSet
        {
            get { return _photoset; }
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

        protected override string TopicURL { get { return Help.PexelsDialog; } }

        private void PexelsDialog_Load(object sender, EventArgs e)
        {
            _loading = true;
            // Captured before any panel is hidden, so it holds the full height.
            _original_size = this.Size;
            _source_combo.Items.Add(Resources.CuratedPhotos);
            _source_combo.Items.Add(Resources.FlickrUserModeText);
            _source_combo.Items.Add(Resources.ThisCollection);
            this.Text = Resources.AddEditXPhotos.FormatQuick(Pexels.Source);
            SetTextAndTooltip(_source_label, Resources.ChooseFrom);
            SetTextAndTooltip(_search_label, Resources.ModeLabel);
            SetTextAndTooltip(_ok_button, Resources.OKButtonText);
            SetTextAndTooltip(_cancel_button, Resources.Cancel);
            SetTextAndTooltip(_search_label, Resources.SearchTerms);
            SetTextAndTooltip(_link, Resources.GoToX.FormatQuick("pexels.com"), Resources.HomepageLinkTooltip);
            // Shifts the inputs right by 40 and narrows the collection box by 40 so its right edge
            // stays at 336 (from 95+241 to 135+201), clear of the "..." button at 340.
            if (Globals.UILanguage == "hu" || Globals.UILanguage == "uk" || Globals.UILanguage == "pt")
            {
                _source_combo.Left += 40; _search_text.Left += 40; _collection_edit.Left += 40; _collection_edit.Width -= 40;
                this.Width += 40;
            }
            // The link spans the whole label text, and its LinkData is the URL that
            // _link_LinkClicked opens.
            _link.Links.Add(0, _link.Text.Length, URLsAndKeys.PexelsHomeUrl);
            switch (PhotoSet.SearchType)
            {
                case PexelsSearchType.Curated:
                    // Setting SelectedIndex raises SelectedIndexChanged, which runs UpdatePanels
                    // while _loading is still true.
                    _source_combo.SelectedIndex = 0;
                    break;
                case PexelsSearchType.SearchTerms:
                    _source_combo.SelectedIndex = 1;
                    _search_text.Text = PhotoSet.SearchTerms;
                    break;
                case PexelsSearchType.FeaturedCollection:
                    _source_combo.SelectedIndex = 2;
                    CurrentCollection = PhotoSet.FeaturedCollection;
                    if (PhotoSet.FeaturedCollection.IsSet)
                        _collection_edit.Text = PhotoSet.FeaturedCollection.Title;
                    break;
                default:
                    _source_combo.SelectedIndex = 0;
                    break;
            }
            // Called again so the panel layout matches the index chosen above; _loading is still
            // set, so the restored collection survives.
            UpdatePanels();
            _loading = false;
            CenterToParent();
        }

        private void UpdatePanels()
        {
            // Any user change of source drops the picked collection, so switching away and back
            // requires picking one again.
            if (!_loading)
            {
                _collection_edit.Text = string.Empty;
                CurrentCollection = new PexelsCollection();
            }
            // Visible reads false until the form is shown, so the height goes by these, not by it.
            bool search = _source_combo.SelectedIndex == 1;
            bool collection = _source_combo.SelectedIndex == 2;
            this._search_panel.Visible = search;
            this._collection_panel.Visible = collection;
            // Each hidden 26-pixel row is removed from the full height: curated hides both rows
            // (H-52), while search or collection hides one row (H-26).
            int height = _original_size.Height;
            if (!search) height -= _search_panel.Height;
            if (!collection) height -= _collection_panel.Height;
            this.Height = height;
        }

        private void _source_combo_SelectedIndexChanged(object sender, EventArgs e) { UpdatePanels(); }

        private void _collection_button_Click(object sender, EventArgs e)
        {
            try
            {
                List<PexelsCollection> collections = new List<PexelsCollection>();
                // The client is disposed once the list is fetched; the copied list is kept for the
                // lookup after the picker closes.
                using (Pexels pexels = new Pexels(WebConnection.GetCustomProxy(_connection_settings)))
                    collections.AddRange(pexels.GetFeaturedCollections());
                using (PhotoSetDialog dlg = new PhotoSetDialog(new System.Collections.ArrayList(collections)))
                {
                    // Preselects the current collection in the picker.
                    dlg.SetId = CurrentCollection.Id;
                    dlg.SetTitle = CurrentCollection.Title;
                    dlg.Text = Resources.PickAnAlbum;
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // Matches the returned Id against the fetched list, ignoring case; if
                        // nothing matches, First throws and the catch below reports it, leaving
                        // CurrentCollection unchanged.
                        CurrentCollection = collections.Where(set => { return string.Compare(set.Id, dlg.SetId, StringComparison.InvariantCultureIgnoreCase) == 0; }).First();
                        _collection_edit.Text = CurrentCollection.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed fetch or pick only shows a message; the dialog stays open with its
                // previous choice.
                MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.FlickrError, ex.Message), Resources.ApplicationTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Stop
                );
            }
        }

        private void _link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) { LaunchURL(e.Link.LinkData.ToString()); }

        private bool ValidateUserInput()
        {
            string invalid = string.Empty;
            // Each check applies only to its own source, and the selected index decides which row
            // is visible, so at most one message is shown.
            if (_search_panel.Visible && string.IsNullOrEmpty(_search_text.Text))
                invalid = Resources.EnterSearchTermsMessage;
            if (!CurrentCollection.IsSet && _source_combo.SelectedIndex == 2)
                invalid = Resources.ChooseAlbumFromList;
            if (string.IsNullOrEmpty(invalid))
                return true;
            MessageBox.Show(invalid, Resources.ApplicationTitle,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information
            );
            return false;
        }

        private void _ok_button_Click(object sender, EventArgs e)
        {
            if (ValidateUserInput())
            {
                // Enabled is carried over because the new instance drops settings left over from
                // the other source modes.
                bool enabled = PhotoSet.Enabled;
                PhotoSet = new PexelsPhotoSet();
                PhotoSet.Enabled = enabled;
                switch (_source_combo.SelectedIndex)
                {
                    case 0:
                        PhotoSet.SearchType = PexelsSearchType.Curated;
                        break;
                    case 1:
                        PhotoSet.SearchType = PexelsSearchType.SearchTerms;
                        PhotoSet.SearchTerms = _search_text.Text;
                        break;
                    case 2:
                        PhotoSet.SearchType = PexelsSearchType.FeaturedCollection;
                        PhotoSet.FeaturedCollection = CurrentCollection;
                        break;
                }
                // Setting DialogResult is what closes the modal form once validation passes.
                DialogResult = DialogResult.OK;
            }
            else
            {
                // None keeps the form open after a validation message.
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Releases the designer's component container before the base form's resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
