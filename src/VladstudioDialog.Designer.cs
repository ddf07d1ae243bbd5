using System;
using System.Drawing;
using System.Windows.Forms;


namespace BackgroundSwitcher
{
	partial class VladstudioDialog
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
		private System.Windows.Forms.Panel _keyword_panel;
		private System.Windows.Forms.Label _keyword_label;
		private System.Windows.Forms.ComboBox _keyword_combo;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button _upgrade_button;
		private System.Windows.Forms.Label _account_label;
		private System.Windows.Forms.Button _refresh_button;
		private System.Windows.Forms.Label _type_label;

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
			this._link = new System.Windows.Forms.LinkLabel();
			this._ok_button = new System.Windows.Forms.Button();
			this._cancel_button = new System.Windows.Forms.Button();
			this._group_box = new System.Windows.Forms.GroupBox();
			this._flow_panel = new System.Windows.Forms.FlowLayoutPanel();
			this._keyword_panel = new System.Windows.Forms.Panel();
			this._keyword_label = new System.Windows.Forms.Label();
			this._keyword_combo = new System.Windows.Forms.ComboBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this._upgrade_button = new System.Windows.Forms.Button();
			this._account_label = new System.Windows.Forms.Label();
			this._refresh_button = new System.Windows.Forms.Button();
			this._type_label = new System.Windows.Forms.Label();
			this._group_box.SuspendLayout();
			this._flow_panel.SuspendLayout();
			this._keyword_panel.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// _link
			// 
			this._link.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._link.AutoSize = true;
			this._link.Location = new System.Drawing.Point(11, 101);
			this._link.Name = "_link";
			this._link.Size = new System.Drawing.Size(28, 13);
			this._link.TabIndex = 12;
			this._link.TabStop = true;
			this._link.Text = "###";
			this._link.VisitedLinkColor = System.Drawing.Color.Blue;
			this._link.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._link_LinkClicked);
			// 
			// _ok_button
			// 
			this._ok_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._ok_button.Location = new System.Drawing.Point(209, 98);
			this._ok_button.Name = "_ok_button";
			this._ok_button.Size = new System.Drawing.Size(75, 23);
			this._ok_button.TabIndex = 13;
			this._ok_button.Text = "###";
			this._ok_button.Click += new System.EventHandler(this._ok_button_Click);
			// 
			// _cancel_button
			// 
			this._cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._cancel_button.Location = new System.Drawing.Point(287, 98);
			this._cancel_button.Name = "_cancel_button";
			this._cancel_button.Size = new System.Drawing.Size(75, 23);
			this._cancel_button.TabIndex = 14;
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
			this._group_box.Size = new System.Drawing.Size(353, 85);
			this._group_box.TabIndex = 11;
			this._group_box.TabStop = false;
			this._group_box.Text = "###";
			// 
			// _flow_panel
			// 
			this._flow_panel.AutoSize = true;
			this._flow_panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this._flow_panel.Controls.Add(this._keyword_panel);
			this._flow_panel.Controls.Add(this.panel2);
			this._flow_panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this._flow_panel.Location = new System.Drawing.Point(2, 19);
			this._flow_panel.Margin = new System.Windows.Forms.Padding(0);
			this._flow_panel.Name = "_flow_panel";
			this._flow_panel.Size = new System.Drawing.Size(344, 58);
			this._flow_panel.TabIndex = 3;
			// 
			// _keyword_panel
			// 
			this._keyword_panel.AutoSize = true;
			this._keyword_panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this._keyword_panel.Controls.Add(this._keyword_label);
			this._keyword_panel.Controls.Add(this._keyword_combo);
			this._keyword_panel.Location = new System.Drawing.Point(1, 1);
			this._keyword_panel.Margin = new System.Windows.Forms.Padding(1);
			this._keyword_panel.Name = "_keyword_panel";
			this._keyword_panel.Size = new System.Drawing.Size(342, 26);
			this._keyword_panel.TabIndex = 3;
			// 
			// _keyword_label
			// 
			this._keyword_label.AutoSize = true;
			this._keyword_label.Location = new System.Drawing.Point(6, 5);
			this._keyword_label.Name = "_keyword_label";
			this._keyword_label.Size = new System.Drawing.Size(28, 13);
			this._keyword_label.TabIndex = 6;
			this._keyword_label.Text = "###";
			// 
			// _keyword_combo
			// 
			this._keyword_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._keyword_combo.FormattingEnabled = true;
			this._keyword_combo.Location = new System.Drawing.Point(112, 2);
			this._keyword_combo.Name = "_keyword_combo";
			this._keyword_combo.Size = new System.Drawing.Size(227, 21);
			this._keyword_combo.TabIndex = 2;
			// 
			// panel2
			// 
			this.panel2.AutoSize = true;
			this.panel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.panel2.Controls.Add(this._type_label);
			this.panel2.Controls.Add(this._refresh_button);
			this.panel2.Controls.Add(this._account_label);
			this.panel2.Controls.Add(this._upgrade_button);
			this.panel2.Location = new System.Drawing.Point(1, 29);
			this.panel2.Margin = new System.Windows.Forms.Padding(1);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(332, 28);
			this.panel2.TabIndex = 9;
			// 
			// _upgrade_button
			// 
			this._upgrade_button.Location = new System.Drawing.Point(201, 0);
			this._upgrade_button.Name = "_upgrade_button";
			this._upgrade_button.Size = new System.Drawing.Size(90, 25);
			this._upgrade_button.TabIndex = 9;
			this._upgrade_button.Text = "###";
			this._upgrade_button.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._upgrade_button.Click += new System.EventHandler(this._upgrade_button_Click);
			// 
			// _account_label
			// 
			this._account_label.AutoSize = true;
			this._account_label.Location = new System.Drawing.Point(6, 6);
			this._account_label.Name = "_account_label";
			this._account_label.Size = new System.Drawing.Size(28, 13);
			this._account_label.TabIndex = 10;
			this._account_label.Text = "###";
			// 
			// _refresh_button
			// 
			this._refresh_button.Image = global::BackgroundSwitcher.Images.refresh;
			this._refresh_button.Location = new System.Drawing.Point(294, 0);
			this._refresh_button.Name = "_refresh_button";
			this._refresh_button.Size = new System.Drawing.Size(35, 25);
			this._refresh_button.TabIndex = 11;
			this._refresh_button.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._refresh_button.Click += new System.EventHandler(this._refresh_button_Click);
			// 
			// _type_label
			// 
			this._type_label.AutoSize = true;
			this._type_label.Location = new System.Drawing.Point(113, 6);
			this._type_label.Name = "_type_label";
			this._type_label.Size = new System.Drawing.Size(28, 13);
			this._type_label.TabIndex = 12;
			this._type_label.Text = "###";
			// 
			// VladstudioDialog
			// 
			this.AcceptButton = this._ok_button;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancel_button;
			this.ClientSize = new System.Drawing.Size(370, 126);
			this.Controls.Add(this._link);
			this.Controls.Add(this._ok_button);
			this.Controls.Add(this._cancel_button);
			this.Controls.Add(this._group_box);
			this.Name = "VladstudioDialog";
			this.ShowInTaskbar = false;
			this.Text = "###";
			this.Load += new System.EventHandler(this.VladstudioDialog_Load);
			this._group_box.ResumeLayout(false);
			this._group_box.PerformLayout();
			this._flow_panel.ResumeLayout(false);
			this._flow_panel.PerformLayout();
			this._keyword_panel.ResumeLayout(false);
			this._keyword_panel.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
