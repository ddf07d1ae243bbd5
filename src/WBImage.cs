using System;
using System.Drawing;
using System.IO;

namespace BackgroundSwitcher
{
    /// <summary>
    /// One picture of a Webshots file: its title and credit, and the picture itself, decoded on
    /// first use of Image and released by Dispose.
    /// </summary>
    public class WBImage : IDisposable
    {
        private readonly byte[] _jpeg;
        private MemoryStream _stream;
        private Image _image;

        public WBImage(string title, string credit, byte[] jpeg)
        {
            Title = title;
            Credit = credit;
            _jpeg = jpeg;
        }

        public string Title { get; private set; }

        public string Credit { get; private set; }

        /// <summary>
        /// Owned by this WBImage; copy it (new Bitmap(image)) to keep it after Dispose.
        /// </summary>
        public Image Image
        {
            get
            {
                if (_image == null)
                {
                    // GDI+ reads from the stream for the image's whole life, so it stays open
                    _stream = new MemoryStream(_jpeg, false);
                    _image = Image.FromStream(_stream);
                }
                return _image;
            }
        }

        public void Dispose()
        {
            if (_image != null)
            {
                _image.Dispose();
                _image = null;
            }
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }
    }
}
