/*
 * Builds a plain-text crash report and shows it read-only so the user can copy it. The constructor
 * stores the title and area before InitializeComponent, which uses the title as the window text.
 * The Exception property is read only when the dialog loads, so it must be set before the dialog
 * is shown. A null exception leaves the description part empty.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Shown when the program crashes: the error's description and the extra information for a
    /// report, which the user can copy. Nothing is sent anywhere.
    /// </summary>
    public class CrashDialog : DialogBase
    {
        private string _app_name;
        private string _area;
        private Label _header_label = new Label();
        private Label _top_label = new Label();
        private TextBox _report_edit = new TextBox();
        private Button _copy_button = new Button();
        private Button _close_button = new Button();

        /// <summary>
        /// app_name is the title; area names the part of the program the report is filed under.
        /// </summary>
        public CrashDialog(string app_name, string area)
        {
            // Must come before InitializeComponent, which reads _app_name.
            _app_name = app_name;
            _area = area;
            InitializeComponent();
        }

        public Exception Exception { get; set; }

        private void InitializeComponent()
        {
            SuspendLayout();
            Text = _app_name;
            ClientSize = new Size(480, 360);
            _header_label.SetBounds(8, 8, 464, 20);
            _header_label.Font = new Font(Font, FontStyle.Bold);
            _top_label.SetBounds(8, 32, 464, 36);
            _report_edit.SetBounds(8, 72, 464, 248);
            _report_edit.Multiline = true;
            _report_edit.ReadOnly = true;
            _report_edit.ScrollBars = ScrollBars.Both;
            _report_edit.WordWrap = false;
            _copy_button.SetBounds(262, 328, 129, 23);
            _close_button.SetBounds(397, 328, 75, 23);
            _close_button.DialogResult = DialogResult.OK;
            _copy_button.Click += _copy_button_Click;
            AcceptButton = _close_button;
            CancelButton = _close_button;
            SetTextAndTooltip(_header_label, Resources.CrashHeaderText, null);
            SetTextAndTooltip(_top_label, Resources.CrashTopLabel, null);
            SetTextAndTooltip(_copy_button, Resources.CopyToClipboard, null);
            SetTextAndTooltip(_close_button, Resources.CrashCloseButtonText, null);
            Controls.AddRange(new Control[] { _header_label, _top_label, _report_edit, _copy_button, _close_button });
            ResumeLayout(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string heading = string.Format(CultureInfo.InvariantCulture, "{0} {1} ({2})", _app_name, Application.ProductVersion, _area);
            // Passing false leaves the machine name, user name and program folders out of the
            // report.
            _report_edit.Text = heading + Environment.NewLine + Environment.NewLine + BugReport.GetExceptionDescription(Exception) +
                Environment.NewLine + Environment.NewLine + BugReport.GetExtraInformation(Exception, false);
            ActiveControl = _close_button;
        }

        private void _copy_button_Click(object sender, EventArgs e)
        {
            try
            {
                // The true argument keeps the text on the clipboard after the program exits.
                Clipboard.SetDataObject(_report_edit.Text, true);
            }
            catch (Exception ex)
            {
                // A clipboard failure is shown to the user and does not escape the copy button's
                // click handler.
                MessageBox.Show(ex.Message, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
