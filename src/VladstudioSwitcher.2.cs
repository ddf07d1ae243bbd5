/*
 * Supplies Vladstudio wallpapers to the switching framework. Initialise must run before GetPhotos
 * because it creates the client that GetPhotos uses. GetPhotos queries every enabled picture set
 * once, in random order, tolerates failing sets, and shuffles the combined result. The source has
 * a single image size, so both quarter-screen and full-size stream requests download the full
 * image and re-encode it as JPEG, rejecting pictures whose orientation does not fit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;

namespace BackgroundSwitcher
{
    public class VladstudioSwitcher : CoreSwitcher<VladException>
    {
        #region ISwitcher Members
        public override void Initialise()
        {
            // The client gets only the stored credentials and no proxy argument, unlike the one
            // the dialog creates.
            _vlad = new Vladstudio(Globals.Settings.vladstudio_credentials);
        }
        public override ArrayList GetPhotos()
        {
            List<VladPhoto> photos = new List<VladPhoto>();

            List<VladPictureSet> list = new List<VladPictureSet>();
            foreach (VladPictureSet set in Globals.Settings.vladstudio_sets)
            {
                if (set.Enabled)
                {
                    list.Add(set);
                }
            }
            // With no enabled sets the method fails before making any request.
            if (list.Count == 0)
            {
                throw new SwitcherException(Resources.FailedToGetPhotos);
            }

            // Each pass takes a random remaining set, fetches it, and removes it, so every enabled
            // set is tried exactly once.
            while (list.Count > 0)
            {
                int index = Utilities.RandomNumber(0, list.Count);
                VladPictureSet item = list[index];
                try
                {
                    photos.AddRange(_vlad.GetPhotos(item));
                }
                catch (VladException ex)
                {
                    // A failure is raised only for the last set, and only when nothing has been
                    // collected. For example, if three sets all fail, the third failure's message
                    // is thrown; if the first succeeded, later failures are ignored.
                    if (list.Count == 1)
                    {
                        if (photos == null || photos.Count == 0)
                        {
                            throw new SwitcherException(String.Format(CultureInfo.CurrentCulture, Resources.GenericFailedToSwitchMessage, ex.Message));
                        }
                    }
                }
                list.Remove(item);
            }

            return Utilities.ShuffleArrayList(new ArrayList(photos));
        }
        public override void PreparePhoto(IPhoto iphoto)
        {
            // Nothing needs to be done
        }
        public override Size GetPhotoSize(IPhoto iphoto)
        {
            return new Size(-1, -1);
        }
        public override string GetPhotoAuthor(IPhoto iphoto)
        {
            return String.Empty;
        }
        public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
        {
            VladPhoto photo = iphoto as VladPhoto;
            // Always reports success to the caller.
            this.DownloadFullSizePicture(photo.FullSize);
            return true;
        }
        public override Stream DownloadThumbnailToStream(IPhoto iphoto)
        {
            VladPhoto photo = iphoto as VladPhoto;
            // Skipped pictures are signalled by throwing VladException rather than by returning
            // null.
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new VladException();
            }
            return DownloadPictureToStream(photo.Thumbnail);
        }
        public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
        {
            VladPhoto photo = iphoto as VladPhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new VladException();
            }

            // This source has no medium size pictures, so just use the full 
            // sized version
            string url = photo.FullSize;
            using (Stream stm = DownloadPictureToStream(url))
            {
                // Any failure in this block, including bad image data or the orientation check, is
                // rethrown as a plain VladException. The downloaded stream and the decoded image
                // are disposed here, while the caller owns the returned MemoryStream.
                try
                {
                    using (Image fullsize = ImageUtilities.GetImageFromStream(stm))
                    {
                        if (!Utilities.IsPictureOrientationOk(fullsize.Width, fullsize.Height))
                        {
                            throw new VladException();
                        }
                        MemoryStream ms = new MemoryStream();
                        ImageUtilities.SaveImage(fullsize, ms, ImageFormat.Jpeg);
                        return ms;
                    }
                }
                catch
                {
                    throw new VladException();
                }
            }
        }
        public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
        {
            // This source has no medium size pictures, so just use the 1/4 
            // sized version!
            return DownloadQuarterScreenToStream(iphoto);
        }
        public override bool CanSwitch
        {
            get
            {
                // Returns true at the first enabled set; a null or empty list gives false, the
                // same condition under which GetPhotos throws.
                if (Globals.Settings.vladstudio_sets != null && Globals.Settings.vladstudio_sets.Count > 0)
                {
                    foreach (var set in Globals.Settings.vladstudio_sets)
                    {
                        if (set.Enabled)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        public override bool SupportsSendToWeb
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Variables
        private Vladstudio _vlad = null;
        #endregion
    }
}
