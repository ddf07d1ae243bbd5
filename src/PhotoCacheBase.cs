using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Collections.Specialized;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Keeps an Index.xml in CacheFolder that records when each cached photo list was written, so
    /// lists older than the timeout are no longer reused.
    /// </summary>
    public abstract class PhotoCacheBase
    {
        public class PhotoCacheMapEntry : XmlBase
        {
            public string file_name;
            public DateTime cached_time;
        }

        public class PhotoCacheMap : XmlBase
        {
            public PhotoCacheMapEntry[] map;

            public override void LoadFromXml(XmlNode node)
            {
                // The "map" element name and the entry names taken from the type name must match
                // SaveToXml, or a saved index loads empty.
                map = XmlBase.LoadListFromXML<PhotoCacheMapEntry>(node, "map", typeof(PhotoCacheMapEntry).Name).ToArray();
            }

            public override void SaveToXml(XmlDocument doc, XmlNode root_node)
            {
                PhotoCacheMap.Append(doc, root_node, "map", typeof(PhotoCacheMapEntry).Name, true, map);
            }
        }

        /// <summary>
        /// One lock object per cache folder, shared by all instances, so that saves of the same
        /// index do not overlap.
        /// </summary>
        private static Dictionary<string, LockObj> _locks = new Dictionary<string, LockObj>();
        private class LockObj
        {
        }

        protected string CacheMapFile
        {
            get { return Path.Combine(CacheFolder, "Index.xml"); }
        }

        protected virtual int CacheTimeoutInMinutes
        {
            get { return Globals.Settings.photo_list_cache_timeout_in_minutes.EnsureInRange(60, 480); }
        }

        protected void AddToCacheMap(string file_name, DateTime cached_time)
        {
            PhotoCacheMap map = LoadMap();

            // convert the current map (if any) into a growable array list.
            ArrayList new_map = new ArrayList();
            if (map.map != null)
            {
                new_map.AddRange(map.map);
            }

            // update the map cache time of the existing file or
            // add the new one if not already present
            bool is_new_entry = true;
            // is_new_entry becomes false when the file is already listed, and only then is no new
            // entry appended.
            ArrayList to_remove = new ArrayList();
            foreach (PhotoCacheMapEntry entry in new_map)
            {
                if (string.Compare(entry.file_name, file_name, true, CultureInfo.InvariantCulture) == 0)
                {
                    is_new_entry = false;
                    // The matched entry gets the new time, so it can never fail the expiry check
                    // below.
                    entry.cached_time = cached_time;
                }

                // also check for old entries while we are enumerating
                // and add them to a list to be removed later
                if (cached_time - entry.cached_time > new TimeSpan(0, CacheTimeoutInMinutes, 0))
                {
                    string file_to_remove = Path.Combine(CacheFolder, entry.file_name);

                    // remove the file, ignoring any errors
                    Utilities.TryDeleteFile(file_to_remove);

                    // remove the entry
                    to_remove.Add(entry);
                }
            }

            // can't do this when enumerating the collection so a separate enumeration
            // was required
            foreach (PhotoCacheMapEntry remove_entry in to_remove)
            {
                new_map.Remove(remove_entry);
            }

            // add the new one to the end if required
            if (is_new_entry)
            {
                PhotoCacheMapEntry new_entry = new PhotoCacheMapEntry();
                new_entry.file_name = file_name;
                new_entry.cached_time = cached_time;
                new_map.Add(new_entry);
            }

            // save the new map.
            map.map = (PhotoCacheMapEntry[])new_map.ToArray(typeof(PhotoCacheMapEntry));
            SaveMap(map);
        }

        protected string FindFileInCache(NameValueCollection parameters)
        {
            string target_file = GeneratePathNameFromParameters(parameters);
            PhotoCacheMap map = LoadMap();
            if (map.map != null)
            {
                foreach (PhotoCacheMapEntry entry in map.map)
                {
                    // Only the file name is compared, ignoring case. The folder part of the
                    // generated path plays no part.
                    if (string.Compare(Path.GetFileName(target_file), entry.file_name, true, CultureInfo.InvariantCulture) == 0)
                    {
                        // we don't want to keep old cache files around
                        if (DateTime.Now - entry.cached_time <= new TimeSpan(0, CacheTimeoutInMinutes, 0))
                        {
                            // Returns the bare file name, not a full path.
                            return entry.file_name;
                        }

                        break; // we don't want to keep interating
                    }
                }
            }

            return null;
        }

        protected string GeneratePathNameFromParameters(NameValueCollection parameters)
        {
            // we cache based on a few different parameters so that 
            // we only ever request the information we need from flickr
            // we sort the keys first so that order of parameters
            // doesn't affect the cache name
            string[] keys = parameters.AllKeys;
            Array.Sort(keys);
            System.Text.StringBuilder concatenated = new StringBuilder();
            foreach (string key in keys)
            {
                // Only the values are joined, in key order, so {b=2, a=1} and {a=1, b=2} both hash
                // "12".
                concatenated.Append(parameters[key]);
            }

            // now hash it up and use that as part of the filename
            string md5_hash = Utilities.Md5Hash(concatenated.ToString());
            string actual_file = String.Format(CultureInfo.InvariantCulture, "{0}.cache", md5_hash);

            // and return a full path now
            return Path.Combine(CacheFolder, actual_file);
        }

        protected abstract string CacheFolder { get; }

        protected void SaveXmlDocumentSafely(XmlDocument doc, string file)
        {
            if (!_locks.ContainsKey(CacheFolder))
            {
                lock (_locks)
                {
                    _locks.Add(CacheFolder, new LockObj());
                }
            }

            LockObj o = _locks[CacheFolder];
            lock (o)
            {
                doc.Save(file);
            }
        }
        
        private PhotoCacheMap LoadMap()
        {
            // default
            PhotoCacheMap map = new PhotoCacheMap();
            
            // A missing or unreadable index gives an empty map whose array is null, and callers
            // check for that.
            if (File.Exists(CacheMapFile))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(CacheMapFile);
                    map.LoadFromXml(doc.DocumentElement);
                }
                catch
                {
                    // no biggie, chances are will just have to throw away the map
                }
            }

            return map;
        }

        private void SaveMap(PhotoCacheMap map)
        {
            // Errors are swallowed so that failing to write the index never stops a caller.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(URLsAndKeys.PhotoCacheFileXML);
                map.SaveToXml(doc, doc.DocumentElement);
                SaveXmlDocumentSafely(doc, CacheMapFile);
            }
            catch
            {
            }
        }
    }
}
