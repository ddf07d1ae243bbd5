/*
 * Talks to the Dropbox HTTP API for one signed-in user. It builds the authorization URL, trades an
 * authorization code or a refresh token for tokens, lists folders and image files, and downloads
 * an image or a sized thumbnail as a stream. Listing calls go through
 * GetResponse(NameValueCollection), which turns a method name and its arguments into a JSON POST
 * with a Bearer header. Every parsed reply passes CheckResponse, which turns an API error field
 * into a fatal DropboxException. OauthInfo is the shared state: it must be set before any listing
 * or download, and after a 401 or 403 the class refreshes it, sets TokenRefreshed and repeats the
 * request once. Listings follow the cursor until no pages remain, and photo lists are cached by
 * path and recurse flag.
 */
using System.Globalization;
using System.Web;
using System.Collections.Specialized;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Displays Dropbox Photos
    /// </summary>
    public class Dropbox : OauthBase, IDisposable
    {
        /// <summary>
        /// Passed to every WebConnection request this class makes; it stays null when the
        /// parameterless constructor is used.
        /// </summary>
        private IWebProxy _proxy = null;
        private const string _source = "Dropbox";

        /// <summary>
        /// Supplies the Bearer token for listing and download requests and is replaced by a
        /// refresh. If it is null when a request is built, reading AccessToken throws
        /// NullReferenceException.
        /// </summary>
        public DropboxAuthInfo OauthInfo { get; set; }
        /// <summary>
        /// Becomes true after any token refresh so the owner can tell that OauthInfo now holds new
        /// tokens; nothing here resets it to false.
        /// </summary>
        public bool TokenRefreshed { get; set; }

        #region Constructor / Dispose

        public Dropbox() 
        {
            TokenRefreshed = false;
        }

        public Dropbox(DropboxAuthInfo oauth_info, IWebProxy proxy)
        {
            this.TokenRefreshed = false;
            this.OauthInfo = oauth_info;
            _proxy = proxy;
        }

        /// <summary>
        /// Holds no unmanaged resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Properties

        public static string Source
        {
	        get { return _source; }
        }

        // Used by other classes to get the url that gets the user authentication
        public string GetAuthUrl()
        {
            // Fills the auth URL format with the consumer key as argument 0 and the URL-encoded
            // callback as argument 1.
            return string.Format(CultureInfo.InvariantCulture, URLsAndKeys.DropboxOAuthUrl, URLsAndKeys.DropboxConsumerKey, HttpUtility.UrlEncode(URLsAndKeys.DropboxCallbackURL));
        }

        // Used by other classes to get a token from the authorization code
        public DropboxAuthInfo GetTokenFromCode(string code)
        {
            // The format receives key, secret, callback and code as arguments 0 to 3.
            string url = string.Format(CultureInfo.InvariantCulture, URLsAndKeys.DropboxTokenUrl, URLsAndKeys.DropboxConsumerKey, URLsAndKeys.DropboxConsumerSecret, URLsAndKeys.DropboxCallbackURL, code);
            // Token requests use the plain-URL overload of GetResponse, so no Bearer header is
            // added; the delegate only disables caching and switches to POST.
            string results = GetResponse(url, delegate(HttpWebRequest req)
            {
                req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                req.Method = "POST";
            }
            );

            object result = null;
            // A body that is not JSON throws the invalid-response error. A JSON body that is not
            // an object leaves responseData null, which CheckResponse rejects.
            if (!SimpleJson.TryDeserializeObject(results, out result))
            {
                throw new DropboxException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
            }
            var responseData = result as JsonObject;
            CheckResponse(responseData);

            // Both tokens must be present; otherwise an empty DropboxAuthInfo with null fields is
            // returned instead of an exception.
            if (responseData.ContainsKey("access_token") && responseData["access_token"] != null &&
                responseData.ContainsKey("refresh_token") && responseData["refresh_token"] != null)
            {
                return new DropboxAuthInfo()
                {
                    AccessToken = responseData["access_token"].ToString(),
                    RefreshToken = responseData["refresh_token"].ToString()
                };
            }

            return new DropboxAuthInfo();
        }

        public DropboxAuthInfo GetRefreshToken(DropboxAuthInfo token)
        {
            // Throws DropboxException on a transport failure, a non-JSON body or an API error
            // field; DownloadPicture and GetResponse turn that into the authentication-revoked
            // error. A null token throws NullReferenceException here.
            string url = string.Format(CultureInfo.InvariantCulture, URLsAndKeys.DropboxRefreshTokenUrl, URLsAndKeys.DropboxConsumerKey, URLsAndKeys.DropboxConsumerSecret, token.RefreshToken);
            string results = GetResponse(url, delegate(HttpWebRequest req)
            {
                req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                req.Method = "POST";
            }
            );

            object result = null;
            if (!SimpleJson.TryDeserializeObject(results, out result))
            {
                throw new DropboxException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
            }
            var responseData = result as JsonObject;
            CheckResponse(responseData);

            // Only access_token is read from the reply, and the returned info keeps the refresh
            // token that was passed in. Without an access_token the result is empty, and a caller
            // that assigns it to OauthInfo then sends an empty Bearer value.
            if (responseData.ContainsKey("access_token") && responseData["access_token"] != null)
            {
                return new DropboxAuthInfo()
                {
                    AccessToken = responseData["access_token"].ToString(),
                    RefreshToken = token.RefreshToken
                };
            }

            return new DropboxAuthInfo();
        }

        #endregion

        #region Overriden Methods

        protected override string ConsumerSecret
        {
            get { return URLsAndKeys.DropboxConsumerSecret; }
        }

        protected override string ConsumerKey
        {
            get { return URLsAndKeys.DropboxConsumerKey;}
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the display paths of the direct subfolders of path, following the cursor across
        /// pages. Files, and entries that lack a tag or a display path, are skipped.
        /// </summary>
        public List<string> GetFolders(string path)
        {
            // Root is sent as an empty path, so "/" is mapped to "".
            if (string.Compare(path, "/", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                path = "";
            }

            var args = new NameValueCollection();
            args["method"] = "files/list_folder";
            args["path"] = path;

            var folders = new List<string>();
            while(true)
            {
                object result = null;
                // GetResponse removes "method" from args, which does no harm here because args is
                // rebuilt for every later page.
                if (!SimpleJson.TryDeserializeObject(GetResponse(args), out result))
                {
                    throw new DropboxException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }
                var responseData = result as JsonObject;
                CheckResponse(responseData);

                //check if we have any entries
                if (responseData.ContainsKey("entries") && responseData["entries"] != null)
                {
                    var entries = responseData["entries"] as JsonArray;
                    foreach (JsonObject item in entries)
                    {
                        if (item.ContainsKey(".tag") && item[".tag"] != null &&
                            item.ContainsKey("path_display") && item["path_display"] != null)
                        {
                            string key = item[".tag"].ToString();
                            if (string.Compare(key, "folder", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                folders.Add(item["path_display"].ToString());
                            }
                        }
                    }
                }

                // has_more is read through ToString, and a JSON boolean true prints as "True", so
                // the compare ignores case. A false or missing has_more, or a missing cursor, ends
                // the loop.
                if (responseData.ContainsKey("has_more") && responseData["has_more"] != null &&
                    responseData.ContainsKey("cursor") && responseData["cursor"] != null &&
                    string.Compare(responseData["has_more"].ToString(), "true", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    var cursor = responseData["cursor"].ToString();
                    // A continue call takes only the cursor, so a new collection replaces the old
                    // one.
                    args = new NameValueCollection();
                    args["method"] = "files/list_folder/continue";
                    args["cursor"] = cursor;
                }
                else
                {
                    break;
                }   
            }

            return folders;
        }

        /// <summary>
        /// Check access to dropbox folder
        /// </summary>
        public void CheckAccess()
        {
            // Lists the root as a probe of the token. API errors come from CheckResponse as fatal
            // exceptions, and a reply without an entries list throws a non-fatal DropboxException
            // with no message.
            var args = new NameValueCollection();
            args.Add("method", "files/list_folder");
            args.Add("path", "");

            object result = null;
            if (!SimpleJson.TryDeserializeObject(GetResponse(args), out result))
            {
                throw new DropboxException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
            }
            var responseData = result as JsonObject;
            CheckResponse(responseData);

            if (responseData.ContainsKey("entries") && responseData["entries"] != null)
            {
                return;
            }

            throw new DropboxException();
        }

        /// <summary>
        /// Get all the photos from the dropbox folder
        /// </summary>
        /// <returns></returns>
        public List<DropboxPhoto> GetPhotosFromFolder(string path, bool recurse = false)
        {
            if (string.Compare(path, "/", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                path = "";
            }

            var args = new NameValueCollection();
            args["method"] = "files/list_folder";
            args["path"] = path;

            //check the cache
            var key_args = new NameValueCollection(args);
            // The key is copied before GetResponse strips "method" from args, so it holds method,
            // path and recurse. As a result, a recursive listing of a folder is cached separately
            // from a flat one.
            key_args.Add("recurse", recurse.ToString());
            // A cache hit returns the stored list without making any request, and this includes
            // recursive listings.
            List<DropboxPhoto> dropboxphotos = new DropboxPhotoCache().Find(key_args);
            if (dropboxphotos != null)
            {
                return dropboxphotos;
            }

            dropboxphotos = new List<DropboxPhoto>();
            // These are matched as case-insensitive suffixes of the display path, so
            // "/Trips/IMG_01.JPG" matches ".jpg". No entry ends with another entry, so each file
            // is added at most once; an added extension that ends another would add such files
            // twice.
            var requiredextensions = new List<string> { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".heic", ".webp", ".hif", ".jxl", ".dng", ".nef" };

            bool photosleft;

            // Pages are read the same way as in GetFolders: the cursor is followed while has_more
            // is true.
            do
            {
                object result = null;
                if (!SimpleJson.TryDeserializeObject(GetResponse(args), out result))
                {
                    throw new DropboxException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                }
                var responseData = result as JsonObject;
                CheckResponse(responseData);

                //check if we have any entries
                if (responseData.ContainsKey("entries") && responseData["entries"] != null)
                {
                    var entries = responseData["entries"] as JsonArray;

                    foreach (JsonObject item in entries)
                    {
                        if (item.ContainsKey(".tag") && item[".tag"] != null &&
                            item.ContainsKey("path_display") && item["path_display"] != null)
                        {
                            string key = item[".tag"].ToString();
                            if (string.Compare(key, "file", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                //it is a file, and then only add if it matches the approproate extentions
                                var location = item["path_display"].ToString();
                                foreach (string extension in requiredextensions)
                                {
                                    if (location.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        var ph = new DropboxPhoto()
                                        {
                                            Link = location //not urlencoded
                                        };
                                        dropboxphotos.Add(ph);
                                    }
                                }
                            }
                        }
                    }
                }

                //is there more in the list
                if (responseData.ContainsKey("has_more") && responseData["has_more"] != null &&
                    responseData.ContainsKey("cursor") && responseData["cursor"] != null &&
                    string.Compare(responseData["has_more"].ToString(), "true", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    photosleft = true;
                    var cursor = responseData["cursor"].ToString();
                    args = new NameValueCollection();
                    args["method"] = "files/list_folder/continue";
                    args["cursor"] = cursor;
                }
                else
                {
                    photosleft = false;
                }   
            } while (photosleft);

            // Subfolders come from a separate GetFolders pass, and each one is listed with
            // recurse=true. Its photos are therefore cached under its own key and also merged into
            // this list.
            if (recurse)
            {
                var folders = GetFolders(path);
                foreach(var folder in folders)
                {
                    dropboxphotos.AddRange(GetPhotosFromFolder(folder, true));
                }
            }

            // Only the complete list, including subfolders, is stored under this key.
            new DropboxPhotoCache().Add(key_args, dropboxphotos);

            return dropboxphotos;
        }

        /// <summary>
        /// Gets the bytes of the photos requested
        /// </summary>
        /// <param name="photo"></param>
        /// <returns></returns>
        public Stream DownloadPicture(DropboxPhoto photo, DropboxPhotoSize size)
        {
            // Large leaves the size tag empty, which selects files/download and leaves out the
            // size field. Medium and Thumbnail ask files/get_thumbnail for the tags w1024h768 and
            // w640h480.
            string d_size = string.Empty;
            switch (size)
            {
            case DropboxPhotoSize.Medium:
                d_size = "w1024h768";
                break;
            case DropboxPhotoSize.Thumbnail:
                d_size = "w640h480";
                break;
            default:
                //large
                break;
            }

            var method = (size == DropboxPhotoSize.Large) ? "files/download" : "files/get_thumbnail";
            string url = URLsAndKeys.DropboxDownloadApiUrl + method;
            url = Uri.EscapeUriString(url);

            // Builds the Dropbox-API-Arg header value. For Medium and Link "/a.jpg" it is
            // {"path":"/a.jpg","size":{".tag":"w1024h768"}}, and for Large it is
            // {"path":"/a.jpg"}. Non-ASCII characters in the path go through
            // Utilities.EncodeNonAsciiCharacters because the value is sent in a header.
            var temp = new System.Text.StringBuilder();
            temp.Append("{");
            temp.AppendFormat(CultureInfo.InvariantCulture, "\"path\":\"{0}\"", Utilities.EncodeNonAsciiCharacters(photo.Link));
            if (!string.IsNullOrEmpty(d_size))
            { 
                temp.AppendFormat(CultureInfo.InvariantCulture, ",\"size\":{{\".tag\":\"{0}\"}}", d_size);
            }
            temp.Append("}");
            string apiArgs = temp.ToString();

            // Reads OauthInfo when the request is made, so a retry after a refresh carries the new
            // token.
            RequestModificationDelegate authorise = delegate(HttpWebRequest req)
            {
                string auth = string.Format(CultureInfo.InvariantCulture, "Bearer {0}", OauthInfo.AccessToken);
                req.Headers.Add("Authorization", auth);
                req.Headers.Add("Dropbox-API-Arg", apiArgs);
            };
            HttpWebResponse response = null;
            try
            {
                response = WebConnection.MakeRequest(url, _proxy, authorise);

                return WebConnection.ResponseToStream(response);
            }
            catch (WebConnectionException e)
            {
                // Only HTTP status errors get special handling; any other connection failure
                // becomes a non-fatal DropboxException carrying the connection message.
                if (e.InnerException is WebException)
                {
                    var webex = e.InnerException as WebException;
                    if (webex.Status == WebExceptionStatus.ProtocolError)
                    {
                        int statusCode = (int)(webex.Response as HttpWebResponse).StatusCode;
                        // 401 and 403 are handled alike: refresh once and repeat the download. A
                        // failed refresh becomes the authentication-revoked error wrapping the
                        // first failure. A failed repeat becomes a DropboxException with its own
                        // message, with no second refresh.
                        if (statusCode == 401)
                        {
                            //Unauthorized
                            try
                            {
                                var new_token = GetRefreshToken(OauthInfo);
                                this.TokenRefreshed = true;
                                OauthInfo = new_token;
                                response = WebConnection.MakeRequest(url, _proxy, authorise);
                                return WebConnection.ResponseToStream(response);
                            }
                            catch (DropboxException)
                            {
                                throw new DropboxException(Resources.AuthenticationRevokedError, e);
                            }
                            catch (WebConnectionException wex)
                            { 
                                throw new DropboxException(wex.Message, wex);
                            }
                        }
                        else if (statusCode == 403)
                        {
                            //Forbidden
                            try
                            {
                                var new_token = GetRefreshToken(OauthInfo);
                                this.TokenRefreshed = true;
                                OauthInfo = new_token;
                                response = WebConnection.MakeRequest(url, _proxy, authorise);
                                return WebConnection.ResponseToStream(response);
                            }
                            catch (DropboxException)
                            {
                                throw new DropboxException(Resources.AuthenticationRevokedError, e);
                            }
                            catch (WebConnectionException wex)
                            { 
                                throw new DropboxException(wex.Message, wex);
                            }
                        }
                        else if (statusCode >= 400)
                        {
                            // Any other status of 400 or above on a Medium or Thumbnail request
                            // retries once as Large through a recursive call, and that call's own
                            // catch handles its failure.
                            if (size != DropboxPhotoSize.Large)
                            {
                                //check if the thumbnail or medium failed, then retry with original file
                                return DownloadPicture(photo, DropboxPhotoSize.Large);
                            }

                            if (webex.Response is HttpWebResponse)
                            {
                                response = webex.Response as HttpWebResponse;
                            }
                            
                            object result = null;
                            // For Large, the error body is parsed. An error_summary or
                            // error_description field throws a fatal exception through
                            // CheckResponse; otherwise a non-fatal one carrying the status code,
                            // such as "(404) ...", is thrown.
                            if (!SimpleJson.TryDeserializeObject(WebConnection.ResponseToString(response), out result))
                            {
                                throw new DropboxException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
                            }
                            var responseData = result as JsonObject;
                            CheckResponse(responseData);
                            throw new DropboxException(string.Format(CultureInfo.CurrentUICulture, "({0}) {1}", statusCode, webex.Message));
                        }
                    }
                }
                throw new DropboxException(e.Message);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Used by every parse above. Null means the reply was not a JSON object. error_summary is
        /// checked before error_description, and either one throws a fatal DropboxException
        /// prefixed with "Dropbox: ". A reply with neither field passes.
        /// </summary>
        private void CheckResponse(JsonObject results)
        {
            var invalid_response_message = string.Format(CultureInfo.CurrentUICulture, Resources.InvalidResponse, _source);
            if (results == null)
            {
                throw new DropboxException(invalid_response_message);
            }
            if (results.ContainsKey("error_summary") && results["error_summary"] != null)
            {
	            throw new DropboxException(Source + ": " + results["error_summary"].ToString(), true);
            }
            if (results.ContainsKey("error_description") && results["error_description"] != null)
            {
                throw new DropboxException(Source + ": " + results["error_description"].ToString(), true);
            }
        }

        /// <summary>
        /// Used for the token endpoints, with no auth header added here. A WebConnectionException
        /// is rethrown as a non-fatal DropboxException that keeps only its message.
        /// </summary>
        private string GetResponse(string url, RequestModificationDelegate request_modifier = null)
        {
            string response;
            try
            {
                HttpWebResponse webResp = WebConnection.MakeRequest(url, _proxy, request_modifier);
                response = WebConnection.ResponseToString(webResp);
            }
            catch (WebConnectionException e)
            {
                throw new DropboxException(e.Message);
            }
            return response;
        }

        /// <summary>
        /// The "method" value becomes the URL suffix and is removed from the caller's collection;
        /// the remaining pairs become the JSON body. For method files/list_folder and path "/Trips"
        /// the body is {  "path": "/Trips" }. Values equal to true or false in any case are written
        /// unquoted as JSON literals.
        /// </summary>
        private string GetResponse(NameValueCollection parameters)
        {
            string url = URLsAndKeys.DropboxApiRoolUrl + parameters["method"];
            parameters.Remove("method");
            url = Uri.EscapeUriString(url);

            string[] allKeys = parameters.AllKeys;

            var builder = new StringBuilder();
            builder.Append("{ ");

            bool first = true;
            foreach (string key in allKeys)
            {
                var quote = "\"";
                if (string.Compare(parameters[key], "false", StringComparison.InvariantCultureIgnoreCase) == 0 ||
                    string.Compare(parameters[key], "true", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    quote = string.Empty;
                }
                var comma = (first) ? "" : ",";
                builder.AppendFormat(CultureInfo.InvariantCulture, "{0} \"{1}\": {2}{3}{2}", comma, key, quote, parameters[key]);
                first = false;
            }

            builder.Append(" }");

            try
            {
                // The delegate runs when the request is made, writing the same body and reading
                // OauthInfo at that moment.
                return WebConnection.ResponseToString(WebConnection.MakeRequest(url, _proxy, delegate(HttpWebRequest req)
                {
                    string auth = string.Format(CultureInfo.InvariantCulture, "Bearer {0}", OauthInfo.AccessToken);
                    req.Headers.Add("Authorization", auth);
                    req.ContentType = "application/json";
                    req.Method = "POST";

                    byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
                    req.ContentLength = data.Length;

                    var stream = req.GetRequestStream();
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }
                ));
            }
            catch (WebConnectionException e)
            {
                // 401 and 403 trigger one refresh and one repeat with the same URL and body. A
                // failed refresh becomes the authentication-revoked error, and a failed repeat
                // becomes a DropboxException with its own message. Other statuses and failures are
                // rethrown non-fatal with the original message.
                if (e.InnerException is WebException)
                {
                    var webex = e.InnerException as WebException;
                    if (webex.Status == WebExceptionStatus.ProtocolError)
                    {
                        int statusCode = (int)(webex.Response as HttpWebResponse).StatusCode;
                        if (statusCode == 401)
                        {
                            //Unauthorized
                            try
                            {
                                var new_token = GetRefreshToken(OauthInfo);
                                // The flag is set before the repeat, so it stays true even if the
                                // repeat fails.
                                this.TokenRefreshed = true;
                                OauthInfo = new_token;

                                return WebConnection.ResponseToString(WebConnection.MakeRequest(url, _proxy, delegate(HttpWebRequest req)
                                {
                                    string auth = string.Format(CultureInfo.InvariantCulture, "Bearer {0}", OauthInfo.AccessToken);
                                    req.Headers.Add("Authorization", auth);
                                    req.ContentType = "application/json";
                                    req.Method = "POST";

                                    byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
                                    req.ContentLength = data.Length;

                                    var stream = req.GetRequestStream();
                                    stream.Write(data, 0, data.Length);
                                    stream.Close();
                                }
                                ));
                            }
                            catch (DropboxException)
                            {
                                throw new DropboxException(Resources.AuthenticationRevokedError, e);
                            }
                            catch (WebConnectionException wex)
                            { 
                                throw new DropboxException(wex.Message, wex);
                            }
                        }
                        else if (statusCode == 403)
                        {
                            //Forbidden
                            try
                            {
                                var new_token = GetRefreshToken(OauthInfo);
                                this.TokenRefreshed = true;
                                OauthInfo = new_token;

                                return WebConnection.ResponseToString(WebConnection.MakeRequest(url, _proxy, delegate(HttpWebRequest req)
                                {
                                    string auth = string.Format(CultureInfo.InvariantCulture, "Bearer {0}", OauthInfo.AccessToken);
                                    req.Headers.Add("Authorization", auth);
                                    req.ContentType = "application/json";
                                    req.Method = "POST";

                                    byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
                                    req.ContentLength = data.Length;

                                    var stream = req.GetRequestStream();
                                    stream.Write(data, 0, data.Length);
                                    stream.Close();
                                }
                                ));   
                            }
                            catch (DropboxException)
                            {
                                throw new DropboxException(Resources.AuthenticationRevokedError, e);
                            }
                            catch (WebConnectionException wex)
                            { 
                                throw new DropboxException(wex.Message, wex);
                            }
                        }
                    }
                }
                throw new DropboxException(e.Message);
            }
        }

        #endregion
    }
}
