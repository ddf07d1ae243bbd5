/*
 * Wraps the Facebook Graph API for the background switcher: it turns an access token into a user
 * id, exchanges a session key for a token, lists a user's albums, fetches photo lists from an
 * album, from tagged photos or from uploads, and downloads image streams. Each photo method builds
 * a Graph URL and a set of cache parameters, then passes both to GetPhotos. GetPhotos first asks
 * FacebookPhotoCache and only on a miss pages through the API and stores the result. Every API
 * call goes through GetResponse, which keeps the body of HTTP error responses so that
 * CheckForErrorAndThrow can turn Graph error objects into FacebookException. The methods that
 * build Graph URLs read AccessToken, so a token must come from the constructor or from
 * AuthGetFullToken first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.IO;
using System.Web;
using System.Net;
using System.Globalization;
using Microsoft.Win32;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Summary description for Facebook
    /// </summary>
    public class Facebook : RESTBase, IDisposable
    {
        /// <summary>
        /// Album paging goes on while the list holds this many albums or fewer, so the result can
        /// exceed this number by up to one page.
        /// </summary>
        private const int _album_fetch_limit = 100;
        /// <summary>
        /// Serves both as the per-page limit parameter in photo URLs and as the paging cut-off in
        /// GetPhotos.
        /// </summary>
        private const int _photo_fetch_limit = 1000;
        private const string _source = "Facebook";

        private IWebProxy _proxy;
        private string _secret = URLsAndKeys.FacebookSecret;

        /// <summary>
        /// Set by the two-argument constructor or replaced by AuthGetFullToken. Every URL-building
        /// method dereferences it, so it must be non-null before they run.
        /// </summary>
        private FacebookAccessToken _token;

        /// <summary>
        /// Base URL for the parameter-collection GetResponse overload, which appends the method
        /// name to it; the Graph methods use _graph_base instead.
        /// </summary>
        private string _rest_base = URLsAndKeys.FacebookBaseURL;
        private string _graph_base = "https://graph.facebook.com/";

        #region Constructors

        public Facebook()
        {
        }

        public Facebook(IWebProxy proxy)
        {
            _proxy = proxy;
        }

        public Facebook(FacebookAccessToken token, IWebProxy proxy)
        {
            _proxy = proxy;
            _token = token;
        }

        #endregion Constructors

        #region Public properties

        public static string Source
        {
            get
            {
                return _source;
            }
        }

        public FacebookAccessToken AccessToken
        {
            get
            {
                return _token;
            }
        }

        /// <summary>
        /// FacebookSwitcher.GetPhotos looks at no more configured photo sets than this; entries
        /// after the seventh are ignored there.
        /// </summary>
        public static int MaxPhotoSets
        {
            get { return 7; }
        }

        #endregion Public properties

        #region Disposal

        public void Dispose()
        {
            // Nothing to dispose.
        }

        #endregion

        #region Authentication

        /// <summary>
        /// Checks an access token by requesting the user info URL with it. The JSON must be an
        /// object with an id, and that id becomes the UserId of a new token stored in _token,
        /// replacing any earlier one. Anything else, including JSON that cannot be decoded, throws
        /// FacebookException.
        /// </summary>
        public FacebookAccessToken AuthGetFullToken(string access_token)
        {
            string url = string.Format(CultureInfo.InvariantCulture, URLsAndKeys.FacebookUserInfoURL, access_token);
            object details = JSON.JsonDecode(GetResponse(url));
            if (!JSON.LastDecodeSuccessful())
            {
                throw new FacebookException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
            }

            Hashtable response = details as Hashtable;
            if (response != null && response.ContainsKey("id"))
            {
                _token = new FacebookAccessToken();
                _token.AccessToken = access_token;
                _token.UserId = response["id"].ToString();
                return _token;
            }

            throw new FacebookException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
        }

        /// <summary>
        /// Exchanges a session key for an access token by POSTing the client id, the secret and the
        /// key as a form body. The reply must decode to a JSON array whose first element is an
        /// object with access_token; an empty array or a missing key throws FacebookException.
        /// _token is left unchanged.
        /// </summary>
        public string AuthGetAccessTokenFromSession(string session_key)
        {
            HttpWebResponse response = null;

            try
            {
                string url = URLsAndKeys.FacebookExchangeSessionURL;
                IWebProxy proxy = _proxy;
                // The callback runs on the request before it is sent; ContentLength has to be set
                // before the request stream is opened and written.
                RequestModificationDelegate callback = (HttpWebRequest req) =>
                    {
                        req.ContentType = "application/x-www-form-urlencoded";
                        req.Method = "POST";

                        string postData = "";
                        postData += "client_id=" + HttpUtility.UrlEncode(URLsAndKeys.FacebookClientId);
                        postData += "&client_secret=" + HttpUtility.UrlEncode(_secret);
                        postData += "&sessions=" + HttpUtility.UrlEncode(session_key);

                        byte[] bytes = Encoding.ASCII.GetBytes(postData);
                        req.ContentLength = bytes.Length;
                        Stream os = req.GetRequestStream();
                        os.Write(bytes, 0, bytes.Length);
                        os.Close();
                    };

                response = WebConnection.MakeRequest(url, proxy, callback);

            }
            catch (WebConnectionException e)
            {
                // Connection failures are rewrapped so that callers only have to handle
                // FacebookException.
                throw new FacebookException(e.Message);
            }

            object details = JSON.JsonDecode(WebConnection.ResponseToString(response));
            if (!JSON.LastDecodeSuccessful())
            {
                throw new FacebookException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
            }

            ArrayList response_array = details as ArrayList;
            if (response_array != null && response_array.Count > 0)
            {
                Hashtable result = response_array[0] as Hashtable;
                if (result != null && result.ContainsKey("access_token"))
                {
                    return result["access_token"].ToString();
                }
            }

            throw new FacebookException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
        }

        #endregion Authentication

        #region Albums and Photo Sets

        /// <summary>
        /// Pages through the Graph albums edge and keeps only albums that have both an id and a
        /// name; count is optional and goes into Size. An error object in any page throws through
        /// CheckForErrorAndThrow. Album lists are not cached, unlike photo lists.
        /// </summary>
        public List<FacebookAlbum> GetAlbumsForUser(string user_id)
        {
            string url = string.Format(CultureInfo.InvariantCulture, _graph_base + "{0}/albums?fields=id,name,count&access_token={1}", user_id, AccessToken.AccessToken);

            List<FacebookAlbum> return_albums = new List<FacebookAlbum>();

            // Example: with pages of 25 albums, the list holds 125 after the fifth page; 125 >
            // 100, so paging stops even when a next link exists.
            while (false == string.IsNullOrEmpty(url) && return_albums.Count <= _album_fetch_limit)
            {
                object albums_obj = JSON.JsonDecode(GetResponse(url));
                // Because url is cleared before the page is checked, a page without data or
                // without a paging link ends the loop.
                url = string.Empty; //so we escape unless we get a "next" url

                if (!JSON.LastDecodeSuccessful())
                {
                    throw new FacebookException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }

                CheckForErrorAndThrow(albums_obj);

                Hashtable albums = albums_obj as Hashtable;

                if (albums != null && albums.ContainsKey("data"))
                {
                    ArrayList data = albums["data"] as ArrayList;
                    if (data != null)
                    {
                        foreach (object album_tag in data)
                        {
                            Hashtable album = album_tag as Hashtable;

                            if (album != null && album.HasStringValue("id") && album.HasStringValue("name"))
                            {
                                FacebookAlbum a = new FacebookAlbum();
                                a.AlbumId = album["id"].ToString();
                                a.Title = album["name"].ToString();

                                if (album.HasStringValue("count"))
                                    a.Size = Convert.ToInt32(album["count"].ToString(), CultureInfo.InvariantCulture);

                                return_albums.Add(a);
                            }
                        }
                    }

                    if (albums != null && albums.ContainsKey("paging"))
                    {
                        Hashtable paging = albums["paging"] as Hashtable;
                        if (paging != null && paging.HasStringValue("next"))
                        {
                            // Only a next link holding a string value continues paging; without
                            // one, url stays empty and the loop ends.
                            url = paging["next"].ToString();
                        }
                    }
                }
            }

            return return_albums;
        }

        public List<FacebookPhoto> GetPhotosFromAlbum(string album_id)
        {
            // The three photo methods differ only in the Graph path and type filter and in their
            // cache parameters. The method name plus the id key keep each source's cache entry
            // separate.
            string url = string.Format(CultureInfo.InvariantCulture, _graph_base + "{0}/photos?fields=id,from,link,name,created_time,picture,source&limit={1}&access_token={2}", album_id, _photo_fetch_limit, AccessToken.AccessToken);

            NameValueCollection cache_parameters = new NameValueCollection();
            cache_parameters.Add("method", "getphotosfromalbum");
            cache_parameters.Add("album_id", album_id);

            return GetPhotos(url, cache_parameters);
        }

        /// <summary>
        /// Fetches photos the user is tagged in, cached under their own method name and a
        /// tagged_user key.
        /// </summary>
        public List<FacebookPhoto> GetPhotosOfThisUser(string user_id)
        {
            string url = string.Format(CultureInfo.InvariantCulture, _graph_base + "{0}/photos?type=tagged&fields=id,from,link,name,created_time,picture,source&limit={1}&access_token={2}", user_id, _photo_fetch_limit, AccessToken.AccessToken);

            NameValueCollection cache_parameters = new NameValueCollection();
            cache_parameters.Add("method", "getphotosofthisuser");
            cache_parameters.Add("tagged_user", user_id);

            return GetPhotos(url, cache_parameters);
        }

        /// <summary>
        /// Fetches photos the user uploaded; FacebookSwitcher uses this for its Random mode.
        /// </summary>
        public List<FacebookPhoto> GetPhotosFromUser(string user_id)
        {
            string url = string.Format(CultureInfo.InvariantCulture, _graph_base + "{0}/photos?type=uploaded&fields=id,from,link,name,created_time,picture,source&limit={1}&access_token={2}", user_id, _photo_fetch_limit, AccessToken.AccessToken);

            NameValueCollection cache_parameters = new NameValueCollection();
            cache_parameters.Add("method", "getphotosfromuser");
            cache_parameters.Add("uploaded_user", user_id);

            return GetPhotos(url, cache_parameters);
        }

        #endregion Albums and Photo Sets

        #region Downloads

        /// <summary>
        /// Downloads from any URL without the instance proxy; a timeout of -1 selects the
        /// MakeRequest overload that takes no timeout. Connection failures become
        /// FacebookException, and the caller owns and must dispose the returned stream.
        /// </summary>
        public static Stream DownloadPicture(string url, int timeout)
        {
            try
            {
                HttpWebResponse response = (timeout == -1)
                    ? WebConnection.MakeRequest(url, null)
                    : WebConnection.MakeRequest(url, null, timeout);

                return WebConnection.ResponseToStream(response);
            }
            catch (WebConnectionException e)
            {
                throw new FacebookException(e.Message);
            }
        }

        public static Stream DownloadPicture(string url)
        {
            return DownloadPicture(url, -1);
        }

        #endregion Downloads

        #region Helpers

        #region High Level Helpers

        /// <summary>
        /// Returns the cached list whenever FacebookPhotoCache.Find gives non-null for these
        /// parameters, so a cached empty list also ends the call here. On a miss it pages through
        /// the Graph results and stores the new list in the cache, even when it is empty, before
        /// returning it.
        /// </summary>
        private List<FacebookPhoto> GetPhotos(string url, NameValueCollection parameters)
        {
            List<FacebookPhoto> returnPhotos = new FacebookPhotoCache().Find(parameters);
            if (null != returnPhotos)
            {
                return returnPhotos;
            }

            returnPhotos = new List<FacebookPhoto>();

            // Same rule as album paging: one full page of 1000 leaves 1000 photos, which is still
            // ≤ 1000, so a second page is fetched and the list can reach 2000.
            while (false == string.IsNullOrEmpty(url) && returnPhotos.Count <= _photo_fetch_limit)
            {
                object value = JSON.JsonDecode(GetResponse(url));
                url = string.Empty; //so we escape unless we get a "next" url

                if (!JSON.LastDecodeSuccessful())
                {
                    throw new FacebookException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }

                CheckForErrorAndThrow(value);

                Hashtable returnValue = value as Hashtable;

                if (returnValue != null && returnValue.ContainsKey("data"))
                {
                    ArrayList data = returnValue["data"] as ArrayList;
                    if (data != null)
                    {
                        foreach (object obj in data)
                        {
                            Hashtable photo = obj as Hashtable;

                            // A photo is kept only when id, link, source and picture are all
                            // present as strings; from, name and created_time are optional.
                            if (photo != null && photo.HasStringValue("id") && photo.HasStringValue("link") && photo.HasStringValue("source") && photo.HasStringValue("picture"))
                            {
                                FacebookPhoto p = new FacebookPhoto();
                                p.PhotoId = photo["id"].ToString();

                                if (photo.ContainsKey("from"))
                                {
                                    Hashtable from = photo["from"] as Hashtable;
                                    // Owner fields are set only when from holds both an id and a
                                    // name; otherwise OwnerName keeps its default, and
                                    // GetPhotoAuthor returns that default.
                                    if (from != null && from.ContainsKey("id") && from.ContainsKey("name"))
                                    {
                                        p.OwnerId = from["id"].ToString();
                                        p.OwnerName = from["name"].ToString();
                                    }
                                }

                                if (photo.HasStringValue("name"))
                                {
                                    p.Caption = Utilities.StripHtmlTags(photo["name"].ToString());
                                }

                                p.Link = photo["link"].ToString();
                                p.SrcBig = photo["source"].ToString();
                                p.SrcThumb = photo["picture"].ToString();

                                if (photo.HasStringValue("created_time"))
                                {
                                    string cdate = photo["created_time"].ToString();
                                    DateTime cooked_date;
                                    // A date that does not parse is ignored and Created keeps its
                                    // default, so the rest of the page still loads.
                                    if (DateTime.TryParse(cdate, CultureInfo.InvariantCulture, DateTimeStyles.None, out cooked_date))
                                    {
                                        p.Created = cooked_date;
                                    }
                                }

                                // Certain albums don't have thumbnails.  This is a hack job, to fool the app into showing something
                                // that's not horribly degraded.
                                if (string.IsNullOrEmpty(p.SrcThumb))
                                {
                                    p.SrcThumb = p.SrcBig;
                                }

                                // Photos with an empty source URL are dropped, because the
                                // full-size and quarter-screen downloads read SrcBig.
                                if (!string.IsNullOrEmpty(p.SrcBig))
                                {
                                    returnPhotos.Add(p);
                                }
                            }
                        }
                    }

                    if (returnValue != null && returnValue.ContainsKey("paging"))
                    {
                        Hashtable paging = returnValue["paging"] as Hashtable;
                        if (paging != null && paging.HasStringValue("next"))
                        {
                            url = paging["next"].ToString();
                        }
                    }
                }
            }

            // fetch returned some number of photos, store them in the cache
            new FacebookPhotoCache().Add(parameters, returnPhotos);

            return returnPhotos;
        }

        /// <summary>
        /// Lets responses that are not JSON objects pass. For an object with an error entry it
        /// throws in every case: codes 102 or 190 give the session-expired message, any other code
        /// gives the server's message, and a missing message gives a generic one. Objects with no
        /// error entry pass through.
        /// </summary>
        private static void CheckForErrorAndThrow(object response)
        {
            Hashtable json = response as Hashtable;
            if (null == json)
            {
                return; // let the application figure it out
            }

            if (json.ContainsKey("error"))
            {
                Hashtable error = json["error"] as Hashtable;

                int error_code;
                // A code that is missing or not an integer falls through to the message check.
                if (error.ContainsKey("code") && Int32.TryParse(error["code"].ToString(), out error_code))
                {
                    if (102 == error_code || 190 == error_code)
                    {
                        throw new FacebookException(Resources.FacebookSessionKeyExpired);
                    }
                }

                if (error.ContainsKey("message"))
                {
                    throw new FacebookException(error["message"].ToString());
                }

                throw new FacebookException(Resources.FacebookUnspecifiedError);
            }
        }

        #endregion High Level Helpers

        #region Low Level Helpers

        /// <summary>
        /// Builds a REST URL from the method parameter plus every other parameter, including the
        /// access token injected here, sorted by key and URL-encoded. It also edits the caller's
        /// collection, removing method and adding access_token. Example: method=a and x=1 give base
        /// + "a?access_token=...&amp;x=1&amp;".
        /// </summary>
        private string GetResponse(NameValueCollection parameters)
        {
            parameters["access_token"] = _token.AccessToken;

            string url = _rest_base + parameters["method"] + "?";
            parameters.Remove("method");

            string[] keys = parameters.AllKeys;
            Array.Sort(keys);

            foreach (string key in keys)
            {
                url += key + "=" + HttpUtility.UrlEncode(parameters[key]) + "&";
            }

            return GetResponse(url);
        }

        /// <summary>
        /// Sends a GET through the instance proxy. On an HTTP protocol error the error response is
        /// read anyway, so Graph's JSON error body reaches CheckForErrorAndThrow instead of
        /// surfacing as a connection failure.
        /// </summary>
        private string GetResponse(string url)
        {
            HttpWebResponse response = null;

            try
            {
                response = WebConnection.MakeRequest(url, _proxy);
            }
            catch (WebConnectionException e)
            {
                if (e.InnerException is WebException)
                {
                    WebException wex = e.InnerException as WebException;
                    if (WebExceptionStatus.ProtocolError == wex.Status)
                    {
                        if (wex.Response is HttpWebResponse)
                            response = wex.Response as HttpWebResponse;
                        // A protocol error that carries no HttpWebResponse cannot be read, so it
                        // is rethrown with the connection message.
                        if (null == response)
                            throw new FacebookException(e.Message);
                    }
                }
            }

            try
            {
                return WebConnection.ResponseToString(response);
            }
            catch (WebConnectionException e)
            {
                throw new FacebookException(e.Message);
            }
        }

        #endregion Low Level Helpers
        #endregion Helpers
    }
}
