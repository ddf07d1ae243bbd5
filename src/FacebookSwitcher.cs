/*
 * Supplies the background switcher with Facebook photos. GetPhotos gathers photos from the enabled
 * photo sets in settings through the Facebook client that Initialise creates, then removes
 * duplicates and shuffles the result. The download methods fetch SrcBig or SrcThumb through
 * Facebook.DownloadPicture and reject pictures that Utilities.IsPictureOrientationOk refuses. They
 * then either write a temporary JPEG or return a stream. Initialise must run before GetPhotos,
 * since the client and its access token come from settings there.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

#endregion Using Directives

namespace BackgroundSwitcher
{
    public class FacebookSwitcher : CoreSwitcher<FacebookException>
    {
        private Facebook _facebook;

        public FacebookSwitcher() { }

        #region Abstract Methods, Implementation

        public override void Initialise()
        {
            // The client is created with a null proxy, so its Graph requests pass no proxy to
            // WebConnection.
            _facebook = new Facebook(Globals.Settings.facebook_access_token, null);
        }

        /// <summary>
        /// Visits the enabled sets once each, in random order, and joins their photos. A failing
        /// set is skipped unless it is the last one left and nothing has been gathered; in that
        /// case a SwitcherException carries the Facebook message. Example: with three sets where
        /// the first yields 5 photos and the other two fail, 5 photos come back; if all three fail,
        /// the third failure throws.
        /// </summary>
        public override ArrayList GetPhotos()
        {
            List<FacebookPhoto> returnValue = new List<FacebookPhoto>();

            // this contains the complete set of photos that could, maybe, in the future, be shown to this user
            List<FacebookPhotoSet> defined_photo_sets = new List<FacebookPhotoSet>();
            // Only the first MaxPhotoSets settings entries are considered. The enabled ones go
            // into a separate working list, so removing visited sets leaves the settings list
            // untouched.
            for (int i = 0; i < Facebook.MaxPhotoSets && i < Globals.Settings.facebook_photo_sets.Count; i++)
            {
                FacebookPhotoSet photo_set = Globals.Settings.facebook_photo_sets[i];
                if (photo_set.Enabled)
                {
                    defined_photo_sets.Add(new FacebookPhotoSet(photo_set));
                }
            }

            // no enabled photo sets is an exception
            if (0 == defined_photo_sets.Count)
            {
                throw new SwitcherException(Resources.FailedToGetPhotos);
            }

            while (defined_photo_sets.Count > 0)
            {
                // Picking a random remaining set and removing it after use gives a random visiting
                // order with no repeats.
                int index_to_try = Utilities.RandomNumber(0, defined_photo_sets.Count);
                FacebookPhotoSet photo_set = defined_photo_sets[index_to_try];

                try
                {
                    switch (photo_set.Source)
                    {
                        case FacebookSource.Mine:
                            {
                                // Random mode draws from the user's uploaded photos; any other
                                // mode reads the set's chosen album, which must then be non-null.
                                if (FacebookMode.Random == photo_set.Mode)
                                {
                                    returnValue.AddRange(GetRandomPhotos(_facebook, _facebook.AccessToken.UserId));
                                }
                                else
                                {
                                    returnValue.AddRange(_facebook.GetPhotosFromAlbum(photo_set.Album.AlbumId));
                                }

                                break;
                            }

                        case FacebookSource.TaggedWithMe:
                            {
                                returnValue.AddRange(_facebook.GetPhotosOfThisUser(_facebook.AccessToken.UserId));
                                break;
                            }
                    }
                }
                catch (FacebookException e)
                {
                    if (1 == defined_photo_sets.Count && (null == returnValue || 0 == returnValue.Count))
                    {
                        // this was the last available photo set, and we failed to download any photos
                        throw new SwitcherException(string.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter, Environment.NewLine, e.Message, Facebook.Source));
                    }
                    else
                    {
                        // this call failed, but others did not, so just carry on
                    }
                }

                // The set is removed after success and after a tolerated failure alike, so the
                // loop ends after one pass per set.
                defined_photo_sets.Remove(photo_set);
            }

            //  Get rid of dupes, or you'll start thinking that REALLY good wallpapers are coming up a lot.
            Dictionary<string, int> uniqueness = new Dictionary<string, int>();
            ArrayList temp = new ArrayList();
            // The first photo with a given PhotoId is kept, and later copies from other sets are
            // dropped.
            foreach (FacebookPhoto photo in returnValue)
            {
                if (!uniqueness.ContainsKey(photo.PhotoId))
                {
                    uniqueness.Add(photo.PhotoId, 0);
                    temp.Add(photo);
                }
            }

            return Utilities.ShuffleArrayList(temp);
        }

        public override void PreparePhoto(IPhoto iphoto)
        {
        }

        public override Size GetPhotoSize(IPhoto photo)
        {
            return new Size(-1, -1);
        }

        /// <summary>
        /// Expects a FacebookPhoto; OwnerName can be null when the Graph data had no usable from
        /// entry.
        /// </summary>
        public override string GetPhotoAuthor(IPhoto photo)
        {
            return (photo as FacebookPhoto).OwnerName;
        }

        #endregion Abstract Methods, Implementation

        protected override string ThumbnailCacheFolder
        {
            get { return Globals.FacebookThumbnailCacheFolder; }
        }

        protected override string QuarterScreenCacheFolder
        {
            get { return Globals.FacebookQuarterScreenCacheFolder; }
        }

        /// <summary>
        /// Returns false without touching the temp files when the orientation check fails.
        /// Otherwise it leaves the final picture at Globals.TempJpeg and returns true.
        /// </summary>
        public override bool DownloadFullSizePicture(IPhoto photo, Rectangle screen_size)
        {
            // download the stream from facebook
            FacebookPhoto fb_photo = photo as FacebookPhoto;
            using (Stream picture_stream = Facebook.DownloadPicture(fb_photo.SrcBig))
            {
                // stick it temporarily in a .jpeg file
                using (Image image = Image.FromStream(picture_stream))
                {
                    if (!Utilities.IsPictureOrientationOk(image.Width, image.Height))
                    {
                        return false; // content giver not happy :(
                    }

                    if (File.Exists(Globals.TempJpeg))
                    {
                        Utilities.DeleteFile(Globals.TempJpeg);
                    }

                    ImageUtilities.SaveImage(image, Globals.TempJpeg, ImageFormat.Jpeg);
                }

                // load that temporary .jpeg
                using (Image jpeg = Image.FromFile(Globals.TempJpeg))
                {
                    // just before we re-save, it's time to auto-rotate...
                    if (Globals.Settings.auto_rotate_images)
                    {
                        ImageUtilities.AutoMagicallyRotateImage(jpeg);
                    }

                    // re-save the loaded jpeg into a temporary .jpg2
                    ImageUtilities.SaveImage(jpeg, Globals.TempJpeg2, ImageFormat.Jpeg);
                }

                // delete the .jpeg, and make the .jpeg2 take its place
                Utilities.DeleteFile(Globals.TempJpeg);
                // Image.FromFile keeps its file open until the image is disposed. That is why the
                // rotated image was saved to a second file and moved into place only after the
                // using block had closed it.
                Utilities.MoveFile(Globals.TempJpeg2, Globals.TempJpeg);
            }

            return true;
        }

        // the download stream is returned as it is
        public override Stream DownloadThumbnailToStream(IPhoto iphoto)
        {
            // A skipped picture is signalled by throwing an empty FacebookException, not by
            // returning a null stream.
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new FacebookException();
            }
            
            // The caller owns the returned network stream and must dispose it.
            return Facebook.DownloadPicture((iphoto as FacebookPhoto).SrcThumb);
        }

        // we have to produce a new stream for this entirely
        public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
        {
            FacebookPhoto fb_photo = iphoto as FacebookPhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new FacebookException();
            }
            
            // The catch below turns any failure while decoding, checking orientation or
            // re-encoding into a plain FacebookException, including the orientation rejection
            // itself.
            using (Stream picture_stream = Facebook.DownloadPicture(fb_photo.SrcBig))
            {
                try
                {
                    using (Image image = Image.FromStream(picture_stream))
                    {
                        if (!Utilities.IsPictureOrientationOk(image.Width, image.Height))
                        {
                            throw new FacebookException();
                        }

                        // The MemoryStream outlives the using blocks and goes to the caller, who
                        // must dispose it; the source stream and the image are disposed here.
                        MemoryStream memoryStream = new MemoryStream();
                        ImageUtilities.SaveImage(image, memoryStream, ImageFormat.Jpeg);
                        return memoryStream;
                    }
                }
                catch
                {
                    throw new FacebookException();
                }
            }
        }
        
        public override bool CanSwitch
        {
            get
            {
                // Reports true when any configured set is enabled, looking at every entry rather
                // than only the first MaxPhotoSets.
                if (null != Globals.Settings.facebook_photo_sets && Globals.Settings.facebook_photo_sets.Count > 0)
                {
                    foreach (FacebookPhotoSet photo_set in Globals.Settings.facebook_photo_sets)
                    {
                        if (photo_set.Enabled)
                            return true;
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

        /// <summary>
        /// Cache files are named by the MD5 hash of the original location plus .jpg, the same name
        /// in both the quarter-screen and thumbnail folders, and deletion is attempted in both.
        /// </summary>
        public override void FlushPictureFromCache(string original_location)
        {
            Utilities.TryDeleteFile(Path.Combine(Globals.FacebookQuarterScreenCacheFolder, string.Format(CultureInfo.InvariantCulture, "{0}.jpg", Utilities.Md5Hash(original_location))));
            Utilities.TryDeleteFile(Path.Combine(Globals.FacebookThumbnailCacheFolder, string.Format(CultureInfo.InvariantCulture, "{0}.jpg", Utilities.Md5Hash(original_location))));
        }

        /// <summary>
        /// Random mode uses the user's uploaded photos through GetPhotosFromUser, so its result is
        /// cached like the other photo lists.
        /// </summary>
        private static List<FacebookPhoto> GetRandomPhotos(Facebook facebook, string user_id)
        {
            return facebook.GetPhotosFromUser(user_id);
        }
    }
}
