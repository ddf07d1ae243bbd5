/*
 * A Windows Forms dialog for choosing one 500px photo set: which feed to use (popular, editors'
 * choice, upcoming, fresh, or a search), an optional category and an adult-content filter. On load
 * it fills the three combo boxes and preselects entries from the current PhotoSet. Changing the
 * source swaps the search panel for the category panel and resizes the form. On OK the input is
 * validated, and a new photo set is built from the controls for the caller to read back through
 * PhotoSet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
	public class FiveHundredPxDialog : DialogBase
	{
		#region Members

		/// <summary>
		/// Defaults to an empty set, so the dialog can load even when no PhotoSet is assigned; on
		/// OK it is replaced by a new instance.
		/// </summary>
		private FiveHundredPxPhotoSet _photoset = new FiveHundredPxPhotoSet();
		BackgroundSwitcherConnectionSettings _connection_settings;
		/// <summary>
		/// Height captured on load, before any panel is hidden; UpdatePanels always starts from it,
		/// so toggling the source repeatedly never shrinks the form more than once.
		/// </summary>
		Size _original_size;
		BackgroundSwitcherSettings _settings;

		#endregion

		#region Constructors

		public FiveHundredPxDialog()
		{
			InitializeComponent();
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Assign before showing the dialog so its values are preselected; after OK this returns
		/// the new object built from the controls, not the one passed in.
		/// </summary>
		public FiveHundredPxPhotoSet PhotoSet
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
				return Help.FiveHundredPxDialog;
			}
		}

		#endregion

		#region Private Methods

		private void FiveHundredPxDialog_Load(object sender, EventArgs e)
		{
			// Must run before UpdatePanels, which sets Height from this saved value.
			_original_size = Size;

			// Combo box for the source

			_source_combo.Items.Add(Resources.PopularPhotos);
			_source_combo.Items.Add(Resources.EditorsChoicePhotos);
			_source_combo.Items.Add(Resources.UpcomingPhotos);
			_source_combo.Items.Add(Resources.FreshPhotos);
			// Item order fixes indexes 0 to 4, which both switch statements and UpdatePanels rely
			// on; index 4 is search mode.
			_source_combo.Items.Add(Resources.PicasaModeSearchText);

			// Description and labels

			Text = string.Format(Resources.AddEditXPhotos, FiveHundredPx.Source);

			SetTextAndTooltip(_source_label, Resources.ChooseFrom);
			SetTextAndTooltip(_ok_button, Resources.OKButtonText);
			SetTextAndTooltip(_cancel_button, Resources.Cancel);
			SetTextAndTooltip(_search_label, Resources.SearchTerms);
			SetTextAndTooltip(_filtering_label, Resources.AdultFiltering);

			SetTextAndTooltip(_link, string.Format(Resources.GoToX, "500px.com"), Resources.HomepageLinkTooltip);
			SetTextAndTooltip(_category_label, Resources.View + ":");

			// Make the site home page linkable

			_link.Links.Add(0, _link.Text.Length, URLsAndKeys.FiveHundredPxURL);

			// Categories

			_category_combo.Items.Add(Resources.All);
			// "All" takes index 0, so the real categories start at 1, which is why the OK handler
			// tests SelectedIndex > 0.
			_category_combo.Items.AddRange(FiveHundredPx.GetCategories().ToArray());
			_category_combo.SelectedIndex = 0;

			// A stored category missing from the list leaves the selection on "All".
			if (FiveHundredPx.GetCategories().Contains(PhotoSet.Category))
				_category_combo.SelectedItem = PhotoSet.Category;

			// Filtering

			_filtering_combo.Items.Add(Resources.NoFiltering);
			_filtering_combo.Items.Add(Resources.StrictFiltering);

			// Every mode other than Strict shows as index 0, no filtering.
			switch (PhotoSet.AdultMode)
			{
				case FiveHundredPxAdultMode.Strict:
					_filtering_combo.SelectedIndex = 1;
					break;
				default:
					_filtering_combo.SelectedIndex = 0;
					break;
			}

			// Source type

			switch (PhotoSet.SearchType)
			{
				case FiveHundredPxSearchType.Editors:
					_source_combo.SelectedIndex = 1;
					break;
				case FiveHundredPxSearchType.Upcoming:
					_source_combo.SelectedIndex = 2;
					break;
				case FiveHundredPxSearchType.FreshToday:
					_source_combo.SelectedIndex = 3;
					break;
				case FiveHundredPxSearchType.SearchTerms:
					_source_combo.SelectedIndex = 4;
					_search_text.Text = PhotoSet.SearchTerms;
					break;
				// Popular, and any other unmatched value, selects index 0.
				default:
					_source_combo.SelectedIndex = 0;
					break;
			}

            // Sizes the panels for the preselected source before CenterToParent, so centering uses
            // the final height.
            UpdatePanels();
			CenterToParent();
		}

		private void _link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			LaunchURL(e.Link.LinkData.ToString());
		}

		private void _source_combo_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdatePanels();
		}

		private void UpdatePanels()
		{
			// Exactly one of the two panels is shown, so the form always loses one panel's height.
			// With both panels 26 high, either choice leaves the form 26 shorter than its loaded
			// height.
			// Visible reads false until the form is shown, so the height goes by this, not by it.
			bool search = _source_combo.SelectedIndex == 4;
			_search_panel.Visible = search;
			_category_panel.Visible = !search;

			// Example: with a loaded height of H and both panels 26 high, a non-search source
			// gives H − 26, and a search source also gives H − 26.
			var h = _original_size.Height;

			if (!search)
				h -= _search_panel.Height;

			if (search)
				h -= _category_panel.Height;

			Height = h;
		}

		private void _ok_button_Click(object sender, EventArgs e)
		{
			if (ValidateUserInput())
			{
				// The fresh object resets every field to its defaults, so Enabled is carried over
				// by hand.
				bool is_enabled = PhotoSet.Enabled;
				PhotoSet = new FiveHundredPxPhotoSet();
				PhotoSet.Enabled = is_enabled;

				switch (_source_combo.SelectedIndex)
				{
					case 0:
						PhotoSet.SearchType = FiveHundredPxSearchType.Popular;
						break;
					case 1:
						PhotoSet.SearchType = FiveHundredPxSearchType.Editors;
						break;
					case 2:
						PhotoSet.SearchType = FiveHundredPxSearchType.Upcoming;
						break;
					case 3:
						PhotoSet.SearchType = FiveHundredPxSearchType.FreshToday;
						break;
					case 4:
						PhotoSet.SearchType = FiveHundredPxSearchType.SearchTerms;
						PhotoSet.SearchTerms = _search_text.Text;
						break;
				}

				switch (_filtering_combo.SelectedIndex)
				{
					case 1:
						PhotoSet.AdultMode = FiveHundredPxAdultMode.Strict;
						break;
					default:
						PhotoSet.AdultMode = FiveHundredPxAdultMode.Off;
						break;
				}

				// In search mode, or with "All" selected, the category is not set and stays at the
				// new set's default.
				if (_category_panel.Visible && _category_combo.SelectedIndex > 0)
					PhotoSet.Category = _category_combo.SelectedItem.ToString();

				// The designer sets the OK button's DialogResult to OK; resetting it to None when
				// validation fails keeps the dialog open.
				DialogResult = DialogResult.OK;
			}
			else
				DialogResult = DialogResult.None;
		}

		private bool ValidateUserInput()
		{
			var error_message = string.Empty;

			// This check only applies in search mode; whitespace-only text is not empty, so it
			// passes.
			if (_search_panel.Visible && string.IsNullOrEmpty(_search_text.Text))
				error_message = Resources.EnterSearchTermsMessage;

			if (string.IsNullOrEmpty(error_message))
				return true;

			// On failure the dialog shows the message and returns false, and the caller then
			// leaves the dialog open.
			MessageBox.Show(error_message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			return false;
		}

		#endregion

		#region Private Methods - Windows Forms Designer

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Forms Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._group_box = new System.Windows.Forms.GroupBox();
			this._flow_panel = new System.Windows.Forms.FlowLayoutPanel();
			this._source_panel = new System.Windows.Forms.Panel();
			this._source_combo = new System.Windows.Forms.ComboBox();
			this._source_label = new System.Windows.Forms.Label();
			this._search_panel = new System.Windows.Forms.Panel();
			this._search_label = new System.Windows.Forms.Label();
			this._search_text = new System.Windows.Forms.TextBox();
			this._filtering_panel = new System.Windows.Forms.Panel();
			this._filtering_combo = new System.Windows.Forms.ComboBox();
			this._filtering_label = new System.Windows.Forms.Label();
			this._ok_button = new System.Windows.Forms.Button();
			this._cancel_button = new System.Windows.Forms.Button();
			this._link = new System.Windows.Forms.LinkLabel();
			this._category_panel = new System.Windows.Forms.Panel();
			this._category_combo = new System.Windows.Forms.ComboBox();
			this._category_label = new System.Windows.Forms.Label();
			this._group_box.SuspendLayout();
			this._flow_panel.SuspendLayout();
			this._source_panel.SuspendLayout();
			this._search_panel.SuspendLayout();
			this._filtering_panel.SuspendLayout();
			this._category_panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _group_box
			// 
			this._group_box.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._group_box.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this._group_box.Controls.Add(this._flow_panel);
			this._group_box.Location = new System.Drawing.Point(8, 3);
			this._group_box.Name = "_group_box";
			this._group_box.Size = new System.Drawing.Size(398, 141);
			this._group_box.TabIndex = 1;
			this._group_box.TabStop = false;
			// 
			// _flow_panel
			// 
			this._flow_panel.AutoSize = true;
			this._flow_panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this._flow_panel.Controls.Add(this._source_panel);
			this._flow_panel.Controls.Add(this._search_panel);
			this._flow_panel.Controls.Add(this._category_panel);
			this._flow_panel.Controls.Add(this._filtering_panel);
			this._flow_panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this._flow_panel.Location = new System.Drawing.Point(2, 19);
			this._flow_panel.Margin = new System.Windows.Forms.Padding(0);
			this._flow_panel.Name = "_flow_panel";
			this._flow_panel.Size = new System.Drawing.Size(393, 112);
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
			// _search_panel
			// 
			this._search_panel.Controls.Add(this._search_label);
			this._search_panel.Controls.Add(this._search_text);
			this._search_panel.Location = new System.Drawing.Point(1, 29);
			this._search_panel.Margin = new System.Windows.Forms.Padding(1);
			this._search_panel.Name = "_search_panel";
			this._search_panel.Size = new System.Drawing.Size(391, 26);
			this._search_panel.TabIndex = 1;
			// 
			// _search_label
			// 
			this._search_label.AutoSize = true;
			this._search_label.Location = new System.Drawing.Point(6, 5);
			this._search_label.Name = "_search_label";
			this._search_label.Size = new System.Drawing.Size(28, 13);
			this._search_label.TabIndex = 10;
			this._search_label.Text = "###";
			// 
			// _search_text
			// 
			this._search_text.Location = new System.Drawing.Point(95, 2);
			this._search_text.Name = "_search_text";
			this._search_text.Size = new System.Drawing.Size(241, 20);
			this._search_text.TabIndex = 9;
			// 
			// _filtering_panel
			// 
			this._filtering_panel.Controls.Add(this._filtering_combo);
			this._filtering_panel.Controls.Add(this._filtering_label);
			this._filtering_panel.Location = new System.Drawing.Point(1, 85);
			this._filtering_panel.Margin = new System.Windows.Forms.Padding(1);
			this._filtering_panel.Name = "_filtering_panel";
			this._filtering_panel.Size = new System.Drawing.Size(391, 26);
			this._filtering_panel.TabIndex = 3;
			// 
			// _filtering_combo
			// 
			this._filtering_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._filtering_combo.FormattingEnabled = true;
			this._filtering_combo.Location = new System.Drawing.Point(95, 2);
			this._filtering_combo.Name = "_filtering_combo";
			this._filtering_combo.Size = new System.Drawing.Size(241, 21);
			this._filtering_combo.TabIndex = 0;
			// 
			// _filtering_label
			// 
			this._filtering_label.AutoSize = true;
			this._filtering_label.Location = new System.Drawing.Point(6, 5);
			this._filtering_label.Name = "_filtering_label";
			this._filtering_label.Size = new System.Drawing.Size(28, 13);
			this._filtering_label.TabIndex = 8;
			this._filtering_label.Text = "###";
			// 
			// _ok_button
			// 
			this._ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._ok_button.Location = new System.Drawing.Point(254, 152);
			this._ok_button.Name = "_ok_button";
			this._ok_button.Size = new System.Drawing.Size(75, 23);
			this._ok_button.TabIndex = 2;
			this._ok_button.Text = "###";
			this._ok_button.Click += new System.EventHandler(this._ok_button_Click);
			// 
			// _cancel_button
			// 
			this._cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._cancel_button.Location = new System.Drawing.Point(332, 152);
			this._cancel_button.Name = "_cancel_button";
			this._cancel_button.Size = new System.Drawing.Size(75, 23);
			this._cancel_button.TabIndex = 3;
			this._cancel_button.Text = "###";
			// 
			// _link
			// 
			this._link.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._link.AutoSize = true;
			this._link.Location = new System.Drawing.Point(11, 155);
			this._link.Name = "_link";
			this._link.Size = new System.Drawing.Size(28, 13);
			this._link.TabIndex = 1;
			this._link.TabStop = true;
			this._link.Text = "###";
			this._link.VisitedLinkColor = System.Drawing.Color.Blue;
			this._link.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._link_LinkClicked);
			// 
			// _category_panel
			// 
			this._category_panel.Controls.Add(this._category_combo);
			this._category_panel.Controls.Add(this._category_label);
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
			this._category_combo.Location = new System.Drawing.Point(95, 2);
			this._category_combo.Name = "_category_combo";
			this._category_combo.Size = new System.Drawing.Size(241, 21);
			this._category_combo.TabIndex = 0;
			// 
			// _category_label
			// 
			this._category_label.AutoSize = true;
			this._category_label.Location = new System.Drawing.Point(6, 5);
			this._category_label.Name = "_category_label";
			this._category_label.Size = new System.Drawing.Size(28, 13);
			this._category_label.TabIndex = 8;
			this._category_label.Text = "###";
			// 
			// FiveHundredPxDialog
			// 
			this.AcceptButton = this._ok_button;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancel_button;
			this.ClientSize = new System.Drawing.Size(415, 182);
			this.Controls.Add(this._link);
			this.Controls.Add(this._ok_button);
			this.Controls.Add(this._cancel_button);
			this.Controls.Add(this._group_box);
			this.Name = "FiveHundredPxDialog";
			this.ShowInTaskbar = false;
			this.Text = "###";
			this.Load += new System.EventHandler(this.FiveHundredPxDialog_Load);
			this._group_box.ResumeLayout(false);
			this._group_box.PerformLayout();
			this._flow_panel.ResumeLayout(false);
			this._source_panel.ResumeLayout(false);
			this._source_panel.PerformLayout();
			this._search_panel.ResumeLayout(false);
			this._search_panel.PerformLayout();
			this._filtering_panel.ResumeLayout(false);
			this._filtering_panel.PerformLayout();
			this._category_panel.ResumeLayout(false);
			this._category_panel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		#endregion

		/// <summary>
		/// These panels are stacked in a top-down flow panel in the order source, search, category,
		/// filtering, so hiding one closes the gap it leaves.
		/// </summary>
		private Panel _source_panel;
		private ComboBox _source_combo;
		private Label _source_label;
		private Panel _search_panel;
		private TextBox _search_text;
		private Label _search_label;
		private Panel _filtering_panel;
		private ComboBox _filtering_combo;
		private Label _filtering_label;
		private IContainer components;
		private GroupBox _group_box;
		private Button _ok_button;
		private Button _cancel_button;
		private FlowLayoutPanel _flow_panel;
		private LinkLabel _link;
		private Panel _category_panel;
		private ComboBox _category_combo;
		private Label _category_label;
	}
}
