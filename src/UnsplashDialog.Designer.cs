namespace BackgroundSwitcher
{
    partial class UnsplashDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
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
        private System.Windows.Forms.Panel _sort_panel;
        private System.Windows.Forms.ComboBox _sort_combo;
        private System.Windows.Forms.Label _show_label;
        private System.Windows.Forms.Panel _user_panel;
        private System.Windows.Forms.Label _user_label;
        private System.Windows.Forms.TextBox _user_text;
        private System.Windows.Forms.Button _user_check_button;
        private System.Windows.Forms.Panel _collection_panel;
        private System.Windows.Forms.Button _collection_button;
        private System.Windows.Forms.TextBox _collection_edit;
        private System.Windows.Forms.Panel _colour_panel;
        private System.Windows.Forms.ComboBox _colour_combo;
        private System.Windows.Forms.Label _colour_label;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            _link = new System.Windows.Forms.LinkLabel();
            _ok_button = new System.Windows.Forms.Button();
            _cancel_button = new System.Windows.Forms.Button();
            _group_box = new System.Windows.Forms.GroupBox();
            _flow_panel = new System.Windows.Forms.FlowLayoutPanel();
            _source_panel = new System.Windows.Forms.Panel();
            _source_combo = new System.Windows.Forms.ComboBox();
            _source_label = new System.Windows.Forms.Label();
            _search_panel = new System.Windows.Forms.Panel();
            _search_label = new System.Windows.Forms.Label();
            _search_text = new System.Windows.Forms.TextBox();
            _user_panel = new System.Windows.Forms.Panel();
            _user_check_button = new System.Windows.Forms.Button();
            _user_label = new System.Windows.Forms.Label();
            _user_text = new System.Windows.Forms.TextBox();
            _sort_panel = new System.Windows.Forms.Panel();
            _sort_combo = new System.Windows.Forms.ComboBox();
            _show_label = new System.Windows.Forms.Label();
            _collection_panel = new System.Windows.Forms.Panel();
            _collection_button = new System.Windows.Forms.Button();
            _collection_edit = new System.Windows.Forms.TextBox();
            _colour_panel = new System.Windows.Forms.Panel();
            _colour_combo = new System.Windows.Forms.ComboBox();
            _colour_label = new System.Windows.Forms.Label();
            _group_box.SuspendLayout();
            _flow_panel.SuspendLayout();
            _source_panel.SuspendLayout();
            _search_panel.SuspendLayout();
            _user_panel.SuspendLayout();
            _sort_panel.SuspendLayout();
            _collection_panel.SuspendLayout();
            _colour_panel.SuspendLayout();
            SuspendLayout();
            // 
            // _link
            // 
            _link.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            _link.AutoSize = true;
            _link.Location = new System.Drawing.Point(11, 212);
            _link.Name = "_link";
            _link.Size = new System.Drawing.Size(28, 13);
            _link.TabIndex = 4;
            _link.TabStop = true;
            _link.Text = "###";
            _link.VisitedLinkColor = System.Drawing.Color.Blue;
            _link.LinkClicked += _link_LinkClicked;
            // 
            // _ok_button
            // 
            _ok_button.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            _ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            _ok_button.Location = new System.Drawing.Point(254, 209);
            _ok_button.Name = "_ok_button";
            _ok_button.Size = new System.Drawing.Size(75, 23);
            _ok_button.TabIndex = 6;
            _ok_button.Text = "###";
            _ok_button.Click += _ok_button_Click;
            // 
            // _cancel_button
            // 
            _cancel_button.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            _cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            _cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            _cancel_button.Location = new System.Drawing.Point(332, 209);
            _cancel_button.Name = "_cancel_button";
            _cancel_button.Size = new System.Drawing.Size(75, 23);
            _cancel_button.TabIndex = 7;
            _cancel_button.Text = "###";
            // 
            // _group_box
            // 
            _group_box.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _group_box.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            _group_box.Controls.Add(_flow_panel);
            _group_box.Location = new System.Drawing.Point(8, 5);
            _group_box.Name = "_group_box";
            _group_box.Size = new System.Drawing.Size(398, 196);
            _group_box.TabIndex = 5;
            _group_box.TabStop = false;
            // 
            // _flow_panel
            // 
            _flow_panel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _flow_panel.AutoSize = true;
            _flow_panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            _flow_panel.Controls.Add(_source_panel);
            _flow_panel.Controls.Add(_search_panel);
            _flow_panel.Controls.Add(_user_panel);
            _flow_panel.Controls.Add(_sort_panel);
            _flow_panel.Controls.Add(_collection_panel);
            _flow_panel.Controls.Add(_colour_panel);
            _flow_panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            _flow_panel.Location = new System.Drawing.Point(2, 19);
            _flow_panel.Margin = new System.Windows.Forms.Padding(0);
            _flow_panel.Name = "_flow_panel";
            _flow_panel.Size = new System.Drawing.Size(393, 168);
            _flow_panel.TabIndex = 0;
            // 
            // _source_panel
            // 
            _source_panel.Controls.Add(_source_combo);
            _source_panel.Controls.Add(_source_label);
            _source_panel.Location = new System.Drawing.Point(1, 1);
            _source_panel.Margin = new System.Windows.Forms.Padding(1);
            _source_panel.Name = "_source_panel";
            _source_panel.Size = new System.Drawing.Size(391, 26);
            _source_panel.TabIndex = 0;
            // 
            // _source_combo
            // 
            _source_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            _source_combo.FormattingEnabled = true;
            _source_combo.Location = new System.Drawing.Point(95, 2);
            _source_combo.Name = "_source_combo";
            _source_combo.Size = new System.Drawing.Size(241, 21);
            _source_combo.TabIndex = 0;
            _source_combo.SelectedIndexChanged += _source_combo_SelectedIndexChanged;
            // 
            // _source_label
            // 
            _source_label.AutoSize = true;
            _source_label.Location = new System.Drawing.Point(6, 5);
            _source_label.Name = "_source_label";
            _source_label.Size = new System.Drawing.Size(28, 13);
            _source_label.TabIndex = 8;
            _source_label.Text = "###";
            // 
            // _search_panel
            // 
            _search_panel.Controls.Add(_search_label);
            _search_panel.Controls.Add(_search_text);
            _search_panel.Location = new System.Drawing.Point(1, 29);
            _search_panel.Margin = new System.Windows.Forms.Padding(1);
            _search_panel.Name = "_search_panel";
            _search_panel.Size = new System.Drawing.Size(391, 26);
            _search_panel.TabIndex = 1;
            // 
            // _search_label
            // 
            _search_label.AutoSize = true;
            _search_label.Location = new System.Drawing.Point(6, 5);
            _search_label.Name = "_search_label";
            _search_label.Size = new System.Drawing.Size(28, 13);
            _search_label.TabIndex = 10;
            _search_label.Text = "###";
            // 
            // _search_text
            // 
            _search_text.Location = new System.Drawing.Point(95, 2);
            _search_text.Name = "_search_text";
            _search_text.Size = new System.Drawing.Size(241, 20);
            _search_text.TabIndex = 9;
            // 
            // _user_panel
            // 
            _user_panel.Controls.Add(_user_check_button);
            _user_panel.Controls.Add(_user_label);
            _user_panel.Controls.Add(_user_text);
            _user_panel.Location = new System.Drawing.Point(1, 57);
            _user_panel.Margin = new System.Windows.Forms.Padding(1);
            _user_panel.Name = "_user_panel";
            _user_panel.Size = new System.Drawing.Size(391, 26);
            _user_panel.TabIndex = 11;
            // 
            // _user_check_button
            // 
            _user_check_button.Location = new System.Drawing.Point(340, 1);
            _user_check_button.Name = "_user_check_button";
            _user_check_button.Size = new System.Drawing.Size(24, 22);
            _user_check_button.TabIndex = 11;
            _user_check_button.UseVisualStyleBackColor = true;
            _user_check_button.Click += _user_check_button_Click;
            // 
            // _user_label
            // 
            _user_label.AutoSize = true;
            _user_label.Location = new System.Drawing.Point(6, 5);
            _user_label.Name = "_user_label";
            _user_label.Size = new System.Drawing.Size(28, 13);
            _user_label.TabIndex = 10;
            _user_label.Text = "###";
            // 
            // _user_text
            // 
            _user_text.Location = new System.Drawing.Point(95, 2);
            _user_text.Name = "_user_text";
            _user_text.Size = new System.Drawing.Size(241, 20);
            _user_text.TabIndex = 9;
            // 
            // _sort_panel
            // 
            _sort_panel.Controls.Add(_sort_combo);
            _sort_panel.Controls.Add(_show_label);
            _sort_panel.Location = new System.Drawing.Point(1, 85);
            _sort_panel.Margin = new System.Windows.Forms.Padding(1);
            _sort_panel.Name = "_sort_panel";
            _sort_panel.Size = new System.Drawing.Size(391, 26);
            _sort_panel.TabIndex = 9;
            // 
            // _sort_combo
            // 
            _sort_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            _sort_combo.FormattingEnabled = true;
            _sort_combo.Location = new System.Drawing.Point(95, 2);
            _sort_combo.Name = "_sort_combo";
            _sort_combo.Size = new System.Drawing.Size(159, 21);
            _sort_combo.TabIndex = 0;
            _sort_combo.SelectedIndexChanged += _sort_combo_SelectedIndexChanged;
            // 
            // _show_label
            // 
            _show_label.AutoSize = true;
            _show_label.Location = new System.Drawing.Point(6, 5);
            _show_label.Name = "_show_label";
            _show_label.Size = new System.Drawing.Size(28, 13);
            _show_label.TabIndex = 8;
            _show_label.Text = "###";
            // 
            // _collection_panel
            // 
            _collection_panel.Controls.Add(_collection_button);
            _collection_panel.Controls.Add(_collection_edit);
            _collection_panel.Location = new System.Drawing.Point(1, 113);
            _collection_panel.Margin = new System.Windows.Forms.Padding(1);
            _collection_panel.Name = "_collection_panel";
            _collection_panel.Size = new System.Drawing.Size(391, 26);
            _collection_panel.TabIndex = 8;
            // 
            // _collection_button
            // 
            _collection_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            _collection_button.Location = new System.Drawing.Point(340, 1);
            _collection_button.Name = "_collection_button";
            _collection_button.Size = new System.Drawing.Size(24, 22);
            _collection_button.TabIndex = 12;
            _collection_button.Text = "...";
            _collection_button.Click += _collection_button_Click;
            // 
            // _collection_edit
            // 
            _collection_edit.Location = new System.Drawing.Point(95, 2);
            _collection_edit.Name = "_collection_edit";
            _collection_edit.ReadOnly = true;
            _collection_edit.Size = new System.Drawing.Size(241, 20);
            _collection_edit.TabIndex = 11;
            // 
            // _colour_panel
            // 
            _colour_panel.Controls.Add(_colour_combo);
            _colour_panel.Controls.Add(_colour_label);
            _colour_panel.Location = new System.Drawing.Point(1, 141);
            _colour_panel.Margin = new System.Windows.Forms.Padding(1);
            _colour_panel.Name = "_colour_panel";
            _colour_panel.Size = new System.Drawing.Size(391, 26);
            _colour_panel.TabIndex = 12;
            // 
            // _colour_combo
            // 
            _colour_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            _colour_combo.FormattingEnabled = true;
            _colour_combo.Location = new System.Drawing.Point(95, 2);
            _colour_combo.Name = "_colour_combo";
            _colour_combo.Size = new System.Drawing.Size(159, 21);
            _colour_combo.TabIndex = 0;
            // 
            // _colour_label
            // 
            _colour_label.AutoSize = true;
            _colour_label.Location = new System.Drawing.Point(6, 5);
            _colour_label.Name = "_colour_label";
            _colour_label.Size = new System.Drawing.Size(28, 13);
            _colour_label.TabIndex = 8;
            _colour_label.Text = "###";
            // 
            // UnsplashDialog
            // 
            AcceptButton = _ok_button;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = _cancel_button;
            ClientSize = new System.Drawing.Size(415, 237);
            Controls.Add(_link);
            Controls.Add(_ok_button);
            Controls.Add(_cancel_button);
            Controls.Add(_group_box);
            Name = "UnsplashDialog";
            ShowInTaskbar = false;
            Text = "###";
            Load += UnsplashDialog_Load;
            _group_box.ResumeLayout(false);
            _group_box.PerformLayout();
            _flow_panel.ResumeLayout(false);
            _source_panel.ResumeLayout(false);
            _source_panel.PerformLayout();
            _search_panel.ResumeLayout(false);
            _search_panel.PerformLayout();
            _user_panel.ResumeLayout(false);
            _user_panel.PerformLayout();
            _sort_panel.ResumeLayout(false);
            _sort_panel.PerformLayout();
            _collection_panel.ResumeLayout(false);
            _collection_panel.PerformLayout();
            _colour_panel.ResumeLayout(false);
            _colour_panel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
