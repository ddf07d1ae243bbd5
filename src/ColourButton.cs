/*
 * A button that in Colour mode paints a black-bordered swatch of CenterColour, inset 6 pixels
 * inside its face, and shifts the swatch one pixel down and right while the mouse is pressed. Text
 * mode paints only the standard button. The mouse handlers record the pressed state and
 * invalidate, so the swatch repaints.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    public sealed class ColourButton : Button
    {
        public enum Mode
        {
            Colour = 0,
            Text
        }

        private Color _center_colour = new Color();
        public Mode CurrentMode = Mode.Colour;
        private MouseState _state;

        private enum MouseState
        {
            Up,
            Down
        }

        /// <summary>
        /// Setting the colour does not invalidate the control, so the swatch changes on the next
        /// repaint.
        /// </summary>
        public Color CenterColour
        {
            get { return _center_colour; }
            set { _center_colour = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            switch (CurrentMode)
            {
                case Mode.Colour:
                    const int size = 6;
                    int i = 0;
                    if (_state == MouseState.Down)
                    {
                        i = 1;
                    }
                    // Example: an 80x30 client area gives a swatch at (6,6) sized 67x18, which
                    // moves to (7,7) at the same size while the button is pressed.
                    Rectangle rect = new Rectangle(ClientRectangle.Left + size + i,
                        ClientRectangle.Top + size + i,
                        ClientRectangle.Width - (size * 2) - 1,
                        ClientRectangle.Height - (size * 2));

                    using (SolidBrush br = new SolidBrush(CenterColour))
                    {
                        e.Graphics.FillRectangle(br, rect);
                        ControlPaint.DrawBorder(e.Graphics, rect, Color.Black, ButtonBorderStyle.Solid);
                    }
                    break;
                case Mode.Text:
                    break;
            }
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            base.OnMouseDown(mevent);
            _state = MouseState.Down;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            _state = MouseState.Up;
            Invalidate();
        }
    }
}
