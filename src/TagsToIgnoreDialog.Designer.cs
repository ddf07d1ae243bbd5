namespace BackgroundSwitcher
  {
  public partial class TagsToIgnoreDialog
    {
    private void InitializeComponent()
      {
      this._tags_edit = new System.Windows.Forms.TextBox();
      this._description_label = new System.Windows.Forms.Label();
      this._ok_button = new System.Windows.Forms.Button();
      this._cancel_button = new System.Windows.Forms.Button();
      this._group_box = new System.Windows.Forms.GroupBox();
      this._ignore_untagged_checkbox = new System.Windows.Forms.CheckBox();
      this._group_box.SuspendLayout();
      this.SuspendLayout();
      //
      // _tags_edit
      //
      this._tags_edit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this._tags_edit.Location = new System.Drawing.Point(8, 18);
      this._tags_edit.Multiline = true;
      this._tags_edit.Name = "_tags_edit";
      this._tags_edit.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this._tags_edit.Size = new System.Drawing.Size(366, 86);
      this._tags_edit.TabIndex = 1;
      //
      // _description_label
      //
      this._description_label.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this._description_label.Location = new System.Drawing.Point(6, 108);
      this._description_label.Name = "_description_label";
      this._description_label.Size = new System.Drawing.Size(362, 28);
      this._description_label.TabIndex = 2;
      this._description_label.Text = "###";
      //
      // _ok_button
      //
      this._ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this._ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
      this._ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this._ok_button.Location = new System.Drawing.Point(236, 182);
      this._ok_button.Name = "_ok_button";
      this._ok_button.Size = new System.Drawing.Size(75, 23);
      this._ok_button.TabIndex = 4;
      this._ok_button.Text = "###";
      this._ok_button.Click += new System.EventHandler(this._ok_button_Click);
      //
      // _cancel_button
      //
      this._cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this._cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this._cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this._cancel_button.Location = new System.Drawing.Point(314, 182);
      this._cancel_button.Name = "_cancel_button";
      this._cancel_button.Size = new System.Drawing.Size(75, 23);
      this._cancel_button.TabIndex = 5;
      this._cancel_button.Text = "###";
      //
      // _group_box
      //
      this._group_box.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this._group_box.Controls.Add(this._ignore_untagged_checkbox);
      this._group_box.Controls.Add(this._tags_edit);
      this._group_box.Controls.Add(this._description_label);
      this._group_box.Location = new System.Drawing.Point(8, 6);
      this._group_box.Name = "_group_box";
      this._group_box.Size = new System.Drawing.Size(382, 168);
      this._group_box.TabIndex = 0;
      this._group_box.TabStop = false;
      this._group_box.Text = "###";
      //
      // _ignore_untagged_checkbox
      //
      this._ignore_untagged_checkbox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this._ignore_untagged_checkbox.AutoSize = true;
      this._ignore_untagged_checkbox.Location = new System.Drawing.Point(8, 142);
      this._ignore_untagged_checkbox.Name = "_ignore_untagged_checkbox";
      this._ignore_untagged_checkbox.Size = new System.Drawing.Size(47, 17);
      this._ignore_untagged_checkbox.TabIndex = 3;
      this._ignore_untagged_checkbox.Text = "###";
      //
      // TagsToIgnoreDialog
      //
      this.AcceptButton = this._ok_button;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this._cancel_button;
      this.ClientSize = new System.Drawing.Size(398, 213);
      this.Controls.Add(this._group_box);
      this.Controls.Add(this._cancel_button);
      this.Controls.Add(this._ok_button);
      this.Name = "TagsToIgnoreDialog";
      this.ShowInTaskbar = false;
      this.Text = "###";
      this.Load += new System.EventHandler(this.TagsToIgnoreDialog_Load);
      this._group_box.ResumeLayout(false);
      this._group_box.PerformLayout();
      this.ResumeLayout(false);
      }

    private System.Windows.Forms.TextBox _tags_edit;
    private System.Windows.Forms.Button _ok_button;
    private System.Windows.Forms.Button _cancel_button;
    private System.Windows.Forms.Label _description_label;
    private System.Windows.Forms.GroupBox _group_box;
    private System.Windows.Forms.CheckBox _ignore_untagged_checkbox;
    }
  }
