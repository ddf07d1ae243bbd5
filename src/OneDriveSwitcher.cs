/*
 * Adapts a OneDrive photo source to the CoreSwitcher contract. Initialise builds the client from
 * the stored token. GetPhotos gathers photos from each enabled folder setting into one shuffled
 * list with no repeated identifiers. The download methods fetch thumbnail, medium or large
 * renditions of a photo, and Finished saves the token if the client refreshed it. Initialise must
 * run before any member that uses the client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using BackgroundSwitcher.Providers.OneDrive;

namespace BackgroundSwitcher
{
    public class OneDriveSwitcher : CoreSwitcher<OneDriveException>
    {
        /// <summary>
        /// Assigned only in Initialise, so it stays null until that runs.
        /// </summary>
        private OneDrive _onedrive;

        public override void Initialise()
        {
            _onedrive = new OneDrive(OneDriveAuthStorer.Token, null);
        }

        public override void Finished()
        {
            // Writes the token back only when the client reports a refresh, so an unchanged token
            // is never rewritten.
            if (_onedrive.TokenRefreshed)
            {
                OneDriveAuthStorer.Token = _onedrive.OauthInfo;
            }
        }

        public override ArrayList GetPhotos()
        {
            var photos = new List<OneDrivePhoto>();
            var onedrive_photo_sets = new List<OneDriveSet>();
            // Keeps only enabled sets, so zero enabled sets throws below before any download is
            // attempted.
            foreach (var set in Globals.Settings.onedrive_photo_sets)
            {
                if (set.Enabled)
                {
                    onedrive_photo_sets.Add(new OneDriveSet(set));
                }
            }

            if (onedrive_photo_sets.Count == 0)
            {
                throw new SwitcherException(Resources.FailedToGetPhotos);
            }

            // Each pass picks a set at a random index and removes it afterwards, whether it
            // succeeded or failed, so every enabled set is tried exactly once in random order.
            while (onedrive_photo_sets.Count > 0)
            {
                var index = Utilities.RandomNumber(0, onedrive_photo_sets.Count);
                var photo_set = onedrive_photo_sets[index];
                try
                {
                    photos.AddRange(_onedrive.GetPhotosFromFolder(photo_set.FolderName, photo_set.Recurse));
                }
                catch (OneDriveException exception)
                {
                    // A failure is ignored unless it comes from the last remaining set and nothing
                    // has been collected yet. For example, if set A yields 5 photos and set B then
                    // fails as the last set, those 5 are returned. If every set fails, the final
                    // failure throws.
                    if (onedrive_photo_sets.Count == 1)
                    {
                        if (photos == null || photos.Count == 0)
                        {
                            throw new SwitcherException(
                                string.Format(
                                    CultureInfo.CurrentCulture,
                                    Resources.SourceErrorMessageFormatter, 
                                    Environment.NewLine,
                                    exception.Message, 
                                    OneDrive.Source));
                        }
                    }
                }

                onedrive_photo_sets.Remove(photo_set);
            }

            // Keeps the first photo seen for each UniqueIdentifier and drops later duplicates.
            var ids = new HashSet<string>();
            var al = new ArrayList();

            foreach (var photo in photos)
            {
                if (!ids.Contains(photo.UniqueIdentifier))
                {
                    ids.Add(photo.UniqueIdentifier);
                    al.Add(photo);
                }
            }

            return Utilities.ShuffleArrayList(al);
        }

        public override void PreparePhoto(IPhoto iphoto)
        {
        }

        public override Size GetPhotoSize(IPhoto iphoto)
        {
            // The as-cast yields null for any other IPhoto type, and the next line then throws, so
            // callers must pass a OneDrivePhoto.
            var photo = iphoto as OneDrivePhoto;
            return new Size(photo.Width, photo.Height);
        }

        public override string GetPhotoAuthor(IPhoto iphoto)
        {
            var photo = iphoto as OneDrivePhoto;
            return photo.UserName;
        }

        /// <summary>
        /// Decodes the large rendition and saves it to TempJpeg, deleting any previous file first.
        /// It then reloads that file, saves it again to TempJpeg2 and moves the result back to
        /// TempJpeg. It returns true whenever no exception escapes.
        /// </summary>
        public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
        {
            var photo = iphoto as OneDrivePhoto;
            using (var stream = _onedrive.DownloadPicture(photo, OneDrivePhotoSize.Large))
            {
                using (var image = ImageUtilities.GetImageFromStream(stream))
                {
                    if (File.Exists(Globals.TempJpeg))
                    {
                        Utilities.DeleteFile(Globals.TempJpeg);
                    }

                    ImageUtilities.SaveImage(image, Globals.TempJpeg, ImageFormat.Jpeg);
                }

                using (var image = ImageUtilities.GetImageFromFile(Globals.TempJpeg))
                {
                    ImageUtilities.SaveImage(image, Globals.TempJpeg2, ImageFormat.Jpeg);
                }

                Utilities.DeleteFile(Globals.TempJpeg);
                Utilities.MoveFile(Globals.TempJpeg2, Globals.TempJpeg);
            }

            return true;
        }

        public override Stream DownloadThumbnailToStream(IPhoto iphoto)
        {
            var photo = iphoto as OneDrivePhoto;
            // A skipped picture is reported by throwing the switcher's exception type rather than
            // by returning null.
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new OneDriveException();
            }

            return _onedrive.DownloadPicture(photo, OneDrivePhotoSize.Thumbnail);
        }

        public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
        {
            var photo = iphoto as OneDrivePhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new OneDriveException();
            }

            return _onedrive.DownloadPicture(photo, OneDrivePhotoSize.Medium);
        }

        public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
        {
            var photo = iphoto as OneDrivePhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new OneDriveException();
            }

            // Any failure, including one during rotation, is rethrown as OneDriveException with
            // the original as the inner exception. The download stream is disposed once
            // AutoRotateImageFromStream returns.
            try
            {
                using (var stream = _onedrive.DownloadPicture(photo, OneDrivePhotoSize.Large))
                {
                    return AutoRotateImageFromStream(stream);
                }
            }
            catch (Exception exception)
            {
                throw new OneDriveException(exception.Message, exception);
            }
        }

        public override bool CanSwitch
        {
            get
            {
                // Returns true at the first enabled set and false for a null or empty list,
                // matching the filter in GetPhotos.
                if (Globals.Settings.onedrive_photo_sets != null && Globals.Settings.onedrive_photo_sets.Count > 0)
                {
                    foreach (var set in Globals.Settings.onedrive_photo_sets)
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
                return false;
            }
        }
    }
}
