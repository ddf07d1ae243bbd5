using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace BackgroundSwitcher
{
    /// <summary>
    /// A panel with borders.
    /// </summary>
    public class BorderedPanel : Panel
    {
        /// <summary>
        /// Indicates whether to show a special border or not.
        /// </summary>
        private bool _showSpecialBorder = true;

        /// <summary>
        /// Create a new instance of the <see cref="BorderedPanel"/> class.
        /// </summary>
        public BorderedPanel()
        {
            // The border follows the panel's size. Without a full invalidate on resize, only the
            // newly exposed area repaints and old border lines remain.
            this.Resize += new System.EventHandler(this.BorderedPanel_Resize);
        }

        /// <summary>
        /// Handles the Resize event of the BorderedPanel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void BorderedPanel_Resize(object sender, System.EventArgs e)
        {
            this.Invalidate();
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show a special border or not.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if show special border; otherwise, <c>false</c>.
        /// </value>
        [Description("Indicates whether to draw a special border or not.")]
        [Category("Appearance")]
        [DefaultValue(true)]
        public bool ShowSpecialBorder
        {
            get
            {
                return _showSpecialBorder;
            }
            set
            {
                // No invalidate here, so a change shows only at the next repaint.
                _showSpecialBorder = value;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (ShowSpecialBorder)
            {
                Graphics graphics = e.Graphics;
                // The border is drawn before base.OnPaint, so Paint event handlers can draw over
                // it.
                ControlPaint.DrawBorder3D(graphics, new Rectangle(0, 0, this.Width - 1, this.Height - 1), Border3DStyle.Flat);
            }

            base.OnPaint(e);
        }
    }
}
