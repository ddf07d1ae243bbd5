/*
 * Finds picture files in a folder by matching one extension pattern at a time, and can descend
 * into subfolders. It can also replace Webshots container files with the entries they hold. One
 * entry point hands batches to a callback and honours BackgroundWorker cancellation, another
 * collects into an ArrayList, and a third stops at the first picture found. Errors on a pattern or
 * folder are swallowed, so an unreadable folder only drops its own results.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace BackgroundSwitcher
{
    public static class FolderPictureFinder
    {
        public delegate void PictureStoreDelegate(string[] file);

        /// <summary>
        /// The storer is called once per extension pattern per folder, possibly with an empty
        /// array. Cancellation is checked only before descending into each subfolder, and a
        /// cancelled scan simply returns.
        /// </summary>
        public static void AddPicturesInThisFolder(BackgroundWorker worker, PictureStoreDelegate storer, string folder, bool recurse)
        {
            /* Find the static picture files directly in this folder */
            foreach (string extension in GetPictureFileExtensions())
            {
                // A failure here, such as a missing or inaccessible folder, skips just this
                // pattern, and the loop continues with the next one.
                try
                {
                    List<string> files = new List<string>();
                    files.AddRange(Directory.GetFiles(folder, extension));
                    ProcessAndExpandPictures(files);

                    storer(files.ToArray());
                }
                catch
                {
                    /* ignored */
                }
            }

            /* Recursively, find the static picture files in sub-folders of this folder */
            if (recurse)
            {
                try
                {
                    string[] sub_folders = Directory.GetDirectories(folder);
                    foreach (string sub_folder in sub_folders)
                    {
                        if (worker != null && worker.CancellationPending)
                        {
                            return;
                        }
                        AddPicturesInThisFolder(worker, storer, sub_folder, recurse);
                    }
                }
                catch
                {
                    /* ignored */
                }
            }
        }

        /// <summary>
        /// With no worker passed, cancellation is never checked, so this overload always scans the
        /// whole tree.
        /// </summary>
        public static void AddPicturesInThisFolder(ArrayList pictures, string folder, bool recurse)
        {
            AddPicturesInThisFolder(null, delegate (string[] files)
            {
                pictures.AddRange(files);
            }, folder, recurse);
        }

        /// <summary>
        /// Uses the same search as AddPicturesInThisFolder but returns at the first non-empty
        /// result. A Webshots file that fails to read is removed before the count, so it does not
        /// count as a picture.
        /// </summary>
        public static bool DoesThisFolderContainAtLeastOnePicture(string folder, bool recurse)
        {
            /* Find the static picture files directly in this folder */
            foreach (string extension in GetPictureFileExtensions())
            {
                try
                {
                    List<string> files = new List<string>();
                    files.AddRange(Directory.GetFiles(folder, extension));
                    ProcessAndExpandPictures(files);

                    if (files.Count > 0)
                    {
                        return (true);
                    }
                }
                catch
                {
                    /* ignored */
                }
            }

            /* Recursively, find the static picture files in sub-folders of this folder */
            if (recurse)
            {
                try
                {
                    string[] sub_folders = Directory.GetDirectories(folder);
                    foreach (string sub_folder in sub_folders)
                    {
                        if (DoesThisFolderContainAtLeastOnePicture(sub_folder, recurse))
                        {
                            return (true);
                        }
                    }
                }
                catch
                {
                    /* ignored */
                }
            }

            return (false);
        }

        private static ArrayList GetPictureFileExtensions()
        {
            // A new list is built on every call, so a change to the Webshots setting takes effect
            // on the next scan.
            ArrayList file_types = new ArrayList {
                /* Microsoft supported file types */
                "*.jpeg", "*.jpg", "*.gif", "*.bmp", "*.png", "*.tif", "*.tiff", "*.wmf", "*.heic",
                /* Other supported file types */
                "*.webp"
                , "*.hif" /* High efficiency image format */
                , "*.jxl" /* JPEG XL */
                , "*.dng" /* Raw DNG image */
                , "*.nef" /* Raw Nikon image */
            };

            if (Globals.Settings.include_local_webshots_pictures)
            {
                file_types.Add("*.wb1");
                file_types.Add("*.wbc");
                file_types.Add("*.wbp");
                file_types.Add("*.wbz");
            }

            return (file_types);
        }

        /// <summary>
        /// Does nothing unless Webshots support is on. Removals and additions are collected first
        /// and applied after the loop, because changing the list during foreach would throw. For
        /// example, [a.jpg, b.wbc], where b holds three entries, becomes [a.jpg, e1, e2, e3].
        /// </summary>
        private static void ProcessAndExpandPictures(List<string> files)
        {
            if (Globals.Settings.include_local_webshots_pictures)
            {
                List<string> entries_to_remove = new List<string>();
                List<string> webshots_entries_to_add = new List<string>();

                foreach (string file in files)
                {
                    try
                    {
                        if (WebshotFileReader.IsWebshotsFile(file))
                        {
                            using (WebshotFileReader webshot_file = new WebshotFileReader(file))
                            {
                                List<string> entries = webshot_file.Contents();
                                if (entries.Count > 0)
                                {
                                    entries_to_remove.Add(file);
                                    webshots_entries_to_add.AddRange(entries);
                                }
                            }
                        }
                    }
                    catch
                    {
                        // A file that throws while being checked or read is dropped. A Webshots
                        // file with zero entries, by contrast, stays in the list unchanged.
                        entries_to_remove.Add(file);
                    }
                }

                foreach (string entry in entries_to_remove)
                {
                    files.Remove(entry);
                }

                files.AddRange(webshots_entries_to_add);
            }
        }
    }
}
