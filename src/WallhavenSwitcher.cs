using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Photo source that searches Wallhaven with every enabled set, using the API key from the
    /// settings when there is one.
    /// </summary>
    public class WallhavenSwitcher : CoreSwitcher<WallhavenException>
    {
        private Wallhaven _wallhaven;

        public override void Initialise()
        {
            // A null proxy means the proxy of the saved connection settings.
            _wallhaven = new Wallhaven(Globals.Settings.wallhaven_api_key, null);
        }

        /// <summary>
        /// Each enabled set is searched once, in random order. A failing set is skipped unless it
        /// is the last one and nothing has been found. Photos found by several sets are kept once.
        /// </summary>
        public override ArrayList GetPhotos()
        {
            List<WallhavenPhoto> photos = new List<WallhavenPhoto>();
            List<WallhavenSet> sets = new List<WallhavenSet>();

            foreach (WallhavenSet set in Globals.Settings.wallhaven_photo_sets)
            {
                if (set.Enabled)
                {
                    sets.Add(new WallhavenSet(set));
                }
            }

            if (sets.Count == 0)
            {
                throw new SwitcherException(Resources.FailedToGetPhotos);
            }

            while (sets.Count > 0)
            {
                WallhavenSet set = sets[Utilities.RandomNumber(0, sets.Count)];
                try
                {
                    photos.AddRange(_wallhaven.Search(set));
                }
                catch (WallhavenException we)
                {
                    if (sets.Count == 1 && photos.Count == 0)
                    {
                        throw new SwitcherException(string.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter,
                            Environment.NewLine, we.Message, Wallhaven.Source));
                    }
                }
                sets.Remove(set);
            }

            HashSet<string> ids = new HashSet<string>();
            ArrayList unique_photos = new ArrayList();
            foreach (WallhavenPhoto photo in photos)
            {
                if (ids.Add(photo.PhotoId))
                {
                    unique_photos.Add(photo);
                }
            }

            return Utilities.ShuffleArrayList(unique_photos);
        }

        public override void PreparePhoto(IPhoto iphoto)
        {
        }

        public override Size GetPhotoSize(IPhoto iphoto)
        {
            // -1 by -1 when the search result gave no dimensions.
            WallhavenPhoto photo = (WallhavenPhoto)iphoto;
            return new Size(photo.Width, photo.Height);
        }

        public override string GetPhotoAuthor(IPhoto iphoto)
        {
            // The search results carry no uploader name.
            return string.Empty;
        }

        public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
        {
            WallhavenPhoto photo = iphoto as WallhavenPhoto;
            DownloadFullSizePicture(photo.FullSize);
            return true;
        }

        public override Stream DownloadThumbnailToStream(IPhoto iphoto)
        {
            WallhavenPhoto photo = iphoto as WallhavenPhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new WallhavenException();
            }

            return DownloadPictureToStream(photo.Thumbnail);
        }

        public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
        {
            WallhavenPhoto photo = iphoto as WallhavenPhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new WallhavenException();
            }

            return DownloadPictureToStream(photo.MediumSize);
        }

        public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
        {
            WallhavenPhoto photo = iphoto as WallhavenPhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new WallhavenException();
            }

            return DownloadPictureToStream(photo.FullSize);
        }

        /// <summary>
        /// True when at least one set is enabled; nothing is searched here.
        /// </summary>
        public override bool CanSwitch
        {
            get
            {
                if (Globals.Settings.wallhaven_photo_sets != null)
                {
                    foreach (WallhavenSet set in Globals.Settings.wallhaven_photo_sets)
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
            get { return true; }
        }
    }
}
