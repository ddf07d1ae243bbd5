using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using System.Drawing;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Retrieve and handle images from Pexels via the web site http://pexels.com/
    /// </summary>
    /// <seealso cref="BackgroundSwitcher.CoreSwitcher&lt;BackgroundSwitcher.PexelsException&gt;" />
    public class PexelsSwitcher : CoreSwitcher<PexelsException>
    {
        /// <summary>
        /// The pex
        /// </summary>
        Pexels _pex;

        /// <summary>
        /// Initialises this instance.
        /// </summary>
        public override void Initialise()
        {
           _pex = new Pexels(null);
        }


        /// <summary>
        /// Gets the photos.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="BackgroundSwitcher.SwitcherException"></exception>
        public override ArrayList GetPhotos()
        {
            List<PexelsPhoto> photos = new List<PexelsPhoto>();
            List<PexelsPhotoSet> localsets = new List<PexelsPhotoSet>();
            // Unlike CanSwitch, this does not check for a null list, so a foreach over a null list
            // would throw here.
            foreach (PexelsPhotoSet set in Globals.Settings.pexels_photo_sets)
            {
                if (set.Enabled)
                {
                    // The loop below removes entries from this local list only, so the settings
                    // list itself is left unchanged.
                    localsets.Add(new PexelsPhotoSet(set));
                }
            }
            // No enabled sets (including an empty list) is reported as a failure instead of
            // returning an empty list.
            if (localsets.Count == 0)
            {
                throw new SwitcherException(Resources.FailedToGetPhotos);
            }
            // Sets are picked in random order, and each is tried exactly once because it is
            // removed after its attempt. Removing it is what ends the loop.
            while (localsets.Count > 0)
            {
                int index = Utilities.RandomNumber(0, localsets.Count);
                PexelsPhotoSet currentset = localsets[index];

                try
                {
                // A search type not listed below adds nothing for that set.
                switch (currentset.SearchType)
                {
                    case PexelsSearchType.Curated :
                        photos.AddRange(_pex.GetCurated());
                        break;
                    case PexelsSearchType.SearchTerms:
                        photos.AddRange(_pex.SearchForPhotos(currentset.SearchTerms));
                        break;
                    case PexelsSearchType.FeaturedCollection:
                        photos.AddRange(_pex.GetPhotosFromCollection(currentset.FeaturedCollection));
                        break;
                }
                }
                catch (PexelsException exerr)
                {
                // A failing set is skipped silently. The error only reaches the caller when it
                // came from the last remaining set and no earlier set produced any photos.
                if (localsets.Count == 1)
                {
                        if (photos == null || photos.Count == 0)
                        {
                            throw new SwitcherException(string.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter, Environment.NewLine, exerr.Message, Pexels.Source));
                        }
                    }
                }
                localsets.Remove(currentset);
            }

            // Remove doubles
            HashSet<string> IDS = new HashSet<string>();
            // Keeps the first photo seen for each PhotoId. Later duplicates from other sets are
            // dropped before shuffling, so the result never holds the same PhotoId twice.
            ArrayList filteredPhotos = new ArrayList();
            foreach (PexelsPhoto photo in photos)
            {
                if (IDS.Contains(photo.PhotoId))
                {
                    continue;
                }
                IDS.Add(photo.PhotoId);
                filteredPhotos.Add(photo);
            }
            // Shuffling after removing duplicates randomises the order across all sets rather than
            // grouping photos by the set they came from.
            return Utilities.ShuffleArrayList(filteredPhotos);
        }
        /// <summary>
        /// Prepares the photo.
        /// </summary>
        /// <param name="iphoto">The iphoto.</param>
        public override void PreparePhoto(IPhoto iphoto)
        {
        }
        /// <summary>
        /// Gets the size of the photo.
        /// </summary>
        /// <param name="iphoto">The iphoto.</param>
        /// <returns></returns>
        public override Size GetPhotoSize(IPhoto iphoto)
        {
            // The direct cast throws InvalidCastException if the IPhoto is not a PexelsPhoto.
            PexelsPhoto photo = (PexelsPhoto)iphoto;
            return new Size(photo.Width, photo.Height);
        }

        /// <summary>
        /// Get the photo Author
        /// </summary>
        /// <param name="iphoto">The iphoto.</param>
        /// <returns></returns>
        public override string GetPhotoAuthor(IPhoto iphoto)
        {
            PexelsPhoto photo = (PexelsPhoto)iphoto;
            return photo.AuthorName;
        }

        /// <summary>
        /// Downloads the full size picture.
        /// </summary>
        /// <param name="iphoto">The iphoto.</param>
        /// <param name="screen_size">Size of the screen.</param>
        /// <returns></returns>
        public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
        {
            PexelsPhoto photo = iphoto as PexelsPhoto;
            DownloadFullSizePicture(photo.FullSize);
            // Always reports success. Any failure would have to surface as an exception from the
            // download call.
            return true;
        }

        /// <summary>
        /// Downloads the small picture to stream.
        /// </summary>
        /// <param name="iphoto">The iphoto.</param>
        /// <returns></returns>
        /// <exception cref="BackgroundSwitcher.PexelsException"></exception>
        public override Stream DownloadThumbnailToStream(IPhoto iphoto)
        {
            PexelsPhoto photo = iphoto as PexelsPhoto;
            // Throwing PexelsException tells the caller to skip this photo. No stream is returned
            // in that case.
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new PexelsException();
            }
            return DownloadPictureToStream(photo.ThumbNail);
        }

        /// <summary>
        /// Downloads the quarter screen to stream.
        /// </summary>
        /// <param name="iphoto">The iphoto.</param>
        /// <returns></returns>
        /// <exception cref="BackgroundSwitcher.PexelsException"></exception>
        public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
        {
            PexelsPhoto photo = iphoto as PexelsPhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new PexelsException();
            }
            return DownloadPictureToStream(photo.MediumSize);
        }

        /// <summary>
        /// Downloads the full size picture to stream.
        /// </summary>
        /// <param name="iphoto">The iphoto.</param>
        /// <returns></returns>
        /// <exception cref="BackgroundSwitcher.PexelsException"></exception>
        public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
        {
            PexelsPhoto photo = iphoto as PexelsPhoto;
            if (ShouldThisPictureBeSkipped(iphoto))
            {
                throw new PexelsException();
            }
            return DownloadPictureToStream(photo.FullSize);
        }

        /// <summary>
        /// Gets a value indicating whether this instance can switch.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can switch; otherwise, <c>false</c>.
        /// </value>
        public override bool CanSwitch
        {
            get
            {
                // True as soon as one enabled set exists. A null or empty list gives false,
                // matching the check GetPhotos makes before it throws.
                if (Globals.Settings.pexels_photo_sets != null
                    && Globals.Settings.pexels_photo_sets.Count > 0)
                {

                    foreach (PexelsPhotoSet set in Globals.Settings.pexels_photo_sets)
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

        /// <summary>
        /// Gets a value indicating whether this instance supports send to web.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance supports send to web; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsSendToWeb
        {
            get { return true; }
        }
    }
}
