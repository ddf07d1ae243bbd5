namespace BackgroundSwitcher
{
    partial class PexelsDialog
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this._link = new System.Windows.Forms.LinkLabel();
            this._ok_button = new System.Windows.Forms.Button();
            this._cancel_button = new System.Windows.Forms.Button();
            this._group_box = new System.Windows.Forms.GroupBox();
            this._flow_panel = new System.Windows.Forms.FlowLayoutPanel();
            this._source_panel = new System.Windows.Forms.Panel();
            this._source_combo = new System.Windows.Forms.ComboBox();
            this._source_label = new System.Windows.Forms.Label();
            this._search_panel = new System.Windows.Forms.Panel();
            this._search_label = new System.Windows.Forms.Label();
            this._search_text = new System.Windows.Forms.TextBox();
            this._collection_panel = new System.Windows.Forms.Panel();
            this._collection_button = new System.Windows.Forms.Button();
            this._collection_edit = new System.Windows.Forms.TextBox();
            this._group_box.SuspendLayout();
            this._flow_panel.SuspendLayout();
            this._source_panel.SuspendLayout();
            this._search_panel.SuspendLayout();
            this._collection_panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _link
            // 
            this._link.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._link.AutoSize = true;
            this._link.Location = new System.Drawing.Point(11, 125);
            this._link.Name = "_link";
            this._link.Size = new System.Drawing.Size(28, 13);
            this._link.TabIndex = 8;
            this._link.TabStop = true;
            this._link.Text = "###";
            this._link.VisitedLinkColor = System.Drawing.Color.Blue;
            this._link.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._link_LinkClicked);
            // 
            // _ok_button
            // 
            this._ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            // No DialogResult on OK: the handler sets it after validating (Mono would close at once).
            this._ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._ok_button.Location = new System.Drawing.Point(254, 122);
            this._ok_button.Name = "_ok_button";
            this._ok_button.Size = new System.Drawing.Size(75, 23);
            this._ok_button.TabIndex = 10;
            this._ok_button.Text = "###";
            this._ok_button.Click += new System.EventHandler(this._ok_button_Click);
            // 
            // _cancel_button
            // 
            this._cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._cancel_button.Location = new System.Drawing.Point(332, 122);
            this._cancel_button.Name = "_cancel_button";
            this._cancel_button.Size = new System.Drawing.Size(75, 23);
            this._cancel_button.TabIndex = 11;
            this._cancel_button.Text = "###";
            // 
            // _group_box
            // 
            this._group_box.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._group_box.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._group_box.Controls.Add(this._flow_panel);
            this._group_box.Location = new System.Drawing.Point(8, 5);
            this._group_box.Name = "_group_box";
            this._group_box.Size = new System.Drawing.Size(398, 109);
            this._group_box.TabIndex = 9;
            this._group_box.TabStop = false;
            // 
            // _flow_panel
            // 
            this._flow_panel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._flow_panel.AutoSize = true;
            this._flow_panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._flow_panel.Controls.Add(this._source_panel);
            this._flow_panel.Controls.Add(this._search_panel);
            this._flow_panel.Controls.Add(this._collection_panel);
            this._flow_panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this._flow_panel.Location = new System.Drawing.Point(2, 19);
            this._flow_panel.Margin = new System.Windows.Forms.Padding(0);
            this._flow_panel.Name = "_flow_panel";
            this._flow_panel.Size = new System.Drawing.Size(393, 84);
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
            // _collection_panel
            // 
            this._collection_panel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._collection_panel.Controls.Add(this._collection_button);
            this._collection_panel.Controls.Add(this._collection_edit);
            this._collection_panel.Location = new System.Drawing.Point(1, 57);
            this._collection_panel.Margin = new System.Windows.Forms.Padding(1);
            this._collection_panel.Name = "_collection_panel";
            this._collection_panel.Size = new System.Drawing.Size(391, 26);
            this._collection_panel.TabIndex = 8;
            // 
            // _collection_button
            // 
            this._collection_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._collection_button.Location = new System.Drawing.Point(340, 1);
            this._collection_button.Name = "_collection_button";
            this._collection_button.Size = new System.Drawing.Size(24, 22);
            this._collection_button.TabIndex = 12;
            this._collection_button.Text = "...";
            this._collection_button.Click += new System.EventHandler(this._collection_button_Click);
            // 
            // _collection_edit
            // 
            this._collection_edit.Location = new System.Drawing.Point(95, 2);
            this._collection_edit.Name = "_collection_edit";
            this._collection_edit.ReadOnly = true;
            this._collection_edit.Size = new System.Drawing.Size(241, 20);
            this._collection_edit.TabIndex = 11;
            // 
            // PexelsDialog
            // 
            this.AcceptButton = this._ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancel_button;
            this.ClientSize = new System.Drawing.Size(415, 150);
            this.Controls.Add(this._link);
            this.Controls.Add(this._ok_button);
            this.Controls.Add(this._cancel_button);
            this.Controls.Add(this._group_box);
            this.Name = "PexelsDialog";
            this.ShowInTaskbar = false;
            this.Text = "###";
            this.Load += new System.EventHandler(this.PexelsDialog_Load);
            this._group_box.ResumeLayout(false);
            this._group_box.PerformLayout();
            this._flow_panel.ResumeLayout(false);
            this._source_panel.ResumeLayout(false);
            this._source_panel.PerformLayout();
            this._search_panel.ResumeLayout(false);
            this._search_panel.PerformLayout();
            this._collection_panel.ResumeLayout(false);
            this._collection_panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.LinkLabel _link;
        private System.Windows.Forms.Button _ok_button;
        private System.Windows.Forms.Button _cancel_button;
        private System.Windows.Forms.GroupBox _group_box;
        private System.Windows.Forms.FlowLayoutPanel _flow_panel;
        private System.Windows.Forms.Panel _source_panel;
        private System.Windows.Forms.ComboBox _source_combo;
        private System.Windows.Forms.Label _source_label;
        private System.Windows.Forms.Panel _search_panel;
        private System.Windows.Forms.Label _search_label;
        private System.Windows.Forms.TextBox _search_text;
        private System.Windows.Forms.Panel _collection_panel;
        private System.Windows.Forms.Button _collection_button;
        private System.Windows.Forms.TextBox _collection_edit;
    }
}
