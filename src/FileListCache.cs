using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace BackgroundSwitcher
{
    // This implements a cache of the file list for a particular folder to store image-specific attributes such as the
    // original URL from which the image came, and the unique image identifier. This allows, for example, a "favorites" folder
    // that contains links to the actual downloaded images and still allows the original URL and unique identifier to be returned
    // for those images, such as for attribution metadata. Another example is that windows explorer only ever downloads one
    // thumbnail for a jpg, and so to group downloads by their unique image identifier in windows explorer it becomes necessary
    // for allaria to always consider the image present in the count.
    public sealed class FileListCache
    {
        /// <summary>
        /// file_name is a full path or a name relative to the folder, depending on the full_paths
        /// value passed to AddToCache. cached_time is the last time AddToCache saw the file.
        /// </summary>
        public class FileListMapEntry : XmlBase
        {
            public string file_name;
            public DateTime cached_time;
            public string original_location;
            public string unique_identifier;
        }

        public class FileListMap : XmlBase
        {
            public FileListMapEntry[] map = null;

            public override void LoadFromXml(XmlNode node)
            {
                map = LoadListFromXML<FileListMapEntry>(node, "map", "FileListMapEntry").ToArray();
            }

            public override void SaveToXml(XmlDocument doc, XmlNode root_node)
            {
                Append(doc, root_node, "map", "FileListMapEntry", true, map);
            }

            private static string GetCacheMapFile( string folder )
            {
                // This name must match the one CullExpiredMapEntries skips, or the index would
                // delete itself.
                return Path.Combine( folder, "CacheIndex.xml" );
            }

            public static FileListMap LoadMap( string folder )
            {
                string cache_file = GetCacheMapFile( folder );
                FileListMap map = new FileListMap();
                // A missing or unparsable index gives a map whose map field is null.
                if (File.Exists(cache_file))
                {
                    XmlDocument document = new XmlDocument();
                    try
                    {
                        document.Load(cache_file);
                    }
                    catch
                    {
                        return map;
                    }
                    map.LoadFromXml(document.DocumentElement);
                }
                return map;
            }

            public static void SaveMap( string folder, FileListMap map )
            {
                string cache_file = GetCacheMapFile(folder);
                XmlDocument document = new XmlDocument();
                document.LoadXml(URLsAndKeys.FileListMapXML);
                map.SaveToXml(document, document.DocumentElement);
                try
                {
                    document.Save(cache_file);
                }
                catch
                {
                    // A failed save removes the file, so the next LoadMap starts empty rather than
                    // reading a partial index.
                    Utilities.TryDeleteFile( cache_file );
                }
            }
        }

        public static void AddToCache( string folder, ArrayList file_names, bool full_paths, TimeSpan cache_duration )
        {
            DateTime now = DateTime.Now;

            FileListMap list_cache = FileListMap.LoadMap( folder );

            ArrayList map = new ArrayList();
            if (list_cache.map != null)
                map.AddRange(list_cache.map);
            for( int i = 0; i < file_names.Count; ++i )
            {
                // Every item must be a DownloadedPhoto; any other item leaves photo null.
                DownloadedPhoto photo = file_names[i] as DownloadedPhoto;
                bool is_new_entry = true;
                foreach (FileListMapEntry entry in map )
                {
                    // File names are matched case-insensitively. A match only refreshes
                    // cached_time and keeps the original location and identifier from the first
                    // add.
                    if (String.Compare(entry.file_name, photo.FileName, true, CultureInfo.InvariantCulture) == 0)
                    {
                        is_new_entry = false;
                        entry.cached_time = now;
                        break;
                    }
                }
                if (is_new_entry)
                {
                    FileListMapEntry entry = new FileListMapEntry();
                    entry.file_name = photo.FileName;
                    entry.original_location = photo.OriginalLocation;
                    entry.unique_identifier = photo.UniqueIdentifier;
                    entry.cached_time = now;
                    map.Add(entry);
                }
            }
            // Uses the same 'now', so entries added or refreshed in this call are never expired
            // (difference zero). With a 7-day duration, an entry last seen 8 days ago is deleted
            // and one seen 6 days ago is kept.
            CullExpiredMapEntries( folder, full_paths, cache_duration, now, map );

            // assign the list
            list_cache.map = (FileListMapEntry[]) map.ToArray(typeof(FileListMapEntry));

            // save the cache as serialized xml containing file names, original urls, unique image identifiers
            FileListMap.SaveMap(folder, list_cache);
        }

        private static void CullExpiredMapEntries( string folder, bool full_paths, TimeSpan cache_duration, DateTime cached_time, ArrayList map )
        {
            // remove all expired items
            ArrayList items_to_remove = new ArrayList();
            List<string> real_file_list = new List<string>();
            // Entries are collected first and removed after the loop, because changing an
            // ArrayList while enumerating it throws.
            foreach (FileListMapEntry map_entry in map)
            {
                if ((cached_time - map_entry.cached_time) > cache_duration)
                {
                    if (full_paths)
                    {
                        Utilities.TryDeleteFile( map_entry.file_name );
                    }
                    else
                    {
                        Utilities.TryDeleteFile( Path.Combine( folder, map_entry.file_name ) );
                    }
                    items_to_remove.Add(map_entry);
                }
                else
                {
                    if (full_paths)
                    {
                        // The kept list always holds full paths, so it can be compared with the
                        // paths Directory.GetFiles returns.
                        real_file_list.Add(map_entry.file_name);
                    }
                    else
                    {
                        real_file_list.Add(Path.Combine(folder, map_entry.file_name));
                    }
                }
            }
            foreach (FileListMapEntry map_entry in items_to_remove)
                map.Remove(map_entry);

            // remove any files in this folder that aren't present in the cache
            List<string> files_to_remove = new List<string>();
            try
            {
                // Only remove files from the cache if they meet the following conditions:
                // 1. They are not present in the cache index
                // 2. They are not the cache index
                // 3. They are not hidden
                // 4. They are not a system file
                // The list of files we control will likely never contain directories, but just in case..
                // These conditions should mean that we don't remove user's hidden files, system files, etc.
                string[] files = Directory.GetFiles(folder);
                // Directory.GetFiles lists files only, never subdirectories.
                foreach (string file in files)
                {
                    FileAttributes attributes = File.GetAttributes(file);

                    if (!real_file_list.Contains(file) && 
                        0 != String.Compare(Path.GetFileName(file), "CacheIndex.xml", true, CultureInfo.InvariantCulture) &&
                        (FileAttributes.Hidden & attributes) == 0 &&
                        (FileAttributes.System & attributes) == 0)
                    {
                        files_to_remove.Add(file);
                    }
                }
            }
            catch { }

            // Runs even after an exception during enumeration, deleting whatever files were
            // collected before it.
            foreach (string file in files_to_remove)
                Utilities.TryDeleteFile( file );
        }
    }
}
