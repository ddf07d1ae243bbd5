/*
 * Stores and retrieves the photo list parsed from an RSS feed URL as an XML file in the RSS cache
 * folder. The static Add and Find each build a throwaway instance and delegate to the base class
 * helpers, keyed by a one-entry parameter collection holding the URL. The nested RSSPhotoInfoCache
 * writes the list into a document started from the generic cache template and reads it back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

namespace BackgroundSwitcher
{
    public class RSSPhotoCache : PhotoCacheBase
    {
        protected override string CacheFolder => Globals.RSSCacheFolder;
        /// <summary>
        /// The configured list lifetime is bounded by EnsureInRange(60, 480) before the base class
        /// uses it.
        /// </summary>
        protected override int CacheTimeoutInMinutes => Globals.Settings.photo_list_cache_timeout_in_minutes.EnsureInRange(60, 480);

        public static void Add(string url, List<RSSPhoto> photos)
        {
            var instance = new RSSPhotoCache();
            instance.AddToCache(url, photos);
        }

        public static List<RSSPhoto> Find(string url)
        {
            var instance = new RSSPhotoCache();
            return instance.FindInCache(url);
        }

        private void AddToCache(string url, List<RSSPhoto> photos)
        {
            // Taken before the file is written, so the cache-map entry records when the save
            // began.
            DateTime now = DateTime.Now;
            string cache_file_name = GeneratePathNameFromParameters(GetParameterRenditionOfURL(url));
            RSSPhotoInfoCache to_cache = new RSSPhotoInfoCache(photos);

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(URLsAndKeys.GenericPhotoCacheXML);
                to_cache.SaveToXml(doc, doc.DocumentElement);
                doc.Save(cache_file_name);
            }
            catch
            {
            }

            // Only the bare file name goes into the map; FindInCache recombines it with
            // CacheFolder.
            AddToCacheMap(Path.GetFileName(cache_file_name), now);
        }

        private List<RSSPhoto> FindInCache(string url)
        {
            // Both a miss and a file that cannot be read or parsed end in null, so callers get
            // null rather than an exception.
            string cache_file_name = FindFileInCache(GetParameterRenditionOfURL(url));

            if (!Utilities.IsStringEmpty(cache_file_name) && File.Exists(Path.Combine(CacheFolder, cache_file_name)))
            {
                try
                {
                    RSSPhotoInfoCache from_cache = new RSSPhotoInfoCache();

                    XmlDocument doc = new XmlDocument();
                    doc.Load(Path.Combine(CacheFolder, cache_file_name));
                    from_cache.LoadFromXml(doc.DocumentElement);
                    return from_cache.photos;
                }
                catch
                {
                    // ignored
                }
            }

            return null;
        }

        /// <summary>
        /// The URL is the only key part, so repeated requests for the same URL resolve to the same
        /// cache file.
        /// </summary>
        private static NameValueCollection GetParameterRenditionOfURL(string url)
        {
            NameValueCollection rendition = new NameValueCollection();
            rendition.Add("URL", url);
            return rendition;
        }

        public class RSSPhotoInfoCache : XmlBase
        {
            public List<RSSPhoto> photos;

            public RSSPhotoInfoCache()
            {
            }

            public RSSPhotoInfoCache(List<RSSPhoto> images)
            {
                photos = images;
            }

            public override void LoadFromXml(XmlNode node)
            {
                // Reads the list back from the "photos" element using the same element names
                // SaveToXml writes.
                photos = LoadListFromXML<RSSPhoto>(node, "photos", "RSSPhoto");
            }

            public override void SaveToXml(XmlDocument doc, XmlNode root_node)
            {
                Append(doc, root_node, "photos", "RSSPhoto", true, photos.ToArray());
            }
        }
    }
}
