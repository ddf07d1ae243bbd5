using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Collections;

namespace BackgroundSwitcher
{
  /// <summary>
  /// Photo source backed by the stored Google token. It is set up by Initialise and closed by
  /// Finished.
  /// </summary>
  public class GoogleSwitcher : CoreSwitcher<GoogleException>
  {
    private Google _google;

    public override void Initialise()
    {
      // Access is checked up front, and any failure is ignored here. Errors surface later for each
      // source in GetPhotos.
      _google = new Google(GoogleAuthStorer.Token, null);
      GoogleMediaItemCache.Prime();

      // Check the access up front so we know whether we can connect.
      try
      {
        _google.CheckAccess();
      }
      catch
      {
      }
    }

    public override void Finished()
    {
      // A token refreshed during the run is written back, and the media item cache primed in
      // Initialise is flushed.
      if (_google.TokenRefreshed)
        GoogleAuthStorer.Token = _google.OauthInfo;
      GoogleMediaItemCache.Flush();
    }

    /// <summary>
    /// Returns a list of photos that can be used to switch a picture.
    /// </summary>
    /// <returns></returns>
    public override ArrayList GetPhotos()
    {
      var photos = new List<GooglePhoto>();

      var sources = new List<GoogleSet>();

      // Copy across all the enabled and complete sources.
      foreach (GoogleSet set in Globals.Settings.google_photo_sets)
      {
        // Sets are copied, so nothing done during fetching touches the saved settings.
        if (set.Enabled)
          sources.Add(new GoogleSet(set));
      }

      var randomised_sources = Utilities.ShuffleList(sources);

      // At most seven randomly chosen sources are used. With ten enabled sets, seven are kept;
      // with three, all three.
      sources.Clear();
      // Pick the first seven.
      for (int i = 0; i < 7; i++)
      {
        if (i >= randomised_sources.Count)
          continue;

        sources.Add(randomised_sources[i]);
      }

      if (sources.Count == 0)
        throw new SwitcherException(Resources.FailedToGetPhotos);

      // Each pass queries one random remaining source and then removes it, so no source is fetched
      // twice. The loop stops once none remain.
      for (int i = 0; i < 7; i++)
      {
        var random_number = Utilities.RandomNumber(0, sources.Count);
        var set = sources[random_number];
        try
        {
          switch (set.Source)
          {
            case GoogleMode.RecentPhotos:
              photos.AddRange(_google.GetRecentPhotos());
              break;
            case GoogleMode.Category:
              photos.AddRange(_google.GetPhotosOfCategory(set.Category));
              break;

            // Both types of album get the same treatment.
            case GoogleMode.SpecificAlbum:
            case GoogleMode.SharedAlbum:
              photos.AddRange(_google.GetPhotosFromAlbum(set.Album.AlbumID));
              break;

            case GoogleMode.AYearAgo:
              photos.AddRange(_google.GetPhotosFromXYearsAgo(DateTime.Today, 1));
              break;
            case GoogleMode.TwoYearsAgo:
              photos.AddRange(_google.GetPhotosFromXYearsAgo(DateTime.Today, 2));
              break;
            case GoogleMode.FiveYearsAgo:
              photos.AddRange(_google.GetPhotosFromXYearsAgo(DateTime.Today, 5));
              break;
            case GoogleMode.TenYearsAgo:
              photos.AddRange(_google.GetPhotosFromXYearsAgo(DateTime.Today, 10));
              break;

            case GoogleMode.Favourites:
              photos.AddRange(_google.GetFavourites());
              break;
          }
        }
        catch (GoogleException e)
        {
          // If this is the 1 remaining collection then we either want to
          // throw an error or carry on with a collection of 0 photos.
          // This is due to several factors. First, if we only have one collection and
          // it returns with 0 photos then it's a problem, therefore we should show
          // an error. Second, if we have another collection with more than 0 photos
          // (initial count anyway) in it then we don't need to worry if this is an error or
          // not, just carry on using it.
          if (sources.Count == 1)
          {
            // A failure is only fatal when it comes from the last remaining source and no photos
            // were gathered before it. Earlier failures are dropped.
            if (photos == null || photos.Count == 0)
            {
              throw new SwitcherException(
                string.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter, Environment.NewLine, e.Message, Google.Source));
            }
          }
        }
        sources.Remove(set);
        if (sources.Count <= 0)
          break;
      }

      // Remove duplicates.
      HashSet<string> urls = new HashSet<string>();
      var new_photos = new ArrayList();
      foreach (var photo in photos)
      {
        if (urls.Contains(photo.UniqueIdentifier))
          continue;
        urls.Add(photo.UniqueIdentifier);
        new_photos.Add(photo);
      }
      return Utilities.ShuffleArrayList(new_photos);
    }


    public override void PreparePhoto(IPhoto iphoto)
    {
    }

    public override Size GetPhotoSize(IPhoto iphoto)
    {
      // Expects a GooglePhoto; any other IPhoto gives null here.
      GooglePhoto photo = iphoto as GooglePhoto;

      return new Size(photo.Width, photo.Height);
    }

    /// <summary>
    /// Returns the author of a photo. This source provides none.
    /// </summary>
    /// <param name="photo"></param>
    /// <returns></returns>
    public override string GetPhotoAuthor(IPhoto iphoto)
    {
      return string.Empty;
    }

    /// <summary>
    /// Handles the downloading and resizing of the provides Full Size picture.
    /// </summary>
    /// <param name="iphoto">The photo information of the phote to download.</param>
    /// <returns>True if sucessful.</returns>
    public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
    {
      GooglePhoto photo = iphoto as GooglePhoto;

      using (Stream stream = _google.DownloadPicture(photo, GooglePhotoSize.Large))
      {
        using (Image img = ImageUtilities.GetImageFromStream(stream))
        {
          // The download is saved to TempJpeg, then re-saved to TempJpeg2.
          if (File.Exists(Globals.TempJpeg))
            Utilities.DeleteFile(Globals.TempJpeg);
          ImageUtilities.SaveImage(img, Globals.TempJpeg, ImageFormat.Jpeg);
        }

        // Re-save the image as the SaveImage method makes sure the parameters are correct.
        using (Image img2 = ImageUtilities.GetImageFromFile(Globals.TempJpeg))
        {
          ImageUtilities.SaveImage(img2, Globals.TempJpeg2, ImageFormat.Jpeg);
        }

        // The original is deleted before the move, so the re-saved file ends up at TempJpeg.
        Utilities.DeleteFile(Globals.TempJpeg);
        Utilities.MoveFile(Globals.TempJpeg2, Globals.TempJpeg);
      }

      return true;
    }

    /// <summary>
    /// Downloads the thumbnail to a stream.
    /// </summary>
    /// <param name="photo">The info about which photo to download.</param>
    /// <returns>The stream of the photo.</returns>
    public override Stream DownloadThumbnailToStream(IPhoto iphoto)
    {
      GooglePhoto photo = iphoto as GooglePhoto;

      // A skipped picture is reported by throwing the source's exception type, the same way a
      // failed download is.
      if (ShouldThisPictureBeSkipped(iphoto))
      {
        throw new GoogleException();
      }

      return _google.DownloadPicture(photo, GooglePhotoSize.Thumbnail);
    }

    /// <summary>
    /// Downloads the medium sized picture to a stream.
    /// </summary>
    /// <param name="photo">The info about which photo to download.</param>
    /// <returns>The stream of the photo.</returns>
    public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
    {
      GooglePhoto photo = iphoto as GooglePhoto;

      if (ShouldThisPictureBeSkipped(iphoto))
      {
        throw new GoogleException();
      }

      return _google.DownloadPicture(photo, GooglePhotoSize.Medium);
    }

    /// <summary>
    /// Handles the downloading and resizing of the provides Full Size picture as a Stream.
    /// </summary>
    /// <param name="iphoto">The photo information of the phote to download.</param>
    /// <returns>The auto-rotated picture as a stream.</returns>
    public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
    {
      GooglePhoto photo = iphoto as GooglePhoto;

      if (ShouldThisPictureBeSkipped(iphoto))
      {
        throw new GoogleException();
      }

      try
      {
        using (Stream stream = _google.DownloadPicture(photo, GooglePhotoSize.Large))
        {
          return AutoRotateImageFromStream(stream);
        }
      }
      catch (Exception e)
      {
        // Any failure is wrapped in GoogleException, so callers handle a single exception type.
        throw new GoogleException(e.Message, e);
      }
    }


    public override bool CanSwitch
    {
      get
      {
        // True when at least one saved set is enabled. A null or empty list gives false.
        if (Globals.Settings.google_photo_sets != null && Globals.Settings.google_photo_sets.Count > 0)
        {
          foreach (GoogleSet set in Globals.Settings.google_photo_sets)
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
        return false;
      }
    }
  }
}
