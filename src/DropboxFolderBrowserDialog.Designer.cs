namespace BackgroundSwitcher
{
    partial class DropboxFolderBrowserDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            this._folder_list = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this._cancel_button = new System.Windows.Forms.Button();
            this._ok_button = new System.Windows.Forms.Button();
            this._image_list = new System.Windows.Forms.ImageList(this.components);
            this._link = new System.Windows.Forms.LinkLabel();
            this._folder = new System.Windows.Forms.TextBox();
            this._recurse = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // _folder_list
            // 
            this._folder_list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._folder_list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this._folder_list.FullRowSelect = true;
            this._folder_list.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._folder_list.HideSelection = false;
            this._folder_list.Location = new System.Drawing.Point(12, 38);
            this._folder_list.MultiSelect = false;
            this._folder_list.Name = "_folder_list";
            this._folder_list.Size = new System.Drawing.Size(403, 235);
            this._folder_list.TabIndex = 1;
            this._folder_list.UseCompatibleStateImageBehavior = false;
            this._folder_list.View = System.Windows.Forms.View.Details;
            this._folder_list.DoubleClick += new System.EventHandler(this._folder_list_DoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 120;
            // 
            // _cancel_button
            // 
            this._cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._cancel_button.Location = new System.Drawing.Point(339, 302);
            this._cancel_button.Name = "_cancel_button";
            this._cancel_button.Size = new System.Drawing.Size(75, 23);
            this._cancel_button.TabIndex = 4;
            this._cancel_button.Text = "###";
            // 
            // _ok_button
            // 
            this._ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._ok_button.Location = new System.Drawing.Point(261, 302);
            this._ok_button.Name = "_ok_button";
            this._ok_button.Size = new System.Drawing.Size(75, 23);
            this._ok_button.TabIndex = 3;
            this._ok_button.Text = "###";
            this._ok_button.Click += new System.EventHandler(this._ok_button_Click);
            // 
            // _image_list
            // 
            this._image_list.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this._image_list.ImageSize = new System.Drawing.Size(48, 48);
            this._image_list.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // _link
            // 
            this._link.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._link.AutoSize = true;
            this._link.Location = new System.Drawing.Point(11, 307);
            this._link.Name = "_link";
            this._link.Size = new System.Drawing.Size(28, 13);
            this._link.TabIndex = 5;
            this._link.TabStop = true;
            this._link.Text = "###";
            this._link.VisitedLinkColor = System.Drawing.Color.Blue;
            this._link.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._link_LinkClicked);
            // 
            // _folder
            // 
            this._folder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._folder.Location = new System.Drawing.Point(12, 12);
            this._folder.Name = "_folder";
            this._folder.ReadOnly = true;
            this._folder.Size = new System.Drawing.Size(403, 20);
            this._folder.TabIndex = 0;
            // 
            // _recurse
            // 
            this._recurse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._recurse.AutoSize = true;
            this._recurse.Location = new System.Drawing.Point(12, 279);
            this._recurse.Name = "_recurse";
            this._recurse.Size = new System.Drawing.Size(47, 17);
            this._recurse.TabIndex = 2;
            this._recurse.Text = "###";
            this._recurse.UseVisualStyleBackColor = true;
            // 
            // DropboxFolderBrowserDialog
            // 
            this.AcceptButton = this._ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancel_button;
            this.ClientSize = new System.Drawing.Size(426, 337);
            this.Controls.Add(this._recurse);
            this.Controls.Add(this._folder);
            this.Controls.Add(this._link);
            this.Controls.Add(this._cancel_button);
            this.Controls.Add(this._ok_button);
            this.Controls.Add(this._folder_list);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Name = "DropboxFolderBrowserDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "###";
            this.Load += new System.EventHandler(this.DropboxFolderBrowserDialog_Load);
            this.Resize += new System.EventHandler(this.DropboxFolderBrowserDialog_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private BackgroundSwitcher.DropboxSet _set = new DropboxSet();

        private System.Windows.Forms.ListView _folder_list;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Button _cancel_button;
        private System.Windows.Forms.Button _ok_button;
        private System.Windows.Forms.ImageList _image_list;
        private System.Windows.Forms.LinkLabel _link;
        private System.Windows.Forms.TextBox _folder;
        private System.Windows.Forms.CheckBox _recurse;
    }
}
