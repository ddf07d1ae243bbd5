namespace BackgroundSwitcher
{
	partial class SmugMugDialog 
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.GroupBox _group_box;
    private System.Windows.Forms.Label _url_label;
    private System.Windows.Forms.Button _refresh_button;
    private System.Windows.Forms.Panel _album_panel;
    private System.Windows.Forms.ComboBox _album_combo;
    private System.Windows.Forms.Label _album_label;
    private System.Windows.Forms.ComboBox _mode_combo;
    private System.Windows.Forms.Label _mode_label;
    private System.Windows.Forms.TextBox _username_edit;
    private System.Windows.Forms.Label _username_label;
    private System.Windows.Forms.ComboBox _choose_combo;
    private System.Windows.Forms.Label _choose_label;
    private System.Windows.Forms.Button _ok_button;
    private System.Windows.Forms.Button _cancel_button;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.FlowLayoutPanel _flow_panel;
    private System.Windows.Forms.Panel _user_name_panel;
    private System.Windows.Forms.LinkLabel _smugmug_link;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.Panel panel3;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this._group_box = new System.Windows.Forms.GroupBox();
      this._flow_panel = new System.Windows.Forms.FlowLayoutPanel();
      this.panel3 = new System.Windows.Forms.Panel();
      this.panel2 = new System.Windows.Forms.Panel();
      this._choose_label = new System.Windows.Forms.Label();
      this._choose_combo = new System.Windows.Forms.ComboBox();
      this._user_name_panel = new System.Windows.Forms.Panel();
      this._username_label = new System.Windows.Forms.Label();
      this._username_edit = new System.Windows.Forms.TextBox();
      this._url_label = new System.Windows.Forms.Label();
      this.panel1 = new System.Windows.Forms.Panel();
      this._mode_label = new System.Windows.Forms.Label();
      this._mode_combo = new System.Windows.Forms.ComboBox();
      this._refresh_button = new System.Windows.Forms.Button();
      this._album_panel = new System.Windows.Forms.Panel();
      this._album_combo = new System.Windows.Forms.ComboBox();
      this._album_label = new System.Windows.Forms.Label();
      this._ok_button = new System.Windows.Forms.Button();
      this._cancel_button = new System.Windows.Forms.Button();
      this._smugmug_link = new System.Windows.Forms.LinkLabel();
      this._group_box.SuspendLayout();
      this._flow_panel.SuspendLayout();
      this.panel2.SuspendLayout();
      this._user_name_panel.SuspendLayout();
      this.panel1.SuspendLayout();
      this._album_panel.SuspendLayout();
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
      this._group_box.Size = new System.Drawing.Size(403, 138);
      this._group_box.TabIndex = 1;
      this._group_box.TabStop = false;
      // 
      // _flow_panel
      // 
      this._flow_panel.AutoSize = true;
      this._flow_panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this._flow_panel.Controls.Add(this.panel3);
      this._flow_panel.Controls.Add(this.panel2);
      this._flow_panel.Controls.Add(this._user_name_panel);
      this._flow_panel.Controls.Add(this.panel1);
      this._flow_panel.Controls.Add(this._album_panel);
      this._flow_panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
      this._flow_panel.Location = new System.Drawing.Point(2, 15);
      this._flow_panel.Margin = new System.Windows.Forms.Padding(0);
      this._flow_panel.Name = "_flow_panel";
      this._flow_panel.Size = new System.Drawing.Size(396, 113);
      this._flow_panel.TabIndex = 3;
      // 
      // panel3
      // 
      this.panel3.AutoSize = true;
      this.panel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.panel3.Location = new System.Drawing.Point(1, 1);
      this.panel3.Margin = new System.Windows.Forms.Padding(1, 1, 1, 4);
      this.panel3.Name = "panel3";
      this.panel3.Size = new System.Drawing.Size(0, 0);
      this.panel3.TabIndex = 10;
      // 
      // panel2
      // 
      this.panel2.Controls.Add(this._choose_label);
      this.panel2.Controls.Add(this._choose_combo);
      this.panel2.Location = new System.Drawing.Point(1, 6);
      this.panel2.Margin = new System.Windows.Forms.Padding(1);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(394, 26);
      this.panel2.TabIndex = 7;
      // 
      // _choose_label
      // 
      this._choose_label.AutoSize = true;
      this._choose_label.Location = new System.Drawing.Point(6, 5);
      this._choose_label.Name = "_choose_label";
      this._choose_label.Size = new System.Drawing.Size(28, 13);
      this._choose_label.TabIndex = 1;
      this._choose_label.Text = "###";
      // 
      // _choose_combo
      // 
      this._choose_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this._choose_combo.FormattingEnabled = true;
      this._choose_combo.Location = new System.Drawing.Point(116, 2);
      this._choose_combo.Name = "_choose_combo";
      this._choose_combo.Size = new System.Drawing.Size(197, 21);
      this._choose_combo.TabIndex = 2;
      this._choose_combo.SelectedIndexChanged += new System.EventHandler(this._choose_combo_SelectedIndexChanged);
      // 
      // _user_name_panel
      // 
      this._user_name_panel.Controls.Add(this._username_label);
      this._user_name_panel.Controls.Add(this._username_edit);
      this._user_name_panel.Controls.Add(this._url_label);
      this._user_name_panel.Location = new System.Drawing.Point(1, 34);
      this._user_name_panel.Margin = new System.Windows.Forms.Padding(1);
      this._user_name_panel.Name = "_user_name_panel";
      this._user_name_panel.Size = new System.Drawing.Size(394, 22);
      this._user_name_panel.TabIndex = 1;
      // 
      // _username_label
      // 
      this._username_label.AutoSize = true;
      this._username_label.Location = new System.Drawing.Point(6, 3);
      this._username_label.Name = "_username_label";
      this._username_label.Size = new System.Drawing.Size(28, 13);
      this._username_label.TabIndex = 1;
      this._username_label.Text = "###";
      // 
      // _username_edit
      // 
      this._username_edit.Location = new System.Drawing.Point(116, 0);
      this._username_edit.Name = "_username_edit";
      this._username_edit.Size = new System.Drawing.Size(197, 20);
      this._username_edit.TabIndex = 0;
      // 
      // _url_label
      // 
      this._url_label.AutoSize = true;
      this._url_label.Location = new System.Drawing.Point(317, 3);
      this._url_label.Name = "_url_label";
      this._url_label.Size = new System.Drawing.Size(28, 13);
      this._url_label.TabIndex = 7;
      this._url_label.Text = "###";
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this._mode_label);
      this.panel1.Controls.Add(this._mode_combo);
      this.panel1.Controls.Add(this._refresh_button);
      this.panel1.Location = new System.Drawing.Point(1, 58);
      this.panel1.Margin = new System.Windows.Forms.Padding(1);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(394, 27);
      this.panel1.TabIndex = 3;
      // 
      // _mode_label
      // 
      this._mode_label.AutoSize = true;
      this._mode_label.Location = new System.Drawing.Point(6, 5);
      this._mode_label.Name = "_mode_label";
      this._mode_label.Size = new System.Drawing.Size(28, 13);
      this._mode_label.TabIndex = 6;
      this._mode_label.Text = "###";
      // 
      // _mode_combo
      // 
      this._mode_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this._mode_combo.FormattingEnabled = true;
      this._mode_combo.Location = new System.Drawing.Point(116, 2);
      this._mode_combo.Name = "_mode_combo";
      this._mode_combo.Size = new System.Drawing.Size(197, 21);
      this._mode_combo.TabIndex = 2;
      this._mode_combo.SelectedIndexChanged += new System.EventHandler(this._mode_combo_SelectedIndexChanged);
      // 
      // _refresh_button
      // 
      this._refresh_button.Image = global::BackgroundSwitcher.Images.refresh;
      this._refresh_button.Location = new System.Drawing.Point(316, 0);
      this._refresh_button.Name = "_refresh_button";
      this._refresh_button.Size = new System.Drawing.Size(28, 24);
      this._refresh_button.TabIndex = 3;
      this._refresh_button.UseVisualStyleBackColor = true;
      this._refresh_button.Click += new System.EventHandler(this._refresh_button_Click);
      // 
      // _album_panel
      // 
      this._album_panel.Controls.Add(this._album_combo);
      this._album_panel.Controls.Add(this._album_label);
      this._album_panel.Location = new System.Drawing.Point(1, 87);
      this._album_panel.Margin = new System.Windows.Forms.Padding(1);
      this._album_panel.Name = "_album_panel";
      this._album_panel.Size = new System.Drawing.Size(394, 25);
      this._album_panel.TabIndex = 4;
      // 
      // _album_combo
      // 
      this._album_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this._album_combo.FormattingEnabled = true;
      this._album_combo.Location = new System.Drawing.Point(116, 0);
      this._album_combo.Name = "_album_combo";
      this._album_combo.Size = new System.Drawing.Size(197, 21);
      this._album_combo.TabIndex = 0;
      // 
      // _album_label
      // 
      this._album_label.AutoSize = true;
      this._album_label.Location = new System.Drawing.Point(6, 3);
      this._album_label.Name = "_album_label";
      this._album_label.Size = new System.Drawing.Size(28, 13);
      this._album_label.TabIndex = 8;
      this._album_label.Text = "###";
      // 
      // _ok_button
      // 
      this._ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this._ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
      this._ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this._ok_button.Location = new System.Drawing.Point(259, 149);
      this._ok_button.Name = "_ok_button";
      this._ok_button.Size = new System.Drawing.Size(75, 23);
      this._ok_button.TabIndex = 5;
      this._ok_button.Text = "###";
      this._ok_button.Click += new System.EventHandler(this._ok_button_Click);
      // 
      // _cancel_button
      // 
      this._cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this._cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this._cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this._cancel_button.Location = new System.Drawing.Point(337, 149);
      this._cancel_button.Name = "_cancel_button";
      this._cancel_button.Size = new System.Drawing.Size(75, 23);
      this._cancel_button.TabIndex = 6;
      this._cancel_button.Text = "###";
      // 
      // _smugmug_link
      // 
      this._smugmug_link.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this._smugmug_link.AutoSize = true;
      this._smugmug_link.Location = new System.Drawing.Point(11, 152);
      this._smugmug_link.Name = "_smugmug_link";
      this._smugmug_link.Size = new System.Drawing.Size(28, 13);
      this._smugmug_link.TabIndex = 4;
      this._smugmug_link.TabStop = true;
      this._smugmug_link.Text = "###";
      this._smugmug_link.VisitedLinkColor = System.Drawing.Color.Blue;
      this._smugmug_link.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._smugmug_link_LinkClicked);
      // 
      // SmugMugDialog
      // 
      this.AcceptButton = this._ok_button;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this._cancel_button;
      this.ClientSize = new System.Drawing.Size(420, 179);
      this.Controls.Add(this._smugmug_link);
      this.Controls.Add(this._ok_button);
      this.Controls.Add(this._cancel_button);
      this.Controls.Add(this._group_box);
      this.Name = "SmugMugDialog";
      this.ShowInTaskbar = false;
      this.Text = "###";
      this.Load += new System.EventHandler(this.SmugMugDialog_Load);
      this._group_box.ResumeLayout(false);
      this._group_box.PerformLayout();
      this._flow_panel.ResumeLayout(false);
      this._flow_panel.PerformLayout();
      this.panel2.ResumeLayout(false);
      this.panel2.PerformLayout();
      this._user_name_panel.ResumeLayout(false);
      this._user_name_panel.PerformLayout();
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this._album_panel.ResumeLayout(false);
      this._album_panel.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

		}

		#endregion

    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
