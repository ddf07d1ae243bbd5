using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Base of every dialog: the program icon, one tooltip per dialog, F1 opening the dialog's help
    /// topic, and opening addresses with a fallback dialog that lets the user copy them.
    /// </summary>
    public class DialogBase : Form
    {
        private ToolTip _tooltip = new ToolTip();
        private bool _loaded;

        public DialogBase()
        {
            // Subclasses' InitializeComponent runs after this, so their own settings win.
            Icon = Images.MainAppIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// The help topic F1 opens. Empty opens the help's start page.
        /// </summary>
        protected virtual string TopicURL
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// A null text or tooltip leaves that part unchanged.
        /// </summary>
        protected void SetTextAndTooltip(Control control, string text, string tooltip = null)
        {
            if (text != null)
            {
                control.Text = text;
            }
            if (tooltip != null)
            {
                _tooltip.SetToolTip(control, tooltip);
            }
        }

        /// <summary>
        /// Opens an address (or a file) with the shell. If that fails, the address is shown so that
        /// the user can copy it into a browser.
        /// </summary>
        public static void LaunchURL(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception e)
            {
                using (LaunchURLFailedDialog dlg = new LaunchURLFailedDialog(url, e.Message))
                {
                    dlg.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Makes the label as tall as its text needs at its current width.
        /// </summary>
        public static void ResizeLabelHeightToFitString(Label label)
        {
            Size size = TextRenderer.MeasureText(label.Text, label.Font, new Size(label.Width - label.Padding.Horizontal, int.MaxValue), TextFormatFlags.WordBreak);
            label.Height = size.Height + label.Padding.Vertical;
        }

        /// <summary>
        /// Windows makes the active window the owner of a dialog shown without one; Mono does
        /// not, and would not centre it. The newest visible dialog that is not still loading (a
        /// dialog asking for a sign-in while it loads is not placed yet) becomes the owner here.
        /// The program's hidden windows are not dialogs: a window they owned would stay hidden.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            for (int i = Application.OpenForms.Count - 1; i >= 0 && Owner == null; i--)
            {
                DialogBase dialog = Application.OpenForms[i] as DialogBase;
                if (dialog != null && dialog != this && dialog.Visible && dialog._loaded)
                {
                    Owner = dialog;
                }
            }
            base.OnLoad(e);
            _loaded = true;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.F1)
            {
                try
                {
                    Globals.ShowHelpTopic(TopicURL);
                }
                catch (SwitcherException e)
                {
                    MessageBox.Show(this, e.DisplayMessage, Text);
                }
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _tooltip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
