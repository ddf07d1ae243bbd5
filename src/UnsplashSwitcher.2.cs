namespace BackgroundSwitcher;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;


/// <summary>
/// Class UnsplashSwitcher.
/// </summary>
public class UnsplashSwitcher : CoreSwitcher<UnsplashException>
{
    /// <summary>
    /// The unsplash.
    /// </summary>
    private Unsplash _splash;

    /// <summary>
    /// Overridden to setup the Unsplash object.
    /// </summary>
    public override void Initialise() => this._splash = new Unsplash();

    /// <summary>
    /// Tries to gets the list of photos.
    /// </summary>
    /// <returns>ArrayList.</returns>
    /// <exception cref="BackgroundSwitcher.SwitcherException">
    /// Failed to get photos from Unsplash..
    /// or
    /// </exception>
    /// <exception cref="BackgroundSwitcher.UnsplashException"></exception>
    public override ArrayList GetPhotos()
    {
        List<UnsplashPhoto> all_photos = new();

        // Get a copy of the albums we're now interested in.
        List<UnsplashPhotoSet> photosets = new();
        // Enabled sets are copied, so removing them below leaves the global settings untouched.
        foreach (var set in Globals.Settings.unsplash_photo_sets)
        {
            if (set.Enabled)
            {
                photosets.Add(new UnsplashPhotoSet(set));
            }
        }

        // Is there even anything in the list?
        if (photosets.Count == 0)
        {
            // No enabled sets means nothing to fetch; CanSwitch reports false in this case too.
            throw new SwitcherException(Resources.FailedToGetPhotos);
        }

        // Get from various sets
        while (photosets.Count > 0)
        {
            // Pick a set.
            int index = Utilities.RandomNumber(0, photosets.Count);

            // Sets are visited in random order. Each is removed after one attempt, so every
            // enabled set is fetched once per call and the loop ends.
            var photoset = photosets[index];

            // Try to get some photos from Unsplash.
            try
            {
                // Both collection kinds go through the same call, using FeaturedCollection.
                switch (photoset.SearchType)
                {
                    // Newest.
                    case UnsplashSource.Newest:
                        all_photos.AddRange(this._splash.GetNewest());
                        break;

                    // Popular.
                    case UnsplashSource.Popular:
                        all_photos.AddRange(this._splash.GetPopular());
                        break;

                    // Search term.
                    case UnsplashSource.SearchTerms:
                        all_photos.AddRange(this._splash.SearchForPhotos(photoset.SearchTerms));
                        break;

                    // User's newest photos
                    case UnsplashSource.UserNewest:
                        all_photos.AddRange(this._splash.GetUsersNewestPhotos(photoset.UserName));
                        break;

                    // User's most popular photos
                    case UnsplashSource.UserPopular:
                        all_photos.AddRange(this._splash.GetUsersMostPopularPhotos(photoset.UserName));
                        break;

                    // User's faves.
                    case UnsplashSource.UserLikes:
                        all_photos.AddRange(this._splash.GetUsersLikes(photoset.UserName));
                        break;

                    // FeaturedAlbum.
                    case UnsplashSource.UserCollection:
                    case UnsplashSource.FeaturedCollection:
                        all_photos.AddRange(this._splash.GetPhotosFromCollection(photoset.FeaturedCollection));
                        break;
                }
            }
            catch (UnsplashException ex)
            {
                // Failures are swallowed while other sets remain or photos were already gathered,
                // so one bad set doesn't stop the switch. The error surfaces only when the last
                // set fails with nothing gathered, and it carries that last error's message. A
                // last set that returns zero photos raises nothing, and an empty list is returned.
                if ((photosets.Count == 1) && ((all_photos is null) || (all_photos.Count == 0)))
                {
                    throw new SwitcherException(string.Format(CultureInfo.CurrentCulture,
                        Resources.SourceErrorMessageFormatter,
                        Environment.NewLine,
                        ex.Message,
                        Unsplash.Source));
                }
            }

            photosets.Remove(photoset);
        }

        // Remove duplicates just for good measure.
        HashSet<string> ids = new();
        // Sets can overlap; a photo may be both newest and popular. The first occurrence of each
        // PhotoId is kept.
        ArrayList photos = new();

        foreach (var photo in all_photos)
        {
            if (!ids.Contains(photo.PhotoId))
            {
                ids.Add(photo.PhotoId);
                photos.Add(photo);
            }
        }

        // Return shuffled list.
        return Utilities.ShuffleArrayList(photos);
    }

    /// <summary>
    /// Prepares the photo for downloading by doing whatever is required.
    /// </summary>
    /// <param name="iphoto">The photo.</param>
    public override void PreparePhoto(IPhoto iphoto)
    {
        // The cast throws for a photo from another source.
        var photo = (UnsplashPhoto)iphoto;
        this._splash.DownloadPing(photo);
    }

    /// <summary>
    /// Gets the photo size for the image.
    /// </summary>
    /// <param name="iphoto">The photo wrapper.</param>
    /// <returns>The image size.</returns>
    public override Size GetPhotoSize(IPhoto iphoto)
    {
        var photo = (UnsplashPhoto)iphoto;
        // Reported from the photo's metadata; nothing is downloaded.
        return new Size(photo.Width, photo.Height);
    }

    /// <summary>
    /// Gets the photo author.
    /// </summary>
    /// <param name="iphoto">The photo wrapper.</param>
    /// <returns>The image's owner's author.</returns>
    public override string GetPhotoAuthor(IPhoto iphoto)
    {
        var photo = (UnsplashPhoto)iphoto;
        return photo.UserFullName;
    }

    /// <summary>
    /// Downlods the equivalent of the full size picture for UnsplashPhoto.
    /// </summary>
    /// <param name="iphoto">The UnsplashPhoto</param>
    /// <param name="screen_size">The screen size.</param>
    /// <returns>True on success.</returns>
    public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
    {
        // FullSize is used whatever the screen size, and true is returned whenever the download
        // call returns.
        var photo = iphoto as UnsplashPhoto;
        this.DownloadFullSizePicture(photo.FullSize);
        return true;
    }

    /// <summary>
    /// Downloads the UnsplashPhoto's version of thumbnail to the stream.
    /// </summary>
    /// <param name="iphoto">The UnsplashPhoto</param>
    /// <returns>Stream.</returns>
    /// <exception cref="BackgroundSwitcher.UnsplashException"></exception>
    public override Stream DownloadThumbnailToStream(IPhoto iphoto)
    {
        var photo = iphoto as UnsplashPhoto;
        // A skipped picture is signalled by an empty UnsplashException rather than a null stream.
        // The same check guards all three sizes.
        if (this.ShouldThisPictureBeSkipped(iphoto))
        {
            throw new UnsplashException();
        }

        return this.DownloadPictureToStream(photo.Thumbnail);
    }

    /// <summary>
    /// Downloads the UnsplashPhoto's version of quarter screen to the stream.
    /// </summary>
    /// <param name="iphoto">The UnsplashPhoto</param>
    /// <returns>Stream.</returns>
    /// <exception cref="BackgroundSwitcher.UnsplashException"></exception>
    public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
    {
        var photo = iphoto as UnsplashPhoto;
        if (this.ShouldThisPictureBeSkipped(iphoto))
        {
            throw new UnsplashException();
        }

        return this.DownloadPictureToStream(photo.MediumSize);
    }

    /// <summary>
    /// Downloads the UnsplashPhoto's version of full size to the stream.
    /// </summary>
    /// <param name="iphoto">The UnsplashPhoto</param>
    /// <returns>Stream.</returns>
    /// <exception cref="BackgroundSwitcher.UnsplashException"></exception>
    public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
    {
        var photo = iphoto as UnsplashPhoto;
        if (this.ShouldThisPictureBeSkipped(iphoto))
        {
            throw new UnsplashException();
        }

        return this.DownloadPictureToStream(photo.FullSize);
    }

    /// <summary>
    /// Gets a value indicating whether this instance can switch.
    /// </summary>
    /// <value><c>true</c> if this instance can switch; otherwise, <c>false</c>.</value>
    public override bool CanSwitch
    {
        get
        {
            // True as soon as one enabled set exists, matching the check GetPhotos makes before
            // fetching. A null list means false.
            if (Globals.Settings.unsplash_photo_sets is not null
                && (Globals.Settings.unsplash_photo_sets.Count > 0))
            {
                foreach (var pset in Globals.Settings.unsplash_photo_sets)
                {
                    if (pset.Enabled)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance can upload to a web site.
    /// </summary>
    /// <value><c>true</c> if this instance can upload; otherwise, <c>false</c>.</value>
    public override bool SupportsSendToWeb => true;
}
