/*
 * Acts as the client for the Google Photos web API for one OAuth account: it swaps authorization
 * codes and refresh tokens for access tokens, lists albums, searches media items with filters and
 * downloads images. Each authenticated call goes from GetResponse(parameters, json) into
 * GetResponseRaw, which adds the bearer token, sends a POST when a JSON body is given, and on an
 * HTTP protocol error other than 429 refreshes the token once and retries. After a refresh,
 * OauthInfo holds the new token and TokenRefreshed is set so the caller can persist it. A 429 sets
 * the static QuotaExceeded flag, which all instances share and which stops later authenticated
 * requests until a constructor clears it. Search results are paged by nextPageToken, capped by
 * RecentLimit or MaxAlbumLimit, and stored in GooglePhotoCache under a separate key set; each
 * photo is also stored in GoogleMediaItemCache, which DownloadPicture reads.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Text;
using System.Net.Cache;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Collections.Specialized;

namespace BackgroundSwitcher
{
    public class Google : IDisposable
    {
        /// <summary>
        /// Prefixed to error messages from CheckResponse and passed into the InvalidResponse
        /// format, so every error names the service.
        /// </summary>
        const string _source = "Google Photos";
        /// <summary>
        /// Handed to every WebConnection.MakeRequest call, so token exchanges, API calls and image
        /// downloads all go through the same proxy.
        /// </summary>
        private readonly IWebProxy _proxy;

        /// <summary>
        /// The lambdas in GetResponseRaw read this at request time, not when the lambda is built,
        /// so a refresh that replaces it changes the header of the retry. GetResponseRaw
        /// dereferences it, so it must be set before any authenticated call. The proxy-only
        /// constructor leaves it unset.
        /// </summary>
        public GoogleAccessToken OauthInfo { get; set; }
        /// <summary>
        /// Set to true by CheckAccess and GetResponseRaw after a refresh succeeds. Only the
        /// constructors set it back to false, so the caller knows OauthInfo changed at some point
        /// in this instance's life.
        /// </summary>
        public bool TokenRefreshed { get; set; }

        /// <summary>
        /// Static, so a 429 seen by one instance blocks requests made through GetResponseRaw on
        /// every instance. Token requests made through GetResponse(string) never check it.
        /// </summary>
        public static bool QuotaExceeded { get; set; }
        /// <summary>
        /// Soft cap on search paging: the count is checked only after a whole page is added, so the
        /// result can go past it. With 100 items per page, three pages give exactly 300 and paging
        /// stops. With 90 per page, four pages give 360.
        /// </summary>
        public static int RecentLimit = 300;
        /// <summary>
        /// Same soft cap, used only by GetPhotosFromAlbum, so albums can return far more photos
        /// than the other searches.
        /// </summary>
        public static int MaxAlbumLimit = 2000;

        /// <summary>
        /// Each constructor clears the shared QuotaExceeded flag, so building a new client
        /// re-enables requests for every existing instance too.
        /// </summary>
        public Google(IWebProxy proxy)
        {
            _proxy = proxy;
            this.TokenRefreshed = false;
            QuotaExceeded = false;
        }

        public Google(GoogleAccessToken oauth_info, IWebProxy proxy)
        {
            _proxy = proxy;
            this.OauthInfo = oauth_info;
            this.TokenRefreshed = false;
            QuotaExceeded = false;
        }

        /// <summary>
        /// Nothing is held open between calls, since each request's response is consumed or
        /// returned, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        public static string Source
        {
            get { return _source; }
        }

        /// <summary>
        /// Builds the consent URL by passing the value from EncryptionProvider.DecryptString for
        /// the consumer key, and the URL-encoded callback, as the first and second arguments to the
        /// GoogleOAuthUrl format.
        /// </summary>
        public string GetAuthUrl()
        {
            return string.Format(CultureInfo.InvariantCulture, URLsAndKeys.GoogleOAuthUrl, EncryptionProvider.DecryptString(URLsAndKeys.GoogleConsumerKey), HttpUtility.UrlEncode(URLsAndKeys.GoogleCallbackURL));
        }

        /// <summary>
        /// Trades an authorization code for a token pair by POSTing a form body to the token
        /// endpoint. It goes through GetResponse(string), so no bearer header is sent and the quota
        /// flag is not checked.
        /// </summary>
        public GoogleAccessToken GetTokenFromCode(string code)
        {
            string response = GetResponse(URLsAndKeys.GoogleTokenUrl, (req) => {
                req.ContentType = "application/x-www-form-urlencoded";
                // Token responses are single-use and must not be served from a cache.
                req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                req.Method = "POST";
                var data = "";
                data += "client_id=" + EncryptionProvider.DecryptString(URLsAndKeys.GoogleConsumerKey);
                data += "&redirect_uri=" + HttpUtility.UrlEncode(URLsAndKeys.GoogleCallbackURL);
                data += "&client_secret=" + EncryptionProvider.DecryptString(URLsAndKeys.GoogleConsumerSecret);
                data += "&code=" + code;
                data += "&grant_type=authorization_code";

                // ContentLength has to be set before the request stream is opened and written. The
                // stream is closed so the body is finished before the response is read.
                byte[] bytes = Encoding.ASCII.GetBytes(data);
                req.ContentLength = bytes.Length;
                var st = req.GetRequestStream();
                st.Write(bytes, 0, bytes.Length);
                st.Close();
            });

            object o1;
            // A body that is not JSON becomes the exception message as it is. Only an empty body
            // gets the generic invalid-response text.
            if (!SimpleJson.TryDeserializeObject(response, out o1)) {
                if (!string.IsNullOrEmpty(response)) {
                    throw new GoogleException(response);
                }
                throw new GoogleException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
            }

            // For a JSON array or scalar this yields null, which CheckResponse turns into an
            // invalid-response exception.
            JsonObject o = o1 as JsonObject;
            CheckResponse(o);
            // Both tokens must be present. If either is missing or null, an empty
            // GoogleAccessToken is returned instead of an exception.
            if (o.ContainsKey("access_token") && o["access_token"] != null && o.ContainsKey("refresh_token") && o["refresh_token"] != null) {
                return new GoogleAccessToken {
                    AccessToken = o["access_token"].ToString(),
                    RefreshToken = o["refresh_token"].ToString(),
                };
            }

            return new GoogleAccessToken();
        }

        /// <summary>
        /// Gets a new access token for the stored refresh token. Only access_token is read from the
        /// reply, so the result keeps the refresh token from the input. The input must not be null,
        /// because its RefreshToken is read while the body is built.
        /// </summary>
        public GoogleAccessToken GetRefreshToken(GoogleAccessToken token)
        {
            string response = GetResponse(URLsAndKeys.GoogleTokenUrl, (req) => {
                req.ContentType = "application/x-www-form-urlencoded";
                req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                req.Method = "POST";
                var data = "";
                data += "client_id=" + EncryptionProvider.DecryptString(URLsAndKeys.GoogleConsumerKey);
                data += "&client_secret=" + EncryptionProvider.DecryptString(URLsAndKeys.GoogleConsumerSecret);
                data += "&refresh_token=" + token.RefreshToken;
                data += "&grant_type=refresh_token";

                byte[] bytes = Encoding.ASCII.GetBytes(data);
                req.ContentLength = bytes.Length;
                var st = req.GetRequestStream();
                st.Write(bytes, 0, bytes.Length);
                st.Close();
            });

            object o1;
            if (!SimpleJson.TryDeserializeObject(response, out o1)) {
                if (!string.IsNullOrEmpty(response)) {
                    throw new GoogleException(response);
                }
                throw new GoogleException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
            }

            JsonObject o = o1 as JsonObject;
            CheckResponse(o);
            // A reply without access_token gives an empty token, not an exception. The refresh
            // token is then lost from the returned object.
            if (o.ContainsKey("access_token") && o["access_token"] != null) {
                return new GoogleAccessToken {
                    AccessToken = o["access_token"].ToString(),
                    RefreshToken = token.RefreshToken,
                };
            }
            return new GoogleAccessToken();
        }

        /// <summary>
        /// Returns the account's email, or an empty string on any failure, because every exception,
        /// including token-refresh errors from GetResponseRaw, is swallowed.
        /// </summary>
        public string GetUserEmail()
        {
            try
            {
                HttpWebResponse resp = GetResponseRaw(URLsAndKeys.GoogleUserInfoURL);
                var data = WebConnection.ResponseToString(resp);
                object result;

                if (SimpleJson.TryDeserializeObject(data, out result)) {
                    // If the JSON is not an object, obj is null and ContainsKey throws. The empty
                    // catch turns that into an empty string.
                    var obj = result as JsonObject;
                    if (obj.ContainsKey("email") && obj["email"] != null) {
                        return obj["email"].ToString();
                    }
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks that the access token is still accepted by requesting the token-check URL with
        /// the token in it. Success means no exception; the body is not inspected. On an HTTP error
        /// other than 429 it refreshes once and checks again with the new token.
        /// </summary>
        public void CheckAccess()
        {
            string accessTokenUrl = string.Format(CultureInfo.InvariantCulture, URLsAndKeys.GoogleTokenCheckURL, this.OauthInfo.AccessToken);
            try {
                string response = GetResponse(accessTokenUrl);
            }
            catch(GoogleException e) {
                // Walks the wrapping chain that GetResponse produces: a GoogleException around a
                // WebConnectionException around the framework's WebException. Only in that shape
                // can the HTTP status be read.
                if (e.InnerException != null && (e.InnerException as WebConnectionException) != null && e.InnerException.InnerException as System.Net.WebException != null) {
                    var we = e.InnerException.InnerException as System.Net.WebException;
                    // A 429 is rate limiting, not a bad token, so it skips the refresh and is
                    // rethrown below.
                    if (we.Status == WebExceptionStatus.ProtocolError && (we.Response as System.Net.HttpWebResponse).StatusCode != (System.Net.HttpStatusCode)429) {
                        try {
                            var oauth_info = this.GetRefreshToken(this.OauthInfo);
                            this.TokenRefreshed = true;
                            this.OauthInfo = oauth_info;
                            accessTokenUrl = string.Format(CultureInfo.InvariantCulture, URLsAndKeys.GoogleTokenCheckURL, this.OauthInfo.AccessToken);
                            string response = GetResponse(accessTokenUrl);
                        }
                        catch (GoogleException) {
                            // Any GoogleException from the refresh or from the second check is
                            // reported as revoked authentication, keeping the first failure as the
                            // inner exception.
                            throw new GoogleException(Resources.AuthenticationRevokedError, e.InnerException);
                        }
                        catch (WebConnectionException we2) {
                            throw new GoogleException(we2.Message, we2);
                        }
                        // The refreshed token worked. OauthInfo and TokenRefreshed now tell the
                        // caller to save it.
                        return;
                    }
                }
                // Transport failures, 429s and chains of other shapes all end here, rewrapped with
                // the original message.
                throw new GoogleException(e.Message, e);
            }
        }

        /// <summary>
        /// Pages through the user's own albums 50 at a time, with no cap and no caching. It loops
        /// until nextPageToken is missing, null or empty.
        /// </summary>
        public List<GoogleAlbum> GetAllAlbums()
        {
            var parameters = new NameValueCollection();
            parameters.Add("method", "albums");
            parameters.Add("pageSize", "50");
            // The fields mask trims the reply to ids, titles and the paging token.
            parameters.Add("fields", "albums(id,title),nextPageToken");

            var albums = new List<GoogleAlbum>();
            while (true) {
                // No JSON body is passed, so GetResponseRaw sends a GET with the parameters in the
                // query string.
                string response = GetResponse(parameters);
                object o1;
                if (!SimpleJson.TryDeserializeObject(response, out o1)) {
                    throw new GoogleException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }

                JsonObject o = o1 as JsonObject;
                CheckResponse(o);

                if (o.ContainsKey("albums") && o["albums"] != null) {
                    var jsonitems = o["albums"] as JsonArray;
                    // Albums without an id or title are skipped instead of added half-filled.
                    foreach(JsonObject jo in jsonitems) {
                        if (jo.ContainsKey("id") && jo["id"] != null && jo.ContainsKey("title") && jo["title"] != null) {
                            GoogleAlbum album = new GoogleAlbum();
                            album.AlbumID = jo["id"].ToString();
                            album.Title = jo["title"].ToString();
                            albums.Add(album);
                        }
                    }
                }

                if (!o.ContainsKey("nextPageToken") || o["nextPageToken"] == null) {
                    break;
                }
                var next_page_token = o["nextPageToken"].ToString();
                if (string.IsNullOrEmpty(next_page_token)) {
                    break;
                }
                // Remove then Add, because NameValueCollection.Add on an existing key appends the
                // value. That would join the old and new tokens with a comma.
                parameters.Remove("pageToken");
                parameters.Add("pageToken", next_page_token);
            }
            return albums;
        }

        /// <summary>
        /// Same paging as GetAllAlbums, but for albums shared with the account, read from the
        /// sharedAlbums array of the reply.
        /// </summary>
        public List<GoogleAlbum> GetAllSharedAlbums()
        {
            var parameters = new NameValueCollection();
            parameters.Add("method", "sharedAlbums");
            parameters.Add("pageSize", "50");
            parameters.Add("fields", "sharedAlbums(id,title),nextPageToken");

            var albums = new List<GoogleAlbum>();
            while (true) {
                string response = GetResponse(parameters);
                object o1;
                if (!SimpleJson.TryDeserializeObject(response, out o1)) {
                    throw new GoogleException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }

                JsonObject o = o1 as JsonObject;
                CheckResponse(o);

                if (o.ContainsKey("sharedAlbums") && o["sharedAlbums"] != null) {
                    var jsonitems = o["sharedAlbums"] as JsonArray;
                    foreach(JsonObject jo in jsonitems) {
                        if (jo.ContainsKey("id") && jo["id"] != null && jo.ContainsKey("title") && jo["title"] != null) {
                            GoogleAlbum album = new GoogleAlbum();
                            album.AlbumID = jo["id"].ToString();
                            album.Title = jo["title"].ToString();
                            albums.Add(album);
                        }
                    }
                }

                if (!o.ContainsKey("nextPageToken") || o["nextPageToken"] == null) {
                    break;
                }
                var next_page_token = o["nextPageToken"].ToString();
                if (string.IsNullOrEmpty(next_page_token)) {
                    break;
                }
                parameters.Remove("pageToken");
                parameters.Add("pageToken", next_page_token);
            }
            return albums;
        }

        /// <summary>
        /// Searches favourite photos. The POST body is pageSize 100 with a featureFilter for
        /// FAVORITES and a mediaTypeFilter for PHOTO. The cache is checked first, so a hit makes no
        /// network call.
        /// </summary>
        public List<GooglePhoto> GetFavourites()
        {
            var parameters = new NameValueCollection();
            parameters.Add("method", "mediaItems:search");
            parameters.Add("fields", "mediaItems(mimeType,id,productUrl,baseUrl,description,filename,mediaMetadata(width,height,creationTime)),nextPageToken");
            var smedia_types = new JsonArray();
            smedia_types.Add("PHOTO");
            var media_types = new JsonObject();
            media_types.Add("mediaTypes", smedia_types);
            var sfeature_filters = new JsonArray();
            sfeature_filters.Add("FAVORITES");
            var feature_filters = new JsonObject();
            feature_filters.Add("includedFeatures", sfeature_filters);
            var filters = new JsonObject();
            filters.Add("featureFilter", feature_filters);
            filters.Add("mediaTypeFilter", media_types);
            var json = new JsonObject();
            json.Add("pageSize", "100");
            json.Add("filters", filters);

            // The cache key is separate from the request parameters. The feature entry keeps it
            // from matching GetRecentPhotos, whose key holds only the method.
            var cache_parameters = new NameValueCollection();
            cache_parameters.Add("method", "mediaItems:search");
            cache_parameters.Add("feature", "favorites");
            var cached = new GooglePhotoCache().Find(cache_parameters);
            if (cached != null) {
                return cached;
            }

            var photos = new List<GooglePhoto>();
            while (true) {
                object o1;
                string response = GetResponse(parameters, json);
                if (!SimpleJson.TryDeserializeObject(response, out o1)) {
                    throw new GoogleException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }
                JsonObject o = o1 as JsonObject;
                CheckResponse(o);

                photos.AddRange(this.GetPhotosFromJson(o));

                // The soft cap is checked before the token, so reaching RecentLimit ends paging
                // even when more pages exist.
                if (photos.Count >= RecentLimit || !o.ContainsKey("nextPageToken") || o["nextPageToken"] == null) {
                    break;
                }
                var next_page_token = o["nextPageToken"].ToString();
                if (string.IsNullOrEmpty(next_page_token)) {
                    break;
                }
                // The token is carried in the POST body for searches. It is removed first so the
                // dictionary-style Add does not meet an existing key on the third and later pages.
                if (json.ContainsKey("pageToken")) {
                    json.Remove("pageToken");
                }
                json.Add("pageToken", next_page_token);
            }
            // The list is cached even when empty, so an empty result is also remembered under this
            // key.
            this.AddPhotosToCache(cache_parameters, photos);
            return photos;
        }

        /// <summary>
        /// Searches photos taken around the same calendar day a number of years back. The window
        /// runs from google_year_ago_offset_days before that day to the same number of days after
        /// it. With years 1 and an offset of 3, that is a seven-day span centred on today's
        /// day-of-year one year earlier.
        /// </summary>
        public List<GooglePhoto> GetPhotosFromXYearsAgo(DateTime today, int years)
        {
            var start_date = today.AddYears(-years).AddDays(-Globals.Settings.google_year_ago_offset_days);
            var end_date = today.AddYears(-years).AddDays(Globals.Settings.google_year_ago_offset_days);
            var parameters = new NameValueCollection();
            parameters.Add("method", "mediaItems:search");
            parameters.Add("fields", "mediaItems(mimeType,id,productUrl,baseUrl,description,filename,mediaMetadata(width,height,creationTime)),nextPageToken");
            var smedia_types = new JsonArray();
            smedia_types.Add("PHOTO");
            var media_types = new JsonObject();
            media_types.Add("mediaTypes", smedia_types);

            var dates = new JsonObject();
            var start = new JsonObject();
            // The date filter takes separate numeric day, month and year fields, not a date
            // string.
            start.Add("day",   start_date.Day);
            start.Add("month", start_date.Month);
            start.Add("year",  start_date.Year);
            dates.Add("startDate", start);
            var end = new JsonObject();
            end.Add("day",   end_date.Day);
            end.Add("month", end_date.Month);
            end.Add("year",  end_date.Year);
            dates.Add("endDate", end);
            var sdates = new JsonArray();
            sdates.Add(dates);

            var filters = new JsonObject();
            filters.Add("ranges", sdates);

            var content_filter = new JsonObject();
            content_filter.Add("mediaTypeFilter", media_types);
            content_filter.Add("dateFilter", filters);
            var json = new JsonObject();
            json.Add("pageSize", "100");
            json.Add("filters", content_filter);

            var cache_parameters = new NameValueCollection();
            cache_parameters.Add("method", "mediaItems:search");
            // ToShortDateString follows the current culture, so the same window gives different
            // cache keys under different regional settings.
            cache_parameters.Add("startDate", start_date.ToShortDateString());
            cache_parameters.Add("endDate", end_date.ToShortDateString());
            var cached = new GooglePhotoCache().Find(cache_parameters);
            if (cached != null) {
                return cached;
            }

            var photos = new List<GooglePhoto>();
            while (true) {
                string response = GetResponse(parameters, json);
                object o1;
                if (!SimpleJson.TryDeserializeObject(response, out o1)) {
                    throw new GoogleException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }

                JsonObject o = o1 as JsonObject;
                CheckResponse(o);

                photos.AddRange(this.GetPhotosFromJson(o));

                if (photos.Count >= RecentLimit || !o.ContainsKey("nextPageToken") || o["nextPageToken"] == null) {
                    break;
                }
                var next_page_token = o["nextPageToken"].ToString();
                if (string.IsNullOrEmpty(next_page_token)) {
                    break;
                }
                if (json.ContainsKey("pageToken")) {
                    json.Remove("pageToken");
                }
                json.Add("pageToken", next_page_token);
            }

            this.AddPhotosToCache(cache_parameters, photos);
            return photos;
        }

        /// <summary>
        /// Searches photos in one content category. The enum member's name is upper-cased to form
        /// the API category value, so enum names must match the API's category names apart from
        /// case.
        /// </summary>
        public List<GooglePhoto> GetPhotosOfCategory(GoogleCategory category)
        {
            var parameters = new NameValueCollection();
            parameters.Add("method", "mediaItems:search");
            parameters.Add("fields", "mediaItems(mimeType,id,productUrl,baseUrl,description,filename,mediaMetadata(width,height,creationTime)),nextPageToken");
            var smedia_types = new JsonArray();
            smedia_types.Add("PHOTO");
            var media_types = new JsonObject();
            media_types.Add("mediaTypes", smedia_types);
            var scategories = new JsonArray();
            scategories.Add(category.ToString().ToUpper());
            var categories = new JsonObject();
            categories.Add("includedContentCategories", scategories);
            var content_filter = new JsonObject();
            content_filter.Add("contentFilter", categories);
            content_filter.Add("mediaTypeFilter", media_types);
            var json = new JsonObject();
            json.Add("pageSize", "100");
            json.Add("filters", content_filter);

            var cache_parameters = new NameValueCollection();
            cache_parameters.Add("method", "mediaItems:search");
            // The key uses the enum name as written, not upper-cased. That is consistent only
            // because both come from the same ToString.
            cache_parameters.Add("category", category.ToString());
            var cached = new GooglePhotoCache().Find(cache_parameters);
            if (cached != null) {
                return cached;
            }

            var photos = new List<GooglePhoto>();
            while (true) {
                object o1;
                string response = GetResponse(parameters, json);
                if (!SimpleJson.TryDeserializeObject(response, out o1)) {
                    throw new GoogleException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }
                JsonObject o = o1 as JsonObject;
                CheckResponse(o);
                photos.AddRange(this.GetPhotosFromJson(o));

                if (photos.Count >= RecentLimit || !o.ContainsKey("nextPageToken") || o["nextPageToken"] == null) {
                    break;
                }
                var next_page_token = o["nextPageToken"].ToString();
                if (string.IsNullOrEmpty(next_page_token)) {
                    break;
                }
                if (json.ContainsKey("pageToken")) {
                    json.Remove("pageToken");
                }
                json.Add("pageToken", next_page_token);
            }
            this.AddPhotosToCache(cache_parameters, photos);
            return photos;
        }

        /// <summary>
        /// The broadest search, filtered only to photos. Its cache key holds only the method, so
        /// the keys of the narrower searches add an entry to stay distinct from it.
        /// </summary>
        public List<GooglePhoto> GetRecentPhotos()
        {
            var parameters = new NameValueCollection();
            parameters.Add("method", "mediaItems:search");
            parameters.Add("fields", "mediaItems(mimeType,id,productUrl,baseUrl,description,filename,mediaMetadata(width,height,creationTime)),nextPageToken");
            var smedia_types = new JsonArray();
            smedia_types.Add("PHOTO");
            var media_types = new JsonObject();
            media_types.Add("mediaTypes", smedia_types);
            var content_filter = new JsonObject();
            content_filter.Add("mediaTypeFilter", media_types);
            var json = new JsonObject();
            json.Add("pageSize", "100");
            json.Add("filters", content_filter);

            var cache_parameters = new NameValueCollection();
            cache_parameters.Add("method", "mediaItems:search");
            var cached = new GooglePhotoCache().Find(cache_parameters);
            if (cached != null) {
                return cached;
            }

            var photos = new List<GooglePhoto>();
            while (true) {
                string response = GetResponse(parameters, json);
                object o1;
                if (!SimpleJson.TryDeserializeObject(response, out o1)) {
                    throw new GoogleException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }

                JsonObject o = o1 as JsonObject;
                CheckResponse(o);

                photos.AddRange(this.GetPhotosFromJson(o));

                if (photos.Count >= RecentLimit || !o.ContainsKey("nextPageToken") || o["nextPageToken"] == null) {
                    break;
                }
                var next_page_token = o["nextPageToken"].ToString();
                if (string.IsNullOrEmpty(next_page_token)) {
                    break;
                }
                if (json.ContainsKey("pageToken")) {
                    json.Remove("pageToken");
                }
                json.Add("pageToken", next_page_token);
            }
            this.AddPhotosToCache(cache_parameters, photos);
            return photos;
        }

        /// <summary>
        /// Fetches one media item directly by id with a GET. It returns null when the item is not
        /// an image or lacks the fields GetPhotoFromJson needs.
        /// </summary>
        public GooglePhoto GetMediaInfoForPhoto(string photoId)
        {
            var parameters = new NameValueCollection();
            // The id becomes part of the path. GetResponse builds the URL and passes it through
            // Uri.EscapeUriString before adding the query.
            parameters.Add("method", string.Format(CultureInfo.InvariantCulture, "mediaItems/{0}", photoId));
            parameters.Add("fields", "mimeType,id,productUrl,baseUrl,description,filename,mediaMetadata(width,height,creationTime)");

            string response = GetResponse(parameters);
            object o1;
            if (!SimpleJson.TryDeserializeObject(response, out o1)) {
                throw new GoogleException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
            }

            JsonObject o = o1 as JsonObject;
            CheckResponse(o);

            return this.GetPhotoFromJson(o);
        }

        /// <summary>
        /// Lists an album by putting albumId in the search body with no filters. Paging is capped
        /// by MaxAlbumLimit, and the result is cached per album id.
        /// </summary>
        public List<GooglePhoto> GetPhotosFromAlbum(string albumId)
        {
            var parameters = new NameValueCollection();
            parameters.Add("method", "mediaItems:search");
            parameters.Add("fields", "mediaItems(mimeType,id,productUrl,baseUrl,description,filename,mediaMetadata(width,height,creationTime)),nextPageToken");

            var json = new JsonObject();
            json.Add("albumId", albumId);
            json.Add("pageSize", "100");

            var cache_parameters = new NameValueCollection();
            cache_parameters.Add("method", "mediaItems:search");
            cache_parameters.Add("albumId", albumId);
            var cached = new GooglePhotoCache().Find(cache_parameters);
            if (cached != null) {
                return cached;
            }

            var photos = new List<GooglePhoto>();
            while (true) {
                string response = GetResponse(parameters, json);
                object o1;
                if (!SimpleJson.TryDeserializeObject(response, out o1)) {
                    throw new GoogleException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }

                JsonObject o = o1 as JsonObject;
                CheckResponse(o);

                photos.AddRange(this.GetPhotosFromJson(o));

                if (photos.Count >= MaxAlbumLimit || !o.ContainsKey("nextPageToken") || o["nextPageToken"] == null) {
                    break;
                }
                var next_page_token = o["nextPageToken"].ToString();
                if (string.IsNullOrEmpty(next_page_token)) {
                    break;
                }
                if (json.ContainsKey("pageToken")) {
                    json.Remove("pageToken");
                }
                json.Add("pageToken", next_page_token);
            }

            this.AddPhotosToCache(cache_parameters, photos);
            return photos;
        }

        /// <summary>
        /// Turns one page of search results into photos. An absent or null mediaItems, as in a
        /// search with no matches, yields an empty list, and items rejected by GetPhotoFromJson are
        /// dropped.
        /// </summary>
        private List<GooglePhoto> GetPhotosFromJson(JsonObject results)
        {
            var photos = new List<GooglePhoto>();
            if (results.ContainsKey("mediaItems") && results["mediaItems"] != null) {
                var items = results["mediaItems"] as JsonArray;
                foreach (JsonObject jo in items) {
                    var photo = GetPhotoFromJson(jo);
                    if (photo != null) {
                        photos.Add(photo);
                    }
                }
            }
            return photos;
        }

        /// <summary>
        /// Returns null unless the item has an image MIME type, metadata, id, width, height,
        /// productUrl and baseUrl. A value such as image/jpeg passes the case-insensitive prefix
        /// test, and video/mp4 does not.
        /// </summary>
        private GooglePhoto GetPhotoFromJson(JsonObject mediaItem)
        {
            if (mediaItem.ContainsKey("mimeType")) {
                var mime_type = mediaItem["mimeType"].ToString();
                if (mime_type.StartsWith("image/", StringComparison.InvariantCultureIgnoreCase)) {
                    if (mediaItem.ContainsKey("mediaMetadata") && mediaItem["mediaMetadata"] != null) {
                        JsonObject jmd = mediaItem["mediaMetadata"] as JsonObject;
                        if (mediaItem.ContainsKey("id") && mediaItem["id"] != null && jmd.ContainsKey("width") && jmd["width"] != null
                            && jmd.ContainsKey("height") && jmd["height"] != null && mediaItem.ContainsKey("productUrl") && mediaItem["productUrl"] != null
                            && mediaItem.ContainsKey("baseUrl") && mediaItem["baseUrl"] != null) {
                            GooglePhoto photo = new GooglePhoto();
                            photo.Id = mediaItem["id"].ToString();
                            // Width and height are parsed from their string form. A non-integer
                            // value throws FormatException, which aborts the whole page and the
                            // search that requested it.
                            photo.Width = int.Parse(jmd["width"].ToString());
                            photo.Height = int.Parse(jmd["height"].ToString());
                            // DateTime.MinValue marks a missing or unparseable creation time. It
                            // is replaced only when TryParse succeeds.
                            photo.TimeStamp = DateTime.MinValue;
                            if (mediaItem.ContainsKey("description") && mediaItem["description"] != null) {
                                photo.Title = mediaItem["description"].ToString();
                            }
                            // The filename stands in only when there is no description or it is
                            // empty, and only if the setting allows it.
                            if (string.IsNullOrEmpty(photo.Title) && Globals.Settings.google_fall_back_to_file_name_for_title && mediaItem.ContainsKey("filename") && mediaItem["filename"] != null) {
                                photo.Title = mediaItem["filename"].ToString();
                            }
                            photo.PhotoURL = mediaItem["productUrl"].ToString();
                            DateTime dt;
                            if (jmd.ContainsKey("creationTime") && jmd["creationTime"] != null && DateTime.TryParse(jmd["creationTime"].ToString(), out dt)) {
                                photo.TimeStamp = dt;
                            }
                            // DownloadPicture builds its download URLs from the photo's size
                            // properties, not from PhotoURL.
                            photo.BaseURL = mediaItem["baseUrl"].ToString();
                            return photo;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the list under the query key and each photo under its own entry. DownloadPicture
        /// can then find a photo's metadata without another API call.
        /// </summary>
        private void AddPhotosToCache(NameValueCollection parameters, List<GooglePhoto> photos)
        {
            var cache = new GooglePhotoCache();
            cache.Add(parameters, photos);
            foreach (GooglePhoto photo in photos) {
                GoogleMediaItemCache.CachePhoto(photo);
            }
        }

        /// <summary>
        /// Downloads one image at the requested size, using the cached media item if there is one,
        /// otherwise fresh metadata from GetMediaInfoForPhoto.
        /// </summary>
        public Stream DownloadPicture(GooglePhoto photo, GooglePhotoSize photoSize)
        {
            var cached_photo = GoogleMediaItemCache.RetreivePhoto(photo);
            if (cached_photo == null) {
                // Get the media details if not in cache and cache them
                // This will prevent the google photos cache from being out of date
                // when the base url expires.
                cached_photo = this.GetMediaInfoForPhoto(photo.Id);
                if (cached_photo != null)
                    GoogleMediaItemCache.CachePhoto(cached_photo);
            }
            // If neither the cache nor the API gave an item, for example because the id no longer
            // maps to an image, the photo passed in is used as it is.
            if (cached_photo != null) {
                photo = cached_photo;
            }

            // Large is the default, so a size value not covered by the switch still downloads the
            // large image.
            string url = photo.LargeURL;
            switch (photoSize) {
              case GooglePhotoSize.Large:
                url = photo.LargeURL;
                break;
              case GooglePhotoSize.Medium:
                url = photo.MediumURL;
                break;
              case GooglePhotoSize.Thumbnail:
                url = photo.ThumbURL;
                break;
            }
            // Goes through GetResponseRaw, so the image request carries the bearer token and is
            // subject to the quota flag and the refresh retry.
            HttpWebResponse response = GetResponseRaw(url);
            return WebConnection.ResponseToStream(response);
        }

        /// <summary>
        /// Throws for a null result, for a top-level error_description as returned by the token
        /// endpoint, and for an error object that has a message. Any other result passes through
        /// unchanged.
        /// </summary>
        private void CheckResponse(JsonObject results)
        {
            string invalid_response = string.Format(CultureInfo.CurrentUICulture, Resources.InvalidResponse, _source);
            if (results == null) {
                throw new GoogleException(invalid_response);
            }

            if (results.ContainsKey("error_description") && results["error_description"] != null) {
                throw new GoogleException(Source + ": " + results["error_description"].ToString());
            }

            if (results.ContainsKey("error") && results["error"] != null) {
                JsonObject err = results["error"] as JsonObject;
                if (err.ContainsKey("message") && err["message"] != null) {
                    throw new GoogleException(Source + ": " + err["message"].ToString());
                }
            }
        }

        /// <summary>
        /// Unauthenticated request path used for the token and token-check endpoints. It wraps
        /// WebConnectionException in GoogleException, which gives the exception chain that
        /// CheckAccess inspects.
        /// </summary>
        private string GetResponse(string url, RequestModificationDelegate request_modifier = null)
        {
            string response;

            try {
                HttpWebResponse resp = WebConnection.MakeRequest(url, this._proxy, request_modifier);
                response = WebConnection.ResponseToString(resp);
            }
            catch (WebConnectionException e) {
                throw new GoogleException(e.Message, e);
            }
            return response;
        }

        /// <summary>
        /// Builds a GET or POST URL from the API root plus the method value, which is taken out of
        /// a copy so the caller's collection keeps it for the next page. The other parameters are
        /// sorted by key and URL-encoded. For method albums with pageSize 50 and a fields mask, the
        /// URL is root + albums?fields=...&amp;pageSize=50&amp; with a trailing ampersand.
        /// </summary>
        private string GetResponse(NameValueCollection parameters, JsonObject json = null)
        {
            var para = new NameValueCollection(parameters);
            var url = URLsAndKeys.GoogleApiRoolUrl + parameters["method"];
            para.Remove("method");

            // Escaped before the query is appended, so the values already encoded by UrlEncode are
            // not escaped a second time.
            url = Uri.EscapeUriString(url);
            url += "?";
            var keys = para.AllKeys;
            Array.Sort(keys);
            foreach (string key in keys) {
                url = url + key + "=" + HttpUtility.UrlEncode(para[key]) + "&";
            }
            var resp = GetResponseRaw(url, json);
            return WebConnection.ResponseToString(resp);
        }

        /// <summary>
        /// Sends an authenticated request and handles errors. It refuses at once when the quota
        /// flag is set. It adds the bearer header, and when a JSON body is given it switches the
        /// request to POST and writes the body; otherwise the request keeps the default GET.
        /// </summary>
        private HttpWebResponse GetResponseRaw(string url, JsonObject json = null)
        {
            if (QuotaExceeded) {
                throw new GoogleException(Resources.GoogleQuotaExceeded);
            }
            try {
                HttpWebResponse response = WebConnection.MakeRequest(url, this._proxy, (request) =>
                {
                    var auth_value = string.Format(CultureInfo.InvariantCulture, "Bearer {0}", this.OauthInfo.AccessToken);
                    request.Headers.Add("Authorization", auth_value);
                    if (json != null) {
                        request.Method = "POST";
                        var data = json.ToString();
                        byte[] bytes = Encoding.ASCII.GetBytes(data);
                        request.ContentLength = bytes.Length;
                        var st = request.GetRequestStream();
                        st.Write(bytes, 0, bytes.Length);
                        st.Close();
                    }
                });
                return response;
            }
            catch (WebConnectionException e) {
                // Only a WebException inside the WebConnectionException carries an HTTP status.
                // Other failures, such as timeouts, go straight to the rethrow at the end.
                if (e.InnerException as WebException != null) {
                    var we = e.InnerException as WebException;
                    // The flag is set and the exception then reaches the final rethrow, so this
                    // call fails and later calls fail fast.
                    if (we.Status == WebExceptionStatus.ProtocolError && (we.Response as System.Net.HttpWebResponse).StatusCode == (System.Net.HttpStatusCode)429) {
                        // Quota exceeded
                        QuotaExceeded = true;
                    }
                    // Any HTTP error status other than 429, not only 401, leads to one refresh and
                    // retry.
                    if (we.Status == WebExceptionStatus.ProtocolError && (we.Response as System.Net.HttpWebResponse).StatusCode != (System.Net.HttpStatusCode)429) {
                        // Token expired
                        try {
                            // The refresh goes through GetResponse(string), so it ignores the
                            // quota flag and cannot re-enter this handler. That limits the retry
                            // to one.
                            var oauth_info = this.GetRefreshToken(this.OauthInfo);
                            this.TokenRefreshed = true;
                            this.OauthInfo = oauth_info;
                            // The retry reads the new OauthInfo inside its lambda and repeats the
                            // same body. If it fails, WebConnectionException is caught below and
                            // no further attempt is made.
                            HttpWebResponse response = WebConnection.MakeRequest(url, this._proxy, (request) =>
                            {
                                var auth_value = string.Format(CultureInfo.InvariantCulture, "Bearer {0}", this.OauthInfo.AccessToken);
                                request.Headers.Add("Authorization", auth_value);
                                if (json != null) {
                                    request.Method = "POST";
                                    var data = json.ToString();
                                    byte[] bytes = Encoding.ASCII.GetBytes(data);
                                    request.ContentLength = bytes.Length;
                                    var st = request.GetRequestStream();
                                    st.Write(bytes, 0, bytes.Length);
                                    st.Close();
                                }
                            });
                            return response;
                        }
                        catch (GoogleException) {
                            // GetRefreshToken reports its failures as GoogleException, so a
                            // refresh that fails is presented as revoked authentication.
                            throw new GoogleException(Resources.AuthenticationRevokedError, e);
                        }
                        catch (WebConnectionException we2) {
                            throw new GoogleException(we2.Message, we2);
                        }
                    }
                }
                // Reached for non-HTTP failures and for 429 responses, wrapping the original
                // connection exception.
                throw new GoogleException(e.Message, e);
            }
        }

    }
}
