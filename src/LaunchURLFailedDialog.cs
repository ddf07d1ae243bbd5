/*
 * Shows a URL that could not be opened, together with the error that occurred, so the user can
 * copy the address into a browser themselves. The constructor stores the URL and error, then
 * builds the controls with "###" placeholder text. The Load handler replaces every placeholder
 * with text from Resources. The copy button puts the URL on the clipboard. The OK button sets the
 * OK result and is also the CancelButton, so Escape closes the dialog the same way.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Shown to the user when unable to launch a website. Probably because of some dll hell with shell32.dll
    /// Provides the text to allow the user to copy and paste it into a browser themselves.
    /// </summary>
	public class LaunchURLFailedDialog : DialogBase
	{
        private string _url;
        private string _error;
        private System.Windows.Forms.Button _copy_button;
        private System.Windows.Forms.Button _ok_button;
        private System.Windows.Forms.Label _failed_label;
        private System.Windows.Forms.Label _description_label;
		private System.Windows.Forms.Label label3;
        private TextBox _url_edit_box;

		public LaunchURLFailedDialog(string url, string error)
		{
            _url = url;
            _error = error;
			InitializeComponent();

		}

        protected override string TopicURL
        {
            get { return Help.FailedToGotoDialog; }
        }

        private void LaunchURLFailedDialog_Load(object sender, System.EventArgs e)
        {
            this.Text = Resources.LaunchURLTitle;

            SetTextAndTooltip(_failed_label, Resources.LaunchURLHeadline, null);
            SetTextAndTooltip(_copy_button, Resources.LaunchURLCopyButtonText, Resources.LaunchURLCopyButtonTooltip);
            // The error is passed as format argument 0 and Environment.NewLine as argument 1, so
            // the resource string decides where each appears.
            SetTextAndTooltip(_description_label, string.Format(CultureInfo.CurrentCulture, 
                Resources.LaunchURLErrorDescription, _error, Environment.NewLine), 
                null);
            SetTextAndTooltip(_ok_button, Resources.OKButtonText, Resources.LaunchURLOKButtonTooltip);
            SetTextAndTooltip(_url_edit_box, _url, null);
        }

        private void _copy_button_Click(object sender, System.EventArgs e)
        {
            // Passing true keeps the URL on the clipboard after the application exits. Any
            // exception from the clipboard is caught and reported in a message box rather than
            // propagated.
            try { Clipboard.SetDataObject(_url, true); }
            catch { MessageBox.Show(Resources.LaunchURLFailedToCopy, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk); }
        }

		private void InitializeComponent()
		{
            this._failed_label = new System.Windows.Forms.Label();
            this._url_edit_box = new System.Windows.Forms.TextBox();
            this._copy_button = new System.Windows.Forms.Button();
            this._description_label = new System.Windows.Forms.Label();
            this._ok_button = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _failed_label
            // 
            this._failed_label.AutoSize = true;
            this._failed_label.Location = new System.Drawing.Point(6, 10);
            this._failed_label.Name = "_failed_label";
            this._failed_label.Size = new System.Drawing.Size(28, 13);
            this._failed_label.TabIndex = 1;
            this._failed_label.Text = "###";
            // 
            // _url_edit_box
            // 
            this._url_edit_box.Location = new System.Drawing.Point(6, 30);
            this._url_edit_box.Name = "_url_edit_box";
            this._url_edit_box.ReadOnly = true;
            this._url_edit_box.Size = new System.Drawing.Size(378, 20);
            this._url_edit_box.TabIndex = 2;
            // 
            // _copy_button
            // 
            this._copy_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._copy_button.Location = new System.Drawing.Point(390, 28);
            this._copy_button.Name = "_copy_button";
            this._copy_button.Size = new System.Drawing.Size(75, 23);
            this._copy_button.TabIndex = 3;
            this._copy_button.Text = "###";
            this._copy_button.Click += new System.EventHandler(this._copy_button_Click);
            // 
            // _description_label
            // 
            this._description_label.Location = new System.Drawing.Point(6, 56);
            this._description_label.Name = "_description_label";
            this._description_label.Size = new System.Drawing.Size(378, 40);
            this._description_label.TabIndex = 4;
            this._description_label.Text = "###";
            // 
            // _ok_button
            // 
            this._ok_button.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._ok_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._ok_button.Location = new System.Drawing.Point(390, 112);
            this._ok_button.Name = "_ok_button";
            this._ok_button.Size = new System.Drawing.Size(75, 23);
            this._ok_button.TabIndex = 0;
            this._ok_button.Text = "###";
            // 
            // label3
            // 
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.Location = new System.Drawing.Point(0, 104);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(474, 2);
            this.label3.TabIndex = 5;
            // 
            // LaunchURLFailedDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._ok_button;
            this.ClientSize = new System.Drawing.Size(474, 143);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._ok_button);
            this.Controls.Add(this._description_label);
            this.Controls.Add(this._copy_button);
            this.Controls.Add(this._url_edit_box);
            this.Controls.Add(this._failed_label);
            this.Name = "LaunchURLFailedDialog";
            this.Text = "###";
            this.Load += new System.EventHandler(this.LaunchURLFailedDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
	}
}
