/*
 * Collects wallpaper candidates from the user's enabled Picasa photo sets and downloads the chosen
 * pictures at thumbnail, quarter-screen or full size. GetPhotos visits the enabled sets in random
 * order and fetches each set by its mode: random albums, one album, a text search or a private
 * album URL. It merges the results and shuffles them. Picasa failures are turned into
 * SwitcherException, except a failing set that is tolerated while other sets remain or photos were
 * already found. Thumbnail and quarter-screen cache files are named by the MD5 hash of the photo's
 * original location, and FlushPictureFromCache relies on that naming.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using BackgroundSwitcher.Properties;

namespace BackgroundSwitcher {
    public class PicasaSwitcher : CoreSwitcher<PicasaException> {
        public PicasaSwitcher() {
        }

        protected override void Initialise() {
        }

        protected override ArrayList GetPhotos() {
            List<PicasaPhoto> photos = new List<PicasaPhoto>();
            List<PicasaPhotoSet> photo_sets = new List<PicasaPhotoSet>();
            // Only enabled sets are copied into the working list, so removing tried sets below
            // leaves Globals.Settings untouched.
            foreach (PicasaPhotoSet photo_set in Globals.Settings.picasa_photo_sets) {
                if (photo_set.Enabled) {
                    photo_sets.Add(new PicasaPhotoSet(photo_set));
                }
            }
            // With no enabled sets there is nothing to query, so this fails before any Picasa
            // connection is opened.
            if (photo_sets.Count == 0) {
                throw new SwitcherException(Resources.FailedToGetPhotos);
            }
            try {
                using (Picasa picasa = new Picasa(Globals.Settings.picasa_credentials)) {
                    while (photo_sets.Count > 0) {
                        // Sets are tried in random order, and each is removed after its attempt,
                        // so the loop runs exactly once per enabled set.
                        PicasaPhotoSet photo_set = photo_sets[Utilities.RandomNumber(0, photo_sets.Count)];
                        try {
                            switch (photo_set.Mode) {
                                case PicasaMode.Random:
                                    photos.AddRange(GetRandomPhotos(picasa, photo_set));
                                    break;
                                case PicasaMode.SpecificAlbum:
                                    photos.AddRange(GetAlbumPhotos(picasa, photo_set));
                                    break;
                                case PicasaMode.SearchText:
                                    photos.AddRange(GetPhotosFromSearch(picasa, photo_set));
                                    break;
                                case PicasaMode.PrivateUrl:
                                    photos.AddRange(GetPhotosForPrivateUrl(picasa, photo_set));
                                    break;
                            }
                        } catch (PicasaCaptchaRequiredException) {
                            throw new SwitcherException(Resources.PicasaCaptchaRequiredError);
                        } catch (PicasaException ex) {
                            // only report the error when this was the last set and nothing was found
                            if (photo_sets.Count == 1 && photos.Count == 0) {
                                throw new SwitcherException(String.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter, Environment.NewLine, ex.Message, Picasa.Source));
                            }
                        }
                        // A failed set is removed too. For example, with three sets where the
                        // first two fail and the third returns photos, no error is raised. If the
                        // last set also fails and photos is still empty, the error above is thrown
                        // instead.
                        photo_sets.Remove(photo_set);
                    }
                }
            } catch (PicasaCaptchaRequiredException) {
                throw new SwitcherException(Resources.PicasaCaptchaRequiredError);
            } catch (PicasaException ex) {
                throw new SwitcherException(String.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter, Environment.NewLine, ex.Message, Picasa.Source));
            }
            return Utilities.ShuffleArrayList(new ArrayList(photos));
        }

        protected override void PreparePhoto(IPhoto iphoto) {
        }

        protected override Size GetPhotoSize(IPhoto photo) {
            // The photo is expected to be a PicasaPhoto. Any other type gives null from the as
            // cast and fails on the next line.
            PicasaPhoto picasa_photo = photo as PicasaPhoto;
            return new Size(picasa_photo.Width, picasa_photo.Height);
        }

        protected override string GetPhotoAuthor(IPhoto photo) {
            return (photo as PicasaPhoto).AuthorName;
        }

        protected override string ThumbnailCacheFolder {
            get { return Globals.PicasaThumbnailCacheFolder; }
        }

        protected override string QuarterScreenCacheFolder {
            get { return Globals.PicasaQuarterScreenCacheFolder; }
        }

        protected override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size) {
            PicasaPhoto photo = iphoto as PicasaPhoto;
            // The download is first saved to TempJpeg and then reopened from disk. Image.FromFile
            // keeps its file locked while the image is open, so the possibly rotated result goes
            // to TempJpeg2 and replaces TempJpeg only after that image is disposed.
            using (Stream stream = Picasa.DownloadPicture(photo, PicasaPhotoSize.Large)) {
                using (Image image = Image.FromStream(stream)) {
                    if (File.Exists(Globals.TempJpeg)) {
                        Utilities.TryDeleteFile(Globals.TempJpeg);
                    }
                    ImageUtilities.SaveImage(image, Globals.TempJpeg, ImageFormat.Jpeg);
                }

                //----------
                // Rotate the image if the user wants to
                //----------
                using (Image image = Image.FromFile(Globals.TempJpeg)) {
                    if (Globals.Settings.auto_rotate_images) {
                        ImageUtilities.AutoMagicallyRotateImage(image);
                    }
                    ImageUtilities.SaveImage(image, Globals.TempJpeg2, ImageFormat.Jpeg);
                }
                Utilities.DeleteFile(Globals.TempJpeg);
                Utilities.MoveFile(Globals.TempJpeg2, Globals.TempJpeg);
            }
            return true;
        }

        protected override Stream DownloadThumbnailToStream(IPhoto iphoto) {
            if (ShouldThisPictureBeSkipped(iphoto)) {
                // A skipped photo is signalled by throwing PicasaException rather than by
                // returning a stream.
                throw new PicasaException();
            }
            return Picasa.DownloadPicture(iphoto as PicasaPhoto, PicasaPhotoSize.Thumbnail);
        }

        protected override Stream DownloadQuarterScreenToStream(IPhoto iphoto) {
            PicasaPhoto photo = iphoto as PicasaPhoto;
            if (ShouldThisPictureBeSkipped(iphoto)) {
                throw new PicasaException();
            }
            // The size check uses the width and height reported by Picasa, so a photo that is too
            // small is rejected before anything is downloaded.
            ThrowIfQuarterSizePhotoIsTooSmall(new Size(photo.Width, photo.Height));
            return Picasa.DownloadPicture(photo, PicasaPhotoSize.Large);
        }

        public override bool CanSwitch {
            get {
                // This matches the first check in GetPhotos: a null or empty list, or one with no
                // enabled set, means switching is not possible.
                if (Globals.Settings.picasa_photo_sets != null && Globals.Settings.picasa_photo_sets.Count > 0) {
                    foreach (PicasaPhotoSet photo_set in Globals.Settings.picasa_photo_sets) {
                        if (photo_set.Enabled) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public override bool SupportsSendToWeb {
            get { return true; }
        }

        public override void FlushPictureFromCache(string original_location) {
            // These names match the cache naming used for both folders: the MD5 hash of the
            // original location plus .jpg. TryDeleteFile is used so a missing cache entry is not
            // an error.
            Utilities.TryDeleteFile(Path.Combine(Globals.PicasaQuarterScreenCacheFolder, String.Format(CultureInfo.InvariantCulture, "{0}.jpg", Utilities.Md5Hash(original_location))));
            Utilities.TryDeleteFile(Path.Combine(Globals.PicasaThumbnailCacheFolder, String.Format(CultureInfo.InvariantCulture, "{0}.jpg", Utilities.Md5Hash(original_location))));
        }

        private static List<PicasaPhoto> GetPhotosForPrivateUrl(Picasa picasa, PicasaPhotoSet photoset) {
            List<PicasaPhoto> photos = picasa.GetPhotosForPrivateAlbum(photoset.PrivateUrl);
            return photos;
        }

        private static List<PicasaPhoto> GetPhotosFromSearch(Picasa picasa, PicasaPhotoSet photoset) {
            List<PicasaPhoto> photos = picasa.SearchForPhotos(photoset.SearchText, photoset.SearchResults);
            return photos;
        }

        private static List<PicasaPhoto> GetAlbumPhotos(Picasa picasa, PicasaPhotoSet photoset) {
            List<PicasaPhoto> photos = picasa.GetPhotosFromAlbum(photoset.UserName, photoset.Album.AlbumID);
            return photos;
        }

        private static List<PicasaPhoto> GetRandomPhotos(Picasa picasa, PicasaPhotoSet photoset) {
            List<PicasaPhoto> photos = new List<PicasaPhoto>();
            List<PicasaPhoto> candidates = new List<PicasaPhoto>();
            List<PicasaAlbum> albums = picasa.GetAlbumsForUser(photoset.UserName);
            // max_photos caps the photos returned for one set, while gathering continues until the
            // candidate pool exceeds it.
            int max_photos = 400;

            // gather photos from random albums until there are enough to choose from
            while (albums.Count > 0 && candidates.Count <= max_photos) {
                PicasaAlbum album = albums[Utilities.RandomNumber(0, albums.Count)];
                try {
                    candidates.AddRange(picasa.GetPhotosFromAlbum(photoset.UserName, album.AlbumID));
                } catch (PicasaException) {
                    // skip albums that can't be read
                }
                albums.Remove(album);
            }

            // pick random photos from the gathered ones
            while (candidates.Count > 0 && photos.Count < max_photos) {
                PicasaPhoto photo = candidates[Utilities.RandomNumber(0, candidates.Count)];
                photos.Add(photo);
                candidates.Remove(photo);
            }
            return photos;
        }
    }
}
