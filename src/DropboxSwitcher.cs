/*
 * Supplies photos from the enabled Dropbox sets in Globals.Settings.dropbox_photo_sets to the
 * CoreSwitcher base. Initialise creates the single Dropbox client that GetPhotos and the download
 * methods use, so it has to run before them. Finished saves a token the client refreshed along the
 * way. GetPhotos queries each enabled set once in random order, drops duplicate links and shuffles
 * the result. The download methods fetch thumbnail, medium or large renditions from that same
 * client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;


namespace BackgroundSwitcher
{
    #region Dropbox Switcher

    public class DropboxSwitcher : CoreSwitcher<DropboxException>
    {
        #region Constructors

        public DropboxSwitcher()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// True as soon as one enabled set is found; a null or empty settings list gives false.
        /// </summary>
        public override bool CanSwitch
        {
            get
            {
                if (Globals.Settings.dropbox_photo_sets != null &&
                    Globals.Settings.dropbox_photo_sets.Count > 0)
                {
                    foreach (var set in Globals.Settings.dropbox_photo_sets)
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

        /// <summary>
        /// Always false; photos from this source cannot be sent to the web.
        /// </summary>
        public override bool SupportsSendToWeb => false;

        #endregion

        #region Public Methods

        public override void Initialise()
        {
            // Replaces any earlier client; until this runs _dropbox is null.
            _dropbox = new Dropbox(DropboxAuthStorer.Token, null);
        }

        public override void Finished()
        {
            if (_dropbox.TokenRefreshed)
            {
                DropboxAuthStorer.Token = _dropbox.OauthInfo;
            }
        }

        public override ArrayList GetPhotos()
        {
            var photo_list = new List<DropboxPhoto>();

            var sets = new List<DropboxSet>();
            // Copies are taken so that removing sets from the local list below leaves the settings
            // untouched.
            foreach (var set in Globals.Settings.dropbox_photo_sets)
            {
                if (set.Enabled)
                {
                    sets.Add(new DropboxSet(set));
                }
            }

            if (sets.Count == 0)
            {
                throw new SwitcherException(Resources.FailedToGetPhotos);
            }

            // Each pass takes a random remaining set, fetches it and removes it, so every enabled
            // set is queried once. A failed set is ignored unless it is the last one left and
            // nothing has been collected yet. For example, with two sets that both fail, the first
            // failure is skipped and the second throws a SwitcherException.
            do
            {
                var which_set = Utilities.RandomNumber(0, sets.Count);
                var set = sets[which_set];
                try
                {
                    photo_list.AddRange(_dropbox.GetPhotosFromFolder(set.FolderName, set.Recurse));
                }
                catch (DropboxException ex)
                {
                    if (sets.Count == 1)
                    {
                        if (photo_list == null || photo_list.Count == 0)
                        {
                            throw new SwitcherException(string.Format(CultureInfo.CurrentCulture,
                                Resources.SourceErrorMessageFormatter, Environment.NewLine, ex.Message, Dropbox.Source));
                        }
                    }
                }
                sets.Remove(set);
            }
            while (sets.Count > 0);

            // The same photo can come from two overlapping folders; the first copy by Link is kept
            // and later ones are dropped.
            var unique_list = new HashSet<string>();
            var list = new ArrayList();
            foreach (var photo in photo_list)
            {
                if (!unique_list.Contains(photo.Link))
                {
                    unique_list.Add(photo.Link);
                    list.Add(photo);
                }
            }

            return Utilities.ShuffleArrayList(list);
        }

        public override void PreparePhoto(IPhoto iphoto)
        {
        }

        public override Size GetPhotoSize(IPhoto iphoto)
        {
            // No size is looked up; -1 by -1 is returned without any request.
            return new Size(-1, -1);
        }

        public override string GetPhotoAuthor(IPhoto iphoto)
        {
            return string.Empty;
        }

        /// <summary>
        /// Saves the large rendition as a JPEG at Globals.TempJpeg. It then reloads that file,
        /// writes it to TempJpeg2 and moves it back over TempJpeg. Errors from the download or the
        /// file steps propagate to the caller; success always returns true.
        /// </summary>
        public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
        {
            var photo = iphoto as DropboxPhoto;
            using (var stream = _dropbox.DownloadPicture(photo, DropboxPhotoSize.Large))
            {
                using (var image = ImageUtilities.GetImageFromStream(stream))
                {
                    if (File.Exists(Globals.TempJpeg))
                    {
                        Utilities.DeleteFile(Globals.TempJpeg);
                    }
                    ImageUtilities.SaveImage(image, Globals.TempJpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
                }

                // this is to create the image in the right colour space
                using (var image = ImageUtilities.GetImageFromFile(Globals.TempJpeg))
                {
                    ImageUtilities.SaveImage(image, Globals.TempJpeg2, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                // delete and rename back
                Utilities.DeleteFile(Globals.TempJpeg);
                Utilities.MoveFile(Globals.TempJpeg2, Globals.TempJpeg);
            }

            return true;
        }

        public override Stream DownloadThumbnailToStream(IPhoto iphoto)
        {
            var photo = iphoto as DropboxPhoto;
            // Skipped pictures raise a DropboxException instead of being downloaded, so callers
            // handle them like a failed fetch.
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new DropboxException();
            }
            return _dropbox.DownloadPicture(photo, DropboxPhotoSize.Thumbnail);
        }

        public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
        {
            var photo = iphoto as DropboxPhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new DropboxException();
            }
            return _dropbox.DownloadPicture(photo, DropboxPhotoSize.Medium);
        }

        public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
        {
            var photo = iphoto as DropboxPhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new DropboxException();
            }
            try
            {
                using (var stream = _dropbox.DownloadPicture(photo, DropboxPhotoSize.Large))
                {
                    // Any failure during the download or rotation is rewrapped below as a
                    // DropboxException carrying the same message and the original as its inner
                    // exception.
                    return AutoRotateImageFromStream(stream);
                }
            }
            catch (Exception ex)
            {
                throw new DropboxException(ex.Message, ex);
            }
        }

        #endregion

        #region Private Member Variables

        Dropbox _dropbox;

        #endregion
    }

    #endregion
}
