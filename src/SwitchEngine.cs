/*
 * Picks, downloads and applies the next or previous desktop background from a set of photo sources
 * (switchers), running inside a BackgroundWorker DoWork handler. PerformAction dispatches on the
 * worker argument. NextImage initialises every switcher in parallel and pools their photos, then
 * hands the pool to one display-mode routine: standard, four-picture montage, scrapbook, collage
 * or thumbnail mosaic. That routine fills a list of picture records and the
 * BackgroundPictures.Temp set. On success PreNextPicture rotates Current into Previous, along with
 * the thumbnail cache folders, before ChangeBackground applies Temp; PreviousImage rotates the
 * previous set back instead. Cancellation is checked between steps and reported by setting
 * DoWorkEventArgs.Cancel.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing.Imaging;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using ExceptionInfo = BackgroundSwitcher.ExceptionInfo;
using System.Collections.Concurrent;

namespace BackgroundSwitcher
{
    /// <summary>
    /// The switchers live for the engine's lifetime; _worker and _event_args are overwritten at the
    /// start of each NextImage call and then read by the helper routines of that run.
    /// </summary>
    public class SwitchEngine
    {
        protected BackgroundWorker _worker;
        protected DoWorkEventArgs _event_args;

        /// <summary>
        /// Copied from the constructor's list and enumerated with AsParallel; the bag's enumeration
        /// order is unspecified, which does not matter because each switcher is handled
        /// independently.
        /// </summary>
        protected ConcurrentBag<SwitcherBase> _switchers;

        public SwitchEngine(List<SwitcherBase> switchers)
        {
            _switchers = new ConcurrentBag<SwitcherBase>(switchers);
        }

        /// <summary>
        /// Any argument other than SwitchAction.Previous, including Next, leads to NextImage. A
        /// SwitcherException leaves DoWork, and BackgroundWorker then delivers it as
        /// RunWorkerCompleted's Error. Any other exception goes to the crash reporter. That
        /// includes an InvalidCastException when e.Argument is not a SwitchAction.
        /// </summary>
        public void PerformAction(object sender, DoWorkEventArgs e)
        {
            try
            {
                switch ((SwitchAction)e.Argument)
                {
                    case SwitchAction.Previous:
                        PreviousImage(sender, e);
                        break;
                    default:
                        NextImage(sender, e);
                        break;
                }
            }
            catch (SwitcherException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ExceptionHandler.SendCrashReportAndExit(ex);
            }
        }

        /// <summary>
        /// Runs in three stages: collect photos from all switchers, let one display-mode routine
        /// download and compose backgrounds into BackgroundPictures.Temp, then rotate the stored
        /// sets and apply Temp. The finally block runs Finished on every switcher and saves auth
        /// state whether the run succeeded, failed or was cancelled.
        /// </summary>
        public void NextImage(object sender, DoWorkEventArgs e)
        {
            _worker = sender as BackgroundWorker;
            _event_args = e;
            // The assignment happens sequentially here, before the parallel loop below, so these
            // properties are never written from several threads at once.
            foreach (SwitcherBase switcher in _switchers)
            {
                // This is a [THREAD-UNSAFE MEMBER].
                // You can NOT access these properties inside any Parallel Loop !!!
                switcher.Worker = _worker;
                switcher.EventArgs = _event_args;
            }

            try
            {
                // A concurrent bag is needed because the ForAll lambda below adds photos from
                // several threads at the same time.
                ConcurrentBag<SwitchPhoto> syncPhotos = new ConcurrentBag<SwitchPhoto>();

                // Each switcher initialises and lists its photos on its own thread. A failure is
                // logged and stops only that switcher's contribution at the point of failure, so
                // the run continues with whatever the other sources returned.
                _switchers.AsParallel().ForAll(switcher =>
                {
                    try
                    {
                        switcher.Initialise();

                        foreach (IPhoto photo in switcher.GetPhotos())
                        {
                            syncPhotos.Add(new SwitchPhoto { Photo = photo, Switcher = switcher });
                        }
                    }
                    catch (Exception ex)
                    {
                        Switcher.LogError(ex);
                    }
                });

                // Checked once all sources have listed their photos; a cancelled run returns here
                // without touching any stored background set.
                if (IsCancelPending(_worker, _event_args))
                    return;

                // An empty pool ends the run with FailedToGetPhotos, for example when every
                // switcher failed to initialise or returned no photos.
                if (syncPhotos == null || syncPhotos.Count == 0)
                {
                    throw new SwitcherException(Resources.FailedToGetPhotos);
                }

                // A mutable copy, because the selection routines remove photos from it as they
                // reject or use them.
                List<SwitchPhoto> photos = new List<SwitchPhoto>(syncPhotos);

                List<BackgroundSwitcherSettingsPicture> backgrounds = new List<BackgroundSwitcherSettingsPicture>();

                // Temp is emptied first so it ends up holding only the files added by this run's
                // selection routine.
                BackgroundPictures.Temp.Clear();

                // Stays 1 except in DifferentPictureForEachScreen mode, where it becomes the
                // screen count, e.g. three monitors give three backgrounds.
                int pictures_to_download = 1;
                // GetPicturesStandardImpl reads entry pictures.Count, so the entry at index n is
                // the target size of the nth background and the list needs at least
                // pictures_to_download entries.
                List<Rectangle> screen_sizes = new List<Rectangle>();
                IScreen[] screens = Screen2.AllScreens;
                if (Globals.Settings.multi_monitor_mode == MultiMonitorMode.DifferentPictureForEachScreen)
                {
                    pictures_to_download = screens.Length;
                    foreach (IScreen screen in screens)
                        screen_sizes.Add(screen.Bounds);
                }
                // monitor_to_draw_on is 1-based: a setting of 2 selects screens[1]. If it exceeds
                // the number of screens, the first screen in AllScreens is used instead.
                if (Globals.Settings.multi_monitor_mode == MultiMonitorMode.SpecificMonitorOnly
                    && screens.Length >= Globals.Settings.monitor_to_draw_on)
                {
                    screen_sizes.Add(screens[Globals.Settings.monitor_to_draw_on - 1].Bounds);
                }
                else
                {
                    screen_sizes.Add(screens[0].Bounds);
                }
                // Each routine returns false only when cancellation is pending, and then the run
                // ends here without changing the background. The finally block still runs.
                if (Globals.DisplayMode == Position.fourpicmontage)
                {
                    if (!GetPicturesForFourPicMontage(backgrounds, pictures_to_download, photos, _worker, _event_args))
                        return;
                }
                else if (SnapshotScrapbook.IsSnapshotScrapbook(Globals.DisplayMode))
                {
                    if (!GetPicturesForPolaroidPile(backgrounds, pictures_to_download, photos, _worker, _event_args))
                        return;
                }
                else if (Globals.DisplayMode == Position.collage)
                {
                    if (!GetPicturesForMontage(backgrounds, pictures_to_download, photos, _worker, _event_args))
                        return;
                }
                else if (Globals.DisplayMode == Position.thumbnailmosaic)
                {
                    if (!GetPicturesForMosaic(backgrounds, pictures_to_download, photos, _worker, _event_args))
                        return;
                }
                else
                {
                    if (!GetPicturesStandard(backgrounds, screen_sizes, pictures_to_download, photos, _worker, _event_args))
                        return;
                }

                // Can be empty even with a non-empty pool, e.g. when every standard candidate
                // failed to prepare, was skipped, was already shown or failed to download.
                if (backgrounds.Count > 0)
                {
                    // The stored sets and thumbnail folders are rotated before NewBackground, so
                    // Previous holds the replaced set by the time Temp is applied.
                    PreNextPicture(backgrounds.ToArray());
                    ChangeBackground.NewBackground(BackgroundPictures.Temp, Globals.Settings.show_picture_info);
                }
                else
                {
                    throw new SwitcherException(Resources.FailedToGetPhotos);
                }
            }
            catch (ArgumentException ex)
            {
                // An ArgumentException escaping the selection routines is reported as an invalid
                // downloaded photo, a SwitcherException passes through unchanged, and anything
                // else is wrapped with its own message.
                throw new SwitcherException(Resources.DownloadedPhotoInvalid, ex);
            }
            catch (SwitcherException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SwitcherException(ex.Message, ex);
            }
            finally
            {
                // Finished runs on every switcher in parallel even after a cancel or failure; its
                // exceptions are swallowed so one source cannot stop the others from finishing or
                // the auth state from being saved.
                _switchers.AsParallel().ForAll(switcher =>
                {
                    try
                    {
                        switcher.Finished();
                    }
                    catch
                    {
                        // They sometimes toss an exception if the connection is lost.
                    }
                });
                // Save the Google auth tokens, time to expiry values, etc.
                // We can't earlier during the Initialise stage, as ConfigureAwait sync will deadlock
                GoogleAuthStorer.Save();
                OneDriveAuthStorer.Save();
                DropboxAuthStorer.Save();
                UnsplashAuthStorer.Save();
            }
        }

        /// <summary>
        /// Current and Previous are swapped and Current is emptied. The thumbnail folders rotate
        /// the same way: the old previous folder is deleted, current becomes previous, and temp
        /// becomes current. Temp holds the new thumbnails that StoreThumbnails staged. If any
        /// folder step fails, all three folders are deleted rather than left half-rotated. The
        /// Globals picture lists shift last.
        /// </summary>
        protected static void PreNextPicture(BackgroundSwitcherSettingsPicture[] pictures)
        {
            try
            {
                BackgroundPictures.Swap(BackgroundPictures.Current, BackgroundPictures.Previous);
            }
            catch (IOException ex)
            {
                throw new SwitcherException(Resources.FailedToSwapBackgrounds, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new SwitcherException(Resources.FailedToSwapBackgrounds, ex);
            }

            BackgroundPictures.Current.Clear();

            string previous = Globals.PreviousThumbnailCacheFolder;
            string current = Globals.CurrentThumbnailCacheFolder;
            string temp = Globals.TempThumbnailCacheFolder;
            try
            {
                Utilities.TryDeleteDirectory(previous, true);

                Directory.Move(current, previous);
                Directory.Move(temp, current);
            }
            catch (SystemException)
            {
                Utilities.TryDeleteDirectory(temp);
                Utilities.TryDeleteDirectory(previous);
                Utilities.TryDeleteDirectory(current);
            }
            // CurrentPictures is what GetPicturesStandardImpl compares against to avoid
            // reselecting a picture already on screen, so it changes only after a background has
            // been chosen.
            Globals.PreviousPictures = Globals.CurrentPictures;
            Globals.CurrentPictures = pictures;
        }

        /// <summary>
        /// The two swaps move the old Previous set into Temp, which PreviousImage then applies, and
        /// move the old Current set into Previous. Unlike PreNextPicture, a failure while rotating
        /// the thumbnail folders is raised as FailedToSwapThumbnails instead of deleting the
        /// folders.
        /// </summary>
        protected static void PrePreviousPicture()
        {
            try
            {
                BackgroundPictures.Swap(BackgroundPictures.Previous, BackgroundPictures.Temp);
                BackgroundPictures.Swap(BackgroundPictures.Current, BackgroundPictures.Previous);
            }
            catch (IOException ex)
            {
                throw new SwitcherException(Resources.FailedToSwapBackgrounds, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new SwitcherException(Resources.FailedToSwapBackgrounds, ex);
            }

            BackgroundPictures.Current.Clear();

            string previous = Globals.PreviousThumbnailCacheFolder;
            string current = Globals.CurrentThumbnailCacheFolder;
            string temp = Globals.TempThumbnailCacheFolder;

            try
            {
                // Directory.Delete without recursion throws IOException on a non-empty folder;
                // that is a SystemException and becomes FailedToSwapThumbnails.
                if (Directory.Exists(temp))
                    Directory.Delete(temp);
                // A three-way move through temp exchanges the previous and current thumbnail
                // folders, since a folder cannot be renamed onto an existing one.
                Directory.Move(previous, temp);
                Directory.Move(current, previous);
                Directory.Move(temp, current);
            }
            catch (SystemException ex)
            {
                throw new SwitcherException(Resources.FailedToSwapThumbnails, ex);
            }

            // Copied into a new array so CurrentPictures does not share the old PreviousPictures
            // array. The two lists then trade places, matching the swap of the picture sets.
            List<BackgroundSwitcherSettingsPicture> new_current = new List<BackgroundSwitcherSettingsPicture>();
            foreach (BackgroundSwitcherSettingsPicture p in Globals.PreviousPictures)
                new_current.Add(p);
            Globals.PreviousPictures = Globals.CurrentPictures;
            Globals.CurrentPictures = new_current.ToArray();
        }

        /// <summary>
        /// Moves the current set into Temp and empties Current; unlike the other two rotations it
        /// leaves the thumbnail folders and the Globals picture lists as they are.
        /// </summary>
        protected static void PreRefreshPicture()
        {
            try
            {
                BackgroundPictures.Swap(BackgroundPictures.Current, BackgroundPictures.Temp);
            }
            catch (IOException ex)
            {
                throw new SwitcherException(Resources.FailedToSwapBackgrounds, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new SwitcherException(Resources.FailedToSwapBackgrounds, ex);
            }
            BackgroundPictures.Current.Clear();
        }

        /// <summary>
        /// Needs a non-empty Previous set and contacts no switcher; it only rotates stored sets and
        /// reapplies what was shown before.
        /// </summary>
        public void PreviousImage(object sender, DoWorkEventArgs e)
        {
            if (BackgroundPictures.Previous.Pictures.Count > 0)
            {
                PrePreviousPicture();

                ChangeBackground.NewBackground(BackgroundPictures.Temp, Globals.Settings.show_picture_info);
            }
            else
            {
                throw new SwitcherException(Resources.NoPreviousPicture);
            }
        }

        /// <summary>
        /// Has no null check, unlike the two-argument overload, so callers must pass a real worker.
        /// </summary>
        protected static bool IsCancelPending(BackgroundWorker worker)
        {
            return worker.CancellationPending;
        }

        /// <summary>
        /// A null worker counts as not cancelled, so a run started with a sender that is not a
        /// BackgroundWorker still proceeds. Setting e.Cancel makes BackgroundWorker report the run
        /// as cancelled.
        /// </summary>
        protected static bool IsCancelPending(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker != null && IsCancelPending(worker))
            {
                e.Cancel = true;
                return true;
            }
            return false;
        }

        private bool GetPicturesStandard(List<BackgroundSwitcherSettingsPicture> pictures, List<Rectangle> screen_sizes, int pictures_to_download, List<SwitchPhoto> photos,
            BackgroundWorker worker, DoWorkEventArgs e)
        {
            // Passes every argument unchanged to GetPicturesStandardImpl.
            return GetPicturesStandardImpl(pictures, screen_sizes, pictures_to_download, photos, worker, e);
        }

        private bool GetPicturesStandardImpl(List<BackgroundSwitcherSettingsPicture> pictures, List<Rectangle> screen_sizes, int pictures_to_download, List<SwitchPhoto> photos,
            BackgroundWorker worker, DoWorkEventArgs e)
        {
            // unused_photos is the original pool minus photos already used this round. After
            // each success the pool is rebuilt from it, so photos rejected for one screen become
            // candidates again for the next. Those rejections include failed size checks, skips
            // and duplicates.
            List<SwitchPhoto> unused_photos = new List<SwitchPhoto>(photos);
            // Stops when enough backgrounds exist or the pool is empty. It returns true even with
            // fewer backgrounds than requested, leaving NextImage to fail on an empty list.
            while (pictures.Count < pictures_to_download && photos.Count > 0)
            {
                if (IsCancelPending(worker, e))
                    return false;

                // A random photo from the remaining pool; rejected photos are removed so the loop
                // always shrinks the pool or adds a background.
                int selected_photo = Utilities.RandomNumber(0, photos.Count);
                SwitchPhoto photo = photos[selected_photo];

                try
                {
                    // The size for the background being filled is the entry at pictures.Count. Any
                    // exception from preparing, sizing or the size check drops the photo only for
                    // this screen.
                    photo.Switcher.PrepareFullScreenPhoto(photo.Photo, screen_sizes[pictures.Count]);
                    Size dimensions = photo.Switcher.GetPhotoSize(photo.Photo);

                    // Do a quick size check on the photo/size being used and only proceed if it isn't going to be too tiny.
                    // It still might be, because our size calcs might be off-target for the actual photo dims, but this will catch most.
                    photo.Switcher.ThrowIfStandardSizePhotoIsTooSmall(photo.Photo, dimensions, screen_sizes[pictures.Count]);
                }
                catch (Exception)
                {
                    photos.Remove(photo);
                    continue;
                }

                if (photo.Switcher.ShouldThisPictureBeSkipped(photo.Photo))
                {
                    photos.Remove(photo);
                    continue;
                }

                // The comparison ignores case under the invariant culture, so identifiers "ABC"
                // and "abc" count as the same picture already on screen.
                bool already_got_switch = false;
                foreach (BackgroundSwitcherSettingsPicture pic in Globals.CurrentPictures)
                {
                    if (string.Compare(photo.Photo.UniqueIdentifier, pic.UniqueIdentifier, true, CultureInfo.InvariantCulture) == 0)
                    {
                        already_got_switch = true;
                        break;
                    }
                }
                if (already_got_switch)
                {
                    photos.Remove(photo);
                    continue;
                }

                bool download_success = false;
                try
                {
                    // The download runs on its own thread while this thread polls IsAlive every
                    // 200 ms. Any exception the download throws is captured by the worker object
                    // and rethrown here.
                    FullScreenDownloadWorker grunt = new FullScreenDownloadWorker() { Switcher = photo.Switcher, Photo = photo.Photo, ScreenSize = screen_sizes[pictures.Count] };
                    Thread background_thread = new Thread(grunt.Work);
                    background_thread.Start();

                    bool thread_is_still_active;
                    do
                    {
                        Thread.Sleep(200);
                        thread_is_still_active = background_thread.IsAlive;
                    } while (thread_is_still_active);

                    if (grunt.ExceptionThrown != null)
                        throw grunt.ExceptionThrown;

                    download_success = true;
                }
                catch (Exception ex)
                {
                    // Two failures end the whole run: a network-backed switcher failing while
                    // there is no net access, and an ExceptionInfo marked fatal. Any other
                    // download failure only drops this photo.
                    if (photo.Switcher.SupportsSendToWeb && !Utilities.IsThereNetAccess())
                        throw;
                    if (ex is ExceptionInfo)
                    {
                        ExceptionInfo ei = ex as ExceptionInfo;
                        if (ei.IsFatal)
                            throw;
                    }
                    download_success = false;
                }

                if (download_success)
                {
                    BackgroundSwitcherSettingsPicture background = new BackgroundSwitcherSettingsPicture();
                    // The downloaded file is read from Globals.TempJpeg to decide the display
                    // position for this screen.
                    background.position = GetStandardDisplayMode(Globals.TempJpeg, screen_sizes[pictures.Count]);
                    string author = photo.Switcher.GetPhotoAuthor(photo.Photo);
                    string title = photo.Photo.PictureTitle;
                    // Info text by case: title and author give "Title", a new line, then "By:
                    // Author". Author only gives "By: Author", title only gives the title, and
                    // with neither Info is left unset.
                    if (String.IsNullOrEmpty(title) && !String.IsNullOrEmpty(author))
                    {
                        background.Info = String.Format(CultureInfo.InvariantCulture, "By: {0}", author);
                    }
                    else if (!String.IsNullOrEmpty(title) && !String.IsNullOrEmpty(author))
                    {
                        background.Info = String.Format(CultureInfo.InvariantCulture, "{0}{1}By: {2}", title, Environment.NewLine, author);
                    }
                    else if (!String.IsNullOrEmpty(title))
                    {
                        background.Info = title;
                    }
                    // A PhotoDate of DateTime.MinValue means no taken date, so nothing is
                    // appended.
                    if (Globals.Settings.show_taken_date_when_available && photo.Photo.PhotoDate != DateTime.MinValue)
                        background.Info += String.Format(CultureInfo.InvariantCulture, "{0}{1}", Environment.NewLine, photo.Photo.PhotoDate.ToLongDateString());
                    background.Name = title;
                    background.Location = photo.Photo.OriginalLocation;
                    background.Identifier = photo.Photo.UniqueIdentifier;

                    BackgroundPictures.Temp.Add(Globals.TempJpeg, true);

                    pictures.Add(background);
                    unused_photos.Remove(photo);

                    // The pool is rebuilt from unused_photos. Example: with pool A, B, C, if B
                    // fails its size check and A then succeeds, the next screen draws from B and
                    // C.
                    photos.Clear();
                    photos.AddRange(unused_photos);
                }
                else
                {
                    // A failed download removes the photo only from the current pool;
                    // unused_photos still holds it for later screens.
                    photos.Remove(photo);
                }
            }
            return true;
        }

        /// <summary>
        /// Chooses the position for one downloaded picture. With smart centring on and the mode
        /// center, fit or span, an image below the threshold percentage in either dimension is
        /// centred: 800 px wide on a 1920 px screen is 41.7%, so a 50% threshold returns center. A
        /// centred image larger than the screen becomes scale when overflow is disallowed. Any
        /// error falls back to the configured mode.
        /// </summary>
        private static Position GetStandardDisplayMode(string picture, Rectangle screen_size)
        {
            try
            {
                IScreen[] screens = Screen2.AllScreens;
                if (Globals.Settings.smart_size_centre_single_screen_images)
                {
                    Size image_size = new Size();
                    using (Image picture_image = ImageUtilities.GetImageFromFile(picture))
                    {
                        image_size.Width = picture_image.Width;
                        image_size.Height = picture_image.Height;
                    }
                    if (Globals.Settings.smart_size_centre_single_screen_images)
                        switch (Globals.DisplayMode)
                        {
                            case Position.center:
                            case Position.fit:
                            case Position.span:
                                if ((((double)image_size.Width / (double)screen_size.Width) * 100) < Globals.Settings.smart_size_centre_threshold_percentage
                                    || (((double)image_size.Height / (double)screen_size.Height) * 100) < Globals.Settings.smart_size_centre_threshold_percentage)
                                    return Position.center;
                                break;
                        }
                }

                // This check reads Globals.DisplayMode, so it applies only when center is the
                // configured mode, not when smart centring chose it above.
                if (Globals.Settings.dont_let_centred_images_overflow_the_screen
                    && Globals.DisplayMode == Position.center)
                {
                    Size image_size = new Size();
                    using (Image picture_image = ImageUtilities.GetImageFromFile(picture))
                    {
                        image_size.Width = picture_image.Width;
                        image_size.Height = picture_image.Height;
                    }
                    if (image_size.Width > screen_size.Width
                        || image_size.Height > screen_size.Height)
                        return Position.scale;
                }
            }
            catch
            {
                // Nothing we can really do here, just swallow it and continue on
            }
            return Globals.DisplayMode;
        }

        /// <summary>
        /// Uses a fixed four photos per background and full-size downloads, since quarter_screen is
        /// false.
        /// </summary>
        private bool GetPicturesForFourPicMontage(List<BackgroundSwitcherSettingsPicture> pictures, int pictures_to_download, List<SwitchPhoto> photos, BackgroundWorker worker, DoWorkEventArgs e)
        {
            return GetMontagePictures(pictures, pictures_to_download, photos, worker, e, Resources.MontageTitle,
                delegate (IScreen screen)
                {
                    // Return the size of the montage grid
                    return 4;
                },
                new SwitcherBase.CreateMontageDelegate(CreateFourPictureMontage),
                false);
        }

        /// <summary>
        /// The generator decides how many photos each screen needs and draws the montage; it is
        /// disposed once all backgrounds are built, after the routine returns.
        /// </summary>
        private bool GetPicturesForPolaroidPile(List<BackgroundSwitcherSettingsPicture> pictures, int pictures_to_download, List<SwitchPhoto> photos, BackgroundWorker worker, DoWorkEventArgs e)
        {
            using (IMontageGenerator generator = new SnapshotScrapbook())
            {
                return GetMontagePictures(pictures, pictures_to_download, photos, worker, e, Resources.SnapshotScrapbook,
                    generator.CalculatePhotosNeeded,
                    generator.CreateMontage,
                    true);
            }
        }

        /// <summary>
        /// Same flow as the scrapbook routine but with the collage generator; both download
        /// quarter-screen images.
        /// </summary>
        private bool GetPicturesForMontage(List<BackgroundSwitcherSettingsPicture> pictures, int pictures_to_download, List<SwitchPhoto> photos, BackgroundWorker worker, DoWorkEventArgs e)
        {
            using (IMontageGenerator generator = new PhotoCollage())
            {
                return GetMontagePictures(pictures, pictures_to_download, photos, worker, e, Resources.MontageTitle,
                    generator.CalculatePhotosNeeded,
                    generator.CreateMontage,
                    true);
            }
        }

        /// <summary>
        /// Builds each background in turn. It picks a screen and asks the delegate for a photo
        /// count. Those photos are downloaded to the cache and registered with FileListCache using
        /// the timeout setting passed through EnsureInRange with bounds of 8 and 160 hours. The
        /// montage is drawn, saved as a bitmap to Globals.TempBitmap and added to Temp. The
        /// downloaded files are kept for StoreThumbnails.
        /// </summary>
        private bool GetMontagePictures(List<BackgroundSwitcherSettingsPicture> pictures, int backgrounds, List<SwitchPhoto> photos, BackgroundWorker worker, DoWorkEventArgs e,
            string picture_title, SwitcherBase.PhotosForScreenDelegate photo_get_delegate, SwitcherBase.CreateMontageDelegate create_montage_delegate,
            bool quarter_screen)
        {
            int screen_count = 0;
            ArrayList photo_thumbnails = new ArrayList();
            IScreen[] screens = Screen2.AllScreens;
            List<SwitchPhoto> all_photos = new List<SwitchPhoto>(photos);
            while (pictures.Count < backgrounds && photos.Count > 0)
            {
                List<DownloadedPhoto> montage_pics = new List<DownloadedPhoto>();

                IScreen screen = null;

                // Screen choice: the configured monitor (1-based), or one virtual screen spanning
                // all monitors in OnePictureAcrossAll mode. Otherwise it takes successive screens,
                // one per background, then falls back to screens[0].
                if (Globals.Settings.multi_monitor_mode == MultiMonitorMode.SpecificMonitorOnly
                    && screens.Length >= Globals.Settings.monitor_to_draw_on)
                {
                    screen = screens[Globals.Settings.monitor_to_draw_on - 1];
                }
                else if (Globals.Settings.multi_monitor_mode == MultiMonitorMode.OnePictureAcrossAll)
                {
                    Rectangle all_screens = Screen2.VirtualScreen;
                    screen = new Screen2(all_screens, all_screens, true);
                }
                else if (screen_count < screens.Length)
                {
                    screen = screens[screen_count];
                    screen_count++;
                }
                else
                {
                    screen = screens[0];
                }

                int photos_to_get = photo_get_delegate(screen);

                if (!DownloadPhotosToCache(photos, worker, e, montage_pics, photos_to_get,
                    quarter_screen ? Globals.QuarterScreenCacheFolder : Globals.FullSizeCacheFolder, quarter_screen))
                    return false;

                // The list is copied into an ArrayList because FileListCache and the thumbnail
                // store take ArrayLists.
                ArrayList file_names = new ArrayList();
                foreach (DownloadedPhoto photo in montage_pics)
                    file_names.Add(photo);

                FileListCache.AddToCache(
                quarter_screen ? Globals.QuarterScreenCacheFolder : Globals.FullSizeCacheFolder, file_names,
                true, new TimeSpan(Extensions.EnsureInRange(Globals.Settings.photo_cache_timeout_in_hours, 8, 160), 0, 0));

                photo_thumbnails.AddRange(file_names);

                // The montage is saved even though cancellation is checked first; a pending cancel
                // returns before anything is written to TempBitmap.
                using (Image montage = create_montage_delegate(montage_pics, screen))
                {
                    if (IsCancelPending(worker, e))
                        return false;

                    // jpeg is being problematic
                    try
                    {
                        ImageUtilities.SaveImage(montage, Globals.TempBitmap, ImageFormat.Bmp);
                    }
                    catch (System.Runtime.InteropServices.ExternalException ex)
                    {
                        throw new SwitcherException(String.Format(CultureInfo.CurrentCulture, Resources.GenericFailedToSwitchMessage, ex.Message), ex);
                    }
                }

                // Add the background
                BackgroundPictures.Temp.Add(Globals.TempBitmap, true);

                BackgroundSwitcherSettingsPicture background = new BackgroundSwitcherSettingsPicture();
                background.position = Position.scale;

                background.Info = string.Format(CultureInfo.InvariantCulture, "{0}{1}By: {2}", picture_title, Environment.NewLine, Resources.ApplicationTitle);
                background.Name = picture_title;
                pictures.Add(background);

                // photos now holds what the downloaders left in their working copy. If fewer
                // remain than one montage needs, e.g. 5 left when 9 are needed, the pool is
                // restored from the full list.
                if (photos.Count < photos_to_get)
                {
                    photos.Clear();
                    photos.AddRange(all_photos);
                }
            }

            // All downloaded files for every background are staged together once the loop ends.
            if (photo_thumbnails.Count > 0)
                StoreThumbnails(photo_thumbnails);

            return true;
        }

        /// <summary>
        /// Thumbnails are downloaded only on the first pass, sized for the largest screen. The same
        /// set is then reused for every screen's mosaic. A download yielding none throws inside
        /// GetPicturesAsynchronously, so the count check below does not leave the loop spinning.
        /// </summary>
        private bool GetPicturesForMosaic(List<BackgroundSwitcherSettingsPicture> pictures, int pictures_to_download, List<SwitchPhoto> photos, BackgroundWorker worker, DoWorkEventArgs e)
        {
            int screen_count = 0;
            ArrayList photo_thumbnails = new ArrayList();
            IScreen[] screens = Screen2.AllScreens;
            while (pictures.Count < pictures_to_download && photos.Count > 0)
            {
                if (photo_thumbnails.Count == 0)
                {
                    ArrayList copy_of_photos = new ArrayList(photos);
                    int thumbnails_needed = CalculateThumbnailsForScreen();
                    if (!GetPicturesAsynchronously<SwitchingException>(worker, e, photo_thumbnails, copy_of_photos, Globals.ThumbnailCacheFolder, thumbnails_needed,
                        photo => photo.Switcher.DownloadThumbnailToStream(photo.Photo),
                        photo => photo.Switcher.PreparePhoto(photo.Photo),
                        photo => photo.Switcher.ShouldThisPictureBeSkipped(photo.Photo)))
                        return false;
                }

                if (IsCancelPending(worker, e))
                    return false;

                if (photo_thumbnails.Count > 0)
                {
                    // Thumbnails are registered and staged again for each screen, so
                    // StoreThumbnails reruns its folder rotation each time.
                    FileListCache.AddToCache(Globals.ThumbnailCacheFolder, photo_thumbnails,
                        true, new TimeSpan(Extensions.EnsureInRange(Globals.Settings.photo_cache_timeout_in_hours, 8, 160), 0, 0));
                    StoreThumbnails(photo_thumbnails);

                    // The same screen choice as the montage routine, except there is no combined
                    // virtual-screen case.
                    IScreen screen = null;
                    if (Globals.Settings.multi_monitor_mode == MultiMonitorMode.SpecificMonitorOnly
                        && screens.Length >= Globals.Settings.monitor_to_draw_on)
                    {
                        screen = screens[Globals.Settings.monitor_to_draw_on - 1];
                    }
                    else if (screen_count < screens.Length)
                    {
                        screen = screens[screen_count];
                        screen_count++;
                    }
                    else
                    {
                        screen = screens[0];
                    }

                    using (Image mosaic = CreateThumbnailMosaic(worker, screen, photo_thumbnails))
                    {
                        if (IsCancelPending(worker, e))
                            return false;

                        ImageUtilities.SaveImage(mosaic, Globals.TempBitmap, ImageFormat.Bmp);
                    }

                    BackgroundPictures.Temp.Add(Globals.TempBitmap, true);

                    BackgroundSwitcherSettingsPicture background = new BackgroundSwitcherSettingsPicture();
                    background.position = Position.scale;
                    background.Info = string.Format(CultureInfo.InvariantCulture, "{0}{1}By: {2}", Resources.MosaicTitle, Environment.NewLine, Resources.ApplicationTitle);
                    background.Name = Resources.MosaicTitle;
                    pictures.Add(background);
                }
            }
            return true;
        }

        /// <summary>
        /// Downloads into working copies. photos is then replaced with what the downloaders left,
        /// and the downloaded files are appended to montage_pics.
        /// </summary>
        private bool DownloadPhotosToCache(List<SwitchPhoto> photos, BackgroundWorker worker, DoWorkEventArgs e, List<DownloadedPhoto> montage_pics, int photos_to_get,
            string cache_folder, bool quarter_screen)
        {
            ArrayList downloaded = new ArrayList();
            ArrayList copy_of_photos = new ArrayList(photos);
            if (!GetPicturesAsynchronously<SwitchingException>(worker, e, downloaded, copy_of_photos, cache_folder, photos_to_get,
                photo => quarter_screen ? photo.Switcher.DownloadQuarterScreenToStream(photo.Photo) : photo.Switcher.DownloadFullSizePictureToStream(photo.Photo),
                photo => photo.Switcher.PreparePhoto(photo.Photo),
                photo => photo.Switcher.ShouldThisPictureBeSkipped(photo.Photo)))
                return false;

            photos.Clear();
            foreach (SwitchPhoto photo in copy_of_photos)
                photos.Add(photo);

            foreach (DownloadedPhoto downloaded_photo in downloaded)
                montage_pics.Add(downloaded_photo);

            return true;
        }

        /// <summary>
        /// Starts one PhotoDownloader thread per configured slot, at most 10, e.g. a setting of 25
        /// gives 10 threads. All threads share synchronized wrappers over the caller's lists, so
        /// results land directly in photo_thumbnails. The caller's thread polls once a second,
        /// aborting every thread and returning false on cancel. With zero threads the loop ends at
        /// once and the empty result throws.
        /// </summary>
        protected static bool GetPicturesAsynchronously<PhotoExceptionType>(BackgroundWorker worker, DoWorkEventArgs e, ArrayList photo_thumbnails, ArrayList copy_of_photos,
            string cache_folder, int pictures_to_download, DownloadPhotoDelegate download_delegate, PreparePhotoDelgate prepare_photo_delegate,
            ShouldSkipPhotoDelegate should_skip_photo_delegate) where PhotoExceptionType : Exception
        {
            int thread_count = Globals.Settings.download_thumbnail_concurrent_threads;
            if (thread_count > MaximumDownloadThumbnailConcurrentThreads)
                thread_count = MaximumDownloadThumbnailConcurrentThreads;

            PhotoDownloader<PhotoExceptionType>[] downloaders = new PhotoDownloader<PhotoExceptionType>[thread_count];
            Thread[] threads = new Thread[downloaders.Length];
            ArrayList sync_photos = ArrayList.Synchronized(copy_of_photos);
            ArrayList sync_thumbnails = ArrayList.Synchronized(photo_thumbnails);
            for (int cc = 0; cc < downloaders.Length; cc++)
            {
                downloaders[cc] = new PhotoDownloader<PhotoExceptionType>(sync_photos, sync_thumbnails, cache_folder, pictures_to_download,
                    download_delegate, prepare_photo_delegate, should_skip_photo_delegate);
                threads[cc] = new Thread(downloaders[cc].Work);
                threads[cc].Start();
            }

            bool threads_still_active;
            do
            {
                if (IsCancelPending(worker, e))
                {
                    foreach (Thread thread in threads)
                        thread.Abort();
                    return false;
                }
                Thread.Sleep(1000);
                threads_still_active = false;
                foreach (Thread thread in threads)
                    threads_still_active |= thread.IsAlive;
            } while (threads_still_active);

            // Zero results, from every download failing or nothing to download, become
            // FailedToGetMontagePhotos rather than a false return, which is reserved for
            // cancellation.
            if (photo_thumbnails.Count == 0)
                throw new SwitcherException(Resources.FailedToGetMontagePhotos);

            return true;
        }

        /// <summary>
        /// The upper bound applied to the concurrent download thread setting.
        /// </summary>
        protected static int MaximumDownloadThumbnailConcurrentThreads
        {
            get
            {
                return 10;
            }
        }

        /// <summary>
        /// Stages new thumbnails into the temp folder while keeping the old ones. Current is moved
        /// to temp and new copies are written under the current folder path. Three moves then
        /// exchange the folders, leaving the new files in temp and the old ones in current.
        /// PreNextPicture later moves temp into current, which makes the five-minute cache entries
        /// point at real files again. Two sources with the same file name keep only the later copy.
        /// Any failure deletes all three folders.
        /// </summary>
        protected static void StoreThumbnails(ArrayList file_names)
        {
            string temp_folder = Globals.TempThumbnailCacheFolder;
            string temp_folder2 = Globals.Temp2ThumbnailCacheFolder;
            string current_folder = Globals.CurrentThumbnailCacheFolder;
            try
            {
                Utilities.TryDeleteDirectory(temp_folder);
                Utilities.TryDeleteDirectory(temp_folder2);
                Directory.Move(current_folder, temp_folder);

                ArrayList new_cached_photos = new ArrayList();
                for (int cc = 0; cc < file_names.Count; cc++)
                {
                    DownloadedPhoto dp = file_names[cc] as DownloadedPhoto;
                    string new_filename = Path.Combine(Globals.CurrentThumbnailCacheFolder, Path.GetFileName(dp.FileName));
                    Utilities.DeleteFile(new_filename);
                    File.Copy(dp.FileName, new_filename);
                    new_cached_photos.Add(new DownloadedPhoto(new_filename, dp.OriginalLocation, dp.Title, dp.UniqueIdentifier));
                }
                FileListCache.AddToCache(current_folder, new_cached_photos, true, new TimeSpan(0, 5, 0));

                Directory.Move(temp_folder, temp_folder2);
                Directory.Move(current_folder, temp_folder);
                Directory.Move(temp_folder2, current_folder);
            }
            catch (SystemException)
            {
                Utilities.TryDeleteDirectory(temp_folder);
                Utilities.TryDeleteDirectory(temp_folder2);
                Utilities.TryDeleteDirectory(current_folder);
            }
        }

        /// <summary>
        /// Counts thumbnails for the largest screen by area, as rounded rows times rounded columns.
        /// If MosaicThumbnailSize were 100, 1920x1080 would give round(10.8) = 11 rows and
        /// round(19.2) = 19 columns, so 209. Math.Round rounds halves to even, so 10.5 gives 10.
        /// </summary>
        protected static int CalculateThumbnailsForScreen()
        {
            double thumbnail_size = Convert.ToDouble(SwitcherBase.MosaicThumbnailSize);

            int current_size = 0;
            Size screen = new Size();
            foreach (Screen2 screen_to_check in Screen2.AllScreens)
            {
                int check_size = screen_to_check.Bounds.Width * screen_to_check.Bounds.Height;
                if (check_size > current_size)
                {
                    current_size = check_size;
                    screen.Width = screen_to_check.Bounds.Width;
                    screen.Height = screen_to_check.Bounds.Height;
                }
            }

            int pictures_tall = Convert.ToInt32(Math.Round(screen.Height / thumbnail_size));
            int pictures_wide = Convert.ToInt32(Math.Round(screen.Width / thumbnail_size));
            return pictures_tall * pictures_wide;
        }

        /// <summary>
        /// Draws a 2x2 grid with cells of half the width and half the height. Integer division on a
        /// 1921 px width gives 960 px cells and leaves a 1 px column. Each cell is filled by
        /// AutoBackground first and the resized photo is drawn over it. The index advances via
        /// IncrementUpToLimitOrZero bounded by the list count. The caller owns and disposes the
        /// returned bitmap.
        /// </summary>
        public static Image CreateFourPictureMontage(List<DownloadedPhoto> montage_pics, IScreen screen)
        {
            Rectangle bounds = screen.Bounds;
            int picture = 0;
            int picture_width = bounds.Width / 2;
            int picture_height = bounds.Height / 2;

            Image img = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics g = Graphics.FromImage(img))
            {
                Position position = Globals.Settings.four_pic_montage_display_mode;

                ImageUtilities.SetDrawingQuality(g);
                // Left top
                using (Image bm = ImageUtilities.GetImageFromFile(montage_pics[picture].FileName))
                {
                    // Draw the background
                    ImageUtilities.AutoBackground(bm, new Rectangle(0, 0, picture_width, picture_height), g, null);
                    using (Image resized = ImageUtilities.ResizeImage(bm, picture_width, picture_height, position))
                        g.DrawImage(resized, 0, 0);
                }
                Utilities.IncrementUpToLimitOrZero(ref picture, montage_pics.Count);
                // Right top
                using (Image bm = ImageUtilities.GetImageFromFile(montage_pics[picture].FileName))
                {
                    // Draw the background
                    ImageUtilities.AutoBackground(bm, new Rectangle(picture_width, 0, picture_width, picture_height), g, null);
                    using (Image resized = ImageUtilities.ResizeImage(bm, picture_width, picture_height, position))
                        g.DrawImage(resized, picture_width, 0);
                }
                Utilities.IncrementUpToLimitOrZero(ref picture, montage_pics.Count);
                // Left bottom
                using (Image bm = ImageUtilities.GetImageFromFile(montage_pics[picture].FileName))
                {
                    // Draw the background
                    ImageUtilities.AutoBackground(bm, new Rectangle(0, picture_height, picture_width, picture_height), g, null);
                    using (Image resized = ImageUtilities.ResizeImage(bm, picture_width, picture_height, position))
                        g.DrawImage(resized, 0, picture_height);
                }
                Utilities.IncrementUpToLimitOrZero(ref picture, montage_pics.Count);
                // Right bottom
                using (Image bm = ImageUtilities.GetImageFromFile(montage_pics[picture].FileName))
                {
                    // Draw the background
                    ImageUtilities.AutoBackground(bm, new Rectangle(picture_width, picture_height, picture_width, picture_height), g, null);
                    using (Image resized = ImageUtilities.ResizeImage(bm, picture_width, picture_height, position))
                        g.DrawImage(resized, picture_width, picture_height);
                }
                Utilities.IncrementUpToLimitOrZero(ref picture, montage_pics.Count);
            }
            return img;
        }

        /// <summary>
        /// Tiles column by column in steps of the DPI-scaled thumbnail size. A tile that starts
        /// inside the image is drawn even if it runs past the edge, where it is clipped. A 1920 px
        /// width with 100 px tiles gives 20 columns, the last spanning 1900 to 2000. Pictures are
        /// drawn without repeats until all have been used, then the pool refills. On cancel the
        /// partly drawn image is returned and callers discard it after their own cancellation
        /// check.
        /// </summary>
        public static Image CreateThumbnailMosaic(BackgroundWorker worker, IScreen screen, ArrayList photo_thumbnails)
        {
            Rectangle bounds = screen.Bounds;
            int thumbnail_size = Extensions.ScaleForDPI(SwitcherBase.MosaicThumbnailSize);

            Image img = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics g = Graphics.FromImage(img))
            {
                ImageUtilities.SetDrawingQuality(g);

                List<int> available_pictures = new List<int>();

                for (int cc = 0; cc < img.Width; cc += thumbnail_size)
                {
                    for (int dd = 0; dd < img.Height; dd += thumbnail_size)
                    {
                        if (IsCancelPending(worker))
                        {
                            return img;
                        }

                        if (available_pictures.Count == 0)
                        {
                            for (int ee = 0; ee < photo_thumbnails.Count; ee++)
                            {
                                available_pictures.Add(ee);
                            }
                        }

                        int pos = Utilities.RandomNumber(0, available_pictures.Count - 1);
                        int pic = available_pictures[pos];
                        available_pictures.RemoveAt(pos);
                        string pic_file;
                        // Only DownloadedPhoto entries are supported; any other element type ends
                        // the mosaic with NotSupportedException.
                        if (photo_thumbnails[pic] is DownloadedPhoto)
                            pic_file = (photo_thumbnails[pic] as DownloadedPhoto).FileName;
                        else
                            throw new NotSupportedException();
                        using (Image bm = ImageUtilities.GetImageFromFile(pic_file))
                        using (Image resized = ImageUtilities.ResizeImage(bm, thumbnail_size, thumbnail_size, Position.overscale))
                            g.DrawImage(resized, cc, dd, thumbnail_size, thumbnail_size);
                    }
                }
            }
            return img;
        }

        /// <summary>
        /// Carries the inputs for one full-size download onto a plain thread. The exception is
        /// captured instead of thrown, because an unhandled exception on such a thread would end
        /// the process; GetPicturesStandardImpl rethrows it after the thread exits.
        /// </summary>
        private class FullScreenDownloadWorker
        {
            public SwitcherBase Switcher { get; set; }
            public IPhoto Photo { get; set; }
            public Rectangle ScreenSize { get; set; }
            public Exception ExceptionThrown { get; set; }

            public void Work()
            {
                try
                {
                    Switcher.DownloadFullSizePicture(Photo, ScreenSize);
                }
                catch (Exception ex)
                {
                    ExceptionThrown = ex;
                }
            }
        }
    }
}
