using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace BackgroundSwitcher
{
    /// <summary>
    /// One of the threads of SwitchEngine.GetPicturesAsynchronously. Each takes photos at random
    /// out of the shared list (so no photo is taken twice) and puts each one it gets into the
    /// cache folder as "MD5 of its location.jpg", the name SwitcherBase.FlushPictureFromCache
    /// deletes. A picture already there is used as it is. It stops when the shared result list
    /// holds pictures_to_download photos or no photo is left. Both lists are synchronised
    /// wrappers shared by all the threads.
    /// </summary>
    public class PhotoDownloader<TException> where TException : Exception
    {
        private ArrayList _photos;
        private ArrayList _downloaded;
        private string _cache_folder;
        private int _pictures_to_download;
        private DownloadPhotoDelegate _download_delegate;
        private PreparePhotoDelgate _prepare_photo_delegate;
        private ShouldSkipPhotoDelegate _should_skip_photo_delegate;

        public PhotoDownloader(ArrayList photos, ArrayList downloaded, string cache_folder, int pictures_to_download,
            DownloadPhotoDelegate download_delegate, PreparePhotoDelgate prepare_photo_delegate, ShouldSkipPhotoDelegate should_skip_photo_delegate)
        {
            _photos = photos;
            _downloaded = downloaded;
            _cache_folder = cache_folder;
            _pictures_to_download = pictures_to_download;
            _download_delegate = download_delegate;
            _prepare_photo_delegate = prepare_photo_delegate;
            _should_skip_photo_delegate = should_skip_photo_delegate;
        }

        public void Work()
        {
            SwitchPhoto photo;
            while ((photo = TakePhoto()) != null)
            {
                try
                {
                    if (_should_skip_photo_delegate(photo))
                    {
                        continue;
                    }
                    _prepare_photo_delegate(photo);

                    string file_name = Path.Combine(_cache_folder, String.Format(CultureInfo.InvariantCulture, "{0}.jpg", Utilities.Md5Hash(photo.Photo.OriginalLocation)));
                    if (!File.Exists(file_name))
                    {
                        // Written under another name first, so a thread stopped half way never
                        // leaves a broken picture under the cached name.
                        string part_file = file_name + ".part";
                        using (Stream picture = _download_delegate(photo))
                        {
                            // A source may hand its stream back positioned at its end.
                            if (picture.CanSeek)
                            {
                                picture.Position = 0;
                            }
                            using (FileStream file = File.Create(part_file))
                            {
                                picture.CopyTo(file);
                            }
                        }
                        File.Move(part_file, file_name);
                    }

                    lock (_downloaded.SyncRoot)
                    {
                        if (_downloaded.Count < _pictures_to_download)
                        {
                            _downloaded.Add(new DownloadedPhoto(file_name, photo.Photo.OriginalLocation, photo.Photo.PictureTitle, photo.Photo.UniqueIdentifier));
                        }
                    }
                }
                catch (TException)
                {
                    // The source could not give this photo, or refused it; another one is taken.
                }
                catch (Exception)
                {
                    // Anything else (a broken file, a full disk) costs this photo only: an
                    // exception leaving this thread would end the program.
                }
            }
        }

        /// <summary>
        /// Null once enough photos are in or none is left.
        /// </summary>
        private SwitchPhoto TakePhoto()
        {
            lock (_photos.SyncRoot)
            {
                if (_photos.Count == 0 || _downloaded.Count >= _pictures_to_download)
                {
                    return null;
                }
                int index = Utilities.RandomNumber(0, _photos.Count);
                SwitchPhoto photo = (SwitchPhoto)_photos[index];
                _photos.RemoveAt(index);
                return photo;
            }
        }
    }
}
