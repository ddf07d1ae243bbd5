/*
 * Defines the contract that each photo source implements: initialising, listing photos, preparing
 * them, reading size and author, and downloading them at several sizes. It also supplies shared
 * static helpers. These swap the background picture sets and refresh the desktop, delete a photo's
 * cached quarter-screen and thumbnail files, check for cancellation, and clamp the mosaic
 * thumbnail size. Worker and EventArgs hold the BackgroundWorker context for a run.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.ComponentModel;
using Microsoft.Win32;

namespace BackgroundSwitcher
{
    public abstract class SwitcherBase
    {
        public delegate System.Drawing.Image CreateMontageDelegate(List<DownloadedPhoto> photos, IScreen screen);
        public delegate int PhotosForScreenDelegate(IScreen screen);

        public BackgroundWorker Worker { get; set; }
        public DoWorkEventArgs EventArgs { get; set; }

        public abstract void Initialise();
        public abstract ArrayList GetPhotos();
        public virtual void Finished() { }

        public abstract void PreparePhoto(IPhoto iphoto);
        /// <summary>
        /// By default the screen rectangle is ignored and the normal preparation is used.
        /// </summary>
        public virtual void PrepareFullScreenPhoto(IPhoto iphoto, Rectangle screen)
        {
            PreparePhoto(iphoto);
        }
        public abstract Size GetPhotoSize(IPhoto iphoto);
        public abstract string GetPhotoAuthor(IPhoto iphoto);

        /// <summary>
        /// Does nothing by default; an override may throw to reject a photo that is too small.
        /// </summary>
        public virtual void ThrowIfStandardSizePhotoIsTooSmall(IPhoto photo, Size size, Rectangle? screen)
        {
        }

        public abstract bool DownloadFullSizePicture(IPhoto iphoto, Rectangle screen_size);
        public abstract Stream DownloadFullSizePictureToStream(IPhoto iphoto);
        public abstract Stream DownloadThumbnailToStream(IPhoto iphoto);
        public abstract Stream DownloadQuarterScreenToStream(IPhoto iphoto);

        /// <summary>
        /// Exchanges Current and Temp and then empties Current. IO and access errors from the swap
        /// are wrapped in SwitcherException, and in that case Clear is not reached.
        /// </summary>
        protected static void PreRefreshPicture()
        {
            try
            { 
                // Swap around the background indecies so that we don't
                // overwrite the current one.
                BackgroundPictures.Swap(BackgroundPictures.Current, BackgroundPictures.Temp);
            }
            catch (IOException iox)
            {
                throw new SwitcherException(Resources.FailedToSwapBackgrounds, iox);
            }
            catch (UnauthorizedAccessException uax)
            {
                throw new SwitcherException(Resources.FailedToSwapBackgrounds, uax);
            }

            BackgroundPictures.Current.Clear();
        }

        /// <summary>
        /// Every caller must be granted unmanaged-code permission.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static void RefreshImage(bool abrupt)
        {
            // It is possible that there are no background pictures if they were
            // deleted or moved or not downloaded because of an error. In that
            // case no background refresh is necessary or appropriate.
            if (BackgroundPictures.Current.Pictures.Count > 0 &&
                Globals.CurrentPictures != null && Globals.CurrentPictures.Length != 0)
            {
                // After this call, the pictures that were in Current are in Temp, which is the set
                // handed to RefreshBackground.
                PreRefreshPicture();
                ChangeBackground.RefreshBackground(BackgroundPictures.Temp, Globals.Settings.show_picture_info, abrupt);
            }
        }

        /// <summary>
        /// Flushes the picture pointed to by the original_location from the cache so that the next
        /// time it needs to be downloaded it will be refreshed from the original location rather
        /// than reused from the cache.
        /// </summary>
        /// <param name="original_location"></param>
        public static void FlushPictureFromCache(string original_location)
        {
            // Both cache folders name a photo's file as the Md5Hash of its original location plus
            // ".jpg", so the same name is removed from each folder.
            Utilities.TryDeleteFile(Path.Combine(Globals.QuarterScreenCacheFolder, String.Format(CultureInfo.InvariantCulture, "{0}.jpg", Utilities.Md5Hash(original_location))));
            Utilities.TryDeleteFile(Path.Combine(Globals.ThumbnailCacheFolder, String.Format(CultureInfo.InvariantCulture, "{0}.jpg", Utilities.Md5Hash(original_location))));
        }

        protected static int MaximumDownloadThumbnailConcurrentThreads
        {
            get { return 10; }
        }

        protected static bool IsCancelPending(BackgroundWorker worker)
        {
            return worker.CancellationPending;
        }

        /// <summary>
        /// e.Cancel is set only when cancellation is pending. A null worker returns false without
        /// touching e.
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
        
        public abstract bool CanSwitch
        {
            get;
        }
        
        public virtual bool ShouldThisPictureBeSkipped(IPhoto photo)
        {
            // A photo is skipped when it has no identifier or its identifier is on the
            // never-show-again list.
            return (String.IsNullOrEmpty(photo.UniqueIdentifier)) ||
                NeverShowAgain.All.Contains(photo.UniqueIdentifier);
        }

        public abstract bool SupportsSendToWeb
        {
            get;
        }

        public static int MosaicThumbnailSize
        {
            get
            {
                int min = 70;
                int max = 120;
                // The setting is clamped to the range 70 to 120: 50 gives 70, 200 gives 120, and
                // 90 stays 90.
                return Math.Max(min, Math.Min(Globals.Settings.thumbnail_mosaic_size, max));
            }
        }
    }
}
