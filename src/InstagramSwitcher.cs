/*
 * Supplies Instagram photos to the generic switcher. Initialise builds an Instagram client from
 * the saved token, and GetPhotos uses that client to gather photos from each enabled set, so
 * Initialise must run first. The other overrides read size, author and download URLs from each
 * InstagramPhoto, and the downloads go through the base class using the thumbnail or full-size
 * URL.
 */
#region

using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Collections.Generic;

#endregion

namespace BackgroundSwitcher
{
    public class InstagramSwitcher : CoreSwitcher<InstagramException>
    {

        Instagram _instagram;

        /// <summary>
        /// Reads the token from settings once; a token saved later is not used until Initialise
        /// runs again.
        /// </summary>
        public override void Initialise() => _instagram = new Instagram(Globals.Settings.instagram_access_token, null);

        /// <summary>
        /// Works on copies of the enabled sets and fetches them in random order. An
        /// InstagramException from one set is ignored unless it is the last set left and nothing
        /// has been gathered, in which case it becomes a SwitcherException. With sets A and B: if A
        /// succeeds and B fails, A's photos are returned; if A yields nothing and B then fails, the
        /// error is raised.
        /// </summary>
        public override ArrayList GetPhotos()
        {
            List <InstagramPhoto> photos = new List <InstagramPhoto>();

            List <InstagramSet> sets = new List <InstagramSet>();
            foreach (var set in Globals.Settings.instagram_sets)
            {
                if (set.Enabled)
                {
                    sets.Add(new InstagramSet(set));
                }
            }

            if (sets.Count == 0)
            {
                throw new SwitcherException(Resources.FailedToGetPhotos);
            }

            while (sets.Count > 0)
            {
                // One set is removed per pass, so the loop runs once for each enabled set.
                int i             = Utilities.RandomNumber(0, sets.Count);
                InstagramSet set = sets[i];

                try
                {
                    switch (set.Source)
                    {
                        // Only the Mine source fetches anything; every other source adds no
                        // photos.
                        case InstagramSource.Mine: photos.AddRange(_instagram.GetMyPhotos()); break;
                        default: break;
                    }
                }
                catch (InstagramException e)
                {
                    if (sets.Count == 1 && (photos == null || photos.Count == 0))
                    {
                        throw new SwitcherException(string.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter, Environment.NewLine, e.Message, Instagram.Source));
                    }
                }

                sets.Remove(set);
            }

            // Drops repeats by PhotoId, keeping the first copy, before shuffling, because the same
            // post can come from more than one set.
            HashSet<string> s = new HashSet<string>();
            ArrayList result  = new ArrayList();
            foreach (var p in photos)
            {
                if (s.Contains(p.PhotoId) == false)
                {
                    s.Add(p.PhotoId);
                    result.Add(p);
                }
            }

            return Utilities.ShuffleArrayList(result);
        }

        public override void PreparePhoto(IPhoto iphoto) { }

        /// <summary>
        /// Width and Height come from the post's standard_resolution entry.
        /// </summary>
        public override Size GetPhotoSize(IPhoto iphoto)
        {
            InstagramPhoto photo = iphoto as InstagramPhoto;
            return new Size(photo.Width, photo.Height);
        }

        public override string
        GetPhotoAuthor(IPhoto iphoto)
        {
            InstagramPhoto photo = iphoto as InstagramPhoto;
            return photo.UserFullName;
        }

        /// <summary>
        /// The screen size is not used: the FullSize URL is always downloaded and true is returned.
        /// </summary>
        public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
        {
            InstagramPhoto photo = iphoto as InstagramPhoto;
            DownloadFullSizePicture(photo.FullSize);

            return true;
        }

        public
        override Stream
        DownloadThumbnailToStream(IPhoto iphoto)
        {
            InstagramPhoto photo = iphoto as InstagramPhoto;

            // A photo the base class marks as skipped is refused with a bare InstagramException,
            // the exception type this switcher is declared with.
            if (this.ShouldThisPictureBeSkipped(iphoto) == true)
            {
                throw new InstagramException();
            }

            return DownloadPictureToStream(photo.Thumbnail);
        }

        public
        override Stream
        DownloadQuarterScreenToStream(IPhoto iphoto)
        {
            // The full-size URL is used here too, because a post holds only the thumbnail and
            // standard-resolution URLs.
            InstagramPhoto photo = iphoto as InstagramPhoto;

            if (this.ShouldThisPictureBeSkipped(iphoto) == true)
            {
                throw new InstagramException();
            }

            return DownloadPictureToStream(photo.FullSize);
        }

        /// <summary>
        /// True when at least one set in settings is enabled; a null or empty list gives false.
        /// </summary>
        public override bool CanSwitch
        {
            get
            {
                if (Globals.Settings.instagram_sets != null && Globals.Settings.instagram_sets.Count > 0)
                {
                    foreach (var q in Globals.Settings.instagram_sets)
                    {
                        if (q.Enabled == true) { return true;}
                    }
                }
                return false;
            }
        }

        public override bool SupportsSendToWeb => true;
    }
}
