using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace BackgroundSwitcher
{
    /// <summary>
    /// A panel capable of blending two images.
    /// </summary>
    public class BlendPanel : Panel
    {
        /// <summary>
        /// Backing field for <see cref="Image1"/>.
        /// </summary>
        private Image _image1;

        /// <summary>
        /// Backing field for <see cref="Image2"/>.
        /// </summary>
        private Image _image2;

        /// <summary>
        /// Backing field for <see cref="Blend"/>.
        /// </summary>
        private float _blend;

        /// <summary>
        /// Initializes a new instance of the <see cref="BlendPanel"/> class.
        /// </summary>
        public BlendPanel()
        {
            // UserPaint lets OnPaint do all the drawing. Painting only in WM_PAINT and double
            // buffering together keep the cross-fade from flickering.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Only Reset disposes the images. The setters replace the image without disposing the
            // previous one.
            if (_image1 != null)
            {
                _image1.Dispose();
                _image1 = null;
            }

            if (_image2 != null)
            {
                _image2.Dispose();
                _image2 = null;
            }

            _blend = 0.0f;

            this.Invalidate();
        }

        /// <summary>
        /// Gets or sets the first image.
        /// </summary>
        /// <value>
        /// The image1.
        /// </value>
        public Image Image1
        {
            get
            {
                return _image1;
            }
            set
            {
                _image1 = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the second image.
        /// </summary>
        /// <value>
        /// The image2.
        /// </value>
        public Image Image2
        {
            get
            {
                return _image2;
            }
            set
            {
                _image2 = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Image1"/>/<see cref="Image2"/> blend.
        /// </summary>
        /// <value>
        /// The blend.
        /// </value>
        public float Blend
        {
            get
            {
                return _blend;
            }
            set
            {
                _blend = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // A single first image is drawn at its own size from the top-left corner, not
            // stretched.
            if ((_image1 != null) && (_image2 == null))
            {
                e.Graphics.DrawImage(_image1, new Point(0, 0));
            }
            else if ((_image1 == null) || (_image2 == null))
            {
                // With only the second image, or none, the panel shows just its back colour.
                e.Graphics.FillRectangle(new SolidBrush(this.BackColor), new Rectangle(0, 0, this.Width, this.Height));
            }
            else
            {
                // Rectangle is the area of the background to be drawn
                Rectangle rc = new Rectangle(0, 0, this.Width, this.Height);

                // ColorMatrix controls the amount of blending to do
                ColorMatrix cm = new ColorMatrix();
                ImageAttributes attr = new ImageAttributes();

                // Matrix33 scales alpha. The second image is drawn with alpha Blend, then the
                // first image on top with 1 - Blend. Blend 0 shows only the first image, and 1
                // shows only the second. Both images are stretched to the panel.
                cm.Matrix33 = this._blend;
                attr.SetColorMatrix(cm);

                e.Graphics.DrawImage(_image2, rc, 0, 0, _image2.Width, _image2.Height, GraphicsUnit.Pixel, attr);

                cm.Matrix33 = 1.0f - this._blend;
                attr.SetColorMatrix(cm);

                e.Graphics.DrawImage(_image1, rc, 0, 0, _image1.Width, _image1.Height, GraphicsUnit.Pixel, attr);
            }

            base.OnPaint(e);
        }
    }
}
