/*
 * Supplies wallpaper photos from the RSS feeds enabled in settings. GetPhotos visits every enabled
 * feed once in random order, gathers their photos and returns them shuffled, failing only when no
 * feed is enabled or nothing has been gathered by the time the last feed fails. The download
 * methods fetch a chosen RSSPhoto through RSSFeed at thumbnail, medium or large size, and throw
 * RSSException for photos that ShouldThisPictureBeSkipped flags. DownloadFullSizePicture instead
 * leaves the large image re-encoded at Globals.TempJpeg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace BackgroundSwitcher
{
    public class RSSSwitcher : CoreSwitcher<RSSException>
    {
        public RSSSwitcher()
        {
        }

        public override void Initialise()
        {
        }

        public override ArrayList GetPhotos()
        {
            var all_photos = new List<RSSPhoto>();

            // A working list separate from settings, so removing visited feeds below leaves the
            // configured list intact.
            List<RSSFeedSet> enabled_rss_feeds = new List<RSSFeedSet>();
            foreach (RSSFeedSet rss_feed in Globals.Settings.rss_feeds)
            {
                if (rss_feed.Enabled)
                {
                    enabled_rss_feeds.Add(new RSSFeedSet(rss_feed));
                }
            }

            if (enabled_rss_feeds.Count == 0)
            {
                throw new SwitcherException(Resources.FailedToGetPhotos);
            }

            // One RSSFeed instance serves every feed and is disposed once all have been tried.
            using (RSSFeed feed = new RSSFeed())
            {
                while (enabled_rss_feeds.Count > 0)
                {
                    // Each pass picks a random remaining feed and removes it afterwards, so every
                    // enabled feed is tried exactly once whether it succeeds or fails.
                    int index = Utilities.RandomNumber(0, enabled_rss_feeds.Count);
                    RSSFeedSet rss_feed = enabled_rss_feeds[index];

                    try
                    {
                        all_photos.AddRange(feed.GetPhotosFromURL(rss_feed.URL));
                    }
                    catch (RSSException error)
                    {
                        // A failure is tolerated unless it comes from the last feed left while no
                        // photos have been gathered. Example: with three feeds where the first
                        // succeeds and the other two fail, the first feed's photos are returned;
                        // if all three fail, the third failure's message is thrown. Only
                        // RSSException is caught; any other exception leaves the loop.
                        if (enabled_rss_feeds.Count == 1)
                        {
                            if (all_photos == null || all_photos.Count == 0)
                            {
                                throw new SwitcherException(string.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter,
                                                            Environment.NewLine, error.Message, Resources.AnRSSFeed));
                            }
                        }
                    }

                    enabled_rss_feeds.Remove(rss_feed);
                }
            }

            ArrayList all_photos_array = new ArrayList(all_photos);
            return Utilities.ShuffleArrayList(all_photos_array);
        }

        public override void PreparePhoto(IPhoto iphoto)
        {
        }

        public override Size GetPhotoSize(IPhoto photo)
        {
            RSSPhoto rss_photo = photo as RSSPhoto;
            return new Size(rss_photo.Width, rss_photo.Height);
        }

        public override string GetPhotoAuthor(IPhoto photo)
        {
            return (photo as RSSPhoto).AuthorName;
        }

        public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
        {
            RSSPhoto rss_photo = iphoto as RSSPhoto;

            using (Stream photo_stream = RSSFeed.DownloadPicture(rss_photo, RSSPhotoSize.Large))
            {
                // we have to resave the jpeg because we may have a malformed one
                using (Image big_image = ImageUtilities.GetImageFromStream(photo_stream))
                {
                    // Clears a leftover file from an earlier download before saving.
                    if (File.Exists(Globals.TempJpeg))
                    {
                        Utilities.DeleteFile(Globals.TempJpeg);
                    }

                    ImageUtilities.SaveImage(big_image, Globals.TempJpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
                }

                // Decodes the first re-save from disk and encodes it again into TempJpeg2, which
                // then replaces TempJpeg, so the final image always ends up under the TempJpeg
                // path.
                using (Image big_resaved = ImageUtilities.GetImageFromFile(Globals.TempJpeg))
                {
                    ImageUtilities.SaveImage(big_resaved, Globals.TempJpeg2, System.Drawing.Imaging.ImageFormat.Jpeg);
                }

                Utilities.DeleteFile(Globals.TempJpeg); // no longer needed
                Utilities.MoveFile(Globals.TempJpeg2, Globals.TempJpeg);
            }

            // True whenever no step threw; failures surface as exceptions instead.
            return true;
        }

        public override Stream DownloadThumbnailToStream(IPhoto photo)
        {
            if (ShouldThisPictureBeSkipped(photo)) throw new RSSException();
            return RSSFeed.DownloadPicture(photo as RSSPhoto, RSSPhotoSize.Thumbnail);
        }

        public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
        {
            RSSPhoto rss_photo = iphoto as RSSPhoto;

            if (ShouldThisPictureBeSkipped(rss_photo)) throw new RSSException();
            return RSSFeed.DownloadPicture(rss_photo, RSSPhotoSize.Medium);
        }

        public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
        {
            RSSPhoto rss_photo = iphoto as RSSPhoto;

            if (ShouldThisPictureBeSkipped(rss_photo)) throw new RSSException();
            try
            {
                // The connection stream is disposed once AutoRotateImageFromStream returns, so the
                // caller receives only the stream that method produced.
                using (Stream photoConnectionStream = RSSFeed.DownloadPicture(rss_photo, RSSPhotoSize.Large))
                {
                    return AutoRotateImageFromStream(photoConnectionStream);
                }
            }
            catch (Exception e)
            {
                // Any download or rotation failure is rethrown as RSSException with the original
                // as inner exception; the skip check above throws outside this wrapper.
                throw new RSSException(e.Message, e);
            }
        }

        public override bool CanSwitch
        {
            get
            {
                // True as soon as one enabled feed is found; a null or empty feed list means this
                // source cannot switch.
                if (Globals.Settings.rss_feeds != null && Globals.Settings.rss_feeds.Count > 0)
                {
                    foreach (RSSFeedSet rss_feed in Globals.Settings.rss_feeds)
                    {
                        if (rss_feed.Enabled)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public override bool SupportsSendToWeb => true;
    }
}
