namespace BackgroundSwitcher
{
    partial class BackgroundSelectorDialog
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
            this._main_group_box = new System.Windows.Forms.GroupBox();
            this._thumbnail_list = new BackgroundSwitcher.ThumbnailListView();
            this._thumbnails = new System.Windows.Forms.ImageList(this.components);
            this._cancel_button = new System.Windows.Forms.Button();
            this._ok_button = new System.Windows.Forms.Button();
            this._main_group_box.SuspendLayout();
            this.SuspendLayout();
            // 
            // _main_group_box
            // 
            this._main_group_box.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._main_group_box.Controls.Add(this._thumbnail_list);
            this._main_group_box.Location = new System.Drawing.Point(8, 6);
            this._main_group_box.Name = "_main_group_box";
            this._main_group_box.Size = new System.Drawing.Size(397, 151);
            this._main_group_box.TabIndex = 2;
            this._main_group_box.TabStop = false;
            this._main_group_box.Text = "###";
            // 
            // _thumbnail_list
            // 
            this._thumbnail_list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._thumbnail_list.LargeImageList = this._thumbnails;
            this._thumbnail_list.Location = new System.Drawing.Point(9, 20);
            this._thumbnail_list.MultiSelect = false;
            this._thumbnail_list.Name = "_thumbnail_list";
            this._thumbnail_list.OwnerDraw = true;
            this._thumbnail_list.Size = new System.Drawing.Size(380, 119);
            this._thumbnail_list.TabIndex = 0;
            this._thumbnail_list.UseCompatibleStateImageBehavior = false;
            this._thumbnail_list.DoubleClick += new System.EventHandler(this._ok_button_Click);
            // 
            // _thumbnails
            // 
            this._thumbnails.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this._thumbnails.ImageSize = new System.Drawing.Size(120, 90);
            this._thumbnails.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // _cancel_button
            // 
            this._cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._cancel_button.Location = new System.Drawing.Point(329, 165);
            this._cancel_button.Name = "_cancel_button";
            this._cancel_button.Size = new System.Drawing.Size(75, 23);
            this._cancel_button.TabIndex = 1;
            this._cancel_button.Text = "###";
            // 
            // _ok_button
            // 
            this._ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._ok_button.Location = new System.Drawing.Point(251, 165);
            this._ok_button.Name = "_ok_button";
            this._ok_button.Size = new System.Drawing.Size(75, 23);
            this._ok_button.TabIndex = 0;
            this._ok_button.Text = "###";
            this._ok_button.Click += new System.EventHandler(this._ok_button_Click);
            // 
            // BackgroundSelectorDialog
            // 
            this.AcceptButton = this._ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancel_button;
            this.ClientSize = new System.Drawing.Size(415, 196);
            this.Controls.Add(this._cancel_button);
            this.Controls.Add(this._ok_button);
            this.Controls.Add(this._main_group_box);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Name = "BackgroundSelectorDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "###";
            this.Load += new System.EventHandler(this.BackgroundSelectorDialog_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BackgroundSelectorDialog_FormClosing);
            this._main_group_box.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// The main group box.
        /// </summary>
        private System.Windows.Forms.GroupBox _main_group_box;

        /// <summary>
        /// The cancel button.
        /// </summary>
        private System.Windows.Forms.Button _cancel_button;

        /// <summary>
        /// The ok button.
        /// </summary>
        private System.Windows.Forms.Button _ok_button;

        /// <summary>
        /// The thumbnail list.
        /// </summary>
        private ThumbnailListView _thumbnail_list;

        /// <summary>
        /// The thumbnails.
        /// </summary>
        private System.Windows.Forms.ImageList _thumbnails;
    }
}
