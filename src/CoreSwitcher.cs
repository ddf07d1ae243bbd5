using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Base of the photo sources. TException is the source's own exception: every download
    /// failure here comes out as one, so the callers (SwitchEngine, PhotoDownloader) drop that
    /// photo and try another.
    /// </summary>
    public abstract class CoreSwitcher<TException> : SwitcherBase where TException : Exception
    {
        protected CoreSwitcher()
        {
        }

        /// <summary>
        /// Where this source's thumbnails are cached; the shared folder unless a source keeps its
        /// own.
        /// </summary>
        protected virtual string ThumbnailCacheFolder
        {
            get { return Globals.ThumbnailCacheFolder; }
        }

        protected virtual string QuarterScreenCacheFolder
        {
            get { return Globals.QuarterScreenCacheFolder; }
        }

        /// <summary>
        /// Removes both cached copies of the picture (named by the MD5 of its location) from this
        /// source's cache folders.
        /// </summary>
        public new virtual void FlushPictureFromCache(string original_location)
        {
            string file_name = String.Format(CultureInfo.InvariantCulture, "{0}.jpg", Utilities.Md5Hash(original_location));
            Utilities.TryDeleteFile(Path.Combine(QuarterScreenCacheFolder, file_name));
            Utilities.TryDeleteFile(Path.Combine(ThumbnailCacheFolder, file_name));
        }

        /// <summary>
        /// A source without a full-size stream of its own serves the quarter-screen one, which is
        /// what a montage cell needs.
        /// </summary>
        public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
        {
            return DownloadQuarterScreenToStream(iphoto);
        }

        /// <summary>
        /// Downloads the picture through the saved connection settings into a MemoryStream that
        /// the caller owns, positioned at its start.
        /// </summary>
        protected Stream DownloadPictureToStream(string url)
        {
            try
            {
                return WebConnection.ResponseToStream(WebConnection.MakeRequest(url, null));
            }
            catch (Exception ex)
            {
                if (ex is TException)
                {
                    throw;
                }
                throw NewException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Leaves the picture in Globals.TempJpeg, decoded and saved again as a JPEG (which also
        /// repairs a malformed one). A failure throws (a failed download as TException), so the
        /// result is always true.
        /// </summary>
        protected bool DownloadFullSizePicture(string url)
        {
            using (Stream stream = DownloadPictureToStream(url))
            {
                using (Image image = ImageUtilities.GetImageFromStream(stream))
                {
                    if (File.Exists(Globals.TempJpeg))
                    {
                        Utilities.DeleteFile(Globals.TempJpeg);
                    }
                    ImageUtilities.SaveImage(image, Globals.TempJpeg, ImageFormat.Jpeg);
                }
            }

            // Saved once more from the file, so the picture ends up in the usual colour space.
            using (Image image = ImageUtilities.GetImageFromFile(Globals.TempJpeg))
            {
                ImageUtilities.SaveImage(image, Globals.TempJpeg2, ImageFormat.Jpeg);
            }
            Utilities.DeleteFile(Globals.TempJpeg);
            Utilities.MoveFile(Globals.TempJpeg2, Globals.TempJpeg);
            return true;
        }

        /// <summary>
        /// Returns the picture as a JPEG in a new MemoryStream, turned upright by its EXIF
        /// orientation (tag 0x0112) when the auto_rotate_images setting is on (GetImageFromStream
        /// does that). The given stream is only read.
        /// </summary>
        protected static Stream AutoRotateImageFromStream(Stream stream)
        {
            using (Image image = ImageUtilities.GetImageFromStream(stream))
            {
                MemoryStream rotated = new MemoryStream();
                ImageUtilities.SaveImage(image, rotated, ImageFormat.Jpeg);
                rotated.Position = 0;
                return rotated;
            }
        }

        /// <summary>
        /// A montage cell is a quarter of the screen (half its width and half its height). A photo
        /// smaller than that in both directions would only be blown up, so it is refused. An
        /// unknown size (zero or -1) passes.
        /// </summary>
        protected void ThrowIfQuarterSizePhotoIsTooSmall(Size size)
        {
            Rectangle screen = Screen2.PrimaryScreen.Bounds;
            if (size.Width > 0 && size.Height > 0 &&
                size.Width < screen.Width / 2 && size.Height < screen.Height / 2)
            {
                throw NewException(String.Format(CultureInfo.InvariantCulture, "The photo ({0}x{1}) is too small for a quarter of the screen.", size.Width, size.Height), null);
            }
        }

        /// <summary>
        /// Every source exception has a (message, inner) constructor.
        /// </summary>
        private static TException NewException(string message, Exception inner)
        {
            return (TException)typeof(TException).GetConstructor(new Type[] { typeof(string), typeof(Exception) }).Invoke(new object[] { message, inner });
        }
    }
}
