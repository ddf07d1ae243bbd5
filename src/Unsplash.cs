/*
 * Wraps the Unsplash web API: it builds OAuth sign-in URLs, exchanges and refreshes tokens, and
 * runs paged photo and collection queries. Each query is a NameValueCollection whose "method"
 * entry is the API path and whose other entries become URL-encoded query values. Queries go
 * through GetPhotos or GetCollections, which first ask the photo or collection cache, then page
 * through results 30 at a time up to a cap, and finally store the list under the original
 * parameters. Every API call goes through GetResponse, which adds the version and bearer headers.
 * On a 401 or 403 it refreshes the token once, replaces OauthInfo, sets TokenRefreshed and
 * retries.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Net;
using Microsoft.Win32;
using System.Net.Cache;
using System.Globalization;

namespace BackgroundSwitcher {
    /// <summary>
    /// Class to homogenise communications with the Unsplash API.
    /// </summary>
    public class Unsplash : IDisposable {
        /// <summary>
        /// Used as the provider name in formatted error messages and exposed through Source.
        /// </summary>
        private const string _source = "Unsplash";

        /// <summary>
        /// Replaced in place after a successful refresh. An Authorization header is added only when
        /// IsEmpty() is false.
        /// </summary>
        public UnsplashAuthInfo OauthInfo {
            get; set;
        }

        /// <summary>
        /// Set to true after a refresh in GetResponse or DownloadPing and never cleared here, so
        /// callers can check it to persist the new OauthInfo.
        /// </summary>
        public bool TokenRefreshed {
            get; set;
        }

        /// <summary>
        /// Passed to every WebConnection.MakeRequest call; it stays null for the constructors that
        /// don't take a proxy.
        /// </summary>
        private IWebProxy _proxy;

        /// <summary>
        /// The "method" path of a query is appended directly after this root to form the request
        /// URL.
        /// </summary>
        private string _base_url = URLsAndKeys.UnsplashAPIRootUrl;

        /// <summary>
        /// GetPhotos checks the cap only after a whole page is added, so the list can pass it. For
        /// example, pages of 28 then 30, 30, 30, 30 give 148, and one more page gives 178.
        /// </summary>
        private const int _max_photos = 150;

        /// <summary>
        /// With full pages of 30, collection paging stops after 10 pages (300 collections).
        /// </summary>
        private const int _max_collections = 300;

        public Unsplash() {

        }

        public Unsplash(UnsplashAuthInfo authInfo, IWebProxy proxy) {
            OauthInfo = authInfo;
            _proxy = proxy;
        }

        public Unsplash(UnsplashAuthInfo authInfo) {
            OauthInfo = authInfo;
        }

        public Unsplash(IWebProxy proxy) {
            _proxy = proxy;
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose() {

        }

        public static string Source {
            get { return _source; }
        }

        public static int MaxPhotos {
            get { return _max_photos; }
        }

        /// <summary>
        /// Fills the OAuth template with the API key and the URL-encoded redirect URL, using
        /// invariant formatting.
        /// </summary>
        public string GetAuthUrl() {
            return String.Format(CultureInfo.InvariantCulture, URLsAndKeys.UnsplashOAuthUrl, URLsAndKeys.UnsplashAPIKey, HttpUtility.UrlEncode(URLsAndKeys.UnsplashRedirectUrl));
        }

        /// <summary>
        /// Posts the code to the token endpoint and parses the JSON reply. CheckResponse is called
        /// with false, so only an "errors" key causes a throw. A reply without both tokens yields
        /// an empty UnsplashAuthInfo rather than an exception.
        /// </summary>
        public UnsplashAuthInfo GetTokenFromCode(string code) {
            var url = String.Format(CultureInfo.InvariantCulture, URLsAndKeys.UnsplashOAuthTokenUrl,
                                    URLsAndKeys.UnsplashAPIKey, URLsAndKeys.UnsplashAPISecret, URLsAndKeys.UnsplashRedirectUrl, code);

            var result = GetResponse(url, req => {
                // NoCacheNoStore keeps the token reply from being served from or written to the
                // request cache.
                req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                req.Method = "Post";
            });
            Object obj;

            if(!SimpleJson.TryDeserializeObject(result, out obj)) {
                throw new UnsplashException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
            }
            var results = obj as JsonObject;

            CheckResponse(results, false);
            if(results.ContainsKey("access_token") && results["access_token"] != null && results.ContainsKey("refresh_token") && results["refresh_token"] != null) {
                var auth_info = new UnsplashAuthInfo {
                    AccessToken = results["access_token"].ToString(),
                    RefreshToken = results["refresh_token"].ToString(),
                };
                // The user name is optional; without it the returned info carries only the two
                // tokens.
                if(results.ContainsKey("username") && results["username"] != null) {
                    auth_info.UserName = results["username"].ToString();
                }
                return auth_info;
            }

            return new UnsplashAuthInfo();
        }

        /// <summary>
        /// Only access_token is read from the reply, so the refresh token and user name are copied
        /// from the passed token into the result.
        /// </summary>
        public UnsplashAuthInfo GetRefreshToken(UnsplashAuthInfo token) {
            var url = String.Format(CultureInfo.InvariantCulture, URLsAndKeys.UnsplashOAuthRefreshUrl,
                                    URLsAndKeys.UnsplashAPIKey, URLsAndKeys.UnsplashAPISecret, URLsAndKeys.UnsplashRedirectUrl, token.RefreshToken);

            var result = GetResponse(url, req => {
                req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                req.Method = "POST";

            });
            Object obj;

            // Text that is not valid JSON becomes an UnsplashException naming the source.
            // GetResponse(string) has already turned network failures into the same exception
            // type.
            if(!SimpleJson.TryDeserializeObject(result, out obj)) {
                throw new UnsplashException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
            }
            var results = obj as JsonObject;
            CheckResponse(results, false);
            // A reply without access_token returns an empty UnsplashAuthInfo instead of throwing.
            if(results.ContainsKey("access_token") && results["access_token"] != null) {
                return new UnsplashAuthInfo {
                    AccessToken = results["access_token"].ToString(),
                    RefreshToken = token.RefreshToken,
                    UserName = token.UserName,
                };
            }
            return new UnsplashAuthInfo();

        }

        /// <summary>
        /// Calls the "me" endpoint and returns nothing. It throws only on unparsable JSON, on an
        /// "errors" key or on a failed request, and a 401 or 403 first triggers a token refresh
        /// inside GetResponse.
        /// </summary>
        public void CheckAccess() {
            var collValues = new NameValueCollection();
            collValues.Add("method", "me");
            Object obj;
            if(!SimpleJson.TryDeserializeObject(GetResponse(collValues), out obj)) {
                throw new UnsplashException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
            }
            var results = obj as JsonObject;
            CheckResponse(results, false);
        }

        /// <summary>
        /// Each photo query below differs only in its path and order_by value. All of them share
        /// caching and paging through GetPhotos.
        /// </summary>
        public List<UnsplashPhoto> GetNewest() {
            var collValues = new NameValueCollection();
            collValues.Add("method", "photos");
            collValues.Add("order_by", "latest");

            return GetPhotos(collValues);
        }

        public List<UnsplashPhoto> GetPopular() {
            var collValues = new NameValueCollection();
            collValues.Add("method", "photos");
            collValues.Add("order_by", "popular");

            return GetPhotos(collValues);
        }

        /// <summary>
        /// The colour filter is left out for Any. The search path returns an object with a
        /// "results" array, which GetPhotos unwraps.
        /// </summary>
        public List<UnsplashPhoto> SearchForPhotos(String terms, UnsplashColour col) {
            var collValues = new NameValueCollection();
            collValues.Add("method", "search/photos");
            collValues.Add("query", terms);
            if(col != UnsplashColour.Any) {
                collValues.Add("color", UnsplashColourTransformer.ForAPI(col));
            }

            return GetPhotos(collValues);
        }

        public List<UnsplashPhoto> GetUsersNewestPhotos(String userName) {
            var collValues = new NameValueCollection();
            // The user name goes into the path as it stands; only query values are URL-encoded by
            // GetResponse.
            collValues.Add("method", String.Format(CultureInfo.InvariantCulture, "users/{0}/photos", userName));
            collValues.Add("order_by", "latest");

            return GetPhotos(collValues);
        }

        public List<UnsplashPhoto> GetUsersMostPopularPhotos(String userName) {
            var collValues = new NameValueCollection();
            collValues.Add("method", String.Format(CultureInfo.InvariantCulture, "users/{0}/photos", userName));
            collValues.Add("order_by", "popular");

            return GetPhotos(collValues);
        }

        public List<UnsplashPhoto> GetUsersLikes(String userName) {
            var collValues = new NameValueCollection();
            collValues.Add("method", String.Format(CultureInfo.InvariantCulture, "users/{0}/likes", userName));
            collValues.Add("order_by", "latest");

            return GetPhotos(collValues);
        }

        /// <summary>
        /// Uses the collection's Id in the path; no other field of the collection is read.
        /// </summary>
        public List<UnsplashPhoto> GetPhotosFromCollection(UnsplashCollection collection) {
            var collValues = new NameValueCollection();
            collValues.Add("method", String.Format(CultureInfo.InvariantCulture, "collections/{0}/photos", collection.Id));
            collValues.Add("order_by", "latest");

            return GetPhotos(collValues);
        }

        public List<UnsplashCollection> GetUserCollections(String userName) {
            var collValues = new NameValueCollection();
            collValues.Add("method", String.Format(CultureInfo.InvariantCulture, "users/{0}/collections", userName));

            return GetCollections(collValues);
        }

        public List<UnsplashCollection> GetFeaturedCollections() {
            var collValues = new NameValueCollection();
            collValues.Add("method", "collections");

            return GetCollections(collValues);
        }

        /// <summary>
        /// Changes the caller's collection by adding per_page and page, so the copy taken first
        /// serves as the cache key. A cache hit returns at once without any request.
        /// </summary>
        public List<UnsplashCollection> GetCollections(NameValueCollection parameters) {
            var collValuesOriginal = new NameValueCollection(parameters);
            List<UnsplashCollection> collections = new UnsplashCollectionCache().Find(parameters);
            if(collections != null) {
                return collections;
            }
            collections = new List<UnsplashCollection>();

            var page_count = 0;
            // Page size is fixed at 30. The page number starts at 1 and is set with the indexer
            // each pass, so it replaces the old value instead of piling up.
            parameters.Add("per_page", "30");
            do {
                page_count++;
                parameters["page"] = page_count.ToString();
                Object obj;
                if(!SimpleJson.TryDeserializeObject(GetResponse(parameters), out obj)) {
                    throw new UnsplashException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }
                // An error object throws in CheckResponse. Anything else that is not an array ends
                // paging, and the collections read so far are still cached.
                if(!(obj is JsonArray)) {
                    if(obj is JsonObject) {
                        CheckResponse(obj as JsonObject, false);
                    }
                    break;
                }
                var jsonCollections = obj as JsonArray;

                // An empty page means the listing is exhausted and ends paging before the cap.
                if(jsonCollections.Count == 0) {
                    break;
                }

                foreach(JsonObject jsonCollection in jsonCollections) {
                    // An entry missing any of id, title, total_photos or user is skipped without
                    // error.
                    if(jsonCollection["id"] != null && jsonCollection["title"] != null && jsonCollection["total_photos"] != null && jsonCollection["user"] != null) {
                        var coll = new UnsplashCollection {
                            Id = jsonCollection["id"].ToString(),
                            Title = jsonCollection["title"].ToString(),
                            PhotoCount = Convert.ToInt32(jsonCollection["total_photos"].ToString(), CultureInfo.InvariantCulture),
                        };
                        JsonObject user = jsonCollection["user"] as JsonObject;
                        if(user["username"] != null) {
                            coll.UserName = user["username"].ToString();
                        }
                        if(user["name"] != null) {
                            coll.CreatedBy = user["name"].ToString();
                        }
                        collections.Add(coll);
                    }
                }
            } while(collections.Count < _max_collections);
            // The list is cached even when paging stopped early, including an empty list.
            new UnsplashCollectionCache().Add(collValuesOriginal, collections);
            return collections;
        }

        /// <summary>
        /// Requests the photo's DownloadPing URL and discards the body; an empty URL sends nothing.
        /// After a 401 or 403 it refreshes the token and tries once more. Other request failures
        /// are caught and ignored, so a failed ping doesn't stop the caller.
        /// </summary>
        public void DownloadPing(UnsplashPhoto photo) {
            try {
                if(!String.IsNullOrEmpty(photo.DownloadPing)) {
                    var resp = WebConnection.MakeRequest(photo.DownloadPing, _proxy, req => {
                        req.Headers.Add("Accept-Version", "v1");
                        if(!OauthInfo.IsEmpty()) {
                            req.Headers.Add("Authorization", String.Format(CultureInfo.InvariantCulture, "Bearer {0}", OauthInfo.AccessToken));
                        }
                    });
                    // The response is read to the end but its text is not used.
                    WebConnection.ResponseToString(resp);
                }
            } catch(WebConnectionException ex) {
                if(ex.InnerException is WebException) {
                    var web_exception = ex.InnerException as WebException;
                    if(web_exception.Status == WebExceptionStatus.ProtocolError) {
                        var resp_code = (int)(web_exception.Response as HttpWebResponse).StatusCode;
                        if(resp_code == 401 || resp_code == 403) {
                            try {
                                var auth_info = GetRefreshToken(OauthInfo);
                                TokenRefreshed = true;
                                OauthInfo = auth_info;
                                var resp = WebConnection.MakeRequest(photo.DownloadPing, _proxy, req => {
                                    req.Headers.Add("Accept-Version", "v1");
                                    if(!OauthInfo.IsEmpty()) {
                                        req.Headers.Add("Authorization", String.Format(CultureInfo.InvariantCulture, "Bearer {0}", OauthInfo.AccessToken));
                                    }
                                });
                                WebConnection.ResponseToString(resp);
                            } catch(UnsplashException) {
                                throw new UnsplashException(Resources.AuthenticationRevokedError, ex);
                            } catch(WebConnectionException inner_ex) {
                                throw new UnsplashException(inner_ex.Message, inner_ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles two reply shapes: a bare array from list endpoints and an object with "results"
        /// from search. The cache lookup uses the copy taken before per_page was added, so it
        /// matches the key used when storing.
        /// </summary>
        private List<UnsplashPhoto> GetPhotos(NameValueCollection parameters) {
            NameValueCollection collValuesOriginal = new NameValueCollection(parameters);
            var page_count = 0;
            parameters.Add("per_page", "30");
            List<UnsplashPhoto> photos = new UnsplashPhotoCache().Find(collValuesOriginal);
            if(photos != null) {
                return photos;
            }
            photos = new List<UnsplashPhoto>();
            do {
                page_count++;
                parameters["page"] = page_count.ToString();
                Object obj;
                if(!SimpleJson.TryDeserializeObject(GetResponse(parameters), out obj)) {
                    throw new UnsplashException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }
                // An object reply throws only if it holds "errors". One without a usable "results"
                // entry ends paging.
                if(obj is JsonObject) {
                    CheckResponse(obj as JsonObject, false);
                    var jsonPhotos = obj as JsonObject;
                    if(!jsonPhotos.ContainsKey("results") || jsonPhotos["results"] == null) {
                        break;
                    }
                    obj = jsonPhotos["results"];
                }

                // Any other shape adds nothing, and the loop goes on to the next page until the
                // cap or an empty page.
                if(obj is JsonArray) {
                    var result = obj as JsonArray;
                    if(result.Count == 0) {
                        break;
                    }

                    foreach(var rec in result) {
                        JsonObject jsonResult = (JsonObject)rec;
                        // Entries without id or urls are skipped. Width, height and created_at are
                        // then read without checks.
                        if(jsonResult["id"] != null && jsonResult["urls"] != null) {
                            UnsplashPhoto photo = new UnsplashPhoto();
                            photo.PhotoId = jsonResult["id"].ToString();
                            photo.Width = Int32.Parse(jsonResult["width"].ToString());
                            photo.Height = Int32.Parse(jsonResult["height"].ToString());
                            photo.Created = DateTime.Parse(jsonResult["created_at"].ToString());
                            if(jsonResult.ContainsKey("description") && jsonResult["description"] != null) {
                                photo.CaptionText = jsonResult["description"].ToString();
                            }

                            if(jsonResult.ContainsKey("urls") && jsonResult["urls"] != null) {
                                JsonObject urls = jsonResult["urls"] as JsonObject;
                                if(urls.ContainsKey("thumb") && urls["thumb"] != null) {
                                    photo.Thumbnail = urls["thumb"].ToString();
                                }
                                if(urls.ContainsKey("regular") && urls["regular"] != null) {
                                    // "regular" fills both sizes, so FullSize falls back to it
                                    // when "full" is missing; "full" overwrites it when present.
                                    photo.MediumSize = urls["regular"].ToString();
                                    photo.FullSize = urls["regular"].ToString();
                                }
                                if(urls.ContainsKey("full") && urls["full"] != null) {
                                    photo.FullSize = urls["full"].ToString();
                                }
                            }

                            if(jsonResult.ContainsKey("links") && jsonResult["links"] != null) {
                                JsonObject links = jsonResult["links"] as JsonObject;
                                if(links.ContainsKey("html") && links["html"] != null) {
                                    photo.Link = links["html"].ToString();
                                }
                                if(links.ContainsKey("download_location") && links["download_location"] != null) {
                                    // download_location becomes the URL that DownloadPing later
                                    // requests.
                                    photo.DownloadPing = links["download_location"].ToString();
                                }
                            }

                            if(jsonResult.ContainsKey("user") && jsonResult["user"] != null) {
                                JsonObject user = jsonResult["user"] as JsonObject;
                                if(user.ContainsKey("name") && user["name"] != null) {
                                    photo.UserFullName = user["name"].ToString();
                                }
                            }

                            // Photos that fail IsValid are dropped and don't count toward the cap.
                            if(photo.IsValid()) {
                                photos.Add(photo);
                            }
                        }
                    }
                }
            } while(photos.Count < _max_photos);
            new UnsplashPhotoCache().Add(collValuesOriginal, photos);
            return photos;
        }

        /// <summary>
        /// Every call here passes false, so a reply without "errors" is accepted silently. With
        /// "errors", a non-empty array throws with its first entry URL-decoded; any other value
        /// throws the generic invalid-response message.
        /// </summary>
        private void CheckResponse(JsonObject results, bool throw_if_no_errors = true) {
            var err_msg = String.Format(CultureInfo.CurrentUICulture, Resources.InvalidResponse, _source);
            if(!results.ContainsKey("errors")) {
                if(throw_if_no_errors) {
                    throw new UnsplashException(err_msg);
                }
                return;
            }
            Object errors = results["errors"];
            if(errors is JsonArray && (errors as JsonArray).Count > 0) {
                JsonArray errors_arr = errors as JsonArray;
                throw new UnsplashException(HttpUtility.UrlDecode(errors_arr[0].ToString()));
            }
            throw new UnsplashException(err_msg);

        }

        /// <summary>
        /// Used for the OAuth endpoints. It sends neither the version nor the bearer header and
        /// does no refresh retry, and a WebConnectionException keeps only its message.
        /// </summary>
        private string GetResponse(string url, RequestModificationDelegate request_modifier = null) {
            try {
                var resp = WebConnection.MakeRequest(url, _proxy, request_modifier);
                return WebConnection.ResponseToString(resp);
            } catch(WebConnectionException ex) {
                throw new UnsplashException(ex.Message);
            }
        }

        /// <summary>
        /// Builds root + method + "?" and then "&amp;key=value" for each key in sorted order,
        /// skipping "method" in any letter case. For example, method "photos" with order_by latest,
        /// page 2 and per_page 30 gives "photos?&amp;order_by=latest&amp;page=2&amp;per_page=30".
        /// Sorting keeps the URL the same however the keys were added.
        /// </summary>
        private String GetResponse(NameValueCollection parameters) {
            var url = _base_url + parameters["method"] + "?";
            string[] keys = parameters.AllKeys;
            Array.Sort(keys);
            foreach(string key in keys) {
                if(String.Compare(key, "method", StringComparison.InvariantCultureIgnoreCase) == 0) {
                    continue;
                }
                url += "&" + key + "=" + HttpUtility.UrlEncode(parameters[key]);
            }

            HttpWebResponse response = null;
            try {
                response = WebConnection.MakeRequest(url, _proxy, req => {
                    req.Headers.Add("Accept-Version", "v1");
                    if(!OauthInfo.IsEmpty()) {
                        req.Headers.Add("Authorization", String.Format(CultureInfo.InvariantCulture, "Bearer {0}", OauthInfo.AccessToken));
                    }
                });
                return WebConnection.ResponseToString(response);
            } catch(WebConnectionException exrec) {
                if(exrec.InnerException is WebException) {
                    var web_exception = exrec.InnerException as WebException;
                    if(web_exception.Status == WebExceptionStatus.ProtocolError) {
                        var resp_code = (int)(web_exception.Response as HttpWebResponse).StatusCode;
                        // Refreshes only once: the retry uses the new token, and a second failure
                        // is wrapped rather than retried.
                        if(resp_code == 401 || resp_code == 403) {
                            try {
                                var auth_info = GetRefreshToken(OauthInfo);
                                TokenRefreshed = true;
                                OauthInfo = auth_info;
                                response = WebConnection.MakeRequest(url, _proxy, req => {
                                    req.Headers.Add("Accept-Version", "v1");
                                    if(!OauthInfo.IsEmpty()) {
                                        req.Headers.Add("Authorization", String.Format(CultureInfo.InvariantCulture, "Bearer {0}", OauthInfo.AccessToken));
                                    }
                                });
                                return WebConnection.ResponseToString(response);
                            } catch(UnsplashException) {
                                // The catch passes exrec, the original 401/403 failure, as the
                                // inner exception.
                                throw new UnsplashException(Resources.AuthenticationRevokedError, exrec);
                            } catch(WebConnectionException inner_ex) {
                                throw new UnsplashException(inner_ex.Message, inner_ex);
                            }
                        } else {
                            // For other HTTP error codes the error body is returned as normal
                            // text. The caller's JSON parse and CheckResponse can then report the
                            // API's "errors" message.
                            if(web_exception.Response is HttpWebResponse) {
                                response = web_exception.Response as HttpWebResponse;
                            }
                            return WebConnection.ResponseToString(response);
                        }
                    }
                }
                // Failures that are not HTTP protocol errors are rethrown with their message only.
                throw new UnsplashException(exrec.Message);
            }
        }
    }
}
