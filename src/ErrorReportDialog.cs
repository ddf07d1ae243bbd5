/*
 * A dialog that shows an exception's description, extra information and assembly list in a
 * read-only text box, with an OK button and a button that copies that text to the clipboard.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    // This is the dialog that pops up when an exception is caught at the application thread's top
    // level. It should give the user the ability to generate an error report.
    public class ErrorReportDialog : DialogBase
    {
        TextBox _exception_edit;
        Button btnToClipboard;
        Button btnOK;

        public ErrorReportDialog( Exception ex )
        {
            InitializeComponent();
            this.Text = Resources.CrashLinkButtonText;
            this.SetTextAndTooltip( btnOK, Resources.OKButtonText, null );
            this.SetTextAndTooltip( btnToClipboard, Resources.CopyToClipboard, null );

            // The report text is built once here, and the copy button reads it back from the text
            // box, so it copies exactly what the user sees.
            _exception_edit.Text = BugReport.GetExceptionDescription(ex) + Environment.NewLine + Environment.NewLine +
                                   BugReport.GetExtraInformation(ex, false) + BugReport.AssemblyList(true);
        }

        private void btnToClipboard_Click( object sender, EventArgs e )
        {
            try
            {
                Clipboard.SetDataObject( _exception_edit.Text, true );
            } catch (Exception ex)
            {
                MessageBox.Show( ex.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        private void InitializeComponent()
        {
            this._exception_edit = new System.Windows.Forms.TextBox();
            this.btnToClipboard = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _exception_edit
            // 
            this._exception_edit.Location = new System.Drawing.Point(4, 4);
            this._exception_edit.Multiline = true;
            this._exception_edit.Name = "_exception_edit";
            this._exception_edit.ReadOnly = true;
            this._exception_edit.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this._exception_edit.Size = new System.Drawing.Size(396, 318);
            this._exception_edit.TabIndex = 2;
            // 
            // btnToClipboard
            // 
            this.btnToClipboard.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnToClipboard.Location = new System.Drawing.Point(208, 330);
            this.btnToClipboard.Name = "btnToClipboard";
            this.btnToClipboard.Size = new System.Drawing.Size(112, 23);
            this.btnToClipboard.TabIndex = 0;
            this.btnToClipboard.Text = "###";
            this.btnToClipboard.Click += new System.EventHandler(this.btnToClipboard_Click);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnOK.Location = new System.Drawing.Point(324, 330);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "###";
            // 
            // ErrorReportDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(404, 361);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnToClipboard);
            this.Controls.Add(this._exception_edit);
            this.Name = "ErrorReportDialog";
            this.ShowInTaskbar = false;
            this.Text = "Error Report";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
