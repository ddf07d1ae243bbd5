/*
 * Dialog for adding, renaming and deleting picture sets. The caller assigns PictureLists, which
 * the dialog deep-copies, and reads the edited copy back after OK. The ListBox items and the
 * working list stay parallel, index for index. A name edit lives only in the textbox until the
 * selection handler writes it back, which happens when the selection moves or when Add and OK call
 * the handler directly. _selection_changing stops that handler from running while code itself
 * moves the selection.
 */
namespace BackgroundSwitcher
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Globalization;

    #endregion

    public class PictureSetDialog : DialogBase
    {
        #region Fields

        private List<PicturesList>  _picture_lists;
        /// <summary>
        /// Index of the list whose name the textbox shows, or -1 once every list has been deleted.
        /// </summary>
        private int                 _currently_selected;
        /// <summary>
        /// Re-entrancy guard: while true, SelectedIndexChanged does nothing, so changes the code
        /// makes to the ListBox cannot write the textbox name into the wrong entry.
        /// </summary>
        private bool                _selection_changing;

        private System.ComponentModel.IContainer    components;
        private GroupBox                            _group_box;
        private Button                              _cancel_button;
        private Button                              _ok_button;
        private TextBox                             _name_textbox;
        private Label                               _name_label;
        private Button                              _delete_button;
        private Button                              _add_button;
        private ListBox                             _picture_sets_list;
        private Panel                               _details_panel;

        #endregion

        #region Construction

        public PictureSetDialog()
        {
            InitializeComponent();

            // Replaces the designer's placeholder texts with the localized resources.
            Text = Resources.PictureSetTitle;

            SetTextAndTooltip(_group_box, Resources.PictureSetGroupBoxText, null);
            SetTextAndTooltip(_ok_button, Resources.OKButtonText, null);
            SetTextAndTooltip(_cancel_button, Resources.Cancel, null);

            SetTextAndTooltip(_add_button, Resources.Add, Resources.PictureSetAddButtonTooltip);
            SetTextAndTooltip(_delete_button, Resources.Delete, Resources.PictureSetDeleteButtonTooltip);

            SetTextAndTooltip(_name_label, Resources.Name, null);
            SetTextAndTooltip(_name_textbox, null, Resources.PictureSetNameTextBoxTooltip);
        }

        #endregion

        #region Properties

        protected override string TopicURL
        {
            get
            {
                return (Help.PictureSetsDialog);
            }
        }

        public List<PicturesList> PictureLists
        {
            set
            {
                // Each list is copied, so edits made in the dialog leave the caller's lists
                // untouched until it reads them back after OK.
                _picture_lists = new List<PicturesList>();
                foreach (PicturesList list in value)
                {
                    _picture_lists.Add(new PicturesList(list));
                }
            }
            get
            {
                return (_picture_lists);
            }
        }

        #endregion

        #region List changed

        /// <summary>
        /// Writes the textbox name into the previously selected list and its ListBox item, then
        /// loads the name of the new selection. Called with null arguments while the selection is
        /// unchanged, it just commits the pending edit and reloads the same name.
        /// </summary>
        private void _picture_sets_list_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_selection_changing)
            {
                _selection_changing = true;

                if (_picture_sets_list.SelectedIndex != -1)
                {
                    if (_currently_selected != -1)
                    {
                        PictureLists[_currently_selected].Name    = _name_textbox.Text;
                        // Replacing the ListBox item can itself raise SelectedIndexChanged; the
                        // guard set above makes that nested call do nothing.
                        _picture_sets_list.Items[_currently_selected] = _name_textbox.Text;
                    }
                    _currently_selected = _picture_sets_list.SelectedIndex;
                    _name_textbox.Text  = PictureLists[_currently_selected].Name;
                }

                _selection_changing = false;
            }
        }
        #endregion

        #region Button handlers

        /// <summary>
        /// Formats the NewSet template with 0, 1, 2 and so on, and returns the first result that
        /// matches no existing name, ignoring case. If the names made with 0 and 1 both exist in
        /// any case, the name made with 2 is returned.
        /// </summary>
        string GetNextName()
        {
            int    id       = 0;
            string template = Resources.NewSet;
            string new_name = "";

            while (true)
            {
                new_name = string.Format(CultureInfo.InvariantCulture, template, id.ToString(CultureInfo.InvariantCulture));
                bool found = false;
                foreach (PicturesList list in PictureLists)
                {
                    if (string.Compare(list.Name, new_name, true, CultureInfo.InvariantCulture) == 0)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    break;
                }

                id++;
            }

            return (new_name);
        }

        private void _add_button_Click(object sender, EventArgs e)
        {
            // Commits the pending textbox edit first, so GetNextName compares against the name the
            // user actually typed.
            _picture_sets_list_SelectedIndexChanged(null, null);

            string new_name = GetNextName();

            PictureLists.Add(new PicturesList(new_name));
            _picture_sets_list.Items.Add(new_name);
            // Selecting the new item raises the selection handler, which loads the new name into
            // the textbox.
            _picture_sets_list.SelectedIndex = _picture_sets_list.Items.Count - 1;

            // Re-enables the controls that the delete handler turns off when the last set is
            // removed.
            _details_panel.Enabled = true;
            _ok_button.Enabled     = true;

            _name_textbox.Focus();
        }

        private void _delete_button_Click(object sender, EventArgs e)
        {
            if (_picture_sets_list.SelectedIndex != -1)
            {
                // Keeps the handler from running when the removal and reselection move the
                // selection; otherwise it would write the deleted set's name into whichever set
                // now sits at that index.
                _selection_changing = true;

                int id              = _picture_sets_list.SelectedIndex;

                _picture_sets_list.Items.RemoveAt(id);
                // Removes the same index from both collections so they stay parallel.
                PictureLists.RemoveAt(id);

                // Selects the item before the deleted one, or the new first item when index 0 was
                // deleted. Deleting index 2 of three selects index 1; deleting index 0 of three
                // selects the former index 1, now at 0.
                if (id > 0)
                {
                    id--;
                }

                if (_picture_sets_list.Items.Count > id)
                {
                    _picture_sets_list.SelectedIndex    = id;
                    _currently_selected                 = id;
                    _name_textbox.Text                  = PictureLists[_currently_selected].Name;
                }
                else if (_picture_sets_list.Items.Count > 0)
                {
                    _picture_sets_list.SelectedIndex    = _picture_sets_list.Items.Count - 1;
                    _currently_selected                 = _picture_sets_list.Items.Count - 1;
                    _name_textbox.Text                  = PictureLists[_currently_selected].Name;

                }
                else
                {
                    // With no sets left there is nothing to edit, so the name panel and OK are
                    // disabled.
                    _details_panel.Enabled  = false;
                    _ok_button.Enabled      = false;
                    _currently_selected     = -1;
                    _name_textbox.Text      = string.Empty;
                }
                _selection_changing = false;
            }
        }

        #endregion

        #region Form loading

        /// <summary>
        /// Fills the ListBox in PictureLists order, which sets up the index-for-index pairing. This
        /// requires PictureLists to be assigned with at least one entry before the form loads.
        /// </summary>
        private void PictureSetDialog_Load(object sender, EventArgs e)
        {
            _picture_sets_list.Items.Clear();
            foreach (PicturesList list in PictureLists)
            {
                _picture_sets_list.Items.Add(list.Name);
            }
            // Setting _currently_selected and the textbox before SelectedIndex means the handler
            // this raises writes back the same name.
            _currently_selected             = 0;
            _name_textbox.Text              = PictureLists[0].Name;
            _picture_sets_list.SelectedIndex= 0;
        }

        #endregion

        #region Loading and saving

        private void _ok_button_Click(object sender, EventArgs e)
        {
            _picture_sets_list_SelectedIndexChanged(null, null);

            bool error = false;
            List<string> results = new List<string>();
            // Checks for duplicate names on upper-cased invariant copies, so "Holiday" and
            // "holiday" count as duplicates.
            foreach (PicturesList list in PictureLists)
            {
                var name = list.Name.ToUpper(CultureInfo.InvariantCulture);
                if (results.Contains(name))
                {
                    error = true;
                    break;
                }
                results.Add(name);
            }

            if (error)
            {
                MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.PictureSetDuplicatesWarning, Environment.NewLine),
                                Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Keeps the dialog open, so the user can rename.
                DialogResult = DialogResult.None;
            }
            else
            {
                // Sorts by ordinal name, so the caller receives the sets in a stable order.
                PictureLists.Sort(PicturesList.PicturesListSorter);
                DialogResult = DialogResult.OK;
            }
        }

        #endregion
        #region Dispose

        /// <summary>
        /// Disposes the designer component container along with the form.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Wires the Add, Delete, OK, load and selection handlers. Cancel needs no handler because
        /// its DialogResult closes the form; AcceptButton and CancelButton map Enter and Escape to
        /// the two buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this._group_box         = new System.Windows.Forms.GroupBox();
            this._details_panel     = new System.Windows.Forms.Panel();
            this._name_textbox      = new System.Windows.Forms.TextBox();
            this._name_label        = new System.Windows.Forms.Label();
            this._delete_button     = new System.Windows.Forms.Button();
            this._add_button        = new System.Windows.Forms.Button();
            this._picture_sets_list = new System.Windows.Forms.ListBox();
            this._cancel_button     = new System.Windows.Forms.Button();
            this._ok_button         = new System.Windows.Forms.Button();
            this._group_box.SuspendLayout();
            this._details_panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _group_box
            // 
            this._group_box.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._group_box.Controls.Add(this._details_panel);
            this._group_box.Controls.Add(this._delete_button);
            this._group_box.Controls.Add(this._add_button);
            this._group_box.Controls.Add(this._picture_sets_list);
            this._group_box.Location = new System.Drawing.Point(8, 6);
            this._group_box.Name = "_group_box";
            this._group_box.Size = new System.Drawing.Size(326, 188);
            this._group_box.TabIndex = 2;
            this._group_box.TabStop = false;
            this._group_box.Text = "###";
            // 
            // _details_panel
            // 
            this._details_panel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._details_panel.Controls.Add(this._name_textbox);
            this._details_panel.Controls.Add(this._name_label);
            this._details_panel.Location = new System.Drawing.Point(4, 157);
            this._details_panel.Name = "_details_panel";
            this._details_panel.Size = new System.Drawing.Size(241, 25);
            this._details_panel.TabIndex = 5;
            // 
            // _name_textbox
            // 
            this._name_textbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._name_textbox.Location = new System.Drawing.Point(47, 2);
            this._name_textbox.Name = "_name_textbox";
            this._name_textbox.Size = new System.Drawing.Size(190, 20);
            this._name_textbox.TabIndex = 4;
            // 
            // _name_label
            // 
            this._name_label.AutoSize = true;
            this._name_label.Location = new System.Drawing.Point(3, 5);
            this._name_label.Name = "_name_label";
            this._name_label.Size = new System.Drawing.Size(28, 13);
            this._name_label.TabIndex = 3;
            this._name_label.Text = "###";
            // 
            // _delete_button
            // 
            this._delete_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._delete_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._delete_button.Location = new System.Drawing.Point(245, 42);
            this._delete_button.Name = "_delete_button";
            this._delete_button.Size = new System.Drawing.Size(75, 23);
            this._delete_button.TabIndex = 2;
            this._delete_button.Text = "###";
            this._delete_button.UseVisualStyleBackColor = true;
            this._delete_button.Click += new System.EventHandler(this._delete_button_Click);
            // 
            // _add_button
            // 
            this._add_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._add_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._add_button.Location = new System.Drawing.Point(245, 17);
            this._add_button.Name = "_add_button";
            this._add_button.Size = new System.Drawing.Size(75, 23);
            this._add_button.TabIndex = 1;
            this._add_button.Text = "###";
            this._add_button.UseVisualStyleBackColor = true;
            this._add_button.Click += new System.EventHandler(this._add_button_Click);
            // 
            // _picture_sets_list
            // 
            this._picture_sets_list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._picture_sets_list.FormattingEnabled = true;
            this._picture_sets_list.Location = new System.Drawing.Point(7, 17);
            this._picture_sets_list.Name = "_picture_sets_list";
            this._picture_sets_list.Size = new System.Drawing.Size(233, 134);
            this._picture_sets_list.TabIndex = 0;
            this._picture_sets_list.SelectedIndexChanged += new System.EventHandler(this._picture_sets_list_SelectedIndexChanged);
            // 
            // _cancel_button
            // 
            this._cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._cancel_button.Location = new System.Drawing.Point(259, 200);
            this._cancel_button.Name = "_cancel_button";
            this._cancel_button.Size = new System.Drawing.Size(75, 23);
            this._cancel_button.TabIndex = 1;
            this._cancel_button.Text = "###";
            // 
            // _ok_button
            // 
            this._ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._ok_button.Location = new System.Drawing.Point(181, 200);
            this._ok_button.Name = "_ok_button";
            this._ok_button.Size = new System.Drawing.Size(75, 23);
            this._ok_button.TabIndex = 0;
            this._ok_button.Text = "###";
            this._ok_button.Click += new System.EventHandler(this._ok_button_Click);
            // 
            // PictureSetDialog
            // 
            this.AcceptButton = this._ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancel_button;
            this.ClientSize = new System.Drawing.Size(341, 231);
            this.Controls.Add(this._ok_button);
            this.Controls.Add(this._group_box);
            this.Controls.Add(this._cancel_button);
            this.Name = "PictureSetDialog";
            this.Text = "###";
            this.Load += new System.EventHandler(this.PictureSetDialog_Load);
            this._group_box.ResumeLayout(false);
            this._details_panel.ResumeLayout(false);
            this._details_panel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
