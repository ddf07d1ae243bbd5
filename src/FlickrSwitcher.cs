/*
 * Builds lists of Flickr photos from the user's enabled Flickr profiles, decides whether each
 * photo is skipped, and downloads its thumbnail, quarter-screen or full-size image. Initialise
 * must run first, because GetPhotos and PreparePhoto call the _flickr client that it creates.
 * GetPhotos picks profiles in random order and either stops at the first one that yields photos or
 * visits them all. The flickr_big_is_best setting runs through PreparePhoto, GetPhotoSize and the
 * download methods and picks original over large URLs and sizes. AreThereTagsToIgnore is shared by
 * the skip check and the quarter-screen download.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace BackgroundSwitcher
{
    public class FlickrSwitcher : CoreSwitcher<FlickrException>
    {
        /// <summary>
        /// Stays null until Initialise assigns it, so every method that calls it depends on
        /// Initialise having run.
        /// </summary>
        private Flickr _flickr = null;

        public FlickrSwitcher()
            : base()
        {
        }

        public override void Initialise()
        {
            // When OAuth details are stored, a short-lived client checks the token before the
            // long-lived one is built. If OAuthCheckToken throws, the exception leaves Initialise
            // and _flickr is not assigned.
            if (Globals.Settings.flickr_oauth_info != null && !Globals.Settings.flickr_oauth_info.IsEmpty())
            {
                using (Flickr f = new Flickr(Globals.Settings.flickr_oauth_info, null))
                {
                    f.OAuthCheckToken(Globals.Settings.flickr_oauth_info.Token);
                }
            }

            // Built from the same settings even when the OAuth info is null or empty, so modes
            // that need no login still have a client.
            _flickr = new Flickr(Globals.Settings.flickr_oauth_info, null);
        }

        public override ArrayList GetPhotos()
        {
            // Accumulates across every pass of the profile loop below, not just the current
            // profile.
            ArrayList photos = new ArrayList();

            List<FlickrProfile> enabled_profiles = new List<FlickrProfile>();
            foreach (FlickrProfile f in Globals.Settings.flickr_profiles)
            {
                if (f.Enabled)
                {
                    // The working list holds copies, so the Remove at the end of each pass shrinks
                    // only this local list.
                    enabled_profiles.Add(new FlickrProfile(f));
                }
            }

            // With no enabled profile, the method fails before any network call.
            if (enabled_profiles.Count == 0)
            {
                throw new SwitcherException(Resources.FailedToGetPhotos);
            }

            // Each pass removes one profile or breaks, so the loop ends after at most one pass per
            // enabled profile.
            while (enabled_profiles.Count > 0)
            {
                int chosen_index = Utilities.RandomNumber(0, enabled_profiles.Count);
                FlickrProfile choice = enabled_profiles[chosen_index];

                // A profile asking for more than Flickr.MaximumAllowedPhotosPerCall is cut down to
                // that limit, and smaller requests pass unchanged. The set, collection and
                // contacts calls below ignore this count.
                int maximum_pictures_allowed_per_call = choice.flickr_pictures_to_grab;
                if (maximum_pictures_allowed_per_call > Flickr.MaximumAllowedPhotosPerCall)
                {
                    maximum_pictures_allowed_per_call = Flickr.MaximumAllowedPhotosPerCall;
                }

                try
                {
                    if (choice.flickr_mode == FlickrMode.Everyone)
                    {
                        switch (choice.flickr_everyone_mode)
                        {
                            case FlickrEveryoneMode.All:
                                photos.AddRange(_flickr.GetRecentPhotos(maximum_pictures_allowed_per_call));
                                break;
                            case FlickrEveryoneMode.Tag:
                                photos.AddRange(_flickr.SearchPhotos(maximum_pictures_allowed_per_call, null, choice.flickr_everyone_tag, null, choice.flickr_tag_mode, Globals.Settings.flickr_sort_mode));
                                break;
                            case FlickrEveryoneMode.Text:
                                photos.AddRange(_flickr.SearchPhotos(maximum_pictures_allowed_per_call, null, null, choice.flickr_everyone_text, choice.flickr_tag_mode, Globals.Settings.flickr_sort_mode));
                                break;
                        }
                    }
                    else if (choice.flickr_mode == FlickrMode.User)
                    {
                        // The name is resolved to an id on every User pass, even for the Set and
                        // Gallery cases, which do not pass user_id on.
                        string user_id = _flickr.GetUserIdFromName(choice.flickr_user_name);
                        switch (choice.flickr_user_search_mode)
                        {
                            case FlickrUserSearchMode.All:
                                photos.AddRange(_flickr.SearchPhotos(maximum_pictures_allowed_per_call, user_id, null, null, choice.flickr_tag_mode, Globals.Settings.flickr_sort_mode));
                                break;
                            case FlickrUserSearchMode.Tag:
                                photos.AddRange(_flickr.SearchPhotos(maximum_pictures_allowed_per_call, user_id, choice.flickr_user_tag, null, choice.flickr_tag_mode, Globals.Settings.flickr_sort_mode));
                                break;
                            case FlickrUserSearchMode.Set:
                                photos.AddRange(_flickr.GetPhotosFromSet(choice.flickr_user_set_id));
                                break;
                            case FlickrUserSearchMode.Gallery:
                                photos.AddRange(_flickr.GetPhotosFromGallery(choice.flickr_user_gallery_id, maximum_pictures_allowed_per_call));
                                break;
                            case FlickrUserSearchMode.Collection:
                                photos.AddRange(_flickr.GetPhotosFromCollection(user_id, choice.flickr_user_collection_id));
                                break;
                            case FlickrUserSearchMode.Favourites:
                                photos.AddRange(_flickr.GetPublicFavouritePhotos(user_id, maximum_pictures_allowed_per_call));
                                break;
                            case FlickrUserSearchMode.Text:
                                photos.AddRange(_flickr.SearchPhotos(maximum_pictures_allowed_per_call, user_id, null, choice.flickr_user_text, choice.flickr_tag_mode, Globals.Settings.flickr_sort_mode));
                                break;
                        }
                    }
                    else if (choice.flickr_mode == FlickrMode.Group)
                    {
                        // One pool is chosen at random from the group URL setting on each pass.
                        // With an empty list, url_part stays empty and only Flickr.GroupBaseURL is
                        // looked up.
                        string[] group_pools = Flickr.GroupPoolsToArray(choice.flickr_group_url);
                        string url_part = "";
                        if (group_pools.Length > 0)
                        {
                            url_part = group_pools[Utilities.RandomNumber(0, group_pools.Length)];
                        }
                        string id = _flickr.GetGroupIdFromURL(Flickr.GroupBaseURL + url_part);

                        photos.AddRange(_flickr.GetPhotosFromGroup(id, maximum_pictures_allowed_per_call, null));
                    }
                    else if (choice.flickr_mode == FlickrMode.ASpecificDay)
                    {
                        // Computed for every day mode, but only LastSevenDays reads it, and it
                        // also serves as that loop's counter.
                        DateTime a_week_ago = DateTime.Today.AddDays(-7);
                        switch (choice.flickr_day)
                        {
                            case FlickrDay.Yesterday:
                                photos.AddRange(_flickr.GetInterestingPhotosForDay(DateTime.Today.AddDays(-1), maximum_pictures_allowed_per_call));
                                break;
                            case FlickrDay.Today:
                                photos.AddRange(_flickr.GetInterestingPhotosForDay(DateTime.Today, maximum_pictures_allowed_per_call));
                                break;
                            case FlickrDay.LastSevenDays:
                                {
                                    // The total is capped at seven days' worth of interestingness
                                    // results, then split evenly per day. For example, a request
                                    // of 100 under a larger cap gives Math.Round(100 / 7.0) = 14
                                    // photos per day.
                                    int number_of_photos_to_retrieve = Math.Min(maximum_pictures_allowed_per_call, (7 * Flickr.MaximumPhotosFromInterestingnessCall));
                                    int maximum_pictures_allowed_per_daily_call = Convert.ToInt32(Math.Round(number_of_photos_to_retrieve / 7.0));

                                    // Runs for Today-7 through Today-1, which is seven calls, and
                                    // today itself is excluded.
                                    while (a_week_ago < DateTime.Today)
                                    {
                                        try
                                        {
                                            // A failure on one day is swallowed here, so the
                                            // remaining days still contribute and the outer catch
                                            // is not reached.
                                            photos.AddRange(_flickr.GetInterestingPhotosForDay(a_week_ago, maximum_pictures_allowed_per_daily_call));
                                        }
                                        catch (FlickrException)
                                        {
                                            /* ignored */
                                        }
                                        a_week_ago = a_week_ago.AddDays(1);
                                    }
                                }
                                break;
                            case FlickrDay.Custom:
                                photos.AddRange(_flickr.GetInterestingPhotosForDay(choice.flickr_custom_interesting_day, maximum_pictures_allowed_per_call));
                                break;
                        }
                    }
                    else if (choice.flickr_mode == FlickrMode.Mine)
                    {
                        // Mine mode needs stored OAuth details, because its user id comes from
                        // them rather than from a name lookup.
                        if (Globals.Settings.flickr_oauth_info == null || Globals.Settings.flickr_oauth_info.IsEmpty())
                        {
                            throw new SwitcherException(Resources.FlickrAuthorisationNotSet);
                        }
                        string self_id = Globals.Settings.flickr_oauth_info.UserId;
                        switch (choice.flickr_me_search_mode)
                        {
                            case FlickrMeSearchMode.All:
                                photos.AddRange(_flickr.SearchPhotos(maximum_pictures_allowed_per_call, self_id, null, null, choice.flickr_tag_mode, Globals.Settings.flickr_sort_mode));
                                break;
                            case FlickrMeSearchMode.Tag:
                                photos.AddRange(_flickr.SearchPhotos(maximum_pictures_allowed_per_call, self_id, choice.flickr_me_tag, null, choice.flickr_tag_mode, Globals.Settings.flickr_sort_mode));
                                break;
                            case FlickrMeSearchMode.Set:
                                photos.AddRange(_flickr.GetPhotosFromSet(choice.flickr_me_set_id));
                                break;
                            case FlickrMeSearchMode.Gallery:
                                photos.AddRange(_flickr.GetPhotosFromGallery(choice.flickr_me_gallery_id, maximum_pictures_allowed_per_call));
                                break;
                            case FlickrMeSearchMode.Collection:
                                photos.AddRange(_flickr.GetPhotosFromCollection(self_id, choice.flickr_me_collection_id));
                                break;
                            case FlickrMeSearchMode.Favourites:
                                // Uses GetFavouritePhotos, whereas User mode uses
                                // GetPublicFavouritePhotos.
                                photos.AddRange(_flickr.GetFavouritePhotos(self_id, maximum_pictures_allowed_per_call));
                                break;
                            case FlickrMeSearchMode.Text:
                                photos.AddRange(_flickr.SearchPhotos(maximum_pictures_allowed_per_call, self_id, null, choice.flickr_me_text, choice.flickr_tag_mode, Globals.Settings.flickr_sort_mode));
                                break;
                            case FlickrMeSearchMode.Contacts:
                                photos.AddRange(_flickr.GetContactsPhotos(self_id));
                                break;
                            case FlickrMeSearchMode.ContactsPublicPhotos:
                                photos.AddRange(_flickr.GetContactsPublicPhotos(self_id));
                                break;
                        }
                    }
                }
                catch (FlickrException e)
                {
                    // A Flickr failure is raised to the caller only when this was the last profile
                    // left and nothing has been collected. Otherwise it is swallowed and the loop
                    // tries another profile.
                    if (enabled_profiles.Count == 1 && (photos == null || photos.Count == 0))
                    {
                        throw new SwitcherException(string.Format(CultureInfo.CurrentCulture, Resources.FlickrError, e.Message));
                    }
                }

                // With choose-from-all on, every profile is visited and its photos added. With it
                // off, the loop stops at the first pass that leaves photos non-empty. For example,
                // with profiles A, B and C, if A yields none and B yields 20, C is never queried.
                if (Globals.Settings.flickr_choose_photos_from_all_active_photo_sets || photos == null || photos.Count == 0)
                {
                    enabled_profiles.Remove(choice);
                }
                else
                {
                    break;
                }
            }

            // Shuffling means the random profile order does not decide the display order. If every
            // profile yielded nothing without a final exception, an empty list is returned.
            return (Utilities.ShuffleArrayList(photos));
        }

        public override bool ShouldThisPictureBeSkipped(IPhoto iphoto)
        {
            // The tag rules are checked first. Only photos that pass them go on to the base class
            // rules.
            if (AreThereTagsToIgnore(iphoto as FlickrPhotoInfo))
            {
                return (true);
            }

            return (base.ShouldThisPictureBeSkipped(iphoto));
        }

        public override void PreparePhoto(IPhoto iphoto)
        {
            try
            {
                // Only single-picture display modes fetch originals. Montage, snapshot scrapbook,
                // collage and thumbnail mosaic modes leave the photo as listed.
                if (Globals.DisplayMode != Position.fourpicmontage && !SnapshotScrapbook.IsSnapshotScrapbook(Globals.DisplayMode) && Globals.DisplayMode != Position.collage && Globals.DisplayMode != Position.thumbnailmosaic)
                {
                    if (Globals.Settings.flickr_big_is_best)
                    {
                        FlickrPhotoInfo photo = (FlickrPhotoInfo)iphoto;
                        // The comparison is case-sensitive. Only when the original URL still
                        // equals the large URL is the Original size requested, and its source,
                        // width and height then replace the stored values.
                        if (string.Compare(photo.OriginalUrl, photo.LargeUrl, false) == 0)
                        {
                            FlickrPhotoSize original = _flickr.GetPhotoSize(photo.Id, FlickrPictureSize.Original);
                            photo.OriginalUrl = original.Source;
                            photo.Width = original.Width;
                            photo.Height = original.Height;
                        }
                    }
                }
            }
            catch (FlickrException)
            {
                /* ignored */
            }
        }

        public override Size GetPhotoSize(IPhoto photo)
        {
            FlickrPhotoInfo p = photo as FlickrPhotoInfo;
            // Original dimensions are used only when big_is_best is on and the original was found;
            // otherwise the large ("L") dimensions are used.
            if (Globals.Settings.flickr_big_is_best && p.OriginalFound)
            {
                // A rotation of 90 or 270 swaps the axes. For example, a stored 4000×3000 photo
                // with rotation "90" is reported as 3000×4000.
                if (string.Compare(p.Rotation, "90", StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(p.Rotation, "270", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return (new Size(p.Height, p.Width));
                }
                else
                {
                    return (new Size(p.Width, p.Height));
                }
            }
            else
            {
                return (new Size(p.LWidth, p.LHeight));
            }
        }

        public override string GetPhotoAuthor(IPhoto photo)
        {
            return ((photo as FlickrPhotoInfo).OwnerName);
        }

        /// <summary>
        /// Writes the chosen image to Globals.TempJpeg, and any older file there is deleted first.
        /// Returns true on every path that completes, because failures surface as exceptions.
        /// </summary>
        public override bool DownloadFullSizePicture(IPhoto photo, Rectangle screen_size)
        {
            FlickrPhotoInfo _photo = photo as FlickrPhotoInfo;

            string chosen_url = (Globals.Settings.flickr_big_is_best ? _photo.OriginalUrl : _photo.LargeUrl);

            using (Stream istm = DownloadPictureToStream(chosen_url))
            {
                using (Image img = ImageUtilities.GetImageFromStream(istm))
                {
                    if (File.Exists(Globals.TempJpeg))
                    {
                        Utilities.DeleteFile(Globals.TempJpeg);
                    }
                    ImageUtilities.SaveImage(img, Globals.TempJpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
                }

                // The saved JPEG is read back and re-encoded into TempJpeg2, which then replaces
                // TempJpeg. The final file therefore comes from the decoded JPEG, not the
                // downloaded stream.
                using (Image img2 = ImageUtilities.GetImageFromFile(Globals.TempJpeg))
                {
                    ImageUtilities.SaveImage(img2, Globals.TempJpeg2, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                Utilities.DeleteFile(Globals.TempJpeg);
                Utilities.MoveFile(Globals.TempJpeg2, Globals.TempJpeg);
            }
            return (true);
        }

        public override Stream DownloadThumbnailToStream(IPhoto iphoto)
        {
            // A skipped photo is reported by throwing FlickrException rather than returning a null
            // stream.
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new FlickrException();
            }

            FlickrPhotoInfo photo = (FlickrPhotoInfo)iphoto;
            return (DownloadPictureToStream(photo.SquareUrl));
        }

        public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
        {
            FlickrPhotoInfo photo = iphoto as FlickrPhotoInfo;
            // Uses the large URL for quarter-screen when big_is_best is on, and the medium URL
            // otherwise.
            if (ShouldThisPictureBeSkipped(iphoto) || AreThereTagsToIgnore(photo))
            {
                throw new FlickrException();
            }

            if (Globals.Settings.flickr_big_is_best)
            {
                return (DownloadPictureToStream(photo.LargeUrl));
            }

            return (DownloadPictureToStream(photo.MediumUrl));
        }

        public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
        {
            FlickrPhotoInfo _photo = iphoto as FlickrPhotoInfo;

            // Uses the same URL choice as DownloadFullSizePicture, but the result is re-encoded to
            // JPEG in memory instead of on disk.
            string chosen_url = (Globals.Settings.flickr_big_is_best ? _photo.OriginalUrl : _photo.LargeUrl);

            using (Stream istm = DownloadPictureToStream(chosen_url))
            {
                using (Image img = ImageUtilities.GetImageFromStream(istm))
                {
                    // The caller receives this MemoryStream and owns it, because it is returned
                    // from inside the using blocks that dispose only the source stream and image.
                    MemoryStream ostm = new MemoryStream();
                    ImageUtilities.SaveImage(img, ostm, System.Drawing.Imaging.ImageFormat.Jpeg);
                    return (ostm);
                }
            }
        }

        public override bool CanSwitch
        {
            get
            {
                // Matches the check in GetPhotos: switching is possible only when at least one
                // profile is enabled.
                if (Globals.Settings.flickr_profiles != null && Globals.Settings.flickr_profiles.Count > 0)
                {
                    foreach (FlickrProfile f in Globals.Settings.flickr_profiles)
                    {
                        if (f.Enabled)
                        {
                            return (true);
                        }
                    }
                }
                return (false);
            }
        }

        public override bool SupportsSendToWeb { get { return (true); } }

        /// <summary>
        /// Has an effect only while flickr_ignore_certain_tags is on. A photo is rejected if it has
        /// no tags and untagged photos are ignored, or if it carries any tag from the
        /// flickr_tags_to_ignore setting.
        /// </summary>
        private static bool AreThereTagsToIgnore(FlickrPhotoInfo photo)
        {
            if (Globals.Settings.flickr_ignore_certain_tags)
            {
                if (Globals.Settings.flickr_ignore_untagged)
                {
                    if (photo.ExTags == null || photo.ExTags.Count == 0)
                    {
                        return (true);
                    }
                }

                string[] tags_to_ignore = Flickr.TagsToArray(Globals.Settings.flickr_tags_to_ignore);
                if (Flickr.PhotoHasAtLeastOneOfTheseTags(photo, tags_to_ignore))
                {
                    return (true);
                }
            }
            return (false);
        }
    }
}
