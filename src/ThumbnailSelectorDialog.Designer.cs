namespace BackgroundSwitcher
  {
  public partial class ThumbnailSelectorDialog
    {
    private System.ComponentModel.IContainer components;

    protected override void Dispose(bool disposing)
      {
      if (disposing && (components != null))
        {
        components.Dispose();
        }

      base.Dispose(disposing);
      }

    private void InitializeComponent()
      {
      this.components = new System.ComponentModel.Container();
      this._cancel_button = new System.Windows.Forms.Button();
      this._ok_button = new System.Windows.Forms.Button();
      this._main_group_box = new System.Windows.Forms.GroupBox();
      this._thumbnail_list = new BackgroundSwitcher.ThumbnailListView();
      this._thumbnails = new System.Windows.Forms.ImageList(this.components);
      this._main_group_box.SuspendLayout();
      this.SuspendLayout();
      //
      // _cancel_button
      //
      this._cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this._cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this._cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this._cancel_button.Location = new System.Drawing.Point(498, 278);
      this._cancel_button.Name = "_cancel_button";
      this._cancel_button.Size = new System.Drawing.Size(75, 23);
      this._cancel_button.TabIndex = 4;
      this._cancel_button.Text = "###";
      //
      // _ok_button
      //
      this._ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this._ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this._ok_button.Location = new System.Drawing.Point(420, 278);
      this._ok_button.Name = "_ok_button";
      this._ok_button.Size = new System.Drawing.Size(75, 23);
      this._ok_button.TabIndex = 3;
      this._ok_button.Text = "###";
      this._ok_button.Click += new System.EventHandler(this._thumbnail_list_DoubleClick);
      //
      // _main_group_box
      //
      this._main_group_box.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this._main_group_box.Controls.Add(this._thumbnail_list);
      this._main_group_box.Location = new System.Drawing.Point(8, 6);
      this._main_group_box.Name = "_main_group_box";
      this._main_group_box.Size = new System.Drawing.Size(564, 266);
      this._main_group_box.TabIndex = 5;
      this._main_group_box.TabStop = false;
      this._main_group_box.Text = "###";
      //
      // _thumbnail_list
      //
      this._thumbnail_list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this._thumbnail_list.LargeImageList = this._thumbnails;
      this._thumbnail_list.Location = new System.Drawing.Point(9, 20);
      this._thumbnail_list.MultiSelect = false;
      this._thumbnail_list.Name = "_thumbnail_list";
      this._thumbnail_list.OwnerDraw = true;
      this._thumbnail_list.Size = new System.Drawing.Size(547, 234);
      this._thumbnail_list.TabIndex = 0;
      this._thumbnail_list.UseCompatibleStateImageBehavior = false;
      this._thumbnail_list.DoubleClick += new System.EventHandler(this._thumbnail_list_DoubleClick);
      //
      // _thumbnails
      //
      this._thumbnails.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
      this._thumbnails.ImageSize = new System.Drawing.Size(120, 120);
      this._thumbnails.TransparentColor = System.Drawing.Color.Transparent;
      //
      // ThumbnailSelectorDialog
      //
      this.AcceptButton = this._ok_button;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this._cancel_button;
      this.ClientSize = new System.Drawing.Size(583, 310);
      this.Controls.Add(this._cancel_button);
      this.Controls.Add(this._ok_button);
      this.Controls.Add(this._main_group_box);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
      this.Name = "ThumbnailSelectorDialog";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "###";
      this.Load += new System.EventHandler(this.ThumbnailSelectorDialog_Load);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ThumbnailSelectorDialog_FormClosing);
      this._main_group_box.ResumeLayout(false);
      this.ResumeLayout(false);
      }

    private System.Windows.Forms.Button _cancel_button;
    private System.Windows.Forms.Button _ok_button;
    private System.Windows.Forms.GroupBox _main_group_box;
    private ThumbnailListView _thumbnail_list;
    private System.Windows.Forms.ImageList _thumbnails;
    }
  }
