using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace BackgroundSwitcher.Providers.OneDrive
{
    /// <summary>
    /// Client of the OneDrive REST API: lists the pictures of a folder (by path) and downloads them
    /// or their thumbnails, with the Bearer access token. A 401 refreshes the token once and repeats
    /// the request; TokenRefreshed then tells the caller to store OauthInfo.
    /// </summary>
    public class OneDrive
    {
        private const string _source = "OneDrive";
        private IWebProxy _proxy;

        /// <summary>
        /// Replaced by a new object whenever a refresh succeeds.
        /// </summary>
        public OneDriveAccessToken OauthInfo { get; set; }

        /// <summary>
        /// Set to true after a successful refresh and never reset by this class.
        /// </summary>
        public bool TokenRefreshed { get; set; }

        #region Constructor

        public OneDrive(OneDriveAccessToken token, IWebProxy proxy)
        {
            OauthInfo = token;
            TokenRefreshed = false;
            _proxy = proxy;
        }

        #endregion

        #region Properties

        public static string Source
        {
            get { return _source; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The sign-in page, where the user allows the program and is given a code for
        /// GetTokenFromCode.
        /// </summary>
        public string GetAuthUrl()
        {
            return string.Format(CultureInfo.InvariantCulture, URLsAndKeys.OneDriveOAuthUrl, URLsAndKeys.OneDriveConsumerKey, Uri.EscapeDataString(URLsAndKeys.OneDriveCallbackURL));
        }

        /// <summary>
        /// Exchanges the code from the sign-in page for the access and refresh tokens.
        /// </summary>
        public OneDriveAccessToken GetTokenFromCode(string code)
        {
            return GetToken("code=" + Uri.EscapeDataString(code) + "&grant_type=authorization_code", null);
        }

        /// <summary>
        /// Exchanges the refresh token for a new access token. The service may hand out a new
        /// refresh token too; otherwise the old one is kept.
        /// </summary>
        public OneDriveAccessToken GetRefreshToken(OneDriveAccessToken token)
        {
            return GetToken("refresh_token=" + Uri.EscapeDataString(token.RefreshToken ?? string.Empty) + "&grant_type=refresh_token", token.RefreshToken);
        }

        /// <summary>
        /// Posts one grant to the token service; refresh_token is kept when the reply has none.
        /// </summary>
        private OneDriveAccessToken GetToken(string grant, string refresh_token)
        {
            string body = string.Format(CultureInfo.InvariantCulture,
                "client_id={0}&client_secret={1}&{2}&redirect_uri={3}",
                Uri.EscapeDataString(URLsAndKeys.OneDriveConsumerKey ?? string.Empty),
                Uri.EscapeDataString(URLsAndKeys.OneDriveConsumerSecret ?? string.Empty),
                grant,
                Uri.EscapeDataString(URLsAndKeys.OneDriveCallbackURL ?? string.Empty));

            JsonObject reply;
            try
            {
                reply = ToJson(WebConnection.ResponseToString(WebConnection.MakeRequest(URLsAndKeys.OneDriveTokenUrl, _proxy, delegate(HttpWebRequest req)
                {
                    req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    req.ContentLength = data.Length;
                    using (var stream = req.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                })));
            }
            catch (WebConnectionException e)
            {
                throw Failure(e);
            }

            string access_token = GetString(reply, "access_token");
            if (access_token == null)
            {
                throw new OneDriveException(_source + ": " + (GetString(reply, "error_description") ?? GetString(reply, "error") ?? string.Empty));
            }

            return new OneDriveAccessToken
            {
                AccessToken = access_token,
                RefreshToken = GetString(reply, "refresh_token") ?? refresh_token
            };
        }

        /// <summary>
        /// The pictures (files with an image facet) of the folder at folder_name ("/" or empty is
        /// the root), every page of it, and with recurse those of all its sub-folders. Cached by
        /// path and recurse.
        /// </summary>
        public IEnumerable<OneDrivePhoto> GetPhotosFromFolder(string folder_name, bool recurse)
        {
            string path = (folder_name ?? string.Empty).Trim('/');

            var key_args = new NameValueCollection();
            key_args["method"] = "children";
            key_args["path"] = path;
            key_args["recurse"] = recurse.ToString();
            List<OneDrivePhoto> photos = new OneDrivePhotoCache().Find(key_args);
            if (photos != null)
            {
                return photos;
            }

            photos = new List<OneDrivePhoto>();
            var folders = new List<string>();

            // root:/a/b:/children addresses a folder by its path, each segment escaped.
            string url = URLsAndKeys.OneDriveApiRoolUrl + ((path.Length == 0) ? "drive/root/children" :
                "drive/root:/" + string.Join("/", path.Split('/').Select(Uri.EscapeDataString)) + ":/children");

            while (url != null)
            {
                JsonObject reply;
                try
                {
                    reply = ToJson(WebConnection.ResponseToString(Send(url)));
                }
                catch (WebConnectionException e)
                {
                    throw Failure(e);
                }

                if (reply.ContainsKey("value") && reply["value"] is JsonArray)
                {
                    foreach (object entry in (JsonArray)reply["value"])
                    {
                        JsonObject item = entry as JsonObject;
                        if (item == null || GetString(item, "id") == null || GetString(item, "name") == null)
                        {
                            continue;
                        }

                        if (item.ContainsKey("folder"))
                        {
                            folders.Add(path + "/" + GetString(item, "name"));
                        }
                        else if (item.ContainsKey("file") && item.ContainsKey("image") && item["image"] is JsonObject)
                        {
                            photos.Add(ReadPhoto(item));
                        }
                    }
                }

                // The service gives the full URL of the next page while there is one.
                url = GetString(reply, "@odata.nextLink");
            }

            if (recurse)
            {
                foreach (string folder in folders)
                {
                    photos.AddRange(GetPhotosFromFolder(folder, true));
                }
            }

            new OneDrivePhotoCache().Add(key_args, photos);

            return photos;
        }

        /// <summary>
        /// Large is the file itself; Medium the item's large thumbnail (up to 1920x1920) and
        /// Thumbnail its medium one (up to 176x176). A thumbnail the service can't give falls back
        /// to the file.
        /// </summary>
        public Stream DownloadPicture(OneDrivePhoto photo, OneDrivePhotoSize size)
        {
            string url = URLsAndKeys.OneDriveApiRoolUrl + "drive/items/" + Uri.EscapeDataString(photo.Id);
            switch (size)
            {
            case OneDrivePhotoSize.Medium:
                url += "/thumbnails/0/large/content";
                break;
            case OneDrivePhotoSize.Thumbnail:
                url += "/thumbnails/0/medium/content";
                break;
            default:
                url += "/content";
                break;
            }

            try
            {
                return WebConnection.ResponseToStream(Send(url));
            }
            catch (WebConnectionException e)
            {
                if (size != OneDrivePhotoSize.Large && StatusOf(e) >= 400)
                {
                    return DownloadPicture(photo, OneDrivePhotoSize.Large);
                }

                throw Failure(e);
            }
        }

        #endregion

        #region Private Methods

        private static OneDrivePhoto ReadPhoto(JsonObject item)
        {
            JsonObject image = item["image"] as JsonObject;
            JsonObject photo = item.ContainsKey("photo") ? item["photo"] as JsonObject : null;
            JsonObject created_by = item.ContainsKey("createdBy") ? item["createdBy"] as JsonObject : null;
            JsonObject user = (created_by != null && created_by.ContainsKey("user")) ? created_by["user"] as JsonObject : null;

            // When the picture was taken, else when it was added.
            DateTime taken;
            string date = ((photo != null) ? GetString(photo, "takenDateTime") : null) ?? GetString(item, "createdDateTime");
            if (date == null || !DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out taken))
            {
                taken = DateTime.MinValue;
            }

            return new OneDrivePhoto
            {
                Id = GetString(item, "id"),
                Name = GetString(item, "name"),
                Link = GetString(item, "webUrl"),
                Width = GetInt(image, "width"),
                Height = GetInt(image, "height"),
                UserName = (user != null) ? GetString(user, "displayName") : null,
                Taken = taken
            };
        }

        private static string GetString(JsonObject item, string name)
        {
            return (item.ContainsKey(name) && item[name] != null) ? item[name].ToString() : null;
        }

        private static int GetInt(JsonObject item, string name)
        {
            int value;
            return int.TryParse(GetString(item, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static JsonObject ToJson(string response)
        {
            object result;
            JsonObject reply = SimpleJson.TryDeserializeObject(response, out result) ? result as JsonObject : null;
            if (reply == null)
            {
                throw new OneDriveException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
            }

            return reply;
        }

        private static int StatusOf(WebConnectionException e)
        {
            HttpWebResponse response = (e.InnerException as WebException)?.Response as HttpWebResponse;
            return (response == null) ? 0 : (int)response.StatusCode;
        }

        /// <summary>
        /// A GET with the access token. On 401 the token is refreshed and the request sent once
        /// more; a refresh that fails means the authorisation was revoked. Other failures come
        /// out as WebConnectionException.
        /// </summary>
        private HttpWebResponse Send(string url)
        {
            try
            {
                return Authorised(url);
            }
            catch (WebConnectionException e) when (StatusOf(e) == 401)
            {
                try
                {
                    OauthInfo = GetRefreshToken(OauthInfo);
                    TokenRefreshed = true;
                }
                catch (OneDriveException)
                {
                    throw new OneDriveException(Resources.AuthenticationRevokedError, e);
                }

                return Authorised(url);
            }
        }

        private HttpWebResponse Authorised(string url)
        {
            return WebConnection.MakeRequest(url, _proxy, delegate(HttpWebRequest req)
            {
                req.Headers.Add("Authorization", "Bearer " + OauthInfo.AccessToken);
            });
        }

        /// <summary>
        /// The service's message from an error reply ({"error":{"code","message"}} from the API,
        /// {"error","error_description"} from the token service), else the status and the
        /// connection's message.
        /// </summary>
        private static OneDriveException Failure(WebConnectionException e)
        {
            HttpWebResponse response = (e.InnerException as WebException)?.Response as HttpWebResponse;
            if (response == null)
            {
                return new OneDriveException(e.Message, e);
            }

            object result = null;
            try
            {
                SimpleJson.TryDeserializeObject(WebConnection.ResponseToString(response), out result);
            }
            catch (WebConnectionException)
            {
            }

            JsonObject reply = result as JsonObject;
            if (reply != null)
            {
                JsonObject error = reply.ContainsKey("error") ? reply["error"] as JsonObject : null;
                string message = (error != null) ? GetString(error, "message") : (GetString(reply, "error_description") ?? GetString(reply, "error"));
                if (message != null)
                {
                    return new OneDriveException(_source + ": " + message, e);
                }
            }

            return new OneDriveException(string.Format(CultureInfo.CurrentCulture, "({0}) {1}", (int)response.StatusCode, e.Message), e);
        }

        #endregion
    }
}
