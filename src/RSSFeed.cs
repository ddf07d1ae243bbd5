/*
 * Fetches a feed URL and turns it into a list of RSSPhoto records, and separately downloads one
 * photo's picture as a stream. GetPhotosFromURL validates the URL and consults RSSPhotoCache under
 * the URL as given unless SuppressFeedCache is set. It rewrites some gallery URLs into a feed URL
 * and then picks a reader: the Bing image archive XML, a reddit JSON listing, or an XML feed. For
 * an XML feed, GetPhotos routes by root element, generator and host to the Google Atom,
 * Tumblr-style, Artstation or MediaRSS readers. Those readers share AddNamespaces, GetDimension,
 * GetTitleForItem and GetAuthorNameForItem. Connection failures and XML load failures surface as
 * RSSException, and the proxy and cache flag are the only per-instance state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace BackgroundSwitcher
{
    /// <summary>
    /// This class can take a URL of an RSS feed and retrieve photos from it.
    /// </summary>
    public class RSSFeed : IDisposable
    {
        /// <summary>
        /// Backs SuppressFeedCache; it is false by default, so a new instance both reads from and
        /// writes to RSSPhotoCache.
        /// </summary>
        private bool _suppress_cache;
        /// <summary>
        /// Proxy handed to WebConnection.MakeRequest for feed requests made through GetResponse; it
        /// stays null when the parameterless constructor is used, and DownloadPicture, being
        /// static, passes none.
        /// </summary>
        private IWebProxy _proxy;
        private const string _source = "RSS";

        /// <summary>
        /// initialize the feed
        /// </summary>
        public RSSFeed()
        {
        }
        /// <summary>
        /// Stores the proxy used by every feed request this instance makes; picture downloads do
        /// not use it.
        /// </summary>
        public RSSFeed(IWebProxy proxy)
        {
            this._proxy = proxy;
        }

        /// <summary>
        /// This is the constant string that we use to identify ourselves as 
        /// sources
        /// </summary>
        public static string Source
        {
            // The same constant fills the placeholder of the invalid-response message built for
            // reddit JSON failures.
            get { return _source; }
        }

        /// <summary>
        /// GetPhotosFromURL populates a List(RSSPhoto) based on the feed specified by the URL.
        /// </summary>
        /// <param name="url">A URI which returns an RSS Feed containing photos</param>
        public List<RSSPhoto> GetPhotosFromURL(string url)
        {
            // The URL goes through an absolute URI check, a cache lookup keyed by the URL exactly
            // as given and an optional rewrite into effective_url. It is then read by one of three
            // readers chosen by matching the original url, and the result is finally stored in the
            // cache under that same original url.
            Uri URI;
            // Relative or malformed strings fail here, before any cache access or network request.
            if (!Uri.TryCreate(url, UriKind.Absolute, out URI))
            {
                throw new RSSException(Resources.URLIsNotValid);
            }
            List<RSSPhoto> photos = null;
            // With SuppressFeedCache set, the cache is neither read here nor written at the end.
            if (!this.SuppressFeedCache)
            {
                photos = RSSPhotoCache.Find(url);
                if (photos != null)
                {
                    return photos;  // found in the cache so we are done here
                }
            }
            // effective_url is what is actually fetched for XML feeds, while url stays the cache
            // key and is what the host checks below test.
            string effective_url = url;
            if (Regex.IsMatch(url, @"https?:\/\/([^.]+).deviantart.com/(gallery)?/?([0-9]+)?")) {
                Match m = Regex.Match(url, @"https?:\/\/([^.]+).deviantart.com/(gallery)?/?([0-9]+)?");
                // The pattern has three groups, so a successful match always reports four
                // including the whole match. The backend host is excluded so a URL already
                // pointing at the backend feed is fetched unchanged.
                if (m.Success && m.Groups.Count == 4 && !String.IsNullOrEmpty(m.Groups[1].Value) && String.Compare(m.Groups[1].Value, "backend", StringComparison.InvariantCultureIgnoreCase) != 0) {
                    string search_string = m.Groups[1].Value;
                    if (!String.IsNullOrEmpty(m.Groups[3].Value)) {
                        search_string = search_string + "/" + m.Groups[3].Value;
                    }
                    effective_url = String.Format(CultureInfo.InvariantCulture, @"http://backend.deviantart.com/rss.xml?q=gallery:{0}&type=deviation", search_string);
                }
            }
            // Bing archive responses are XML lists of image elements rather than RSS, so they
            // bypass GetPhotos and its root-element checks.
            if (Regex.IsMatch(url, @"https?:\/\/www\.bing\.com\/HPImageArchive.aspx") || String.Compare(url, @"http://bit.ly/BingPhotoOfTheDay", true, CultureInfo.InvariantCulture) == 0)
            {
                XmlDocument doc = this.GetResponseAsXml(effective_url);
                photos = GetPhotosFromBingImageArchive(doc);
            }
            else if (Regex.IsMatch(url, @"https?:\/\/(www\.)?reddit.com\/"))
            {
                // Reddit listings are read as JSON: an .rss suffix is swapped for .json while any
                // query string is kept, and any other reddit URL is requested as given.
                string json_url = url;
                if (Regex.IsMatch(url, @"https?:\/\/(www\.)?reddit.com\/.+\.rss")) {
                    json_url = Regex.Replace(url, @"(https?:\/\/(www\.)?reddit.com\/.+)\.rss(.*)", @"$1.json$3");
                } else if (Regex.IsMatch(url, @"https?:\/\/(www\.)?reddit.com\/search\.rss\?")) {
                    json_url = Regex.Replace(url, @"(https?:\/\/(www\.)?reddit.com\/search)\.rss(\?.*)", @"$1.json$3");
                }
                // Built once so every malformed-response exit below throws the same message.
                string invalid_message = String.Format(CultureInfo.CurrentUICulture, Resources.InvalidResponse, _source);
                try
                {
                    object result_object;
                    // The request goes through GetResponse and the instance proxy; a body that is
                    // not valid JSON is reported as an invalid response instead of a parser
                    // exception.
                    if (!SimpleJson.TryDeserializeObject(WebConnection.ResponseToString(this.GetResponse(json_url)), out result_object))
                    {
                        throw new RSSException(invalid_message);
                    }
                    JsonObject result = result_object as JsonObject;
                    // The response must be an object with a non-null data member, which must in
                    // turn hold non-null children; each missing level throws the same
                    // RSSException.
                    if (result == null || !result.ContainsKey("data") || result["data"] == null)
                    {
                        throw new RSSException(invalid_message);
                    }
                    JsonObject data = result["data"] as JsonObject;
                    if (!data.ContainsKey("children") || data["children"] == null)
                    {
                        throw new RSSException(invalid_message);
                    }
                    JsonArray children = data["children"] as JsonArray;
                    photos = new List<RSSPhoto>();
                    // Each child is a listing entry whose data object carries the post fields;
                    // entries missing any of author, url, permalink, thumbnail or title are
                    // skipped without error.
                    foreach (JsonObject c in children)
                    {
                        if (c.ContainsKey("data") && c["data"] != null)
                        {
                            JsonObject child_data = c["data"] as JsonObject;
                            if (child_data.ContainsKey("author") && child_data["author"] != null &&
                                child_data.ContainsKey("url") && child_data["url"] != null &&
                                child_data.ContainsKey("permalink") && child_data["permalink"] != null &&
                                child_data.ContainsKey("thumbnail") && child_data["thumbnail"] != null &&
                                child_data.ContainsKey("title") && child_data["title"] != null)
                            {
                                // Width and Height of -1 mark an unknown size, LargeURL starts as
                                // the post's url, and PhotoURL is the permalink appended to the
                                // site root, so "/r/pics/comments/abc/x/" becomes a full reddit
                                // address.
                                RSSPhoto p = new RSSPhoto
                                {
                                    AuthorName = child_data["author"].ToString(),
                                    Height = -1,
                                    LargeURL = child_data["url"].ToString(),
                                    PhotoURL = "http://www.reddit.com" + child_data["permalink"].ToString(), 
                                    ThumbURL = child_data["thumbnail"].ToString(),
                                    Title = child_data["title"].ToString(),
                                    Width = -1
                                };
                                // A post is kept only if one of the two branches below finds an
                                // image; a post with neither imgur media nor a preview source is
                                // dropped even though its base fields are present.
                                bool add_it = false;
                                // Media takes precedence: whenever a media object exists the
                                // preview branch is not tried, even if the media turns out not to
                                // be from imgur.
                                if (child_data.ContainsKey("media") && child_data["media"] != null)
                                {
                                    JsonObject media_object = child_data["media"] as JsonObject;
                                    if (media_object.ContainsKey("type") && media_object["type"] != null && String.Compare(media_object["type"].ToString(), "imgur.com", StringComparison.OrdinalIgnoreCase) == 0 &&
                                        media_object.ContainsKey("oembed") && media_object["oembed"] != null)
                                    {
                                        JsonObject oembed_object = media_object["oembed"] as JsonObject;
                                        if (oembed_object.ContainsKey("thumbnail_url") && oembed_object["thumbnail_url"] != null &&
                                            oembed_object.ContainsKey("title") && oembed_object["title"] != null &&
                                            oembed_object.ContainsKey("author_name") && oembed_object["author_name"] != null)
                                        {
                                            // The oEmbed title, author and thumbnail_url replace
                                            // the post's values, and the thumbnail URL becomes the
                                            // large image.
                                            p.Title = oembed_object["title"].ToString();
                                            p.AuthorName = oembed_object["author_name"].ToString();
                                            p.LargeURL = oembed_object["thumbnail_url"].ToString();
                                            add_it = true;
                                            int width;
                                            // Size is kept only when both dimensions parse; if
                                            // width parses but height does not, width is set back
                                            // to -1, so the pair ends up either both known or both
                                            // -1.
                                            if (oembed_object.ContainsKey("thumbnail_width") && oembed_object["thumbnail_width"] != null &&
                                                oembed_object.ContainsKey("thumbnail_height") && oembed_object["thumbnail_height"] != null && int.TryParse(oembed_object["thumbnail_width"].ToString(), out width))
                                            {
                                                p.Width = width;
                                                int height;
                                                if (int.TryParse(oembed_object["thumbnail_height"].ToString(), out height))
                                                {
                                                    p.Height = height;
                                                }
                                                else
                                                {
                                                    p.Width = -1;
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (child_data.ContainsKey("preview") && child_data["preview"] != null)
                                {
                                    JsonObject preview_object = child_data["preview"] as JsonObject;
                                    if (preview_object.ContainsKey("images") && preview_object["images"] != null)
                                    {
                                        // Only the first preview image is used, and its size is
                                        // copied only if both width and height parse as integers.
                                        JsonArray image_array = preview_object["images"] as JsonArray;
                                        if (image_array.Count > 0)
                                        {
                                            JsonObject image_object = image_array[0] as JsonObject;
                                            if (image_object.ContainsKey("source") && image_object["source"] != null)
                                            {
                                                JsonObject source_object = image_object["source"] as JsonObject;
                                                if (source_object.ContainsKey("url") && source_object["url"] != null)
                                                {
                                                    // HtmlDecode turns entity-encoded characters in the
                                                    // preview URL, such as "&amp;", back into plain ones
                                                    // before the URL is stored. The same URL serves as
                                                    // the thumbnail.
                                                    p.LargeURL = HttpUtility.HtmlDecode(source_object["url"].ToString());
                                                    p.ThumbURL = p.LargeURL;
                                                    add_it = true;
                                                    int width;
                                                    int height;
                                                    if (source_object.ContainsKey("width") && source_object["width"] != null &&
                                                        source_object.ContainsKey("height") && source_object["height"] != null &&
                                                        int.TryParse(source_object["width"].ToString(), out width) &&
                                                        int.TryParse(source_object["height"].ToString(), out height))
                                                    {
                                                        p.Width = width;
                                                        p.Height = height;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                if (p.LargeURL.Contains("imgur.com") && !p.LargeURL.Contains(".jpg"))
                                {
                                    p.LargeURL = p.LargeURL + ".jpg";
                                }
                                if (add_it)
                                {
                                    photos.Add(p);
                                }
                            }
                        }
                    }
                }
                catch (WebConnectionException ex)
                {
                    // Connection failures while fetching or reading the JSON body are rethrown as
                    // RSSException, keeping the original as the inner exception.
                    throw new RSSException(ex.Message, ex);
                }
            }
            else
            {
                // Everything else is treated as an RSS or Atom document and routed by GetPhotos,
                // whose host checks use effective_url.
                XmlDocument doc = this.GetResponseAsXml(effective_url);
                photos = GetPhotos(doc, effective_url);
            }
            if (!this.SuppressFeedCache)
            {
                // The store uses the original url, so the lookup at the top finds it again even
                // when effective_url differed.
                RSSPhotoCache.Add(url, photos);  // add it to the cache so it will be there next time we look for it
            }
            return photos; // found it
        }

        /// <summary>
        /// We can set this property to true if we wish to suppress RSS feed caching
        /// </summary>
        public bool SuppressFeedCache
        {
            // When true, GetPhotosFromURL skips both the cache lookup and the cache store.
            get { return _suppress_cache; }
            set { _suppress_cache = value; }
        }

        /// <summary>
        /// Downloads a picture from the Feed
        /// </summary>
        /// <param name="photo">The photo whose picture is to be retrieved</param>
        /// <param name="size">The size of the picture to retrieve</param>
        static public Stream DownloadPicture(RSSPhoto photo, RSSPhotoSize size)
        {
            // Medium has no URL of its own and, like any unlisted size, uses LargeURL; only
            // Thumbnail uses ThumbURL.
            string url;
            switch (size)
            {
                case RSSPhotoSize.Large:
                    url = photo.LargeURL;
                    break;
                case RSSPhotoSize.Medium:
                    url = photo.LargeURL;
                    break;
                case RSSPhotoSize.Thumbnail:
                    url = photo.ThumbURL;
                    break;
                default:
                    url = photo.LargeURL;
                    break;
            }
            try
            {
                // NoCacheNoStore means the request is neither answered from the local HTTP cache
                // nor stored in it. No proxy is passed because this method is static and has no
                // instance proxy.
                HttpWebResponse response = WebConnection.MakeRequest(url, null, (req) => {
                    req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                });
                return WebConnection.ResponseToStream(response);
            }
            catch (WebConnectionException ex)
            {
                throw new RSSException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Dispose of this instance
        /// </summary>
        public void Dispose()
        {

        }

        #region Helpers
        /// <summary>
        /// This method executes an HTTP web request and parses the response
        /// into an Xml document.
        /// </summary>
        /// <param name="url">the URL that is our target</param>
        /// <returns>an Xml document object containing the response</returns>
        private XmlDocument GetResponseAsXml(string url)
        {
            // Fetches a URL and parses the body as XML, converting WebConnection failures into
            // RSSException. LoadXmlDoc raises RSSException when the text cannot be loaded.
            string response;
            XmlDocument doc;
            try
            {
                HttpWebResponse webResponse = this.GetResponse(url);
                // A response with one of these image content types is not read as text. A one-item
                // feed is built around the URL from the MediaRSSFeedOnTheFly template, so a direct
                // image link goes through the normal feed readers. HtmlEncode escapes characters
                // such as & in the URL so the template stays well-formed XML, turning a=1&b=2 into
                // a=1&amp;b=2.
                if (String.Compare(webResponse.ContentType, @"image/jpg", StringComparison.OrdinalIgnoreCase) == 0 ||
                    String.Compare(webResponse.ContentType, @"image/jpeg", StringComparison.OrdinalIgnoreCase) == 0 ||
                    String.Compare(webResponse.ContentType, @"image/gif", StringComparison.OrdinalIgnoreCase) == 0 ||
                    String.Compare(webResponse.ContentType, @"image/x-ms-bmp", StringComparison.OrdinalIgnoreCase) == 0 ||
                    String.Compare(webResponse.ContentType, @"image/png", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // No problem, create it on the fly
                    response = String.Format(CultureInfo.InvariantCulture, URLsAndKeys.MediaRSSFeedOnTheFly, HttpUtility.HtmlEncode(url));
                }
                else
                {
                    response = WebConnection.ResponseToString(webResponse);
                }
            }
            catch (WebConnectionException ex)
            {
                // GetResponse already converts its own connection errors, so this catch covers
                // failures raised while reading the body.
                throw new RSSException(ex.Message, ex);
            }
            doc = new XmlDocument();
            // With no resolver set, LoadXml does not fetch external DTDs or entities that the
            // document refers to.
            doc.XmlResolver = null;
            LoadXmlDoc(doc, response);
            return doc;
        }

        /// <summary>
        /// This method takes a url and returns the response as an HttpWebResponse object
        /// </summary>
        /// <param name="url">target url</param>
        /// <returns>the HttpWebResponse object that represents the response</returns>
        private HttpWebResponse GetResponse(string url)
        {
            // Requests through the instance proxy. If the final response URI lands on the Tumblr
            // privacy consent page, the same URL is requested once more with a crawler user agent,
            // and that second response is returned whatever it contains.
            HttpWebResponse response = null;
            try
            {
                response = WebConnection.MakeRequest(url, this._proxy);
                if (response.ResponseUri.ToString().StartsWith("https://www.tumblr.com/privacy/consent", StringComparison.OrdinalIgnoreCase))
                {
                    response = WebConnection.MakeRequest(url, this._proxy, (req) => {
                        req.UserAgent = "Mozilla/5.0 (compatible; Googlebot/2.1; +http://www.google.com/bot.html)";
                    });
                }
                return response;
            }
            catch (WebConnectionException ex)
            {
                throw new RSSException(ex.Message);
            }
        }

        /// <summary>
        /// validate and load the Xml document
        /// </summary>
        /// <param name="doc">instance of the XmlDocument</param>
        /// <param name="response">the text response presumably containing an Xml doc</param>
        private static void LoadXmlDoc(XmlDocument doc, string response)
        {
            // An XmlException means the text is not XML at all and gets its own message; any other
            // failure is wrapped in the formatted source-error message that names an RSS feed as
            // the source.
            try
            {
                doc.LoadXml(response);
            }
            catch (XmlException)
            {
                throw new RSSException(Resources.RSSFeedIsNotEvenXML);
            }
            catch (Exception ex)
            {
                throw new RSSException(String.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter, Environment.NewLine, ex.Message, Resources.AnRSSFeed));
            }
        }

        /// <summary>
        /// Add the namespaces to the XmlNamespaceManager for the XPath statements.
        /// </summary>
        /// <param name="doc"></param>
        private static XmlNamespaceManager AddNamespaces(XmlDocument doc)
        {
            // Builds the prefix map used by every XPath query in the feed readers. XPath matches
            // namespaces by exact URI, so the defaults are the known URIs with a trailing slash.
            // Each is replaced by the URI that the root element declares for media, photo or
            // content when that declaration contains the known URI. A feed declaring xmlns:media
            // without the slash therefore still has its media:content elements found.
            string media_ns = URLsAndKeys.MediaRSSNamespace + "/";
            string photo_ns = URLsAndKeys.PheedNamespace + "/";
            string content_ns = URLsAndKeys.ContentNamespace + "/";
            XmlNode rootnode = doc.DocumentElement;
            if (rootnode != null)
            {
                XmlAttribute media_ns_attribute = rootnode.Attributes["xmlns:media"];
                if (media_ns_attribute != null && !String.IsNullOrEmpty(media_ns_attribute.InnerText) &&
                    media_ns_attribute.Value.Contains(URLsAndKeys.MediaRSSNamespace))
                {
                    media_ns = media_ns_attribute.Value;
                }
                XmlAttribute photo_ns_attribute = rootnode.Attributes["xmlns:photo"];
                if (photo_ns_attribute != null && !String.IsNullOrEmpty(photo_ns_attribute.InnerText) &&
                    photo_ns_attribute.Value.Contains(URLsAndKeys.PheedNamespace))
                {
                    photo_ns = photo_ns_attribute.InnerText;
                }
                XmlAttribute content_ns_attribute = rootnode.Attributes["xmlns:content"];
                if (content_ns_attribute != null && !String.IsNullOrEmpty(content_ns_attribute.InnerText) &&
                    content_ns_attribute.Value.Contains(URLsAndKeys.ContentNamespace))
                {
                    content_ns = content_ns_attribute.InnerText;
                }
            }
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("media", media_ns);
            // The feed's photo namespace is registered under the pheed prefix that the queries
            // use. dc always gets the fixed namespace because the root's declaration is not
            // consulted for it.
            nsmgr.AddNamespace("pheed", photo_ns);
            nsmgr.AddNamespace("dc", URLsAndKeys.DCNamespace);
            nsmgr.AddNamespace("content", content_ns);
            return nsmgr;
        }

        /// <summary>
        /// We've got an Xml doc, make sure it's an RSS feed and if not, return the error as the string.
        /// </summary>
        /// <param name="doc">the instance of the XmlDocument</param>
        /// <returns>the error as a string or an empty string if all good :)</returns>
        private static string CheckForFeedErrors(XmlDocument doc)
        {
            // Returns an empty string when the root element is named rss in any case, or is an
            // Atom feed root that IsGoogleAtomPhotoFeed accepts. An Atom feed without the Google
            // photo namespace returns the unsupported-Atom message. Anything else, including a
            // document with no root, returns the not-an-RSS-feed message. Only the root is
            // examined, so an rss root without a channel still passes.
            XmlNode rootnode = doc.DocumentElement;
            if (rootnode == null || String.Compare(rootnode.Name, "rss", StringComparison.OrdinalIgnoreCase) != 0)
            {
                rootnode = doc.DocumentElement;
                if (rootnode != null && String.Compare(rootnode.Name, "feed", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    XmlAttribute xmlns = rootnode.Attributes["xmlns"];
                    if (xmlns != null && xmlns.Value.Contains(URLsAndKeys.AtomNamespace))
                    {
                        if (IsGoogleAtomPhotoFeed(doc))
                        {
                            return string.Empty;
                        }
                        else
                        {
                            return Resources.AtomFeedAndNotSupported;
                        }
                    }
                }
                return Resources.NotAnRSSFeed;
            }
            return string.Empty;
        }

        /// <summary>
        /// True when the channel/generator text starts with Tumblr, ignoring case. It is reached
        /// only after CheckForFeedErrors has confirmed that a root element exists.
        /// </summary>
        private static bool IsTumblrFeed(XmlDocument doc)
        {
            XmlNode node = doc.DocumentElement.SelectSingleNode("channel/generator");
            if (node != null && node.InnerText.StartsWith(@"Tumblr", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for a root named feed whose xmlns contains the Atom namespace and which also
        /// declares xmlns:gphoto containing the Google photo namespace; an rss root always gives
        /// false. Both checks are Contains tests, so longer URIs holding those strings pass as
        /// well.
        /// </summary>
        private static bool IsGoogleAtomPhotoFeed(XmlDocument doc)
        {
            XmlNode rootnode = doc.DocumentElement;
            if (rootnode == null || String.Compare(rootnode.Name, "rss", StringComparison.OrdinalIgnoreCase) != 0)
            {
                rootnode = doc.DocumentElement;
                if (rootnode != null && String.Compare(rootnode.Name, "feed", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    XmlAttribute xmlns = rootnode.Attributes["xmlns"];
                    if (xmlns != null && xmlns.Value.Contains(URLsAndKeys.AtomNamespace))
                    {
                        XmlAttribute gphoto = rootnode.Attributes["xmlns:gphoto"];
                        if (gphoto != null && gphoto.Value.Contains(URLsAndKeys.GooglePhotoNamespace))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Gets an enumerated list of RSSPhotos that we will be able to use.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static List<RSSPhoto> GetPhotos(XmlDocument doc, string url)
        {
            // Throws before any parsing when the root check fails. The first matching branch below
            // wins: Google Atom, then Tumblr generator or pixdaus host, then the 500px host, then
            // the artstation host. Plain MediaRSS handles everything else, and all host tests run
            // against the URL actually fetched.
            string feedErrors = CheckForFeedErrors(doc);   // This line returns a string based on the errors found.
            if (!String.IsNullOrEmpty(feedErrors))
            {
                throw new RSSException(feedErrors);
            }
            List<RSSPhoto> photos = new List<RSSPhoto>();
            if (IsGoogleAtomPhotoFeed(doc))
            {
                photos.AddRange(GetPhotosFromGoogleAtomFeed(doc));
            }
            else if (IsTumblrFeed(doc) || Regex.IsMatch(url, @"https?:\/\/(www\.)?pixdaus.com"))
            {
                photos.AddRange(GetPhotosFromTumblrFeed(doc));
            }
            else if (Regex.IsMatch(url, @"https?:\/\/(www\.)?500px.com"))
            {
                // For 500px the MediaRSS reader runs first. Only when it finds nothing are
                // description images scraped instead, and the author is cleared because that
                // reader fills it with the channel title.
                List<RSSPhoto> result = GetPhotosFromMediaRSSFeed(doc, url);
                if (result.Count == 0)
                {
                    // https://stackoverflow.com/questions/25900726/500pxs-oembed-api-returns-access-denied-error
                    result = GetPhotosFromTumblrFeed(doc);
                    foreach (var p in result)
                    {
                        p.AuthorName = string.Empty;
                    }
                }
                photos.AddRange(result);
            }
            else if (Regex.IsMatch(url, @"https?:\/\/(www\.)?artstation.com"))
            {
                photos.AddRange(GetPhotosFromArtstationFeed(doc));
            }
            else // basic MediaRSS or RSS feed
            {
                photos.AddRange(GetPhotosFromMediaRSSFeed(doc, url));
            }
            return photos;
        }

        /// <summary>
        /// Delegates to Picasa.GetPhotos with an empty second argument and copies each result's
        /// author, size, URLs and title into a new RSSPhoto; no PubDate is carried over.
        /// </summary>
        private static List<RSSPhoto> GetPhotosFromGoogleAtomFeed(XmlDocument doc)
        {
            List<RSSPhoto> photos = new List<RSSPhoto>();
            List<PicasaPhoto> picasaPhotos = Picasa.GetPhotos(doc, string.Empty);
            picasaPhotos.ForEach(delegate(PicasaPhoto photo)
            {
                photos.Add(new RSSPhoto
                {
                    AuthorName = photo.AuthorName,
                    Height = photo.Height,
                    LargeURL = photo.LargeURL,
                    PhotoURL = photo.PhotoURL,
                    ThumbURL = photo.ThumbURL,
                    Title = photo.Title,
                    Width = photo.Width
                });
            });
            return photos;
        }

        /// <summary>
        /// Each item's description is HTML held as text. The src of every img tag in it is
        /// collected, and the first becomes both the large and thumbnail URL with size -1. Items
        /// without a description or without any img src are skipped, and the channel title is the
        /// author for every item. Example: &lt;p&gt;&lt;img src="a.jpg"&gt;&lt;/p&gt;&lt;img
        /// src="b.jpg"&gt; yields a.jpg.
        /// </summary>
        private static List<RSSPhoto> GetPhotosFromTumblrFeed(XmlDocument doc)
        {
            List<RSSPhoto> photos = new List<RSSPhoto>();
            XmlNamespaceManager nsmgr = AddNamespaces(doc);
            string title = string.Empty;
            XmlNode titlenode = doc.DocumentElement.SelectSingleNode("channel/title", nsmgr);
            if (titlenode != null)
            {
                title = titlenode.InnerText.Trim();
            }
            XmlNodeList items = doc.DocumentElement.SelectNodes("channel/item", nsmgr);
            foreach (XmlNode node in items)
            {
                RSSPhoto photo = new RSSPhoto();
                photo.Title = GetTitleForItem(node, nsmgr);
                photo.AuthorName = title;
                photo.PhotoURL = node.SelectSingleNode("link", nsmgr).InnerText.Trim();
                XmlNode description = node.SelectSingleNode("description", nsmgr);
                if (description != null)
                {
                    string desc = description.InnerText.Trim();
                    List<string> resources = new List<string>();
                    // Regex.Match returns an unsuccessful match with an empty Value rather than
                    // null, so the empty-Value test is what ends the loop.
                    for (Match m = Regex.Match(desc, "<img[^>]+>"); m != null && m.Value.Length > 0; m = m.NextMatch())
                    {
                        Match m2 = Regex.Match(m.Value, "src=\"([^\"]*)\"");
                        if (m2.Success && m2.Groups.Count >= 2)
                        {
                            resources.Add(m2.Groups[1].Value);
                        }
                    }
                    if (resources.Count > 0)
                    {
                        photo.LargeURL = resources[0];  // Just take the first one
                        photo.ThumbURL = resources[0];
                        photo.Width = -1;
                        photo.Height = -1;
                        photos.Add(photo);
                    }
                }
            }
            return photos;
        }

        private static List<RSSPhoto> GetPhotosFromUHDWallpapersFeed(XmlDocument doc)
        {
            List<RSSPhoto> photos = new List<RSSPhoto>();
            XmlNamespaceManager nsmgr = AddNamespaces(doc);
            return photos;
        }

        /// <summary>
        /// Works like the Tumblr reader but reads content:encoded through the content prefix from
        /// AddNamespaces. It also passes over img tags marked as emoji, so an inline emoji is not
        /// taken as the item's picture.
        /// </summary>
        private static List<RSSPhoto> GetPhotosFromArtstationFeed(XmlDocument doc)
        {
            List<RSSPhoto> photos = new List<RSSPhoto>();
            XmlNamespaceManager nsmgr = AddNamespaces(doc);
            string title = string.Empty;
            XmlNode titlenode = doc.DocumentElement.SelectSingleNode("channel/title", nsmgr);
            if (titlenode != null)
            {
                title = titlenode.InnerText.Trim();
            }
            XmlNodeList items = doc.DocumentElement.SelectNodes("channel/item", nsmgr);
            foreach (XmlNode node in items)
            {
                RSSPhoto photo = new RSSPhoto();
                photo.Title = GetTitleForItem(node, nsmgr);
                photo.AuthorName = title;
                photo.PhotoURL = node.SelectSingleNode("link", nsmgr).InnerText.Trim();
                XmlNode description = node.SelectSingleNode("content:encoded", nsmgr);
                if (description != null)
                {
                    string desc = description.InnerText.Trim();
                    List<string> resources = new List<string>();
                    for (Match m = Regex.Match(desc, "<img[^>]+>"); m != null && m.Value.Length > 0; m = m.NextMatch())
                    {
                        // The test looks for the exact double-quoted text class="emoji", so a tag
                        // listing other classes alongside it, or using single quotes, is not
                        // treated as emoji.
                        Match m_emoji = Regex.Match(m.Value, @"class=\""emoji\""");
                        if (!m_emoji.Success || m_emoji.Groups.Count < 1)
                        {
                            Match m2 = Regex.Match(m.Value, "src=\"([^\"]*)\"");
                            if (m2.Success && m2.Groups.Count >= 2)
                            {
                                resources.Add(m2.Groups[1].Value);
                            }
                        }
                    }
                    if (resources.Count > 0)
                    {
                        photo.LargeURL = resources[0];  // Just take the first one
                        photo.ThumbURL = resources[0];
                        photo.Width = -1;
                        photo.Height = -1;
                        photos.Add(photo);
                    }
                }
            }
            return photos;
        }

        /// <summary>
        /// Bing Image Archive feeds are just lists of images.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static List<RSSPhoto> GetPhotosFromBingImageArchive(XmlDocument doc)
        {
            List<RSSPhoto> photos = new List<RSSPhoto>();
            XmlNamespaceManager nsmgr = AddNamespaces(doc);
            XmlNodeList nodes = doc.DocumentElement.SelectNodes(@"image", nsmgr);
            foreach (XmlNode node in nodes)
            {
                XmlNode urlnode = node.SelectSingleNode("url", nsmgr);
                XmlNode copyrightnode = node.SelectSingleNode("copyright", nsmgr);
                XmlNode copyrightlinknode = node.SelectSingleNode("copyrightlink", nsmgr);
                if (urlnode != null && copyrightnode != null && copyrightlinknode != null)
                {
                    RSSPhoto photo = new RSSPhoto
                    {
                        Title = copyrightnode.InnerText,
                        LargeURL = String.Format(CultureInfo.InvariantCulture, URLsAndKeys.BingRootURL, urlnode.InnerText),
                        ThumbURL = String.Format(CultureInfo.InvariantCulture, URLsAndKeys.BingRootURL, urlnode.InnerText),
                        PhotoURL = copyrightlinknode.InnerText,
                        Width = -1,
                        Height = -1
                    };
                    photos.Add(photo);
                }
            }
            return photos;
        }

        /// <summary>
        /// Get photos from a MediaRSS feed.  Just in case, we'll consider the possibility that the RSS
        /// feed does not contain the media namespaces.  It could be a basic feed with images included.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static List<RSSPhoto> GetPhotosFromMediaRSSFeed(XmlDocument doc, string url)
        {
            // Per channel item, finds the image in media:content, directly or inside media:group,
            // walks its sibling variants for a bigger one, and fills in size, date and the
            // smallest sized thumbnail. Items with no usable media element fall back to their
            // link, which PostProcessNonMediaRSS may refine or reject; items fitting neither path
            // are skipped.
            List<RSSPhoto> photos = new List<RSSPhoto>();
            XmlNamespaceManager nsmgr = AddNamespaces(doc);
            XmlNodeList items = doc.DocumentElement.SelectNodes("channel/item", nsmgr);
            foreach (XmlNode node in items)
            {
                // Try to get the midsized photo for the article.  Must be medium=image.  sometimes it's type=image
                string media_type = @"media:content";
                // media:group is consulted only when the item has no direct media:content child at
                // all.
                if (node.SelectSingleNode(media_type, nsmgr) == null)
                {
                    media_type = @"media:group/media:content";
                }
                // A chosen element must carry a non-empty url attribute; medium='image' is tried
                // first, then any type beginning with image, such as type='image/jpeg'.
                XmlNode content = node.SelectSingleNode(media_type + "[@medium='image']", nsmgr);
                if (content == null || content.Attributes["url"] == null || String.IsNullOrEmpty(content.Attributes["url"].InnerText))
                {
                    content = node.SelectSingleNode(media_type + "[starts-with(@type,'image')]", nsmgr);
                }
                // If we still can't find the image, it could be because it's a custom feed (like "stock.adobe.com/Rss/Images/Keyword/534379f2").
                if (content == null || content.Attributes["url"] == null || String.IsNullOrEmpty(content.Attributes["url"].InnerText))
                {
                    // Check if the "link" tag has an image type.
                    XmlNode link = node.SelectSingleNode("link", nsmgr);
                    // The link is taken as the image only when the item shows a picture hint: an
                    // enclosure, a pheed:imgsrc, a link ending in one of the listed extensions,
                    // any media:content child even one rejected above, or a feed from the
                    // uhdwallpapers host.
                    if (link != null && (node.SelectSingleNode("enclosure", nsmgr) != null || node.SelectSingleNode("pheed:imgsrc", nsmgr) != null || Regex.Match(link.InnerText, @"^http[s]?:\/\/.+\.((jpg)|(JPG)|(jpeg)|(png)|(PNG)|(gif)|(GIF))$").Success || node.SelectSingleNode("media:content", nsmgr) != null
                        || Regex.IsMatch(url, @"https?:\/\/(www\.)?uhdwallpapers.org")))  // https://uhdwallpapers.org/
                    {
                        RSSPhoto photo = new RSSPhoto();
                        photo.Title = GetTitleForItem(node, nsmgr);
                        photo.AuthorName = GetAuthorNameForItem(node, nsmgr);
                        photo.LargeURL = link.InnerText;
                        photo.ThumbURL = link.InnerText;
                        photo.PhotoURL = link.InnerText;
                        photo.Width = -1;
                        photo.Height = -1;
                        // A false return drops the item, and continue moves on to the next one.
                        if (!PostProcessNonMediaRSS(url, photo, node, nsmgr)) {
                            continue;
                        }
                        photos.Add(photo);
                        continue;
                    }
                    continue;
                }
                // Missing or non-numeric sizes become -1, so for any positive threshold a
                // size-less element never stops the sibling walk early.
                int this_width = GetDimension(content, "width", -1);
                int this_height = GetDimension(content, "height", -1);
                XmlNode c = content;
                // Walks forward over the following siblings and stops once either dimension
                // reaches rss_this_dimension_is_big_enough. Example with a threshold of 1000:
                // 640x480 followed by 1280x960 switches to the second, then stops on the next pass
                // because 1280 is at least 1000.
                while (c.NextSibling != null)
                {
                    if (this_width >= Globals.Settings.rss_this_dimension_is_big_enough || this_height >=
                        Globals.Settings.rss_this_dimension_is_big_enough)
                    {
                        break;
                    }
                    c = c.NextSibling;
                    // Compares the qualified name as written in the feed, so only siblings written
                    // with the media: prefix are candidates; other nodes, text nodes included, are
                    // stepped over.
                    if (String.Compare(c.Name, @"media:content", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (Globals.Settings.rss_when_unsure_pick_first_image_in_feed)
                        {
                            // In this mode a sibling must be strictly larger in both dimensions.
                            // Its missing sizes read as -2, so even when the current candidate has
                            // none (-1) a size-less sibling cannot replace it and the first image
                            // is kept.
                            int width = GetDimension(c, @"width", -2);      // Yes -2.  Basically -1 isn't good enough to beat -2.
                            int height = GetDimension(c, @"height", -2);
                            if (width > this_width && height > this_height)
                            {
                                this_width = width;
                                this_height = height;
                                content = c;
                            }
                        }
                        else
                        {
                            // In this mode ties win: a sibling with sizes equal to or above the
                            // current ones replaces it. When neither has sizes (-1 against -1),
                            // each later sibling replaces the last and the final one is chosen.
                            int width = GetDimension(c, @"width", -1);              // Defaults to -1, thus not overriding the settings above
                            int height = GetDimension(c, @"height", -1);
                            if (width >= this_width && height >= this_height)
                            {
                                this_width = width;
                                this_height = height;
                                content = c;
                            }
                        }
                    }
                }
                RSSPhoto result = new RSSPhoto();
                result.AuthorName = GetAuthorNameForItem(node, nsmgr);
                result.Title = GetTitleForItem(node, nsmgr);
                // Size is read again from the chosen element rather than taken from the walk's
                // variables.
                result.Width = GetDimension(content, "width", -1);
                result.Height = GetDimension(content, "height", -1);
                result.PhotoURL = node.SelectSingleNode(@"link", nsmgr).InnerText;

                result.LargeURL = content.Attributes["url"].InnerText;
                DateTime pubDate;
                // The date is parsed with the current culture; an absent or unparsable pubDate
                // leaves PubDate untouched.
                if (node.SelectSingleNode("pubDate", nsmgr) != null && DateTime.TryParse(node.SelectSingleNode("pubDate", nsmgr).InnerText, out pubDate))
                {
                    result.PubDate = pubDate;
                }
                XmlNodeList thumbnails = node.SelectNodes("media:thumbnail", nsmgr);
                List<RSSThumbnail> thumbs = new List<RSSThumbnail>();
                // Thumbnails without a positive width and height are ignored entirely.
                foreach (XmlNode thumb in thumbnails)
                {
                    int width = GetDimension(thumb, "width", -1);
                    int height = GetDimension(thumb, "height", -1);
                    if (width > 0 && height > 0)
                    {
                        thumbs.Add(new RSSThumbnail(thumb.Attributes["url"].InnerText, width, height));
                    }
                }
                // Sort the thumbnails by area, use the first one and remove it from the list
                thumbs.Sort(RSSThumbnail.ThumbnailSorter);
                thumbs.Reverse();  // Ascending by area, so the smallest comes first.
                // The full image is the fallback when no sized thumbnail exists. Example:
                // thumbnails of 75x75 (area 5625) and 240x180 (area 43200) sort to 240x180 first
                // and reverse to 75x75 first, so 75x75 becomes ThumbURL.
                result.ThumbURL = result.LargeURL;
                if (thumbs.Count > 0)
                {
                    result.ThumbURL = thumbs[0].URL;
                    thumbs.RemoveAt(0);
                }
                photos.Add(result);
            }
            return photos;
        }

        /// <summary>
        /// Adjusts a photo built from an item's link for feeds that carry the real image elsewhere,
        /// returning false to drop the item. Branches are tried in order by feed URL or item
        /// content and the first that applies decides. When none applies, the link-based URLs are
        /// kept and true is returned.
        /// </summary>
        private static bool PostProcessNonMediaRSS(string url, RSSPhoto cutdown_photo, XmlNode node, XmlNamespaceManager nsmgr) {
            // The description is HTML-decoded first and its first quoted src value becomes both
            // URLs; with no match the link-based URLs stay.
            if (url.Contains(@"skydrive.live.com/feed.aspx/")) {
                XmlNode desc = node.SelectSingleNode("description", nsmgr);
                if (desc != null && !string.IsNullOrEmpty(desc.InnerText)) {
                    string desc_decoded = System.Web.HttpUtility.HtmlDecode(desc.InnerText);
                    Match m = Regex.Match(desc_decoded, @"src=""([^""]+)""");
                    if (m.Success) {
                        string resource = m.Result("${1}");
                        cutdown_photo.LargeURL = resource;
                        cutdown_photo.ThumbURL = resource;
                    }
                }
            } else if (url.Contains(@"fotocommunity.com/rss") || url.Contains(@"fotocommunity.de/rss") || url.Contains(@"fotocommunity.it/rss") || url.Contains(@"fotocommunity.es/rss")) {
                // These feeds must supply media:content with a url or the item is dropped; a
                // media:thumbnail with a url then overrides the thumbnail.
                XmlNode media_content = node.SelectSingleNode("media:content", nsmgr);
                if (media_content != null && media_content.Attributes["url"] != null) {
                    cutdown_photo.LargeURL = media_content.Attributes["url"].InnerText;
                    cutdown_photo.ThumbURL = cutdown_photo.LargeURL;
                    XmlNode media_thumbnail = node.SelectSingleNode("media:thumbnail", nsmgr);
                    if (media_thumbnail != null && media_thumbnail.Attributes["url"] != null) {
                        cutdown_photo.ThumbURL = media_thumbnail.Attributes["url"].InnerText;
                    }
                } else {
                    return false;
                }
            } else if (node.SelectSingleNode("pheed:imgsrc", nsmgr) != null) {
                // The trimmed pheed:imgsrc text becomes the large image, and empty text drops the
                // item. A non-empty pheed:thumbnail supplies the thumbnail; otherwise the large
                // URL is reused.
                cutdown_photo.LargeURL = node.SelectSingleNode("pheed:imgsrc", nsmgr).InnerText.Trim();
                if (string.IsNullOrEmpty(cutdown_photo.LargeURL)) {
                    return false;
                }
                if (node.SelectSingleNode("pheed:thumbnail", nsmgr) != null && !string.IsNullOrEmpty(node.SelectSingleNode("pheed:thumbnail", nsmgr).InnerText)) {
                    cutdown_photo.ThumbURL = node.SelectSingleNode("pheed:thumbnail", nsmgr).InnerText.Trim();
                } else {
                    cutdown_photo.ThumbURL = cutdown_photo.LargeURL;
                }
            } else if (node.SelectSingleNode("enclosure", nsmgr) != null) {
                XmlNode encnode = node.SelectSingleNode("enclosure", nsmgr);
                XmlNode encurl = encnode.Attributes["url"];
                XmlNode enctype = encnode.Attributes["type"];
                // Only an enclosure with a url and a type equal to image/jpeg, ignoring case, is
                // accepted; any other type, image/png included, drops the item.
                if (encurl != null && enctype != null && String.Compare(enctype.InnerText, @"image/jpeg", true, CultureInfo.InvariantCulture) == 0) {
                    cutdown_photo.LargeURL = encurl.InnerText;
                    cutdown_photo.ThumbURL = encurl.InnerText;
                } else {
                    return false;
                }
            } else if (Regex.IsMatch(url, @"https?:\/\/(www\.)?uhdwallpapers.org")) {
                // hackety hack, fix the url structure
                string link = cutdown_photo.LargeURL;
                cutdown_photo.LargeURL = String.Format(CultureInfo.InvariantCulture, @"{0}1920x1080/", link.Replace(@"/wallpaper/", @"/download/"));
                cutdown_photo.ThumbURL = String.Format(CultureInfo.InvariantCulture, @"{0}1280x720/", link.Replace(@"/wallpaper/", @"/download/"));
            }
            return true;
        }

        /// <summary>
        /// Returns the attribute as an integer, or default_value when it is absent, empty or not a
        /// plain integer, so width="800px" gives the default. Callers pass -1 or -2 to control how
        /// size comparisons treat unknown sizes.
        /// </summary>
        private static int GetDimension(XmlNode content, string attribute, int default_value) {
            int result;
            if (content.Attributes[attribute] == null ||
                String.IsNullOrEmpty(content.Attributes[attribute].InnerText) ||
                !Int32.TryParse(content.Attributes[attribute].InnerText, out result))
            {
                return default_value;
            }
            return result;
        }

        /// <summary>
        /// Get the caption/title of the photo.  First, try to get it from the media:title element.
        /// If the media:title element is not there, then go with the title element.
        /// </summary>
        /// <param name="node">the current node</param>
        /// <param name="nsmgr">namespace manager for XPath expressions</param>
        /// <returns>the caption or title of the image or an empty string</returns>
        private static string GetTitleForItem(XmlNode node, XmlNamespaceManager nsmgr)
        {
            // Returns the trimmed media:title when it has text, otherwise the trimmed title,
            // otherwise an empty string.
            if (node.SelectSingleNode("media:title", nsmgr) != null && !String.IsNullOrEmpty(node.SelectSingleNode("media:title", nsmgr).InnerText))
            {
                return node.SelectSingleNode("media:title", nsmgr).InnerText.Trim();
            }
            if (node.SelectSingleNode("title", nsmgr) != null && !String.IsNullOrEmpty(node.SelectSingleNode("title", nsmgr).InnerText))
            {
                return node.SelectSingleNode("title", nsmgr).InnerText.Trim();
            }
            return String.Empty;
        }

        /// <summary>
        /// Look for the author's name in media:credit, and then fall back to dc:creator and
        /// then author.  If we don't get anything, nobody is guilty.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nsmgr"></param>
        /// <returns></returns>
        private static string GetAuthorNameForItem(XmlNode node, XmlNamespaceManager nsmgr)
        {
            XmlNodeList media_credits = node.SelectNodes("media:credit", nsmgr);
            foreach (XmlNode media_credit in media_credits)
            {
                string credit = media_credit.InnerText;
                if (!String.IsNullOrEmpty(credit) && !Regex.Match(credit, @"^http[s]?:\/\/").Success)
                {
                    return credit.Trim();
                }
            }
            XmlNode creator = node.SelectSingleNode("dc:creator", nsmgr);
            if (creator != null)
            {
                return creator.InnerText.Trim();
            }
            XmlNode author = node.SelectSingleNode("author", nsmgr);
            if (author != null)
            {
                return author.InnerText;
            }
            return String.Empty;
        }

        /// <summary>
        /// Holds one media:thumbnail candidate with a positive size, used only to pick the smallest
        /// thumbnail for an item.
        /// </summary>
        private class RSSThumbnail
        {
            public string URL;
            public int Width;
            public int Height;

            public RSSThumbnail(string url, int width, int height)
            {
                this.URL = url;
                this.Width = width;
                this.Height = height;
            }
            /// <summary>
            /// Sorts descending 
            /// </summary>
            /// <param name="lhs"></param>
            /// <param name="rhs"></param>
            /// <returns></returns>
            public static int ThumbnailSorter(RSSThumbnail lhs, RSSThumbnail rhs)
            {
                // Orders by area, larger first: negative when lhs is larger, positive when it is
                // smaller, zero on equal areas. Example: 100x50 (area 5000) against 60x60 (area
                // 3600) returns -1.
                int l_area = lhs.Width * lhs.Height;
                int r_area = rhs.Width * rhs.Height;
                if (l_area > r_area)
                    return -1;
                if (l_area < r_area)
                    return 1;
                return 0;
            }
        }
        #endregion
    }
}
