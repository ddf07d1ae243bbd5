using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

namespace BackgroundSwitcher
{
    /// <summary>
    /// A cache of photo lists of one type, keyed by the request parameters: each list is an XML
    /// file in CacheFolder (its items under "photos", each named PhotoXmlNodeName), and the
    /// base's Index.xml records when it was written so that old lists are not reused.
    /// </summary>
    public abstract class PhotoCacheCore<T> : PhotoCacheBase where T : XmlBase, new()
    {
        protected abstract string PhotoXmlNodeName { get; }

        /// <summary>
        /// The empty document the list is written into.
        /// </summary>
        protected virtual string CacheXml
        {
            get { return URLsAndKeys.GenericPhotoCacheXML; }
        }

        /// <summary>
        /// Null when nothing is cached for these parameters, when the list has expired, or when
        /// its file cannot be read; the caller then asks the service again.
        /// </summary>
        public List<T> Find(NameValueCollection parameters)
        {
            string cache_file_name = FindFileInCache(parameters);
            if (!String.IsNullOrEmpty(cache_file_name) && File.Exists(Path.Combine(CacheFolder, cache_file_name)))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Path.Combine(CacheFolder, cache_file_name));
                    return XmlBase.LoadListFromXML<T>(doc.DocumentElement, "photos", PhotoXmlNodeName);
                }
                catch
                {
                    // An unreadable list counts as a miss.
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the list and records it in the index. A list that cannot be written is simply
        /// not cached.
        /// </summary>
        public void Add(NameValueCollection parameters, List<T> photos)
        {
            DateTime now = DateTime.Now;
            string cache_file_name = GeneratePathNameFromParameters(parameters);
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(CacheXml);
                XmlBase.Append(doc, doc.DocumentElement, "photos", PhotoXmlNodeName, true, photos.ToArray());
                SaveXmlDocumentSafely(doc, cache_file_name);
            }
            catch
            {
                return;
            }

            AddToCacheMap(Path.GetFileName(cache_file_name), now);
        }
    }
}
