using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Web;
using System.Globalization;
namespace BackgroundSwitcher
{
    /// <summary>
    /// Wrapper class for interacting with the Unsplash API.
    /// </summary>
    public class Unsplash : IDisposable
    {
        /// <summary>
        /// The source name for this object. This is used for resources
        /// and caching.
        /// </summary>
        private const string _source = "Unsplash";
        /// <summary>
        /// The web proxy used for HTTP requests.
        /// </summary>
        private IWebProxy _proxy = null;
        /// <summary>
        /// The maximum number of photos to request.
        /// </summary>
        private const int _max_photos = 150;
        /// <summary>
        /// The maximum number of collections to request.
        /// </summary>
        private const int _max_collections = 300;
        /// <summary>
        /// The url used when making requests.
        /// </summary>
        private string _base_url = URLsAndKeys.UnsplashAPIRootUrl;
        #region constructors

        /// <summary>
        /// Initializes a new instance of the Unsplash class that uses the default HttpWebProxy.
        /// </summary>

        public Unsplash()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Unsplash"/> class
        /// using the specified parameters.
        /// </summary>
        /// <param name="proxy">The web proxy object.</param>
        public Unsplash(IWebProxy proxy)
        {
            this._proxy = proxy;
        }
        #endregion

        #region IDisposable methods
        /// <summary>
        /// Performs application-defined tasks associated with freeing,
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
        #region properties
        /// <summary>
        /// Gets the source.
        /// </summary>
        public static string Source
        {
          get
          {
            return _source;
          }
        }

        /// <summary>
        /// Gets the max photos allowed per request.
        /// </summary>
        public static int MaxPhotos
        {
          get
          {
            return _max_photos;
          }
        }
        #endregion

        #region public methods



        /// <summary>
        /// Gets the newest photos.
        /// </summary>
        /// <returns>List of UnsplashPhoto instances.</returns>
        public List<UnsplashPhoto> GetNewest()
        {
            NameValueCollection pars = new NameValueCollection();
            // "method" holds the path appended to the API root, and the other entries become query
            // parameters.
            pars.Add("method", "photos");
            pars.Add("order_by", "latest");
            return GetPhotos(pars);
        }

        /// <summary>
        /// Gets the photos.
        /// </summary>
        /// <returns>List of UnsplashPhoto instances.</returns>
        public List<UnsplashPhoto> GetPopular()
        {
            NameValueCollection pars = new NameValueCollection();
            pars.Add("method", "photos");
            pars.Add("order_by", "popular");
            return GetPhotos(pars);
        }

        /// <summary>
        /// Searches for photos.
        /// </summary>
        /// <returns>List of UnsplashPhoto instances.</returns>
        public List<UnsplashPhoto> SearchForPhotos(string terms)
        {
            NameValueCollection pars = new NameValueCollection();
            pars.Add("method", "search/photos");
            pars.Add("query", terms);
            return GetPhotos(pars);
        }

       

        /// <summary>
        /// Gets the users newest photos.
        /// </summary>
        /// <returns>List of UnsplashPhoto instances.</returns>
        public List<UnsplashPhoto> GetUsersNewestPhotos(string userName)
        {
            NameValueCollection pars = new NameValueCollection();
            pars.Add("method", string.Format(CultureInfo.InvariantCulture, "users/{0}/photos", userName));
            pars.Add("order_by", "latest");
            return GetPhotos(pars);
        }

        /// <summary>
        /// Gets the users most popular photos.
        /// </summary>
        /// <returns>List of UnsplashPhoto instances.</returns>
        public List<UnsplashPhoto> GetUsersMostPopularPhotos(string userName)
        {
            NameValueCollection pars = new NameValueCollection();
            pars.Add("method", string.Format(CultureInfo.InvariantCulture, "users/{0}/photos", userName));
            pars.Add("order_by", "popular");
            return GetPhotos(pars);
        }

        /// <summary>
        /// Gets the user likes.
        /// </summary>
        /// <returns>List of UnsplashPhoto instances.</returns>
        public List<UnsplashPhoto> GetUsersLikes(string userName)
        {
            NameValueCollection pars = new NameValueCollection();
            pars.Add("method", string.Format(CultureInfo.InvariantCulture, "users/{0}/likes", userName));
            pars.Add("order_by", "latest");
            return GetPhotos(pars);
        }

        /// <summary>
        /// Gets the photos from a collection.
        /// </summary>
        /// <returns>List of UnsplashPhoto instances.</returns>
        public List<UnsplashPhoto> GetPhotosFromCollection(UnsplashCollection collection)
        {
            NameValueCollection pars = new NameValueCollection();
            pars.Add("method", string.Format(CultureInfo.InvariantCulture, "collections/{0}/photos", collection.Id));
            pars.Add("order_by", "latest");
            return GetPhotos(pars);
        }

        /// <summary>
        /// Gets the users collections.
        /// </summary>
        /// <returns>List of UnsplashCollection instances.</returns>
        public List<UnsplashCollection> GetUserCollections(string userName)
        {
            NameValueCollection pars = new NameValueCollection();
            pars.Add("method", string.Format(CultureInfo.InvariantCulture, "users/{0}/collections", userName));
            return GetCollections(pars);
        }

        /// <summary>
        /// Gets the featured collections.
        /// </summary>
        /// <returns>List of UnsplashCollection instances.</returns>
        public List<UnsplashCollection> GetFeaturedCollections()
        {
            NameValueCollection pars = new NameValueCollection();
            pars.Add("method", "collections");
            return GetCollections(pars);
        }

        /// <summary>
        /// Gets the collections.
        /// </summary>
        /// <returns>List of UnsplashCollection instances.</returns>
        public List<UnsplashCollection> GetCollections(NameValueCollection parameters)
        {
            // The copy and the cache lookup come before per_page and client_id are added, so the
            // key matches what GetPhotos would store for the same query. The caller's collection
            // itself is changed by the Add calls below.
            NameValueCollection cache_pars = new NameValueCollection(parameters);

            // Check the cache first.
            UnsplashCollectionCache cache = new UnsplashCollectionCache();
            List<UnsplashCollection> collections = cache.Find(parameters);

            if (collections != null)
            {
                // Found in cache.
                return collections;
            }

            collections = new List<UnsplashCollection>();
            int pages = 0;

            // Set the amount of photos per page.
            parameters.Add("per_page", "30");

            // Insert our api key and current page.
            parameters.Add("client_id", URLsAndKeys.UnsplashAPIKey);

            // Note that we do not have a 'total page count' to check
            // against like the flickr API, so we just request pages
            // until we get an error or until we exceed the maximum
            // number of photos allowed per request.
            do
            {
                pages += 1;
                parameters["page"] = pages.ToString();
                object results;

                if (!SimpleJson.TryDeserializeObject(
                    GetResponse(parameters),
                    out results))
                {
                    throw new UnsplashException(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.InvalidResponse,
                            _source));
                }

                // An error object returned by GetResponse throws in CheckResponse. Any other
                // non-array reply ends paging, and whatever was gathered so far is cached below.
                if (!(results is JsonArray))
                {
                    if (results is JsonObject)
                    {
                        CheckResponse(results as JsonObject, false);
                    }
                    break;
                }

                JsonArray photos = results as JsonArray;

                // An empty page means the listing is exhausted, since the service gives no total
                // page count.
                if (photos.Count == 0)
                {
                    break;
                }

                foreach (JsonObject photo in photos)
                {
                    // Collections missing any of these fields are skipped without counting toward
                    // the cap.
                    if (
                        photo["id"]   != null &&
                        photo["title"] != null &&
                        photo["total_photos"] != null &&
                        photo["user"] != null)
                    {
                        UnsplashCollection coll = new UnsplashCollection();
                        coll.Id = photo["id"].ToString();
                        coll.Title = photo["title"].ToString();
                        // The photo count is parsed with the invariant culture, and a non-numeric
                        // value throws and aborts the fetch.
                        coll.PhotoCount = Convert.ToInt32(photo["total_photos"].ToString(), CultureInfo.InvariantCulture);
                        JsonObject user = photo["user"] as JsonObject;

                        if (user["username"] != null)
                        {
                            coll.UserName =  user["username"].ToString();
                        }

                        if (user["name"] != null)
                        {
                            coll.CreatedBy = user["name"].ToString();
                        }

                        collections.Add(coll);
                    }
                }
            } while (collections.Count < _max_collections);

            cache.Add(cache_pars, collections);
            return collections;
        }

        /// <summary>
        /// Per unsplash api terms we are required to 'ping' their end point
        /// for each image downloaded under the pretext that the user downloaded.
        /// </summary>
        /// <param name="photo">The unsplash phot that we will ping.</param>
        public void DownloadPing(UnsplashPhoto photo)
        {
            try
            {
                // No point pinging if we don't have the appropriate info to do so.
                if (!string.IsNullOrEmpty(photo.DownloadPing))
                {
                    // Picks the separator so client_id joins an existing query string instead of
                    // starting a second one. For example, "x/download" becomes
                    // "x/download?client_id=…" and "x/download?a=1" becomes
                    // "x/download?a=1&client_id=…".
                    string extension = photo.DownloadPing.Contains("?") ? "&" : "?";
                    string url = photo.DownloadPing + extension + "client_id="+HttpUtility.UrlEncode(URLsAndKeys.UnsplashAPIKey);

                    HttpWebResponse response = WebConnection.MakeRequest(
                        url,
                        this._proxy,
                        delegate(HttpWebRequest req)
                        {
                            // Asks the service for version 1 of its API on every request, matching
                            // GetResponse.
                            req.Headers.Add("Accept-Version", "v1");
                        });

                    string json = WebConnection.ResponseToString(response);
                }
            }
            catch (WebConnectionException wce)
            {
                // Only connection failures are turned into UnsplashException. A null photo or any
                // other exception passes through unchanged.
                throw new UnsplashException(wce.Message);
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Gets the photos using specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters to use.</param>
        /// <returns>List of UnsplashPhoto instances.</returns>
        private List<UnsplashPhoto> GetPhotos(NameValueCollection parameters)
        {
            // The copy is taken before per_page, client_id and page are added, so the cache key
            // holds only the caller's query and not the API key or paging state. A later lookup
            // with the same method and query then hits the same entry.
            NameValueCollection cache_pars = new NameValueCollection(parameters);
            int pages = 0;
            // Set the amount of photos per page.
            parameters.Add("per_page", "30");

            // Insert our api key and current page.
            parameters.Add("client_id", URLsAndKeys.UnsplashAPIKey);

            // Check the cache first.
            UnsplashPhotoCache cache = new UnsplashPhotoCache();
            List<UnsplashPhoto> photos = cache.Find(cache_pars);

            if (photos != null)
            {
                // Found in cache.
                return photos;
            }

            photos = new List<UnsplashPhoto>();

            // Note that we do not have a 'total page count' to check
            // against like the flickr API, so we just request pages
            // until we get an error or until we exceed the maximum
            // number of photos allowed per request.
            do
            {
                pages += 1;
                // The indexer replaces the value, while Add on an existing key would append it,
                // giving "1,2" on the second pass. So page must be set this way on every loop.
                parameters["page"] = pages.ToString();
                object results;

                if (!SimpleJson.TryDeserializeObject(
                    GetResponse(parameters),
                    out results))
                {
                    throw new UnsplashException(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.InvalidResponse,
                            _source));
                }

                // Search replies wrap the photo array in an object under "results", while plain
                // listings return the array directly. An object that carries "errors" throws in
                // CheckResponse. An object with neither errors nor results ends paging.
                if (results is JsonObject)
                {
                    // Search results.
                    CheckResponse(results as JsonObject, false);
                    JsonObject search_results = results as JsonObject;
                    if (!search_results.ContainsKey("results") ||
                        search_results["results"] == null)
                    {
                        // A search object without "results" ends paging with what has been
                        // collected.
                        break;
                    }
                    results = search_results["results"];
                }

                if (results is JsonArray)
                {
                    JsonArray photo_array = results as JsonArray;

                    // An empty page is the only end-of-listing signal for plain listings.
                    if (photo_array.Count == 0)
                    {
                        break;
                    }

                    foreach (JsonObject photo in photo_array)
                    {
                        if (photo["id"] != null &&
                            photo["urls"] != null)
                        {
                            UnsplashPhoto pod = new UnsplashPhoto();
                            pod.PhotoId = photo["id"].ToString();
                            // Only id and urls are checked above. A null or unparsable width,
                            // height or created_at throws here and aborts the whole fetch, not
                            // just this photo. The parsing uses the current culture.
                            pod.Width = int.Parse(photo["width"].ToString());
                            pod.Height = int.Parse(photo["height"].ToString());
                            pod.Created = DateTime.Parse(photo["created_at"].ToString());

                            if (photo.ContainsKey("description") &&
                                photo["description"] != null)
                            {
                                pod.CaptionText = photo["description"].ToString();
                            }

                            if (photo.ContainsKey("urls") &&
                                photo["urls"] != null)
                            {
                                JsonObject urls = photo["urls"] as JsonObject;

                                if (urls.ContainsKey("thumb") && urls["thumb"] != null)
                                {
                                    pod.Thumbnail = urls["thumb"].ToString();
                                }

                                if (urls.ContainsKey("regular") && urls["regular"] != null)
                                {
                                    pod.MediumSize = urls["regular"].ToString();
                                    // The regular size is also stored as FullSize so it serves as
                                    // a fallback. The next block overwrites it when a full-size
                                    // URL is present.
                                    pod.FullSize = urls["regular"].ToString();
                                }
                                if (urls.ContainsKey("full") && urls["full"] != null)
                                {
                                    pod.FullSize = urls["full"].ToString();
                                }
                            }

                            if (photo.ContainsKey("links") &&
                                photo["links"] != null)
                            {
                                JsonObject links = photo["links"] as JsonObject;

                                if (links.ContainsKey("html") && links["html"] != null)
                                {
                                    pod.Link = links["html"].ToString();
                                }
                                if (links.ContainsKey("download_location") && links["download_location"] != null)
                                {
                                    // This link is needed later by DownloadPing. Without it the
                                    // download is never reported.
                                    pod.DownloadPing = links["download_location"].ToString();
                                }
                            }

                            if (photo.ContainsKey("user") &&
                                photo["user"] != null)
                            {
                                JsonObject userdata = photo["user"] as JsonObject;

                                if (userdata.ContainsKey("name") && userdata["name"] != null)
                                {
                                    pod.UserFullName = userdata["name"].ToString();
                                }
                            }

                            // Photos failing IsValid are dropped but the page is still consumed,
                            // so a page of rejects moves on to the next page instead of ending the
                            // loop.
                            if (pod.IsValid())
                            {
                                photos.Add(pod);
                            }
                        }
                    }
                }
            } while (photos.Count < _max_photos);

            cache.Add(cache_pars, photos);
            return photos;
        }

        /// <summary>
        /// Checks the response object for errors.
        /// </summary>
        /// <param name="results">The response object.</param>
        /// <param name="throw_if_no_errors">if set to <c>true</c> we will throw an exception if we do not find an error.</param>
        private void CheckResponse(JsonObject results, bool throw_if_no_errors = true)
        {
            string default_error = string.Format(
                CultureInfo.CurrentUICulture,
                Resources.InvalidResponse,
                _source);

            // With throw_if_no_errors false, an object without "errors" is treated as a normal
            // reply so the caller can look for "results".
            if (!results.ContainsKey("errors"))
            {
                // The default of true is not used within this class, since GetPhotos always passes
                // false.
                if (!throw_if_no_errors)
                {
                    return;
                }
                else
                {
                    throw new UnsplashException(default_error);
                }
            }

            object errors = results["errors"];

            // Only the first message of a non-empty errors array is reported, URL-decoded. Any
            // other shape of "errors" gets the generic invalid-response message.
            if (errors is JsonArray && (errors as JsonArray).Count > 0)
            {
                JsonArray errs = errors as JsonArray;
                string msg = errs[0].ToString();
                throw new UnsplashException(
                        HttpUtility.UrlDecode(msg));
            }

            throw new UnsplashException(default_error);
        }

        /// <summary>
        /// Gets a response by constructing a URL from the
        /// passed parameters and fetching it's response.
        /// </summary>
        /// <param name="parameters">The parameters to use.</param>
        /// <returns>The response as a string.</returns>
        private string GetResponse(NameValueCollection parameters)
        {
            // The "method" value becomes the path after the API root and is skipped when the query
            // string is built, so it is never sent as a query parameter. Only the query values are
            // URL-encoded, not the path.
            string url = _base_url + parameters["method"]+"?";

            // We must add the other parameters in alphabetical order.
            string[] parameter_keys = parameters.AllKeys;
            // Keys are sorted so the query string comes out in a fixed alphabetical order, for
            // example client_id, order_by, page, per_page, query.
            Array.Sort(parameter_keys);

            foreach (string parameterKey in parameter_keys)
            {
                if (string.Compare(parameterKey, "method", StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    url += "&" + parameterKey + "=" + HttpUtility.UrlEncode(parameters[parameterKey]);
                }
            }

            HttpWebResponse response = null;

            try
            {
                response = WebConnection.MakeRequest(
                       url,
                       this._proxy,
                       delegate(HttpWebRequest req)
                       {
                           // Must match the version header sent by DownloadPing.
                           req.Headers.Add("Accept-Version", "v1");
                       });

                return WebConnection.ResponseToString(response);
            }
            catch (WebConnectionException wce)
            {
                // Any failure other than an HTTP error status, such as a timeout or DNS error, is
                // rethrown as UnsplashException with the connection message.
                if (wce.InnerException is WebException)
                {
                    WebException we = wce.InnerException as WebException;

                    if (we.Status == WebExceptionStatus.ProtocolError)
                    {
                        if (we.Response is HttpWebResponse)
                        {
                            response = we.Response as HttpWebResponse;
                        }

                        // An HTTP error status still returns its body as a string instead of
                        // throwing. The caller then sees the service's JSON error object:
                        // GetPhotos and GetCollections pass it to CheckResponse.
                        return WebConnection.ResponseToString(response);
                    }
                }

                throw new UnsplashException(wce.Message);
            }
        }

        #endregion
    }
}
