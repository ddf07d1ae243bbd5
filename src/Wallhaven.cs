/*
 * Queries the Wallhaven search API and turns its JSON into WallhavenPhoto lists. Search translates
 * a WallhavenSet into query parameters: three-character flag strings for categories and purity,
 * and an API sort name. GetPhotos then pages through results until it has enough photos, first
 * checking and afterwards filling a WallhavenPhotoCache keyed on the search parameters.
 * GetResponse builds each request URL from the sorted parameters and turns network failures into
 * WallhavenException. The API key and proxy are fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Collections.Specialized;
using System.Globalization;

namespace BackgroundSwitcher
{
    public class Wallhaven : IDisposable
    {
        #region Construction
        public Wallhaven() : this(null) { }
        public Wallhaven(string api_key) : this(api_key, null) { }
        public Wallhaven(string api_key, IWebProxy proxy)
        {
            _api_key = api_key;
            _proxy = proxy;
        }
        /// <summary>
        /// Nothing is held that needs releasing; the method only lets callers wrap the client in a
        /// using block.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion

        public static string SortOrderToString(WallhavenSort order)
        {
            switch (order)
            {
                case WallhavenSort.DateAdded:
                    return Resources.LatestWallpapers;
                case WallhavenSort.Relevance:
                    return Resources.RelevantWallpapers;
                case WallhavenSort.Random:
                    return Resources.RandomWallpapers;
                case WallhavenSort.Views:
                    return Resources.MostViewedWallpapers;
                case WallhavenSort.Favourites:
                    return Resources.FavouriteWallpapers;
                case WallhavenSort.Toplist:
                    return Resources.TopListWallpapers;
                case WallhavenSort.Hot:
                    return Resources.HotWallpapers;
            }
            // Enum values not listed fall back to the latest-wallpapers label, matching the
            // "date_added" default in Search.
            return Resources.LatestWallpapers;
        }
        public static string Source
        {
            get { return _source; }
        }
        public static int MaxPhotoSets
        {
            get
            {
                return _max_photo_sets;
            }
        }
        public bool TestMode { get; set; } = false;
        /// <summary>
        /// Sends a request carrying at most the API key, with no filters or page. It throws
        /// WallhavenException on a network failure and otherwise returns without reading the
        /// response.
        /// </summary>
        public void SearchTest()
        {
            NameValueCollection parameters = new NameValueCollection();
            if (!string.IsNullOrEmpty(_api_key))
            {
                parameters.Add("apikey", _api_key);
            }

            GetResponse(parameters);
        }
        public List<WallhavenPhoto> Search(WallhavenSet set)
        {
            NameValueCollection parameters = new NameValueCollection();
            if (!string.IsNullOrEmpty(set.SearchTerms))
            {
                parameters.Add("q", set.SearchTerms);
            }

            // One character per flag, in the order General, Anime, People; General plus People
            // gives "101". Purity follows the same scheme, so SFW plus Sketchy gives "110".
            string categories = "";
            categories += set.General ? "1" : "0";
            categories += set.Anime ? "1" : "0";
            categories += set.People ? "1" : "0";
            parameters.Add("categories", categories);

            string purity = "";
            purity += set.SFW ? "1" : "0";
            purity += set.Sketchy ? "1" : "0";
            purity += set.NSFW ? "1" : "0";
            parameters.Add("purity", purity);

            string sorting = "";
            switch (set.SortOrder)
            {
                case WallhavenSort.DateAdded:
                    sorting = "date_added";
                    break;
                case WallhavenSort.Relevance:
                    sorting = "relevance";
                    break;
                case WallhavenSort.Random:
                    sorting = "random";
                    break;
                case WallhavenSort.Views:
                    sorting = "views";
                    break;
                case WallhavenSort.Favourites:
                    sorting = "favorites";
                    break;
                case WallhavenSort.Toplist:
                    sorting = "toplist";
                    break;
                case WallhavenSort.Hot:
                    sorting = "hot";
                    break;
                default:
                    sorting = "date_added";
                    break;
            }
            parameters.Add("sorting", sorting);

            return GetPhotos(parameters);
        }
        private List<WallhavenPhoto> GetPhotos(NameValueCollection parameters)
        {
            // The loop adds whole pages before checking the count, so the result can pass the
            // target: if pages held 30 valid photos each, seven pages would give 210 against 192.
            int num_photos = TestMode ? 48 : Wallhaven._max_photos;
            int page = 0;

            // The key is added before the cache copy is taken, so it becomes part of the cache
            // key.
            if (!String.IsNullOrEmpty(_api_key))
            {
                parameters.Add("apikey", _api_key);
            }

            // The copy is taken before "page" is set, so cached lists are keyed on the search
            // alone and not on paging.
            var cache_parameters = new NameValueCollection(parameters);
            var cache = new WallhavenPhotoCache();

            List<WallhavenPhoto> photos = cache.Find(cache_parameters);
            if (photos != null)
            {
                return photos;
            }
            photos = new List<WallhavenPhoto>();

            do
            {
                ++page;
                // The indexer replaces the previous page value instead of adding a second "page"
                // entry.
                parameters["page"] = page.ToString();
                string response = GetResponse(parameters);
                object obj;
                // If the response is not valid JSON, it fails with the raw response text appended
                // to the message.
                if (!SimpleJson.TryDeserializeObject(response, out obj))
                {
                    string error_message = string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source);
                    if (!String.IsNullOrEmpty(response))
                    {
                        error_message += ": " + response;
                    }
                    throw new WallhavenException(error_message);
                }

                JsonObject json_object = obj as JsonObject;
                // A missing, null or empty "data" array ends paging. If this happens on page 1, an
                // empty list is cached and returned.
                if (!json_object.ContainsKey("data") || json_object["data"] == null)
                    break;
                JsonArray data_array = json_object["data"] as JsonArray;
                if (data_array.Count <= 0)
                    break;

                foreach (JsonObject data in data_array)
                {
                    if (data.ContainsKey("id") && data["id"] != null)
                    {
                        // Entries without an "id" are skipped entirely.
                        WallhavenPhoto photo = new WallhavenPhoto();
                        photo.PhotoId = data["id"].ToString();
                        if (data.ContainsKey("url") && data["url"] != null)
                        {
                            photo.Link = data["url"].ToString();
                        }
                        if (data.ContainsKey("path") && data["path"] != null)
                        {
                            // "path" fills all three URLs first, and a "large" thumb then replaces
                            // only the thumbnail, so this order matters.
                            photo.Thumbnail = data["path"].ToString();
                            photo.MediumSize = data["path"].ToString();
                            photo.FullSize = data["path"].ToString();
                        }
                        if (data.ContainsKey("thumbs") && data["thumbs"] != null)
                        {
                            JsonObject thumbs = data["thumbs"] as JsonObject;
                            if (thumbs.ContainsKey("large") && thumbs["large"] != null)
                            {
                                photo.Thumbnail = thumbs["large"].ToString();
                            }
                        }
                        // Both sizes stay at -1 unless both dimensions are present and parse as
                        // integers.
                        photo.Width = photo.Height = -1;
                        int w, h;
                        if (data.ContainsKey("dimension_x") && data["dimension_x"] != null && data.ContainsKey("dimension_y") && data["dimension_y"] != null && 
                            Int32.TryParse(data["dimension_x"].ToString(), out w) && Int32.TryParse(data["dimension_y"].ToString(), out h))
                        {
                            photo.Width = w;
                            photo.Height = h;
                        }
                        if (data.ContainsKey("created_at") && data["created_at"] != null)
                        {
                            // The text is parsed with DateTime.Parse under the current culture.
                            photo.Created = DateTime.Parse(data["created_at"].ToString());
                        }

                        // Photos missing an id, a page link or a "path" URL are dropped, and they
                        // do not count toward the target.
                        if (photo.IsValid())
                        {
                            photos.Add(photo);
                        }
                    }
                }
            }
            while (photos.Count < num_photos);

            // A list shorter than the target is cached too.
            cache.Add(cache_parameters, photos);

            return photos;
        }

        private string GetResponse(NameValueCollection parameters)
        {
            // Sorting the keys makes the same parameters always give the same URL. Each pair is
            // appended as "&key=value" with a URL-encoded value; for example, q = "red car"
            // becomes "&q=red+car".
            string url = this._base_url;
            var keys = parameters.AllKeys;
            Array.Sort(keys);
            foreach (var key in keys)
            {
                url += "&" + key + "=" + HttpUtility.UrlEncode(parameters[key]);
            }
            HttpWebResponse response = null;
            try
            {
                response = WebConnection.MakeRequest(url, this._proxy);
                return WebConnection.ResponseToString(response);
            }
            catch (WebConnectionException ex)
            {
                // Only the message is carried over into the new exception.
                throw new WallhavenException(ex.Message);
            }
        }

        private const string _source = "Wallhaven";
        private string _base_url = URLsAndKeys.WallhavenAPIRootUrl;
        private IWebProxy _proxy;
        private const int _max_photos = 192;
        private const int _max_photo_sets = 5;
        private string _api_key = null;
    }
}
