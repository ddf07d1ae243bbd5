/*
 * Caches GooglePhoto records in memory, keyed by photo Id, for 55 minutes and saves them to
 * Globals.GoogleMediaItemsCacheFile through an ObjectStorer. Prime loads the stored entries into a
 * ConcurrentDictionary on first use. RetreivePhoto returns a fresh entry or null, evicting a stale
 * one, and CachePhoto inserts or replaces an entry stamped with the current time. Flush saves only
 * unexpired entries and drops the dictionary, so the next call reloads from the file. Flush reads
 * _cache directly and needs a primed cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace BackgroundSwitcher
{
    public static class GoogleMediaItemCache
    {
        /// <summary>
        /// Pairs a photo with the local time it was cached; equality needs the same photo Id
        /// (ignoring case) and exactly the same time.
        /// </summary>
        public class GoogleMediaCacheItem : XmlBase
        {
            public GooglePhoto Photo = new GooglePhoto();
            public DateTime CachedTime = DateTime.MinValue;

            public GoogleMediaCacheItem()
            {
            }

            public GoogleMediaCacheItem(GoogleMediaCacheItem rhs)
            {
                Photo = rhs.Photo;
                CachedTime = rhs.CachedTime;
            }

            public static bool operator ==(GoogleMediaCacheItem lhs, GoogleMediaCacheItem rhs)
            {
                if (((object)lhs == null) &&
                    (((object)rhs == null)))
                {
                    return true;
                }

                return ((object)lhs != null) &&
                    ((object)rhs != null) &&
                    (lhs.Photo == rhs.Photo) &&
                    (lhs.CachedTime == rhs.CachedTime);
            }

            public static bool operator !=(GoogleMediaCacheItem lhs, GoogleMediaCacheItem rhs)
            {
                return !(lhs == rhs);
            }

            public override bool Equals(object obj)
            {
                return (this == (obj as GoogleMediaCacheItem));
            }

            public override int GetHashCode()
            {
                return this.GetHashCodeFromFields(Photo, CachedTime);
            }
        }

        public class GoogleMediaItemCacheList : XmlBase
        {
            public List<GoogleMediaCacheItem> Items = new List<GoogleMediaCacheItem>();

            public override void LoadFromXml(XmlNode node)
            {
                // Entries are read from a "CacheItems" element holding "CacheItem" children, the
                // same names SaveToXml writes.
                Items = LoadListFromXML<GoogleMediaCacheItem>(node, "CacheItems", "CacheItem");
            }

            public override void SaveToXml(XmlDocument doc, XmlNode root_node)
            {
                Append(doc, root_node, "CacheItems", "CacheItem", true, Items.ToArray());
            }
        }

        public static GooglePhoto RetreivePhoto(GooglePhoto photo)
        {
            Prime();
            if (_cache.ContainsKey(photo.Id))
            {
                var cache_entry = _cache[photo.Id];
                // An entry cached at 10:00 is still a hit at 10:55, since 55 minutes is not more
                // than the limit. At 10:56 it is removed and null is returned.
                if (DateTime.Now - cache_entry.CachedTime <= new TimeSpan(0, CacheDurationInMinutes, 0))
                {
                    // cache hit
                    return cache_entry.Photo;
                }
                else
                {
                    // stale data
                    _cache.TryRemove(photo.Id, out GoogleMediaCacheItem _);
                }
            }

            return null;
        }

        public static void CachePhoto(GooglePhoto photo)
        {
            Prime();
            var new_cache_item = new GoogleMediaCacheItem
            {
                CachedTime = DateTime.Now,
                Photo = photo,
            };
            // Replacing by remove-then-add stamps the entry with the new time; whichever branch
            // runs, the new item ends up stored.
            if (!_cache.ContainsKey(photo.Id))
            {
                _cache.TryAdd(photo.Id, new_cache_item);
            }
            else
            {

                _cache.TryRemove(photo.Id, out GoogleMediaCacheItem _);
                _cache.TryAdd(photo.Id, new_cache_item);
            }
        }

        public static void Prime()
        {
            if (_cache == null)
            {
                LoadCache();
            }
        }

        public static void Flush()
        {
            // Expired entries are filtered out here, so the file holds only entries still valid at
            // flush time.
            var new_list = new List<GoogleMediaCacheItem>();
            foreach (var item in _cache.Values)
            {
                if (DateTime.Now - item.CachedTime <= new TimeSpan(0, CacheDurationInMinutes, 0))
                {
                    new_list.Add(item);
                }
            }
            _storer.Map.Items = new_list;
            _storer.Save();
            _cache.Clear();
            // Nulling the dictionary makes the next Prime reload from the saved file.
            _cache = null;
        }

        static void LoadCache()
        {
            _cache = new ConcurrentDictionary<string, GoogleMediaCacheItem>();
            foreach (var item in _storer.Map.Items)
            {
                // TryAdd keeps the first entry when the stored list holds the same Id twice.
                _cache.TryAdd(item.Photo.Id, item);
            }
        }

        #region Member Variables

        /// <summary>
        /// Shared by RetreivePhoto and Flush, so entries expire in memory and on disk after the
        /// same time.
        /// </summary>
        static readonly int CacheDurationInMinutes = 55;
        static ObjectStorer<GoogleMediaItemCacheList> _storer = new ObjectStorer<GoogleMediaItemCacheList>(Globals.GoogleMediaItemsCacheFile);
        static ConcurrentDictionary<string, GoogleMediaCacheItem> _cache;
        #endregion
    }
}
