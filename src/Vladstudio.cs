using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Client of the Vladstudio wallpaper service. Every request carries the program's API key
    /// and, once signed in, the account's keycode; the service decides from the keycode what the
    /// account may have (a free account gets only the free wallpapers).
    /// </summary>
    public class Vladstudio : IDisposable
    {
        private const string _source = "Vladstudio";
        private string _keycode;
        private IWebProxy _proxy;

        #region Constructor / Dispose

        public Vladstudio(string keycode)
            : this(keycode, null)
        {
        }

        public Vladstudio(string keycode, IWebProxy proxy)
        {
            _keycode = keycode;
            _proxy = proxy;
        }

        public void Dispose()
        {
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
        /// Signs in with the account's e-mail and password (POSTed, never in the URL) and returns
        /// the account's keycode. Null when the service refuses the e-mail or password.
        /// </summary>
        public string GetKeycode(string email, string password)
        {
            var args = new NameValueCollection();
            args["email"] = email;
            args["password"] = password;

            JsonObject reply = Request(URLsAndKeys.VladTokenURL, args, true);
            if (reply == null || !reply.ContainsKey("token") || reply["token"] == null)
            {
                return null;
            }

            return reply["token"].ToString();
        }

        /// <summary>
        /// Only a JSON true in "premium" makes the account premium.
        /// </summary>
        public VladUser GetUserInfo()
        {
            JsonObject reply = Request(URLsAndKeys.VladUserURL, new NameValueCollection(), false);
            return new VladUser { IsPremium = reply.ContainsKey("premium") && (reply["premium"] as bool? ?? false) };
        }

        public List<VladKeyword> GetKeywords()
        {
            JsonObject reply = Request(URLsAndKeys.VladKeywordsURL, new NameValueCollection(), false);

            var keywords = new List<VladKeyword>();
            if (reply.ContainsKey("keywords") && reply["keywords"] is JsonArray)
            {
                foreach (object keyword in (JsonArray)reply["keywords"])
                {
                    if (keyword != null && keyword.ToString().Length > 0)
                    {
                        keywords.Add(new VladKeyword { KeyWord = keyword.ToString() });
                    }
                }
            }

            return keywords;
        }

        /// <summary>
        /// The wallpapers of the set's keyword, or with no keyword all those the account may have.
        /// Lists are cached per keycode and keyword.
        /// </summary>
        public List<VladPhoto> GetPhotos(VladPictureSet set)
        {
            var args = new NameValueCollection();
            string keyword = (set.Keyword == null) ? string.Empty : (set.Keyword.KeyWord ?? string.Empty);
            if (keyword.Length > 0)
            {
                args["keyword"] = keyword;
            }

            var key_args = new NameValueCollection(args);
            key_args["method"] = "wallpapers";
            key_args["keycode"] = _keycode ?? string.Empty;
            List<VladPhoto> photos = new VladPhotoCache().Find(key_args);
            if (photos != null)
            {
                return photos;
            }

            JsonObject reply = Request(URLsAndKeys.VladWallpapersURL, args, false);

            photos = new List<VladPhoto>();
            if (reply.ContainsKey("wallpapers") && reply["wallpapers"] is JsonArray)
            {
                foreach (object entry in (JsonArray)reply["wallpapers"])
                {
                    JsonObject item = entry as JsonObject;
                    // A wallpaper without its picture URL is of no use.
                    if (item == null || GetString(item, "id") == null || GetString(item, "fullsize") == null)
                    {
                        continue;
                    }

                    photos.Add(new VladPhoto
                    {
                        Id = GetString(item, "id"),
                        Title = GetString(item, "title"),
                        Link = GetString(item, "link"),
                        Thumbnail = GetString(item, "thumbnail") ?? GetString(item, "fullsize"),
                        FullSize = GetString(item, "fullsize")
                    });
                }
            }

            new VladPhotoCache().Add(key_args, photos);

            return photos;
        }

        #endregion

        #region Private Methods

        private static string GetString(JsonObject item, string name)
        {
            return (item.ContainsKey(name) && item[name] != null) ? item[name].ToString() : null;
        }

        /// <summary>
        /// Sends api_key, keycode (when there is one) and args, as the query string of a GET or as
        /// the form body of a POST, and returns the JSON object of the reply. An "error" in the
        /// reply, a failed request or a reply that is no JSON object throws VladException; only a
        /// sign-in that the service refuses with 401 or 403 gives null.
        /// </summary>
        private JsonObject Request(string url, NameValueCollection args, bool post)
        {
            var query = new StringBuilder("api_key=" + Uri.EscapeDataString(URLsAndKeys.VladAPIKey ?? string.Empty));
            if (!string.IsNullOrEmpty(_keycode))
            {
                query.Append("&keycode=" + Uri.EscapeDataString(_keycode));
            }
            foreach (string key in args.AllKeys)
            {
                query.Append("&" + key + "=" + Uri.EscapeDataString(args[key] ?? string.Empty));
            }

            string response;
            try
            {
                if (post)
                {
                    response = WebConnection.ResponseToString(WebConnection.MakeRequest(url, _proxy, delegate(HttpWebRequest req)
                    {
                        req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                        req.Method = "POST";
                        req.ContentType = "application/x-www-form-urlencoded";
                        byte[] data = Encoding.UTF8.GetBytes(query.ToString());
                        req.ContentLength = data.Length;
                        using (var stream = req.GetRequestStream())
                        {
                            stream.Write(data, 0, data.Length);
                        }
                    }));
                }
                else
                {
                    response = WebConnection.ResponseToString(WebConnection.MakeRequest(url + "?" + query, _proxy));
                }
            }
            catch (WebConnectionException e)
            {
                HttpWebResponse error_response = (e.InnerException as WebException)?.Response as HttpWebResponse;
                if (error_response == null)
                {
                    throw new VladException(e.Message, e);
                }

                int status = (int)error_response.StatusCode;
                if (post && (status == 401 || status == 403))
                {
                    return null;
                }

                // The service's own words, when its error reply carries them.
                object error = null;
                try
                {
                    SimpleJson.TryDeserializeObject(WebConnection.ResponseToString(error_response), out error);
                }
                catch (WebConnectionException)
                {
                }
                JsonObject error_object = error as JsonObject;
                if (error_object != null && GetString(error_object, "error") != null)
                {
                    throw new VladException(_source + ": " + GetString(error_object, "error"), e);
                }

                throw new VladException(string.Format(CultureInfo.CurrentCulture, "({0}) {1}", status, e.Message), e);
            }

            object result;
            JsonObject reply = SimpleJson.TryDeserializeObject(response, out result) ? result as JsonObject : null;
            if (reply == null)
            {
                throw new VladException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
            }
            if (GetString(reply, "error") != null)
            {
                throw new VladException(_source + ": " + GetString(reply, "error"));
            }

            return reply;
        }

        #endregion
    }
}
