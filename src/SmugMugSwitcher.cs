/*
 * Supplies SmugMug photos to the background switcher. Initialise builds one shared client from the
 * stored auth settings, and every later fetch uses that client, so it must run first. GetPhotos
 * tries each enabled photo set in random order. It gathers either one album's photos or a random
 * sample across albums, then returns the result shuffled. The download methods fetch the
 * thumbnail, medium or large URL of a photo, and they throw SmugMugException for pictures that
 * should be skipped. DownloadFullSizePicture saves the large image as a JPEG at the shared temp
 * path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Collections;
using System.Globalization;

namespace BackgroundSwitcher
{
    public class SmugMugSwitcher : CoreSwitcher<SmugMugException>
    {
        #region private members
        SmugMug _smugmug;
        #endregion

        #region SmugMugSwitcher overridden methods

        public override void Initialise()
        {
            _smugmug = new SmugMug(Globals.Settings.smugmug_auth_info, null);
        }

        public override ArrayList GetPhotos()
        {
            var smugMugPhotos = new List<SmugMugPhoto>();

            var smugphotosets = new List<SmugMugPhotoSet>();
            foreach (SmugMugPhotoSet photoset in Globals.Settings.smugmug_photo_sets)
            {
                if (photoset.Enabled)
                {
                    // Copies are taken so that removing processed sets from this working list
                    // never changes the saved settings.
                    smugphotosets.Add(new SmugMugPhotoSet(photoset));
                }
            }

            if (smugphotosets.Count == 0)
            {
                throw new SwitcherException(Resources.FailedToGetPhotos);
            }

            // Each pass picks a random remaining set and then removes it, so each enabled set is
            // tried once. A set whose mode is neither Random nor SpecificAlbum adds nothing.
            while (smugphotosets.Count > 0)
            {
                var index = Utilities.RandomNumber(0, smugphotosets.Count);
                var smugphotoset = smugphotosets[index];
                try
                {
                    switch (smugphotoset.Mode)
                    {
                        case SmugMugMode.Random:
                            smugMugPhotos.AddRange(GetRandomPhotos(_smugmug, smugphotoset));
                            break;
                        case SmugMugMode.SpecificAlbum:
                            smugMugPhotos.AddRange(GetAlbumPhotos(_smugmug, smugphotoset));
                            break;
                    }
                }
                catch (SmugMugException ex)
                {
                    // A failing set is skipped unless it is the last one left and nothing has been
                    // gathered. For example, if set A fails and then set B fails, this throws. If
                    // A succeeds and B fails, A's photos are returned.
                    if (smugphotosets.Count == 1)
                    {
                        if (smugMugPhotos == null || smugMugPhotos.Count == 0)
                        {
                            throw new SwitcherException(string.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter,
                                Environment.NewLine, ex.Message, SmugMug.Source));
                        }
                    }
                }
                smugphotosets.Remove(smugphotoset);
            }

            ArrayList source = new ArrayList(smugMugPhotos);
            //randomize the list
            return Utilities.ShuffleArrayList(source);
        }

        public override void PreparePhoto(IPhoto iphoto)
        {
            
        }

        public override Size GetPhotoSize(IPhoto iphoto)
        {
            // Assumes the photo came from this switcher, as the other overrides do.
            SmugMugPhoto photo = iphoto as SmugMugPhoto;
            return new Size(photo.Width, photo.Height);
        }

        public override string GetPhotoAuthor(IPhoto photo)
        {
            SmugMugPhoto mugphoto = photo as SmugMugPhoto;
            return mugphoto.AuthorName;
        }



        public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
        {
            SmugMugPhoto photo = iphoto as SmugMugPhoto;
            string url = photo.LargeURL;

            using (Stream stream = DownloadPictureToStream(photo, url))
            using (Image img = ImageUtilities.GetImageFromStream(stream))
            {
                // Clears the previous temp image before writing the new one.
                if (File.Exists(Globals.TempJpeg))
                    Utilities.DeleteFile(Globals.TempJpeg);

                ImageUtilities.SaveImage(img, Globals.TempJpeg, ImageFormat.Jpeg);
            }

            // The saved JPEG is loaded again and written to a second path, which then replaces the
            // first, so TempJpeg ends up holding the re-encoded copy.
            using(var img = ImageUtilities.GetImageFromFile(Globals.TempJpeg))
            {
                ImageUtilities.SaveImage(img, Globals.TempJpeg2, ImageFormat.Jpeg);
            }
            Utilities.DeleteFile(Globals.TempJpeg);
            Utilities.MoveFile(Globals.TempJpeg2, Globals.TempJpeg);

            // Returns true whenever it gets here, since failures surface as exceptions.
            return true;
        }

        public override Stream DownloadThumbnailToStream(IPhoto iphoto)
        {
            // A skipped picture is signalled by an exception, not by a null stream.
            if (ShouldThisPictureBeSkipped(iphoto))
                throw new SmugMugException();

            SmugMugPhoto photo = iphoto as SmugMugPhoto;
            return DownloadPictureToStream(photo, photo.ThumbURL);                 
        }

        public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
        {
            SmugMugPhoto photo = iphoto as SmugMugPhoto;

            if (ShouldThisPictureBeSkipped(photo))
                throw new SmugMugException();

            return DownloadPictureToStream(photo, photo.MediumURL); 
        }

        public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
        {
            SmugMugPhoto photo = iphoto as SmugMugPhoto;

            if (ShouldThisPictureBeSkipped(photo))
                throw new SmugMugException();

            return DownloadPictureToStream(photo, photo.LargeURL);
        }

        public override bool CanSwitch
        {
            get 
            {
                //make sure we have at least 1 enabled photoset
                if (Globals.Settings.smugmug_photo_sets != null && Globals.Settings.smugmug_photo_sets.Count > 0)
                {
                    // Returns true at the first enabled set, and false when the list is null,
                    // empty, or has no enabled set.
                    foreach (SmugMugPhotoSet set in Globals.Settings.smugmug_photo_sets)
                    {
                        if (set.Enabled)
                            return true;
                    }
                }

                return false; 
            }
        }

        public override bool SupportsSendToWeb
        {
            get { return true; }
        }

        #endregion

        #region Public methods
        /// <summary>
        /// downloads a generic photo
        /// </summary>
        public Stream DownloadPictureToStream(SmugMugPhoto photo, string url)
        {
            return _smugmug.DownloadPictureToStream(url);
        }
        #endregion //Public methods
        
        #region Private methods
        static List<SmugMugPhoto> GetAlbumPhotos(SmugMug mug, SmugMugPhotoSet photoset)
        {
            // Every album photo is tagged with the account nickname as its author.
            List <SmugMugPhoto> smugmug_photos = mug.GetPhotosFromAlbum(photoset.Album.AlbumKey);

            foreach (SmugMugPhoto photo in smugmug_photos)
            {
                photo.AuthorName = Globals.Settings.smugmug_auth_info.Nickname;
            }

            return smugmug_photos;
        }

        static List<SmugMugPhoto> GetRandomPhotos(SmugMug mug, SmugMugPhotoSet photoset)
        {
            List<SmugMugPhoto> smugmug_photos = new List<SmugMugPhoto>();
            List<SmugMugPhoto> tmp_photos = new List<SmugMugPhoto>();

            // Random mode ignores the set's album and draws from the albums returned for an
            // empty-string query.
            List<SmugMugAlbum> albums = mug.GetAlbums(string.Empty);

            // Caps both the size of the gathered pool and the number of photos returned.
            const int num_photos_check = 400;


            // Albums are visited in random order, and any that throw are skipped. Collection stops
            // once the pool exceeds 400, for example after three albums of 150 photos, which gives
            // 450.
            while (albums.Count > 0)
            {
                SmugMugAlbum album = albums[Utilities.RandomNumber(0, albums.Count)];
                try
                {
                    tmp_photos.AddRange(mug.GetPhotosFromAlbum(album.AlbumKey));
                }
                catch (SmugMugException)
                {
                }
                albums.Remove(album);
                if (tmp_photos.Count > num_photos_check) break;
            }

            // Draws up to 400 photos at random without repetition. A pool of 450 yields 400
            // photos, while a pool of 120 yields all 120.
            while(tmp_photos.Count > 0 && smugmug_photos.Count < num_photos_check)
            {
                SmugMugPhoto photo = tmp_photos[Utilities.RandomNumber(0, tmp_photos.Count)];
                photo.AuthorName = Globals.Settings.smugmug_auth_info.Nickname;
                smugmug_photos.Add(photo);
                tmp_photos.Remove(photo);
            }

            return smugmug_photos;
        }
        #endregion
    }
}
