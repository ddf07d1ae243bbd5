using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Caches Flickr photo lists on disk, keyed by the request parameters. The client works with
    /// ArrayLists of FlickrPhotoInfo, so this cache takes and gives those.
    /// </summary>
    public class FlickrPhotoCache : PhotoCacheBase
    {
        protected override string CacheFolder
        {
            get { return Globals.FlickrCacheFolder; }
        }

        /// <summary>
        /// Null when the list is not cached, has expired or cannot be read.
        /// </summary>
        public ArrayList Find(NameValueCollection parameters)
        {
            string cache_file_name = FindFileInCache(parameters);
            if (Utilities.IsStringEmpty(cache_file_name) || !File.Exists(Path.Combine(CacheFolder, cache_file_name)))
            {
                return null;
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(CacheFolder, cache_file_name));
                FlickrPhotoInfoCache from_cache = new FlickrPhotoInfoCache();
                from_cache.LoadFromXml(doc.DocumentElement);
                return new ArrayList(from_cache.photos);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A failed write is ignored: the list is then fetched again next time.
        /// </summary>
        public void Add(NameValueCollection parameters, ArrayList photos)
        {
            DateTime now = DateTime.Now;
            string cache_file_name = GeneratePathNameFromParameters(parameters);
            try
            {
                FlickrPhotoInfoCache to_cache = new FlickrPhotoInfoCache();
                foreach (FlickrPhotoInfo photo in photos)
                {
                    to_cache.photos.Add(photo);
                }

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(URLsAndKeys.GenericPhotoCacheXML);
                to_cache.SaveToXml(doc, doc.DocumentElement);
                SaveXmlDocumentSafely(doc, cache_file_name);
                AddToCacheMap(Path.GetFileName(cache_file_name), now);
            }
            catch
            {
            }
        }

        public class FlickrPhotoInfoCache : XmlBase
        {
            public List<FlickrPhotoInfo> photos = new List<FlickrPhotoInfo>();

            public override void LoadFromXml(XmlNode node)
            {
                photos = LoadListFromXML<FlickrPhotoInfo>(node, "photos", "FlickrPhotoInfo");
            }

            public override void SaveToXml(XmlDocument doc, XmlNode root_node)
            {
                Append(doc, root_node, "photos", "FlickrPhotoInfo", true, photos.ToArray());
            }
        }
    }
}
