/*
 * Wraps the Instagram REST API for the rest of the program: it builds the OAuth sign-in URL,
 * checks a saved access token by reading the signed-in user's profile, and collects that user's
 * recent image posts. Each API call goes through GetResponse for the raw text, SimpleJson for
 * parsing and CheckResponse for the meta status block before any data is read. Photo lists are
 * looked up in and handed to InstagramPhotoCache, keyed by the request parameters, so a repeated
 * request with equal parameters can be answered without fetching. API errors, unparseable replies
 * and network failures reported by WebConnection are raised as InstagramException.
 */
#region

using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Web;
using System.Collections.Generic;

#endregion

namespace BackgroundSwitcher
{
    public class Instagram : RESTBase, IDisposable
    {
        const string _source      = "Instagram";
        /// <summary>
        /// Proxy handed to WebConnection on every request; left null by the parameterless
        /// constructor.
        /// </summary>
        IWebProxy    _proxy       = null;
        string       _client_id   = URLsAndKeys.InstagramClientId;
        string       _redirect_url= URLsAndKeys.InstagramRedirectUrl;
        string       _api_url     = URLsAndKeys.InstagramAPIRootUrl;
        /// <summary>
        /// Soft cap for GetPhotos: the check runs only after a whole page has been added, so the
        /// list can exceed it. With pages of 20 valid images, 12 pages give 240 and fetching goes
        /// on, and the 13th page brings 260 and stops.
        /// </summary>
        int          _max_photos  = 250;

        /// <summary>
        /// Read by CheckAccess and GetMyPhotos through its AccessToken; only the two-argument
        /// constructor sets it.
        /// </summary>
        InstagramAccessToken _token;

        public Instagram() { }

        public Instagram(IWebProxy proxy) { _proxy = proxy; }

        public Instagram(InstagramAccessToken token,
                         IWebProxy            proxy) { _proxy = proxy;
                                                       _token = token;
                                                     }

        public static string Source => _source;
        public InstagramAccessToken AccessToken => _token;

        public void Dispose() { }

        /// <summary>
        /// Fills the OAuth URL template with the client id and the redirect URL, URL-encoded so it
        /// can sit inside a query value; invariant culture keeps the formatting the same on every
        /// locale.
        /// </summary>
        public string GetOAuthURL()
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 URLsAndKeys.InstagramOAuthUrl,
                                 _client_id,
                                 HttpUtility.UrlEncode(_redirect_url));
        }

        /// <summary>
        /// Checks the token by requesting the signed-in user's profile. Any exception raised
        /// inside, including the InstagramException from parsing or CheckResponse, is rethrown as a
        /// new InstagramException with the same message and the original as inner exception.
        /// Profile fields that are absent or null in the reply stay null on the returned user.
        /// </summary>
        public InstagramUser CheckAccess()
        {
            // The token is put straight into the query string, so _token must be non-null by this
            // point.
            string url = _api_url + "users/self?access_token=" + _token.AccessToken;

            try
            {
                object response;
                if (SimpleJson.TryDeserializeObject(GetResponse(url), out response) == false)
                {
                    throw new InstagramException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }

                JsonObject results = response as JsonObject;
                // Has to run before data is read: it throws when meta is missing or its code is
                // not 200, so a failed call never comes back as an empty user.
                CheckResponse(results);

                InstagramUser user = new InstagramUser();
                if (results.ContainsKey("data") && results["data"] != null)
                {
                    var data           = results["data"]                as JsonObject         ;
                    if (data.ContainsKey("profile_picture")&& data["profile_picture"]!= null) { user.ProfilePictureUrl = data["profile_picture"].ToString(); }
                    if (data.ContainsKey("username")      && data["username"]      != null) { user.UserName         = data["username"].ToString();       }
                    if (data.ContainsKey("full_name")     && data["full_name"]     != null) { user.UserFullName     = data["full_name"].ToString();      }
                }
                return user;
            }
            catch (Exception ee)
            {
                throw new InstagramException(ee.Message, ee);
            }

        }

        /// <summary>
        /// Method path and token travel in one collection, so GetPhotos can build the URL from them
        /// and also use them as the cache key.
        /// </summary>
        public List<InstagramPhoto> GetMyPhotos()
        {
            NameValueCollection p = new NameValueCollection();
            p.Add("method", "users/self/media/recent");
            p.Add("token", _token.AccessToken);
            return this.GetPhotos(p);
        }


        /// <summary>
        /// Returns the cached list for these parameters when there is one. Otherwise it pages
        /// through the API by following pagination.next_url, keeps only image posts that pass
        /// InstagramPhoto.IsValid, and caches the final list under the same parameters. A page
        /// whose meta code is not 200 stops the whole fetch with InstagramException, and nothing is
        /// cached.
        /// </summary>
        List<InstagramPhoto> GetPhotos(NameValueCollection parameters)
        {
            InstagramPhotoCache cache = new InstagramPhotoCache();
            // A non-null result is returned as it is, with no request made.
            var result = cache.Find(parameters);
            if (result != null)
            {
                return result;
            }

            // Only the first page uses this built URL; later pages use next_url exactly as the
            // reply gives it.
            string url = _api_url + parameters["method"] + "?access_token=" + parameters["token"];

            result = new List<InstagramPhoto>();
            while (true)
            {
                object response;
                if (SimpleJson.TryDeserializeObject(GetResponse(url), out response) == false)
                {
                    throw new InstagramException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }

                JsonObject results = response as JsonObject;
                CheckResponse(results);

                if (results.ContainsKey("data") && results["data"] != null)
                {
                    JsonArray data   = results["data"]   as JsonArray  ;
                    foreach (JsonObject j in data)
                    {
                        // Skips non-image posts and posts with no id or link. The type test
                        // ignores case, so "Image" also passes.
                        if (j.ContainsKey("type") && j["type"] != null && string.Compare(j["type"].ToString(), "image", StringComparison.InvariantCultureIgnoreCase) == 0 &&
                            j["id"] != null &&
                            j["link"] != null
                           )
                        {
                            var p            = new InstagramPhoto();
                            p.PhotoId        = j["id"].ToString();
                            p.Link           = j["link"].ToString();
                            string c         = j["created_time"].ToString();
                            long   created;
                            // created_time is parsed as Unix time; when it is empty or not a whole
                            // number, Created keeps DateTime.MinValue.
                            if (string.IsNullOrEmpty(c) == false && long.TryParse(c, out created) == true)
                            {
                                p.Created    = Utilities.UnixTimeToDateTime(created);
                            }

                            var images = j["images"] as JsonObject;
                            if (images.ContainsKey("thumbnail") && images["thumbnail"] != null)
                            {
                                var thumb = images["thumbnail"] as JsonObject;
                                p.Thumbnail = thumb["url"].ToString();
                            }

                            // Width and Height are set only here, in the same block as FullSize. A
                            // post without standard_resolution has no FullSize and fails IsValid
                            // below, so every kept photo has its size set.
                            if (images.ContainsKey("standard_resolution") && images["standard_resolution"] != null)
                            {
                                var standard = images["standard_resolution"] as JsonObject;
                                p.FullSize = standard["url"].ToString();
                                p.Width    = int.Parse(standard["width"].ToString());
                                p.Height   = int.Parse(standard["height"].ToString());
                            }

                            if (j.ContainsKey("caption") && j["caption"] != null)
                            {
                                var cap = j["caption"] as JsonObject;
                                if (cap.ContainsKey("text") && cap["text"] != null)
                                {
                                    p.CaptionText = cap["text"].ToString();
                                }
                            }

                            if (j.ContainsKey("user") && j["user"] != null)
                            {
                                var user = j["user"] as JsonObject;
                                if (user.ContainsKey("username") && user["username"] != null)
                                {
                                    p.UserName = user["username"].ToString();
                                }
                                if (user.ContainsKey("full_name") && user["full_name"] != null)
                                {
                                    p.UserFullName = user["full_name"].ToString();
                                }
                            }

                            if (p.IsValid() == true)
                            {
                                result.Add(p);
                            }
                        }
                    }
                }

                // Fetching goes on only while the list is under _max_photos and the reply holds a
                // pagination object with next_url. A missing pagination, a missing next_url or
                // reaching the cap ends the loop.
                if (result.Count < _max_photos && results.ContainsKey("pagination") && results["pagination"] != null)
                {
                    var j = results["pagination"] as JsonObject;
                    if (j.ContainsKey("next_url") == true)
                    {
                        url = j["next_url"].ToString();
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            // Reached only when every page passed CheckResponse; the list is handed to the cache
            // even when it is empty.
            cache.Add(parameters, result);
            return result;
        }

        /// <summary>
        /// Validates a reply's meta block. A missing meta or code gives the generic
        /// invalid-response message. A code other than 200 gives the server's error_message,
        /// URL-decoded, or the generic message when there is none.
        /// </summary>
        void
        CheckResponse(JsonObject results)
        {
            string err = string.Format(CultureInfo.CurrentUICulture, Resources.InvalidResponse, _source);
            if (results.ContainsKey("meta") == false)
            {
                throw new InstagramException(err);
            }
            var meta = results["meta"] as JsonObject;
            if (meta.ContainsKey("code") == false)
            {
                throw new InstagramException(err);
            }

            // This unboxing cast needs the parsed code to be held as a long; any other boxed type
            // throws InvalidCastException.
            long code = (long)meta["code"];
            if (code != 200)
            {
                if (meta.ContainsKey("error_message") == false)
                {
                    throw new InstagramException(err);
                }
                throw new InstagramException(HttpUtility.UrlDecode(meta["error_message"].ToString()));
            }
        }


        /// <summary>
        /// Returns the body text even for HTTP error statuses: on a protocol error it reads the
        /// error response instead of throwing, so the JSON meta block with Instagram's error
        /// message reaches CheckResponse. Any other WebConnectionException becomes an
        /// InstagramException that carries only its message.
        /// </summary>
        string GetResponse(string url)
        {
            HttpWebResponse response = null;

            try
            {
                response = WebConnection.MakeRequest(url, _proxy);
                return WebConnection.ResponseToString(response);
            }
            catch (WebConnectionException e)
            {
                if (e.InnerException is WebException)
                {
                    WebException we = e.InnerException as WebException;

                    if (we.Status == WebExceptionStatus.ProtocolError)
                    {
                        if (we.Response is HttpWebResponse)
                        {
                            response = we.Response as HttpWebResponse;
                        }

                        return WebConnection.ResponseToString(response);
                    }
                }

                throw new InstagramException(e.Message);
            }
        }
    }
}
