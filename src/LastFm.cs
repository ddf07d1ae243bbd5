/*
 * Talks to the last.fm web API over HTTP. It gets an auth token and a session, then pages through
 * a user's recent tracks or top albums and turns each returned entry that has usable artwork into
 * a LastFmPhoto. Every request goes through GetResponse, which builds a sorted, URL-encoded query,
 * fetches it and parses the reply as XML. Callers then check the root's status attribute and throw
 * LastFmException with GetError's text when it is not "ok". Signed calls carry an api_sig that
 * GenerateSignature makes from the same parameters. Photo lists are looked up in and stored to
 * LastFmPhotoCache, keyed by the request parameters, so a repeated query skips the network.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Xml;
using System.Collections.Generic;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Thrown by the code in this file for a non-ok status, an unreadable reply or a failed web
    /// request, and thrown by the switcher for skipped pictures.
    /// </summary>
    [global::System.Serializable]
    public class LastFmException : SwitchingException
    {
        public LastFmException()
        {
        }
        public LastFmException(string message) : base(message) { }
        public LastFmException(string message, Exception inner) : base(message, inner) { }
        protected LastFmException(
            global::System.Runtime.Serialization.SerializationInfo info,
            global::System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Credentials returned by auth.getSession; the copy constructor copies both fields.
    /// </summary>
    public class LastFmAccessToken : XmlBase
    {
        public string SessionKey;
        public string UserName;

        public LastFmAccessToken()
            : base()
        {
        }
        public LastFmAccessToken(LastFmAccessToken rhs)
            : base()
        {
            SessionKey = rhs.SessionKey;
            UserName = rhs.UserName;
        }

        /// <summary>
        /// True when SessionKey is non-empty, and UserName is not checked; GetPhotos and the dialog
        /// use it to decide whether to send credentials or to ask for authorisation.
        /// </summary>
        public bool IsSet
        {
            get
            {
                return !String.IsNullOrEmpty(SessionKey);
            }
        }
    }

    /// <summary>
    /// One album or track entry with its artwork URLs: Large is the picture used for display and
    /// downloads, Thumbnail the smaller preview.
    /// </summary>
    public class LastFmPhoto : XmlBase, IPhoto
    {
        public string MBID;
        public string Name;
        public string Link;
        public string Thumbnail;
        public string Large;

        public LastFmPhoto()
            : base()
        {
        }

        #region IPhoto Members

        public string OriginalLocation
        {
            get { return Link; }
        }

        public string PictureTitle
        {
            get { return Name; }
        }

        public DateTime PhotoDate
        {
            // Entries carry no date, so every photo reports DateTime.MinValue.
            get { return DateTime.MinValue; }
        }

        /// <summary>
        /// The MBID when present, else the Link, so an entry with an empty MBID and Link X is
        /// identified by X; equality and the switcher's de-duplication both use this value.
        /// </summary>
        public string UniqueIdentifier
        {
            get
            {
                if (!String.IsNullOrEmpty(MBID))
                    return MBID;
                return Link;
            }
        }

        #endregion

        public override string ToString()
        {
            return UniqueIdentifier;
        }
        /// <summary>
        /// Two nulls are equal and one null is not; otherwise the identifiers are compared
        /// ordinally, ignoring case. The object casts keep the null checks from calling this
        /// operator again.
        /// </summary>
        public static bool operator ==(LastFmPhoto lhs, LastFmPhoto rhs)
        {
            if ((object)lhs == null && (object)rhs == null)
                return true;

            if ((object)lhs == null || (object)rhs == null)
                return false;

            return String.Compare(lhs.UniqueIdentifier, rhs.UniqueIdentifier, StringComparison.OrdinalIgnoreCase) == 0;
        }
        public static bool operator !=(LastFmPhoto lhs, LastFmPhoto rhs)
        {
            return !(lhs == rhs);
        }
        public override bool Equals(object obj)
        {
            LastFmPhoto eq = obj as LastFmPhoto;
            // An argument that is not a LastFmPhoto becomes null through as, so it compares
            // unequal to this non-null instance.
            return this == eq;
        }
        public override int GetHashCode()
        {
            // The hash is built from OriginalLocation, which is Link.
            return this.GetHashCodeFromFields(OriginalLocation);
        }
    }

    /// <summary>
    /// Supplies the cache folder and XML element name that the shared PhotoCacheCore logic uses for
    /// last.fm results.
    /// </summary>
    public class LastFmPhotoCache : PhotoCacheCore<LastFmPhoto>
    {
        protected override string CacheFolder
        {
            get { return Globals.LastFmCacheFolder; }
        }
        protected override string PhotoXmlNodeName
        {
            get { return "LastFmPhoto"; }
        }
    }

    /// <summary>
    /// One configured picture source: SearchType says which list to fetch, and Enabled says whether
    /// the switcher uses it.
    /// </summary>
    public class LastFmPhotoSet : XmlBase
    {
        public LastFmSearchType SearchType = LastFmSearchType.RecentTracks;
        public bool Enabled = true;

        public LastFmPhotoSet()
            : base()
        {
        }
        public LastFmPhotoSet(LastFmPhotoSet rhs)
            : base()
        {
            SearchType = rhs.SearchType;
            Enabled = rhs.Enabled;
        }

        /// <summary>
        /// SearchType values other than TopAlbums are shown as recent tracks.
        /// </summary>
        public override string ToString()
        {
            switch (SearchType)
            {
                case LastFmSearchType.TopAlbums:
                    return Resources.TopAlbums;
                case LastFmSearchType.RecentTracks:
                default:
                    return Resources.RecentTracks;
            }
        }

        #region Eq and Hash

        public static bool operator ==(LastFmPhotoSet lhs, LastFmPhotoSet rhs)
        {
            if ((object)lhs == null && (object)rhs == null)
                return true;

            if ((object)lhs == null || (object)rhs == null)
                return false;

            // Enabled is ignored, so an enabled set and a disabled set of the same type are equal.
            return lhs.SearchType == rhs.SearchType;
        }
        public static bool operator !=(LastFmPhotoSet lhs, LastFmPhotoSet rhs)
        {
            return !(lhs == rhs);
        }
        public override bool Equals(object obj)
        {
            return (this == (obj as LastFmPhotoSet));
        }
        public override int GetHashCode()
        {
            return this.GetHashCodeFromFields(SearchType);
        }

        #endregion
    }

    /// <summary>
    /// Client bound to one proxy and an optional token; the only field its methods change is
    /// _max_photos, which GetRecentTracks changes for the length of a call.
    /// </summary>
    public class LastFm : IDisposable
    {
        private IWebProxy _proxy;
        private string _api_key = URLsAndKeys.LastFmAPIKey;
        private const string _source = "last.fm";
        /// <summary>
        /// When null or unset, GetPhotos sends no user name or session key.
        /// </summary>
        private LastFmAccessToken _token = null;
        /// <summary>
        /// Paging stops once at least this many photos are held; each page is added whole, so the
        /// list can go past the cap, for example 180 plus a page of 50 gives 230.
        /// </summary>
        private int _max_photos = 200;

        public LastFm() { }
        public LastFm(IWebProxy proxy) { _proxy = proxy; }
        public LastFm(LastFmAccessToken token, IWebProxy proxy)
        {
            _token = token;
            _proxy = proxy;
        }
        /// <summary>
        /// Releases nothing; it lets callers wrap the client in using blocks.
        /// </summary>
        public void Dispose()
        {
        }

        public static string Source
        {
            get
            {
                return _source;
            }
        }
        public LastFmAccessToken AccessToken
        {
            get { return _token; }
        }

        /// <summary>
        /// Replaces the key for every later request made by this instance.
        /// </summary>
        public void SetInvalidAPIKeyForTesting()
        {
            _api_key = "1234567890";
        }

        /// <summary>
        /// An unsigned auth.getToken call: with status ok it returns the token text, otherwise it
        /// throws with the server's error text.
        /// </summary>
        public string GetAuthToken()
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("method", "auth.getToken");
            parameters.Add("api_key", _api_key);

            XmlDocument doc = GetResponse(parameters);

            string status = doc.DocumentElement.GetAttribute("status");
            if (String.Compare(status, "ok", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return doc.SelectSingleNode("//lfm/token").InnerText;
            }
            throw new LastFmException(GetError(doc));
        }

        /// <summary>
        /// Fills the LastFmAuthURL format with the API key as argument 0 and the callback URL as
        /// argument 1.
        /// </summary>
        public string GetLoginUrl()
        {
            return String.Format(
                CultureInfo.CurrentCulture,
                URLsAndKeys.LastFmAuthURL,
                _api_key,
                URLsAndKeys.LastFmCallbackURL);
        }

        public LastFmAccessToken GetSession(string token)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("method", "auth.getSession");
            parameters.Add("api_key", _api_key);
            parameters.Add("token", token);
            // The signature is computed before api_sig is added, so it covers only method, api_key
            // and token.
            parameters.Add("api_sig", GenerateSignature(parameters));

            XmlDocument doc = GetResponse(parameters);

            string status = doc.DocumentElement.GetAttribute("status");
            if (String.Compare(status, "ok", StringComparison.OrdinalIgnoreCase) == 0)
            {
                XmlNode node = doc.SelectSingleNode("//lfm/session");
                // An ok reply without a session element is reported as an invalid response naming
                // this source.
                if (node != null)
                {
                    LastFmAccessToken token2 = new LastFmAccessToken();

                    token2.SessionKey = node.SelectSingleNode("key").InnerText;
                    token2.UserName = node.SelectSingleNode("name").InnerText;

                    return token2;
                }
                else
                {
                    throw new LastFmException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, Source));
                }
            }
            throw new LastFmException(GetError(doc));
        }

        public List<LastFmPhoto> GetTopAlbums()
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("method", "user.getTopAlbums");

            return GetPhotos(parameters, "//topalbums/album");
        }
        public List<LastFmPhoto> GetRecentTracks()
        {
            // Uses the instance cap, which is 200.
            return GetRecentTracks(_max_photos);
        }
        public List<LastFmPhoto> GetRecentTracks(int count)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("method", "user.getRecentTracks");
            parameters.Add("extended", "1");

            // GetPhotos reads the cap from the field, so it is swapped for count and then put
            // back. For count 10, paging stops once at least 10 photos are held.
            int saved_max_photos = _max_photos;
            _max_photos = count;
            List<LastFmPhoto> photos = GetPhotos(parameters, "//recenttracks/track");
            _max_photos = saved_max_photos;
            return photos;
        }

        /// <summary>
        /// Adds the key, page and any credentials, then returns a cached list for these parameters
        /// if one exists. Otherwise it requests pages 1, 2 and so on until the cap is reached or no
        /// pages remain, then caches and returns the result.
        /// </summary>
        private List<LastFmPhoto> GetPhotos(NameValueCollection parameters, string node_xpath)
        {
            parameters.Add("api_key", _api_key);
            parameters.Add("page", "1");
            if (_token != null && _token.IsSet)
            {
                parameters.Add("user", _token.UserName);
                parameters.Add("sk", _token.SessionKey);
            }

            // The cache key is copied here, with page 1 and no api_sig, before the loop changes
            // the page and the signature.
            NameValueCollection params_to_cache = new NameValueCollection(parameters);
            int current_page = 0;

            List<LastFmPhoto> photos = new LastFmPhotoCache().Find(params_to_cache);
            // A cached list is returned as it is, whatever the current cap.
            if (photos != null)
                return photos;

            photos = new List<LastFmPhoto>();

            // have to iterate through to build the list of photos
            XmlDocument doc;
            string status;
            // Keeps going while fewer photos than the cap are held and the root's first child
            // reports totalPages above the current page. With a cap of 200, 50 kept per page and 3
            // pages in total, the count after page 3 is 150, but 3 is not above 3, so the loop
            // stops.
            do
            {
                current_page++;
                parameters["page"] = current_page.ToString();

                // The previous page's signature has to be removed first, or it would be hashed
                // into the new one.
                parameters.Remove("api_sig");
                parameters["api_sig"] = GenerateSignature(parameters);

                doc = GetResponse(parameters);

                status = doc.DocumentElement.GetAttribute("status");
                if (String.Compare(status, "ok", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    XmlNodeList nodes = doc.DocumentElement.SelectNodes(node_xpath);
                    foreach (XmlNode node in nodes)
                    {
                        LastFmPhoto p = new LastFmPhoto();

                        p.Name = node.SelectSingleNode("name").InnerText;
                        p.MBID = node.SelectSingleNode("mbid").InnerText;
                        p.Link = node.SelectSingleNode("url").InnerText.Trim();
                        // Large prefers mega, then extralarge, then large. Thumbnail uses large
                        // and falls back to Large when large is missing or empty.
                        if (node.SelectSingleNode("image[@size='mega']") != null)
                        {
                            p.Large = node.SelectSingleNode("image[@size='mega']").InnerText;
                        }
                        else if (node.SelectSingleNode("image[@size='extralarge']") != null)
                        {
                            p.Large = node.SelectSingleNode("image[@size='extralarge']").InnerText;
                        }
                        else if (node.SelectSingleNode("image[@size='large']") != null)
                        {
                            p.Large = node.SelectSingleNode("image[@size='large']").InnerText;
                        }
                        if (node.SelectSingleNode("image[@size='large']") != null)
                        {
                            p.Thumbnail = node.SelectSingleNode("image[@size='large']").InnerText;
                        }
                        if (String.IsNullOrEmpty(p.Thumbnail))
                        {
                            p.Thumbnail = p.Large;
                        }
                        // Entries with no image, or whose image is the default album picture, are
                        // dropped, so a page can add fewer photos than it has entries.
                        if (!String.IsNullOrEmpty(p.Large) && !p.Large.EndsWith("default_album_medium.png", StringComparison.OrdinalIgnoreCase))
                        {
                            photos.Add(p);
                        }
                    }
                }
                else
                    throw new LastFmException(GetError(doc));

            } while (photos.Count < _max_photos &&
                long.TryParse(doc.DocumentElement.FirstChild.Attributes["totalPages"].InnerText, out long totalpages) &&
                totalpages > current_page);

            // Stored under the page-1 parameters, so the next identical call gets it back from
            // Find.
            new LastFmPhotoCache().Add(params_to_cache, photos);

            return photos;
        }

        /// <summary>
        /// Keys are sorted, and each key is followed directly by its value, with the shared secret
        /// at the end. For method=auth.getSession, api_key=K and token=T the hashed text is
        /// "api_keyKmethodauth.getSessiontokenT" followed by the secret.
        /// </summary>
        private string GenerateSignature(NameValueCollection parameters)
        {
            string signature = string.Empty;

            string[] keys = parameters.AllKeys;
            Array.Sort(keys);

            foreach (string s in keys)
            {
                signature += s + parameters[s];
            }

            signature += URLsAndKeys.LastFmSharedSecret;

            return Utilities.Md5Hash(signature);
        }

        /// <summary>
        /// Each sorted key is appended to LastFmBaseURL as key=UrlEncode(value)&amp;, so the URL
        /// ends with '&amp;'; the reply text is then parsed by LoadXmlDoc.
        /// </summary>
        private XmlDocument GetResponse(NameValueCollection parameters)
        {
            string url = URLsAndKeys.LastFmBaseURL;
            string[] keys = parameters.AllKeys;
            Array.Sort(keys);
            foreach (string s in keys)
            {
                url += s + "=" + System.Web.HttpUtility.UrlEncode(parameters[s]) + "&";
            }

            string response = GetResponse(url);

            XmlDocument doc = new XmlDocument();
            LoadXmlDoc(doc, response);

            return doc;
        }

        /// <summary>
        /// For an HTTP protocol error the error response body is still returned, so callers can
        /// read last.fm's status and error message from its XML. Every other connection failure
        /// becomes a LastFmException carrying the original message.
        /// </summary>
        private string GetResponse(string url)
        {
            HttpWebResponse res = null;
            try
            {
                res = WebConnection.MakeRequest(url, _proxy);
                return WebConnection.ResponseToString(res);
            }
            catch (WebConnectionException exc)
            {
                if (exc.InnerException is WebException)
                {
                    WebException wex = exc.InnerException as WebException;
                    if (wex.Status == WebExceptionStatus.ProtocolError)
                    {
                        if (wex.Response is HttpWebResponse)
                        {
                            res = wex.Response as HttpWebResponse;
                        }
                        return WebConnection.ResponseToString(res);
                    }
                }
                throw new LastFmException(exc.Message);
            }
        }

        /// <summary>
        /// Returns the trimmed text of the lfm error element; if reading it throws for any reason,
        /// such as a missing element, the generic invalid-response text is returned instead.
        /// </summary>
        protected static string GetError(XmlDocument doc)
        {
            try
            {
                return doc.DocumentElement.SelectSingleNode("//lfm/error").InnerText.Trim();
            }
            catch
            {
                return Resources.WebResponseIsNotValid;
            }
        }
        /// <summary>
        /// XML that does not parse is reported as an invalid response from this source; any other
        /// failure is reported with its message through the source error format.
        /// </summary>
        private void LoadXmlDoc(XmlDocument doc, string response)
        {
            try
            {
                doc.LoadXml(response);
            }
            catch (XmlException)
            {
                throw new LastFmException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
            }
            catch (Exception ex)
            {
                throw new LastFmException(String.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter, Environment.NewLine, ex.Message, _source));
            }
        }
    }
}
