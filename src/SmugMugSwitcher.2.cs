using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;
using System.IO;
using System.Drawing.Imaging;
using System.Globalization;

namespace BackgroundSwitcher
{
  /// <summary>
  /// Supplies photos from the enabled SmugMug photo sets in the settings.
  /// </summary>
  public class SmugMugSwitcher : CoreSwitcher<SmugMugException>
  {
    private SmugMug _smugmug;

    public override void Initialise()
    {
        _smugmug = new SmugMug(Globals.Settings.smugmug_auth_info, null);
    }

    /// <summary>
    /// Gathers photos from every enabled set, visiting sets in random order, and returns them
    /// shuffled. Throws if no set is enabled.
    /// </summary>
    public override ArrayList GetPhotos()
    {
      List<SmugMugPhoto> photos = new List<SmugMugPhoto>();

      // Check for photosets that are enabled... if not then exit
      var photosets = new List<SmugMugPhotoSet>();
      foreach (SmugMugPhotoSet photoset in Globals.Settings.smugmug_photo_sets)
        if (photoset.Enabled)
          photosets.Add(new SmugMugPhotoSet(photoset));

      if (photosets.Count == 0)
          throw new SwitcherException(Resources.FailedToGetPhotos);

      while (photosets.Count > 0)
      {
        int index = Utilities.RandomNumber(0, photosets.Count);
        SmugMugPhotoSet photoset = photosets[index];
        try
        {
          switch (photoset.Mode)
          {
            case SmugMugMode.Random:
             photos.AddRange(GetRandomPhotos(_smugmug, photoset));
              break;
            case SmugMugMode.SpecificAlbum:
              photos.AddRange(GetAlbumPhotos(_smugmug, photoset));
              break;
          }
        }
        catch (SmugMugException e) //if there are multiple sets we don't throw
        {
          // A failing set is skipped unless it is the last one left and nothing has been
          // collected. Otherwise the photos already gathered are still returned.
          if (photosets.Count == 1)
            if (photos == null || photos.Count == 0) //only throw if we got nothing, OW we want to show the photo we *could* get
              throw new SwitcherException(String.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter, Environment.NewLine, e.Message, SmugMug.Source));
        }

        // Each set is visited once, which also ends the loop.
        photosets.Remove(photoset);
      }

      var result = new ArrayList(photos);
      return Utilities.ShuffleArrayList(result);
    }

    public override void PreparePhoto(IPhoto iphoto)
    {
      // Do nothing
    }

    public override Size GetPhotoSize(IPhoto iphoto)
    {
      // A photo of another type makes the cast yield null, and this line throws.
      var photo = iphoto as SmugMugPhoto;
      return new Size(photo.Width, photo.Height);
    }

    public override string GetPhotoAuthor(IPhoto photo)
    {
      return (photo as SmugMugPhoto).AuthorName;
    }

    public override bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size)
    {
      var photo = iphoto as SmugMugPhoto;
      var photo_url = photo.LargeURL;
        using (Stream stream = DownloadPictureToStream(photo, photo_url))
        {
        // Stores the original downloaded file.
        using (Image image = ImageUtilities.GetImageFromStream(stream))
        {
          // If the temporary file already exists (as it will, since it doesn't get deleted
          // as it is the background image), delete it. The file still exists because
          // Windows has locked it, on the assumption that it is in use.
          if (File.Exists(Globals.TempJpeg))
            Utilities.DeleteFile(Globals.TempJpeg);

          // Due to the aforementioned locking of the file, we must save it elsewhere until
          // the background image is reset, and we can later treat it as a temporary file.
          ImageUtilities.SaveImage(image, Globals.TempJpeg, ImageFormat.Jpeg);
        }

        // Autorotation (if applicable)
        using (Image image = ImageUtilities.GetImageFromFile(Globals.TempJpeg))
        {
          // Without auto-rotation the image is still re-saved unchanged, so the same file steps
          // always run.
          if (Globals.Settings.auto_rotate_images)
            ImageUtilities.AutoMagicallyRotateImage(image);

          // Stores the temporary file for use in the background (though note that this is the JPEG version once complete).
          ImageUtilities.SaveImage(image, Globals.TempJpeg2, ImageFormat.Jpeg);
        }

        // This squishes the temporary files down to one.
        Utilities.DeleteFile(Globals.TempJpeg);
        Utilities.MoveFile(Globals.TempJpeg2, Globals.TempJpeg);
      }
      // Failures surface as exceptions; this never returns false.
      return true;
    }

    public override Stream DownloadThumbnailToStream(IPhoto iphoto)
    {
      // A skipped picture is reported with the switcher's own exception type.
      if (ShouldThisPictureBeSkipped(iphoto))
        throw new SmugMugException();

      var photo = iphoto as SmugMugPhoto;
      return DownloadPictureToStream(photo, photo.ThumbURL);
    }

    public override Stream DownloadQuarterScreenToStream(IPhoto iphoto)
    {
      var photo = iphoto as SmugMugPhoto;
      if (ShouldThisPictureBeSkipped(photo))
        throw new SmugMugException();

      return  DownloadPictureToStream(photo, photo.MediumURL);
    }

    public override Stream DownloadFullSizePictureToStream(IPhoto iphoto)
    {
      var photo = iphoto as SmugMugPhoto;
      if (ShouldThisPictureBeSkipped(photo))
        throw new SmugMugException();

      return DownloadPictureToStream(photo, photo.LargeURL);
    }

    public override bool CanSwitch
    {
      get
      {
        // A null or empty list means this source cannot switch.
        if (Globals.Settings.smugmug_photo_sets != null && Globals.Settings.smugmug_photo_sets.Count > 0)
          foreach (SmugMugPhotoSet photoset in Globals.Settings.smugmug_photo_sets)
            if (photoset.Enabled)
              return true;
        return false;
      }
    }

    public override bool SupportsSendToWeb { get { return true; } }

    public Stream DownloadPictureToStream(SmugMugPhoto photo, string url)
    {
      return _smugmug.DownloadPictureToStream(url);
    }

    private static List<SmugMugPhoto> GetAlbumPhotos(SmugMug mug, SmugMugPhotoSet photoset)
    {
      // The author is the set's nickname, or the signed-in user's nickname when the set has none.
      var photos = mug.GetPhotosFromAlbum(photoset.Album.AlbumKey);
      foreach (SmugMugPhoto photo in photos)
        photo.AuthorName = String.IsNullOrEmpty(photoset.UserNickName) 
          ? Globals.Settings.smugmug_auth_info.Nickname : photoset.UserNickName;
      return photos;
    }

    private static List<SmugMugPhoto> GetRandomPhotos(SmugMug mug, SmugMugPhotoSet photoset)
    {
      var photos = new List<SmugMugPhoto>();

      const int MaxRequired = 400;      //API only gives us 500 per call, so we want bigger than this but less than that!
      var all_photos = new List<SmugMugPhoto>();
      var albums = mug.GetAlbums(photoset.UserNickName);

      // Random albums are read until more than MaxRequired photos are held or albums run out, so
      // the pool can pass 400. For example, 390 photos plus a 300-photo album gives 690. Albums
      // that fail are skipped.
      while (albums.Count > 0 && all_photos.Count <= MaxRequired)
      {
        SmugMugAlbum album = albums[Utilities.RandomNumber(0, albums.Count)];
        try
        {
          all_photos.AddRange(mug.GetPhotosFromAlbum(album.AlbumKey));
        }
        catch (SmugMugException)
        {
          // Do nothing, this album appears to be bad
        }
        albums.Remove(album);
      }

      // Draws up to MaxRequired photos at random without repeats. 690 gathered returns 400; 120
      // gathered returns all 120 in random order.
      while (all_photos.Count > 0 && photos.Count < MaxRequired)
      {
        SmugMugPhoto photo = all_photos[Utilities.RandomNumber(0, all_photos.Count)];
        photo.AuthorName = String.IsNullOrEmpty(photoset.UserNickName)
          ? Globals.Settings.smugmug_auth_info.Nickname : photoset.UserNickName;
        photos.Add(photo);
        all_photos.Remove(photo);
      }
      return photos;
    }
  }
}
