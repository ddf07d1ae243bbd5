using System;
using System.Drawing;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    /// <summary>
    /// A menu item drawn by its owner, with a small image to the left of its text. Items without
    /// an image leave that space empty, so that the texts of one menu line up; "-" stays a plain
    /// separator. Mono does not ask for the size and makes the item as wide as its own text with
    /// a narrow margin, so the text is drawn on one line, close to the image, in the menu's font.
    /// </summary>
    public class IconMenuItem : MenuItem
    {
        const int _image_size = 16;
        const int _margin = 3;
        const TextFormatFlags _text_format = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;

        Image _image;

        public IconMenuItem(string text) : this(text, null, null)
        {
        }

        public IconMenuItem(string text, EventHandler on_click) : this(text, on_click, null)
        {
        }

        public IconMenuItem(string text, EventHandler on_click, Image image) : base(text, on_click)
        {
            _image = image;
            OwnerDraw = text != "-";
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            Size text = TextRenderer.MeasureText(e.Graphics, Text, SystemInformation.MenuFont, new Size(int.MaxValue, int.MaxValue), _text_format);

            e.ItemWidth = _image_size + 4 * _margin + text.Width;
            e.ItemHeight = Math.Max(_image_size, text.Height) + _margin;

            base.OnMeasureItem(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            bool selected = Enabled && (e.State & DrawItemState.Selected) != 0;

            e.Graphics.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Menu, e.Bounds);

            if (_image != null)
            {
                Rectangle place = new Rectangle(e.Bounds.X + _margin, e.Bounds.Y + (e.Bounds.Height - _image_size) / 2, _image_size, _image_size);

                using (Bitmap small = new Bitmap(_image, place.Size))
                {
                    if (Enabled)
                        e.Graphics.DrawImage(small, place);
                    else
                        ControlPaint.DrawImageDisabled(e.Graphics, small, place.X, place.Y, SystemColors.Menu);
                }
            }

            Rectangle text = new Rectangle(e.Bounds.X + _image_size + 2 * _margin, e.Bounds.Y, e.Bounds.Width - _image_size - 2 * _margin, e.Bounds.Height);
            Color colour = !Enabled ? SystemColors.GrayText : selected ? SystemColors.HighlightText : SystemColors.MenuText;

            TextRenderer.DrawText(e.Graphics, Text, e.Font, text, colour, _text_format);

            base.OnDrawItem(e);
        }
    }
}
