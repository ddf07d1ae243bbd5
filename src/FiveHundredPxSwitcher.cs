/*
 * Supplies 500px photos to the shared switcher framework. It gathers photos from every enabled
 * photo set in the settings, applies strict adult filtering per set and drops duplicate ids. It
 * returns the list shuffled, and it maps the framework's size, author, download and cache-flush
 * calls onto FiveHundredPxPhoto fields. Initialise must run before GetPhotos, because it creates
 * the client that GetPhotos uses.
 */
namespace BackgroundSwitcher
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Globalization;
  using System.IO;

  public class FiveHundredPxSwitcher : CoreSwitcher<FiveHundredPxException>
  {
    /// <summary>
    /// Main 500px class for fetching photos
    /// </summary>
    private FiveHundredPx _500px;

    public override void Initialise()
    {
      // No proxy is passed, so requests go through WebConnection's default handling.
      _500px = new FiveHundredPx(null);
    }

    public override ArrayList GetPhotos()
    {
      List<FiveHundredPxPhoto> photos = new List<FiveHundredPxPhoto>();

      List<FiveHundredPxPhotoSet> sets = new List<FiveHundredPxPhotoSet>();
      foreach (FiveHundredPxPhotoSet set in Globals.Settings.fivehundredpx_photo_sets)
      {
        if (set.Enabled)
        {
          // Copies of the enabled sets are taken, so removing them from the work list below leaves
          // the settings unchanged.
          sets.Add(new FiveHundredPxPhotoSet(set));
        }
      }

      if (sets.Count == 0)
      {
        // With no enabled set there is nothing to fetch, so this fails before any request is made.
        throw new SwitcherException(Resources.FailedToGetPhotos);
      }

      while (sets.Count > 0)
      {
        // Sets are visited in random order, and each set is removed after one attempt, so each is
        // fetched exactly once.
        int index = Utilities.RandomNumber(0, sets.Count);
        FiveHundredPxPhotoSet set = sets[index];

        try
        {
          List<FiveHundredPxPhoto> photosForSet = new List<FiveHundredPxPhoto>();
          photosForSet.AddRange(_500px.GetPhotos(set));

          if (set.AdultMode == FiveHundredPxAdultMode.Strict)
          {
            photos.AddRange(_500px.GetWorkFriendlyPhotos(photosForSet));
          }
          else
          {
            photos.AddRange(photosForSet);
          }
        }
        catch (FiveHundredPxException ex)
        {
          // A failing set is skipped unless it is the last one left and nothing has been gathered.
          // Only then does the error reach the caller, wrapped with the source name.
          if (sets.Count == 1)
          {
            if (photos == null || photos.Count == 0)
            {
              throw new SwitcherException(
                  string.Format(
                      CultureInfo.CurrentCulture,
                      Resources.SourceErrorMessageFormatter,
                      Environment.NewLine,
                      ex.Message,
                      FiveHundredPx.Source));
            }
          }
        }

        sets.Remove(set);
      }

      HashSet<string> ids = new HashSet<string>();
      ArrayList finalPhotos = new ArrayList();
      foreach (FiveHundredPxPhoto photo in photos)
      {
        // The first photo with a given id is kept; duplicates returned by other sets are dropped.
        if (!ids.Contains(photo.PhotoId))
        {
          ids.Add(photo.PhotoId);
          finalPhotos.Add(photo);
        }
      }

      return Utilities.ShuffleArrayList(finalPhotos);
    }

    public override void PreparePhoto(IPhoto iphoto)
    {
    }

    public override Size GetPhotoSize(IPhoto iphoto)
    {
      FiveHundredPxPhoto photo = (FiveHundredPxPhoto)iphoto;
      // Gives (-1, -1) when the API response lacked usable dimensions.
      return new Size(photo.Width, photo.Height);
    }

    public override string GetPhotoAuthor(IPhoto iphoto)
    {
      FiveHundredPxPhoto photo = (FiveHundredPxPhoto)iphoto;
      return photo.UserFullName;
    }

    protected override string ThumbnailCacheFolder
    {
      get { return Globals.FiveHundredPxThumbnailCacheFolder; }
    }

    protected override string QuarterScreenCacheFolder
    {
      get { return Globals.FiveHundredPxQuarterScreenCacheFolder; }
    }

    public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
    {
      FiveHundredPxPhoto photo = iphoto as FiveHundredPxPhoto;

      // Always reports success; the screen size is not used, and the full-size URL is downloaded
      // as it is.
      DownloadFullSizePicture(photo.FullSize);

      return true;
    }

    public override Stream DownloadThumbnailToStream(IPhoto iphoto)
    {
      FiveHundredPxPhoto photo = iphoto as FiveHundredPxPhoto;

      // A photo the base class says to skip is rejected by throwing this source's exception type.
      if (this.ShouldThisPictureBeSkipped(iphoto))
      {
        throw new FiveHundredPxException();
      }

      return this.DownloadPictureToStream(photo.ThumbNail);
    }

    public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
    {
      FiveHundredPxPhoto photo = iphoto as FiveHundredPxPhoto;

      if (this.ShouldThisPictureBeSkipped(iphoto))
      {
        throw new FiveHundredPxException();
      }

      return this.DownloadPictureToStream(photo.MediumSize);
    }

    public override bool CanSwitch
    {
      get
      {
        // True as soon as one configured set is enabled, which matches the condition under which
        // GetPhotos does not throw for lack of sets.
        if (Globals.Settings.fivehundredpx_photo_sets != null && Globals.Settings.fivehundredpx_photo_sets.Count > 0)
        {
          foreach (FiveHundredPxPhotoSet set in Globals.Settings.fivehundredpx_photo_sets)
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

    public override void FlushPictureFromCache(string original_location)
    {
      // Cached files are named by the MD5 hash of the source URL plus ".jpg"; the same name is
      // removed from both the quarter-screen and thumbnail folders.
      string file = Path.Combine(Globals.FiveHundredPxQuarterScreenCacheFolder, string.Format(CultureInfo.InvariantCulture, "{0}.jpg", Utilities.Md5Hash(original_location)));
      Utilities.TryDeleteFile(file);

      file = Path.Combine(Globals.FiveHundredPxThumbnailCacheFolder, string.Format(CultureInfo.InvariantCulture, "{0}.jpg", Utilities.Md5Hash(original_location)));
      Utilities.TryDeleteFile(file);
    }
  }
}
