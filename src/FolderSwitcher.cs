/*
 * Supplies wallpaper photos from the user's enabled watch folders. GetPhotos gathers the paths,
 * removes duplicates, ignored-folder files and regex matches, and wraps each remaining path in a
 * FolderPhoto. The per-photo methods then read metadata or write JPEG copies. Folder scans go
 * through GetPicturesFromFolder, which reads a FolderListCache keyed by folder path and recurse
 * flag. CanSwitch builds keys of the same form, so it can answer from scans that GetPhotos has
 * already cached. Long loops check IsCancelPending and stop early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BackgroundSwitcher {
    /// <summary>
    /// Every override casts the incoming IPhoto with "as FolderPhoto" and uses the result without a
    /// null check, so it expects photos created by GetPhotos.
    /// </summary>
    public class FolderSwitcher : CoreSwitcher<FolderSwitcherException> {
        public override void Initialise() {
            // no initialisation required
        }

        public override ArrayList GetPhotos() {
            // because the user can specify more than one top level folder, we're going to store the picture
            // list for each top level folder so we can cache the results right here.


            // first, we need to compile a list of folders to parse.
            ArrayList folder_list = new ArrayList();


            if (Globals.Settings.watch_folders != null) {
                foreach (WatchFolder folder in Globals.Settings.watch_folders) {
                    // A cancel during folder collection returns null, while a cancel in the later
                    // loops returns the partial list built so far.
                    if (SwitcherBase.IsCancelPending(Worker, EventArgs)) {
                        return null;
                    }

                    // Disabled folders and folders that fail the existence check are skipped
                    // without error, so the exception below is thrown only when none of them is
                    // usable.
                    if (folder.Enabled && Utilities.TryDirectoryExists(folder.Folder)) {
                        folder_list.Add(folder.Folder);
                    }
                }
            }

            if (folder_list.Count == 0) {
                throw new SwitcherException(Resources.FailedToGetPhotos);
            }

            ArrayList picture_list = new ArrayList();

            foreach (string folder in folder_list) {
                // Each folder gets a fresh set, so a picture in two watch folders is added twice
                // to picture_list; the final pass removes that duplicate.
                HashSet<string> pictures_found_in_this_folder = new HashSet<string>();
                GetPicturesFromFolder(folder, Globals.Settings.watch_traverse_subdirectories, pictures_found_in_this_folder);

                if (SwitcherBase.IsCancelPending(Worker, EventArgs)) {
                    return picture_list;
                }

                picture_list.AddRange(pictures_found_in_this_folder.ToArray());
            }

            // did they give us any folders to trim out of the list?
            HashSet<string> ignore_these = new HashSet<string>();
            if (Globals.Settings.watch_ignore_folders_active) {
                foreach (string folder in Globals.Settings.watch_folders_to_ignore) {
                    // Ignore folders are always scanned with subfolders, whatever the traverse
                    // setting is, so a file anywhere beneath an ignore folder is dropped.
                    GetPicturesFromFolder(folder, true, ignore_these);

                    if (SwitcherBase.IsCancelPending(Worker, EventArgs)) {
                        return picture_list;
                    }
                }
            }

            // finally, walk through the list and weed out dupes and flake photos (such as thumbs.db, desktop.ini, etc)
            ArrayList final_list = new ArrayList();
            HashSet<string> already_added_picture = new HashSet<string>();

            foreach (string picture in picture_list) {
                // Exclusion is by exact path string, so an ignored file reached through a
                // differently written path stays in the list.
                if (already_added_picture.Contains(picture) || ignore_these.Contains(picture)) {
                    continue;
                }
                
                // The path is marked as seen before the regex test, so a later duplicate of an
                // excluded path is skipped at once.
                already_added_picture.Add(picture);

                // Regex.Match succeeds on a match anywhere in the full path. For example, the
                // expression "backup" drops C:\pics\backup\a.jpg as well as C:\pics\mybackup.jpg.
                if (Globals.Settings.watch_use_regex_exclusion &&
                      !String.IsNullOrEmpty(Globals.Settings.watch_regex_exclusion_expression) &&
                      Regex.Match(picture, Globals.Settings.watch_regex_exclusion_expression).Success) {
                    continue;
                }

                final_list.Add(new FolderPhoto(picture));
            }

            return final_list;
        }

        public override void PreparePhoto(IPhoto iphoto) {
            // Any failure below, including the cast, is rethrown as a FolderSwitcherException with
            // the original as its inner exception.
            try {
                FolderPhoto photo = (iphoto as FolderPhoto);

                if (!WebshotFileReader.IsWebshotsFile(photo.Photo)) {
                    // set the metadata for the photo - copyright, title. We don't do this for wbx's, because
                    // we know the webshot will let us download the caption
                    bool is_montage_mode = Globals.DisplayMode == Position.thumbnailmosaic ||
                                           Globals.DisplayMode == Position.postcardpile ||
                                           Globals.DisplayMode == Position.polaroidpile ||
                                           Globals.DisplayMode == Position.collage;
                    // The second argument is false only in the four montage display modes and true
                    // in every other mode.
                    DateTime? date_taken = ImageUtilities.GetDateFromImage(photo.Photo, !is_montage_mode);

                    if (date_taken != null) {
                        photo.PictureDate = (DateTime)date_taken;
                    }

                    // Ordinary image files leave Title and Author unchanged; only the date is
                    // filled in, and only when one was found.
                    return;
                }

                // wbx file? reset the properties based on the info in the file
                using (WebshotFileReader reader = new WebshotFileReader(photo.OriginalLocation)) {
                    // The path encodes which image inside the Webshots container it refers to. The
                    // bounds check below skips the metadata when that index is not below the
                    // container's image count.
                    int index = FileWithContents.Index(photo.Photo);
                    int loop_length = reader.GetImageCount();
                    if (index < loop_length) {
                        using (WBImage image = reader.GetImageAt(index)) {
                            photo.Title = image.Title;
                            photo.Author = image.Credit;
                        }
                    }
                }
            } catch (System.Exception e) {
                throw new FolderSwitcherException(e.Message, e);
            }
        }

        public override Size GetPhotoSize(IPhoto photo) {
            try {
                using (System.Drawing.Image image = ImageUtilities.GetImageFromFile((photo as FolderPhoto).Photo)) {
                    return new Size(image.Width, image.Height);
                }
            } catch {
                // Unreadable or missing images report a size of -1 by -1 instead of throwing.
                return new Size(-1, -1);
            }
        }

        public override bool ShouldThisPictureBeSkipped(IPhoto photo) {
            if (base.ShouldThisPictureBeSkipped(photo)) {
                return true;
            }

            // A photo is skipped when the base rules reject it, when its file is missing or not
            // visible, or when it cannot be loaded or is too small.
            return !IsThisPictureAcceptable((photo as FolderPhoto).Photo);
        }

        public override string GetPhotoAuthor(IPhoto photo) {
            return (photo as FolderPhoto).Author;
        }

        public override bool DownloadFullSizePicture(IPhoto iPhoto, Rectangle screen_size) {
            FolderPhoto photo = (iPhoto as FolderPhoto);

            // The first pass writes the source to TempJpeg as JPEG, deleting any earlier file
            // first.
            using (System.Drawing.Image image = ImageUtilities.GetImageFromFile(photo.Photo)) {
                // delete dest if necessary
                if (File.Exists(Globals.TempJpeg)) {
                    Utilities.DeleteFile(Globals.TempJpeg);
                }

                // ensure that it's saved as a Jpeg (for the sake of a uniform name)
                ImageUtilities.SaveImage(image, Globals.TempJpeg, ImageFormat.Jpeg);
            }

            // we need to load it in again, and save it a temp2
            using (System.Drawing.Image image = ImageUtilities.GetImageFromFile(Globals.TempJpeg)) {
                // The TempJpeg image is still open here, so the copy is written to TempJpeg2. The
                // using block disposes it before TempJpeg is deleted and replaced by the copy.
                ImageUtilities.SaveImage(image, Globals.TempJpeg2, ImageFormat.Jpeg);
            }

            // move temp2 to temp
            Utilities.DeleteFile(Globals.TempJpeg);
            Utilities.MoveFile(Globals.TempJpeg2, Globals.TempJpeg);
            return true;
        }

        public override Stream DownloadThumbnailToStream(IPhoto iPhoto) {
            FolderPhoto photo = (iPhoto as FolderPhoto);

            // Thumbnail, quarter-screen and full-size streams all apply the same checks and throw
            // the same exception when the file is gone or would be skipped.
            if (!Utilities.IsFileThereAndVisible(photo.OriginalLocation) || ShouldThisPictureBeSkipped(iPhoto)) {
                throw new FolderSwitcherException();
            }

            using (System.Drawing.Image thumbnail = ImageUtilities.GenerateThumbnailFromImageFile(photo.Photo, SwitcherBase.MosaicThumbnailSize, SwitcherBase.MosaicThumbnailSize)) {
                // The caller owns the returned MemoryStream and must dispose it; only the
                // thumbnail image is disposed here.
                MemoryStream ms = new MemoryStream();
                ImageUtilities.SaveImage(thumbnail, ms, ImageFormat.Jpeg);
                return ms;
            }
        }

        public override Stream DownloadQuarterScreenToStream(IPhoto iphoto) {
            FolderPhoto photo = (iphoto as FolderPhoto);

            if (!Utilities.IsFileThereAndVisible(photo.OriginalLocation) || ShouldThisPictureBeSkipped(iphoto)) {
                throw new FolderSwitcherException();
            }

            using (System.Drawing.Image image = ImageUtilities.GetImageFromFile(photo.Photo)) {
                
                int width = image.Width;
                int height = image.Height;
                int max = Globals.Settings.watch_max_montage_photo_size;

                // only if the width or height exceeds the max.
                if (Math.Max(width, height) > max) {

                    // A square image takes the else branch, so both sides end up equal to max.
                    if (width > height) {
                        width = max;
                        height = (int)Math.Round((double)max / (double)image.Width * image.Height);
                    } else {
                        height = max;
                        width = (int)Math.Round((double)max / (double)image.Height * image.Width);
                    }
                }
                                
                MemoryStream ms = new MemoryStream();
                // Images already within max keep their size but still go through ResizeImage
                // before JPEG encoding.
                using (Image thumbnail = ImageUtilities.ResizeImage(image, width, height, Position.scale)) {
                    ImageUtilities.SaveImage(thumbnail, ms, ImageFormat.Jpeg);
                    return ms;
                }
            }
        }

        public override Stream DownloadFullSizePictureToStream(IPhoto iphoto) {
            FolderPhoto photo = (iphoto as FolderPhoto);

            if (!Utilities.IsFileThereAndVisible(photo.OriginalLocation) || ShouldThisPictureBeSkipped(iphoto)) {
                throw new FolderSwitcherException();
            }

            // The full image is re-encoded as JPEG whatever its source format, with no resizing.
            using (Image image = ImageUtilities.GetImageFromFile(photo.Photo)) {
                MemoryStream ms = new MemoryStream();
                ImageUtilities.SaveImage(image, ms, ImageFormat.Jpeg);
                return ms;
            }
        }

        public override bool CanSwitch {
            get {
                // if we have folders, we can run!
                if (Globals.Settings.watch_folders != null && Globals.Settings.watch_folders.Count > 0) {
                    bool include_subdirectories = Globals.Settings.watch_traverse_subdirectories;
                    foreach (WatchFolder folder in Globals.Settings.watch_folders) {
                        // The first enabled, existing folder with either a non-empty cached list
                        // or at least one picture on disk makes this true. Later folders are not
                        // examined.
                        if (folder.Enabled) {
                            try {
                                if (System.IO.Directory.Exists(folder.Folder)) {
                                    // check the cache - if it's there, we're fine
                                    // create a key in the form folder_path + the recurse flag
                                    NameValueCollection folder_key = new NameValueCollection();
                                    // The key matches the one built in GetPicturesFromFolder, so a
                                    // scan cached there for the same recurse setting is found
                                    // here.
                                    folder_key.Add("folder", folder.Folder);
                                    folder_key.Add("recurse", include_subdirectories.ToString());
                                    
                                    System.Collections.Generic.List<FolderPhotoLookup> cache = new FolderListCache().Find(folder_key);
                                    // A cached entry with no pictures is ignored and the disk is
                                    // checked instead.
                                    if (null != cache && cache[0].Pictures.Count > 0) {
                                        return true;
                                    }

                                    // else, just make sure there's at least one picture in that folder
                                    if (FolderPictureFinder.DoesThisFolderContainAtLeastOnePicture(folder.Folder, include_subdirectories)) {
                                        return true;
                                    }
                                }
                            } catch {
                            }
                        }
                    }
                }

                return false;
            }
        }

        public override bool SupportsSendToWeb {
            get {
                return false;
            }
        }

        private static bool IsThisPictureAcceptable(string picture) {
            if (!Utilities.IsFileThereAndVisible(FileWithContents.TrueFileName(picture))) {
                return false;
            }

            try {
                using (System.Drawing.Image image = ImageUtilities.GetImageFromFile(picture)) {
                    // The shorter side must reach the setting. For example, with a setting of 600,
                    // an 800 by 500 image has a minimum of 500 and is rejected.
                    if (Math.Min(image.Width, image.Height) < Globals.Settings.smallest_dimension_must_be_wider_than) {
                        return false;
                    }

                    return true;
                }
            } catch {
                // A file that cannot be opened as an image is treated as unacceptable rather than
                // raising an error.
                return false;
            }
        }

        private void GetPicturesFromFolder(string folder, bool recurse, HashSet<string> found_pictures) {
            // look in the cache first.
            NameValueCollection key = new NameValueCollection();
            key.Add("folder", folder);
            key.Add("recurse", recurse.ToString());
            bool from_cache = true;

            System.Collections.Generic.List<FolderPhotoLookup> data = new FolderListCache().Find(key);

            // Cancelling after the lookup returns with found_pictures untouched, so the caller
            // gets nothing from this folder.
            if (SwitcherBase.IsCancelPending(Worker, EventArgs)) {
                return;
            }

            // A missing or empty cache entry triggers a fresh crawl. Folders with no pictures are
            // therefore rescanned on every call.
            if (null == data || data[0].Pictures.Count == 0) {
                from_cache = false;
                FolderPhotoLookup protodata = new FolderPhotoLookup();
                FolderPictureFinder.AddPicturesInThisFolder(this.Worker,
                                                            delegate(string[] pictures) {
                                                                // The finder may call back several times; each batch
                                                                // is appended to the single lookup that replaces the
                                                                // cache result.
                                                                protodata.Pictures.AddRange(pictures);
                                                            }, folder, recurse);
                // The crawl result is wrapped in a one-element list, so that data[0] reads the
                // same way for cached and fresh results.
                data = new System.Collections.Generic.List<FolderPhotoLookup> {protodata};
            }
            
            found_pictures.AddRange(data[0].Pictures.ToArray());

            // if there was no cache to start with (just finished crawling the filesystem), then
            // cache the results.
            if (!from_cache && data[0].Pictures.Count >= Globals.Settings.watch_cache_folder_picture_count_threshold) {
                // Only fresh crawls that reach the picture-count threshold are cached, so smaller
                // folders are rescanned on each call.
                new FolderListCache().Add(key, data);
            }
        }
    }
}
