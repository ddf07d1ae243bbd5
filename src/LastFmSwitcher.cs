/*
 * Feeds last.fm artwork into the shared switcher. Initialise builds a LastFm client from the saved
 * token, and GetPhotos needs it to have run first. GetPhotos fetches every enabled photo set once
 * in random order, merges the results, drops repeats by UniqueIdentifier and shuffles them. The
 * download methods stream a photo's Thumbnail or Large URL, and throw a bare LastFmException for
 * pictures the base class says to skip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace BackgroundSwitcher
{
    public class LastFmSwitcher : CoreSwitcher<LastFmException>
    {
        private LastFm _fm;

        public override void Initialise()
        {
            // No proxy is passed here, unlike in the dialog.
            _fm = new LastFm(Globals.Settings.lastfm_access_token, null);
        }
        public override ArrayList GetPhotos()
        {
            List<LastFmPhoto> photos = new List<LastFmPhoto>();

            List<LastFmPhotoSet> sets = new List<LastFmPhotoSet>();
            foreach (LastFmPhotoSet set in Globals.Settings.lastfm_photo_sets)
            {
                if (set.Enabled)
                    sets.Add(new LastFmPhotoSet(set));
            }
            // With no enabled sets there is nothing to fetch, so the call fails at once.
            if (sets.Count == 0)
                throw new SwitcherException(Resources.FailedToGetPhotos);

            // Each pass picks a remaining set at random, fetches it and removes it, so each
            // enabled set is fetched once. SearchType values other than the two handled here add
            // nothing.
            while (sets.Count > 0)
            {
                int set_no = Utilities.RandomNumber(0, sets.Count);
                LastFmPhotoSet set = sets[set_no];

                try
                {
                    switch (set.SearchType)
                    {
                        case LastFmSearchType.TopAlbums:
                            photos.AddRange(_fm.GetTopAlbums());
                            break;
                        case LastFmSearchType.RecentTracks:
                            photos.AddRange(_fm.GetRecentTracks());
                            break;
                    }
                }
                catch (LastFmException ex)
                {
                    // A failure is ignored unless the failing set is the last one left and nothing
                    // has been collected. If the first set fails and the second succeeds, the
                    // result holds the second set's photos.
                    if (sets.Count == 1)
                    {
                        if (photos == null || photos.Count == 0)
                            throw new SwitcherException(string.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter, Environment.NewLine, ex.Message, LastFm.Source));
                    }
                }
                sets.Remove(set);
            }

            // ensure the list is valid and unique
            HashSet<string> hs = new HashSet<string>();
            ArrayList finalphotos = new ArrayList();

            // Keeps the first photo for each identifier, so the same album returned by two sets
            // gives one entry.
            foreach (LastFmPhoto photo in photos)
            {
                if (!hs.Contains(photo.UniqueIdentifier))
                {
                    hs.Add(photo.UniqueIdentifier);
                    finalphotos.Add(photo);
                }
            }

            return Utilities.ShuffleArrayList(finalphotos);
        }
        public override void PreparePhoto(IPhoto iphoto)
        {
        }
        public override Size GetPhotoSize(IPhoto iphoto)
        {
            return new Size(-1, -1);
        }
        public override string GetPhotoAuthor(IPhoto iphoto)
        {
            return String.Empty;
        }
        /// <summary>
        /// Downloads Large whatever the screen size and always reports success.
        /// </summary>
        public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
        {
            LastFmPhoto photo = iphoto as LastFmPhoto;
            DownloadFullSizePicture(photo.Large);
            return true;
        }
        public override Stream DownloadThumbnailToStream(IPhoto iphoto)
        {
            LastFmPhoto photo = iphoto as LastFmPhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new LastFmException();
            }
            return DownloadPictureToStream(photo.Thumbnail);
        }
        public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
        {
            LastFmPhoto photo = iphoto as LastFmPhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new LastFmException();
            }
            return DownloadPictureToStream(photo.Large);
        }
        /// <summary>
        /// Full-size and quarter-screen requests both stream Large.
        /// </summary>
        public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
        {
            return DownloadQuarterScreenToStream(iphoto);
        }

        /// <summary>
        /// True when at least one configured set is enabled, the same condition GetPhotos checks
        /// before fetching.
        /// </summary>
        public override bool CanSwitch
        {
            get
            {
                if (Globals.Settings.lastfm_photo_sets != null &&
                    Globals.Settings.lastfm_photo_sets.Count > 0)
                {
                    foreach (LastFmPhotoSet set in Globals.Settings.lastfm_photo_sets)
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
            get
            {
                return true;
            }
        }
    }
}
