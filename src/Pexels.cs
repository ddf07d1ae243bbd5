/*
 * Fetches photo and collection listings from the Pexels web API and turns the JSON into
 * PexelsPhoto and PexelsCollection objects. Each public query method builds a parameter collection
 * whose "method" entry is the API path. It hands that collection to GetPhotos or GetCollections.
 * Those first look in a disk cache keyed on the parameters, and otherwise request successive pages
 * of 80 items until a size cap is reached or the reply has no next_page. GetResponse turns the
 * parameters into a URL and sends it with the API key. On an HTTP 429 reply it sets the static
 * QuotaExceeded flag, after which GetPhotos refuses all requests until a new Pexels instance
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Web;

namespace BackgroundSwitcher
{
    public class Pexels : IDisposable
    {
        /// <summary>
        /// Proxy handed to every web request made by GetResponse.
        /// </summary>
        private IWebProxy _proxy;
        private const string _source = "Pexels";
        /// <summary>
        /// Cap for GetPhotos. With 80 per page, two full pages of valid photos reach exactly 160
        /// and paging stops. A whole page is always added, so the total can pass the cap by up to
        /// 79.
        /// </summary>
        private const int _max_photos = 160;
        /// <summary>
        /// Cap for GetCollections. With 80 per page and every collection non-empty, pages 1 to 3
        /// give 240, still under 300, so a fourth page is fetched and the result holds 320.
        /// </summary>
        private const int _max_collections = 300;

        /// <summary>
        /// Static, so all instances share it. GetResponse sets it on HTTP 429, GetPhotos checks it,
        /// and constructing any Pexels instance clears it.
        /// </summary>
        public static bool QuotaExceeded { get; set; }

        /// <summary>
        /// GetResponse appends the method path directly after this root, adding no separator.
        /// </summary>
        private string _base_url = URLsAndKeys.PexelsRootUrl;

        public Pexels(IWebProxy proxy)
        {
            _proxy = proxy;
            // A new client clears a quota block left by an earlier instance.
            QuotaExceeded = false;
        }

        /// <summary>
        /// Same name that is inserted into invalid-response error messages.
        /// </summary>
        public static string Source
        {
            get
            {
                return _source;
            }
        }

        public void Dispose()
        {

        }

        public List<PexelsPhoto> GetCurated()
        {
            NameValueCollection parameters = new NameValueCollection();
            // "curated" is the API path; GetResponse leaves the method key out of the query
            // string.
            parameters.Add("method", "curated");
            return GetPhotos(parameters);
        }

        public List<PexelsPhoto> SearchForPhotos(string terms)
        {
            NameValueCollection parameters = new NameValueCollection();

            parameters.Add("method", "search");
            // Terms are URL-encoded into the query string, so "red cars" is sent as
            // query=red+cars.
            parameters.Add("query", terms);
            return GetPhotos(parameters);
        }

        public List<PexelsCollection> GetFeaturedCollections()
        {
            NameValueCollection parameters = new NameValueCollection();

            parameters.Add("method", "collections/featured");

            return GetCollections(parameters);
        }

        public List<PexelsPhoto> GetPhotosFromCollection(PexelsCollection collection)
        {
            NameValueCollection parameters = new NameValueCollection();

            // Builds a path such as collections/abc123 from the collection Id, formatted with
            // invariant culture so the user's locale has no effect.
            parameters.Add("method", string.Format(CultureInfo.InvariantCulture, "collections/{0}", collection.Id));
            // The items come back to GetPhotos as either a photos or a media array.
            parameters.Add("type", "photos");
            return GetPhotos(parameters);
        }

        /// <summary>
        /// Pages through a collections endpoint, keeps entries that have an id and a positive
        /// photos_count, and caches the list. The passed collection itself gains per_page and page
        /// entries, so it is not the same after the call as on entry.
        /// </summary>
        public List<PexelsCollection> GetCollections(NameValueCollection parameters)
        {
            // Copy taken before per_page and page are added, so the list is cached under the
            // parameters as the caller gave them.
            NameValueCollection localParameters = new NameValueCollection(parameters);

            var cache = new PexelsCollectionCache();
            // At this point the caller's collection still matches localParameters, since nothing
            // has been added yet.
            List<PexelsCollection> cachedCollections = cache.Find(parameters);

            if (cachedCollections != null)
            {
                return cachedCollections;
            }

            var collections = new List<PexelsCollection>();

            int pageNum = 0;
            // Requests 80 items per page; page is set afresh on each pass.
            parameters.Add("per_page", "80");

            object parsedJson;
            string responseString;
            JsonObject results;
            // Repeats until the cap is reached or next_page is missing or null. A page without a
            // collections array still moves on while next_page exists.
            do
            {
                pageNum++;

                // Pages are numbered from 1.
                parameters["page"] = pageNum.ToString();

                responseString = GetResponse(parameters);

                // A reply that is not valid JSON aborts the whole fetch, with the reply text, if
                // any, appended to the error.
                if (!SimpleJson.TryDeserializeObject(responseString, out parsedJson))
                {
                    string error = string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source);
                    if (!string.IsNullOrEmpty(responseString))
                    {
                        error += ": " + responseString;
                    }
                    throw new PexelsException(error);
                }

                results = parsedJson as JsonObject;
                CheckResponse(results);

                if (results.ContainsKey("collections"))
                {
                    if (results["collections"] != null)
                    {
                        JsonArray collectionList = results["collections"] as JsonArray;

                        if (collectionList.Count > 0)
                        {
                            foreach (JsonObject collectionObject in collectionList)
                            {
                                if (collectionObject.ContainsKey("id"))
                                {
                                    if (collectionObject["id"] != null)
                                    {
                                        PexelsCollection collection = new PexelsCollection
                                        {
                                            Id = collectionObject["id"].ToString(),
                                            Title = collectionObject["title"].ToString(),
                                            PhotoCount = System.Convert.ToInt32(collectionObject["photos_count"].ToString(), CultureInfo.InvariantCulture)
                                        };

                                        // Collections that report zero photos are dropped and
                                        // never count toward the cap.
                                        if (collection.PhotoCount > 0)
                                        {
                                            collections.Add(collection);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            while ((collections.Count < _max_collections) && (results.ContainsKey("next_page")) && (results["next_page"] != null));

            // The list is handed to the cache even when empty, keyed on the entry-time parameters.
            cache.Add(localParameters, collections);

            return collections;
        }

        /// <summary>
        /// Shared paging loop for curated, search and collection photos. It builds a PexelsPhoto
        /// for each item that has an id, keeps only those passing IsValid, and caches the result
        /// under the parameters as received.
        /// </summary>
        private List<PexelsPhoto> GetPhotos(NameValueCollection parameters)
        {
            // Once any client has hit a 429, every photo fetch fails here, before either the cache
            // or the network is touched.
            if (QuotaExceeded)
            {
                throw new PexelsException(Resources.GoogleQuotaExceeded);
            }

            // Copy made before per_page is added, so the cache lookup and the later store both use
            // only the caller's parameters.
            NameValueCollection localParameters = new NameValueCollection(parameters);


            int pageNum = 0;
            parameters.Add("per_page", "80");

            var cache = new PexelsPhotoCache();
            List<PexelsPhoto> cachedPhotos = cache.Find(localParameters);

            if (cachedPhotos != null)
            {
                return cachedPhotos;
            }

            var photos = new List<PexelsPhoto>();

            object parsedJson;
            string responseString;
            JsonObject results;
            // Stops once 160 valid photos are held, or when next_page is missing or null. A page
            // with no valid photos still moves on while next_page exists.
            do
            {
                pageNum++;

                // The indexer replaces the previous page value instead of adding a second page
                // entry.
                parameters["page"] = pageNum.ToString();

                responseString = GetResponse(parameters);

                if (!SimpleJson.TryDeserializeObject(responseString, out parsedJson))
                {
                    string error = string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source);
                    if (!string.IsNullOrEmpty(responseString))
                    {
                        error += ": " + responseString;
                    }
                    throw new PexelsException(error);
                }

                results = parsedJson as JsonObject;
                CheckResponse(results);

                // Stays null when the page has neither array, so the page adds nothing. A photos
                // key, even with a null value, wins, and media is then not read.
                JsonArray photoList = null;

                // photos or media
                if (results.ContainsKey("photos"))
                {
                    if (results["photos"] != null)
                    {
                        photoList = results["photos"] as JsonArray;
                    }
                }
                else if (results.ContainsKey("media"))
                {
                    if (results["media"] != null)
                    {
                        photoList = results["media"] as JsonArray;
                    }
                }

                if (photoList != null)
                {
                    if (photoList.Count > 0)
                    {
                        foreach (JsonObject photoObject in photoList)
                        {
                            if (photoObject.ContainsKey("id"))
                            {
                                if (photoObject["id"] != null)
                                {
                                    PexelsPhoto photo = new PexelsPhoto();
                                    photo.PhotoId = photoObject["id"].ToString();

                                    if (photoObject.ContainsKey("url"))
                                    {
                                        if (photoObject["url"] != null)
                                        {
                                            photo.PageURL = photoObject["url"].ToString();
                                        }
                                    }

                                    // Set the URLs: each larger size found replaces the smaller ones, the thumbnail stays "medium"
                                    if (photoObject.ContainsKey("src"))
                                    {
                                        if (photoObject["src"] != null)
                                        {
                                            JsonObject sizesObject = photoObject["src"] as JsonObject;
                                            // Example: with only medium and original present,
                                            // ThumbNail and MediumSize get the medium URL and
                                            // FullSize gets the original. With none of the four
                                            // sizes, FullSize stays empty and IsValid drops the
                                            // photo.
                                            if (sizesObject.ContainsKey("medium"))
                                            {
                                                if (sizesObject["medium"] != null)
                                                {
                                                    photo.ThumbNail = sizesObject["medium"].ToString();
                                                    photo.MediumSize = sizesObject["medium"].ToString();
                                                    photo.FullSize = sizesObject["medium"].ToString();
                                                }
                                            }

                                            if (sizesObject.ContainsKey("large"))
                                            {
                                                if (sizesObject["large"] != null)
                                                {
                                                    photo.MediumSize = sizesObject["large"].ToString();
                                                    photo.FullSize = sizesObject["large"].ToString();
                                                }
                                            }

                                            if (sizesObject.ContainsKey("large2x"))
                                            {
                                                if (sizesObject["large2x"] != null)
                                                {
                                                    photo.MediumSize = sizesObject["large2x"].ToString();
                                                    photo.FullSize = sizesObject["large2x"].ToString();
                                                }
                                            }

                                            if (sizesObject.ContainsKey("original"))
                                            {
                                                if (sizesObject["original"] != null)
                                                {
                                                    photo.FullSize = sizesObject["original"].ToString();
                                                }
                                            }
                                        }
                                    }

                                    // -1 marks an unknown size. Both values are replaced only when
                                    // width and height are both present and both parse as
                                    // integers, so a photo never gets just one.
                                    photo.Width = -1;
                                    photo.Height = -1;
                                    int width;
                                    int height;
                                    if (photoObject.ContainsKey("width") && (photoObject["width"] != null) &&
                                        photoObject.ContainsKey("height") && (photoObject["height"] != null) &&
                                        int.TryParse(photoObject["width"].ToString(), out width) &&
                                        int.TryParse(photoObject["height"].ToString(), out height))
                                    {
                                        photo.Width = width;
                                        photo.Height = height;
                                    }

                                    if (photoObject.ContainsKey("alt"))
                                    {
                                        if (photoObject["alt"] != null)
                                        {
                                            // The alt text becomes Title, which IPhoto exposes as
                                            // PictureTitle.
                                            photo.Title = photoObject["alt"].ToString();
                                        }
                                    }

                                    if (photoObject.ContainsKey("photographer"))
                                    {
                                        if (photoObject["photographer"] != null)
                                        {
                                            photo.AuthorName = photoObject["photographer"].ToString();
                                        }
                                    }

                                    // Requires both an id and some FullSize URL.
                                    if (photo.IsValid())
                                    {
                                        photos.Add(photo);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            while ((photos.Count < _max_photos) && (results.ContainsKey("next_page")) && (results["next_page"] != null));

            // Handed to the cache under the parameters as they were before per_page and page were
            // added.
            cache.Add(localParameters, photos);

            return photos;
        }

        private void CheckResponse(JsonObject results)
        {
        }

        // Creates the required URL, obtains response from server and returns it as a string
        private string GetResponse(NameValueCollection parameters)
        {
            // Produces, for example, the root followed by
            // "search?&page=1&per_page=80&query=red+cars". Keys are sorted, the method key is
            // skipped ignoring case, and every pair starts with &, the first included.
            string request = _base_url + parameters["method"] + "?";

            string[] keys = parameters.AllKeys;
            Array.Sort(keys);     //  to have proper sequence.
            foreach (string key in keys)
            {
                if (string.Compare(key, "method", StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    // Only the values are URL-encoded; keys are used as given.
                    request += "&" + key + "=" + HttpUtility.UrlEncode(parameters[key]);
                }
            }

            try
            {
                RequestModificationDelegate onModifyRequest =
                    delegate(HttpWebRequest req)
                    {
                        // The API key travels in the Authorization header, not in the URL.
                        req.Headers.Add("Authorization", URLsAndKeys.PexelsAPIKey);
                    };

                return WebConnection.ResponseToString(WebConnection.MakeRequest(request, _proxy, onModifyRequest));
            }
            catch (WebConnectionException ex)
            {
                if ((ex.InnerException is WebException))
                {
                    WebException webEx = ex.InnerException as WebException;

                    // HTTP 429 marks the quota as used up for every client. Other failures leave
                    // the flag as it was.
                    if ((webEx.Status == WebExceptionStatus.ProtocolError) && ((HttpWebResponse)webEx.Response).StatusCode == (HttpStatusCode)429)
                    {
                        QuotaExceeded = true;
                    }
                }

                // Every connection failure, 429 or not, reaches the caller as a PexelsException
                // wrapping the original.
                throw new PexelsException(ex.Message, ex);
            }
        }
    }
}
