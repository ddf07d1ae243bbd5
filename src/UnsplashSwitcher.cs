/*
 * Supplies wallpaper photos from Unsplash to the CoreSwitcher base class. Initialise builds the
 * Unsplash client from the stored token, and GetPhotos queries each enabled photo set once in an
 * order picked by Utilities.RandomNumber, then merges the results, drops repeated photo ids and
 * shuffles them. The size, author and download members read dimensions, names and image addresses
 * off each photo, casting every IPhoto they receive to UnsplashPhoto. Finished writes the OAuth
 * info back to storage when the client reports a refreshed token, so Initialise must run before
 * any member that uses _splash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace BackgroundSwitcher
{
    public class UnsplashSwitcher : CoreSwitcher<UnsplashException>
    {
        /// <summary>
        /// Client shared by GetPhotos, PreparePhoto and Finished; it stays null until Initialise
        /// runs.
        /// </summary>
        Unsplash _splash;

        public override void Initialise()
        {
            _splash = new Unsplash(UnsplashAuthStorer.Token);
        }

        public override void Finished()
        {
            // Only a refreshed token is saved back; otherwise the stored token is left as it was.
            if (_splash.TokenRefreshed)
            {
                UnsplashAuthStorer.Token = _splash.OauthInfo;
            }
        }

        public override ArrayList GetPhotos()
        {
            List<UnsplashPhoto> picturesfound = new List<UnsplashPhoto>();
            // Working list of enabled sets; the loop below removes one per pass, so every enabled
            // set is queried exactly once.
            List<UnsplashPhotoSet> sourcestosearch = new List<UnsplashPhotoSet>();

            foreach (UnsplashPhotoSet ups in Globals.Settings.unsplash_photo_sets)
            {
                if (ups.Enabled)
                {
                    //This is to make a copy of the object instead of a reference so that we can remove it from the list
                    sourcestosearch.Add(new UnsplashPhotoSet(ups));
                }
            }

            // With no enabled sets, the method throws before any request is made.
            if (sourcestosearch.Count == 0)
                throw new SwitcherException(Resources.FailedToGetPhotos);

            do
            {
                int number = Utilities.RandomNumber(0, sourcestosearch.Count);
                UnsplashPhotoSet current_set = sourcestosearch[number];

                try
                {
                    switch (current_set.SearchType)
                    {
                        case UnsplashSource.Newest:
                        picturesfound.AddRange(_splash.GetNewest());
                        break;
                        case UnsplashSource.Popular:
                        picturesfound.AddRange(_splash.GetPopular());
                        break;
                        case UnsplashSource.SearchTerms:

                        picturesfound.AddRange(_splash.SearchForPhotos(current_set.SearchTerms, current_set.SearchColour));
                        
                        break;
                        case UnsplashSource.UserNewest:
                        picturesfound.AddRange(_splash.GetUsersNewestPhotos(current_set.UserName));
                        break;
                        case UnsplashSource.UserPopular:
                        picturesfound.AddRange(_splash.GetUsersMostPopularPhotos(current_set.UserName));
                        break;
                        case UnsplashSource.UserLikes:
                        picturesfound.AddRange(_splash.GetUsersLikes(current_set.UserName));
                        break;
                        // Both collection kinds fetch by the set's FeaturedCollection value.
                        case UnsplashSource.UserCollection:
                        case UnsplashSource.FeaturedCollection:
                        picturesfound.AddRange(_splash.GetPhotosFromCollection(current_set.FeaturedCollection));
                        break;
                    }
                }
                catch (UnsplashException ex)
                {
                    // A failing set is skipped and the loop goes on; it throws only when the
                    // failing set is the last one left and nothing has been gathered. Example:
                    // three sets where the first two fail and the third returns 10 photos gives 10
                    // photos, but if the third also fails, a SwitcherException carries the last
                    // error message.
                    if (sourcestosearch.Count == 1)
                    {
                        //Nothing else to search, and no pictures could be found, so throw exception
                        if (picturesfound == null || picturesfound.Count == 0)
                        {
                            throw new SwitcherException(string.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter,
                                Environment.NewLine, ex.Message, Unsplash.Source));
                        }
                    }
                }

                // Runs after both success and a swallowed failure, which is what ends the loop.
                sourcestosearch.Remove(current_set);
            } while (sourcestosearch.Count > 0);


            //Remove duplicates

            HashSet<string> hashset = new HashSet<string>();
            ArrayList photoslist = new ArrayList();

            // Keeps the first photo seen for each PhotoId, so a photo returned by both Newest and
            // Popular appears only once.
            foreach (UnsplashPhoto item in picturesfound)
            {
                if (!hashset.Contains(item.PhotoId))
                {
                    hashset.Add(item.PhotoId);
                    photoslist.Add(item);
                }
            }

            return Utilities.ShuffleArrayList(photoslist);
        }

        public override void PreparePhoto(IPhoto iphoto)
        {
            UnsplashPhoto photo = (UnsplashPhoto)iphoto;
            // Calls the client's download ping for the chosen photo before it is used.
            _splash.DownloadPing(photo);
        }

        public override Size GetPhotoSize(IPhoto iphoto)
        {
            UnsplashPhoto photo = (UnsplashPhoto)iphoto;
            return new Size(photo.Width, photo.Height);
        }

        public override string GetPhotoAuthor(IPhoto iphoto)
        {
            UnsplashPhoto photo = (UnsplashPhoto)iphoto;
            return photo.UserFullName;
        }

        public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
        {
            UnsplashPhoto photo = iphoto as UnsplashPhoto;
            // Returns true whenever the base download returns without throwing.
            DownloadFullSizePicture(photo.FullSize);
            return true;
        }

        public override Stream DownloadThumbnailToStream(IPhoto iphoto)
        {
            UnsplashPhoto photo = iphoto as UnsplashPhoto;
            // A skipped picture is signalled by throwing UnsplashException, the exception type
            // this class passes to CoreSwitcher.
            if (ShouldThisPictureBeSkipped(iphoto))
                throw new UnsplashException();

            return DownloadPictureToStream(photo.Thumbnail);
        }

        public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
        {
            UnsplashPhoto photo = iphoto as UnsplashPhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
                throw new UnsplashException();

            return DownloadPictureToStream(photo.MediumSize);
        }

        public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
        {
            UnsplashPhoto photo = iphoto as UnsplashPhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
                throw new UnsplashException();

            return DownloadPictureToStream(photo.FullSize);
        }

        public override bool CanSwitch
        {
            get
            {
                // True as soon as one enabled set is found; a null or empty list gives false, the
                // same case in which GetPhotos throws.
                if (Globals.Settings.unsplash_photo_sets != null && Globals.Settings.unsplash_photo_sets.Count > 0)
                {
                    foreach (UnsplashPhotoSet ups in Globals.Settings.unsplash_photo_sets)
                    {
                        if (ups.Enabled)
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
