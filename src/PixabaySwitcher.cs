/*
 * Background source fed by Pixabay. Initialise creates the client, and it must run before
 * GetPhotos. GetPhotos copies the enabled photo sets from settings and queries each once, in
 * random order. It gathers the results, drops repeated ids and returns them shuffled. The download
 * methods then choose the thumbnail, medium or full-size URL of a PixabayPhoto, after the base
 * skip check.
 */
namespace BackgroundSwitcher
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Collections;
    using System.Windows.Forms;

    #endregion

    public class PixabaySwitcher : CoreSwitcher<PixabayException>
    {
        #region Fields

        private Pixabay _pix;

        #endregion

        #region Implementation

        public override void Initialise()
        {
            // No proxy is passed, so requests go out without one.
            _pix = new Pixabay(null);
        }

        public override ArrayList GetPhotos()
        {
            List<PixabayPhoto>      photos = new List<PixabayPhoto>();
            List<PixabayPhotoSet>   sets   = new List<PixabayPhotoSet>();

            // Works on copies of the enabled sets, so removing them from the local list below
            // leaves the settings untouched.
            foreach (var set in Globals.Settings.pixabay_photo_sets)
            {
                if (set.Enabled)
                {
                    sets.Add(new PixabayPhotoSet(set));
                }
            }

            // With no enabled set there is nothing to query, so switching fails at once.
            if (sets.Count == 0)
            {
                throw (new SwitcherException(Resources.FailedToGetPhotos));
            }

            // Each pass picks a random remaining set and removes it afterwards, whether or not it
            // succeeded, so every set is tried exactly once. A failing set is ignored unless it is
            // the last one tried and nothing has been gathered. With three sets where the first
            // two tried fail and the last succeeds, its photos are returned; if all three fail,
            // the last error is reported.
            while (sets.Count > 0)
            {
                int index = Utilities.RandomNumber(0, sets.Count);
                var set = sets[index];
                try
                {
                    photos.AddRange(_pix.GetPhotos(set));
                }
                catch (PixabayException pe)
                {
                    if (sets.Count == 1)
                    {
                        if ((photos is null) || (photos.Count == 0))
                        {
                            throw (new SwitcherException(string.Format(CultureInfo.CurrentCulture,
                                                                       Resources.SourceErrorMessageFormatter,
                                                                       Environment.NewLine, pe.Message, Pixabay.Source)));
                        }
                    }
                }
                sets.Remove(set);
            }

            #region Remove duplicates

            // Sets can overlap, so only the first photo seen for each PhotoId is kept before the
            // list is shuffled.
            HashSet<string> ids       = new HashSet<string>();
            ArrayList       new_photos = new ArrayList();

            foreach (var photo in photos)
            {
                if (!ids.Contains(photo.PhotoId))
                {
                    ids.Add(photo.PhotoId);
                    new_photos.Add(photo);
                }
            }

            #endregion

            return (Utilities.ShuffleArrayList(new_photos));
        }

        public override void PreparePhoto(IPhoto iphoto)
        {
        }

        /// <summary>
        /// Gives -1 by -1 when the query reply carried no dimensions.
        /// </summary>
        public override Size GetPhotoSize(IPhoto iphoto)
        {
            PixabayPhoto photo = (PixabayPhoto)iphoto;
            return (new Size(photo.Width, photo.Height));
        }

        public override string GetPhotoAuthor(IPhoto iphoto)
        {
            return (string.Empty);
        }

        /// <summary>
        /// Downloads the FullSize URL through the base class, takes no account of screen_size, and
        /// always reports success.
        /// </summary>
        public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
        {
            PixabayPhoto photo = iphoto as PixabayPhoto;
            DownloadFullSizePicture(photo.FullSize);
            return (true);
        }

        public override Stream DownloadThumbnailToStream(IPhoto iphoto)
        {
            PixabayPhoto photo = iphoto as PixabayPhoto;

            // A photo that should be skipped is signalled by a PixabayException with no message.
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw (new PixabayException());
            }

            return (DownloadPictureToStream(photo.ThumbNail));
        }

        public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
        {
            PixabayPhoto photo = iphoto as PixabayPhoto;

            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw (new PixabayException());
            }

            return (DownloadPictureToStream(photo.MediumSize));
        }

        public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
        {
            PixabayPhoto photo = iphoto as PixabayPhoto;

            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw (new PixabayException());
            }

            return (DownloadPictureToStream(photo.FullSize));
        }

        /// <summary>
        /// True when at least one photo set is enabled; the service itself is not contacted.
        /// </summary>
        public override bool CanSwitch
        {
            get
            {
                if ((Globals.Settings.pixabay_photo_sets != null)
                         && (Globals.Settings.pixabay_photo_sets.Count > 0))
                {
                    foreach (var set in Globals.Settings.pixabay_photo_sets)
                    {
                        if (set.Enabled)
                        {
                            return (true);
                        }
                    }
                }
                return (false);
            }
        }

        public override bool SupportsSendToWeb
        {
            get
            {
                return (true);
            }
        }
        #endregion
    }
}
