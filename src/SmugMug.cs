/*
 * Talks to SmugMug's OAuth endpoints and v2 REST API. The two OAuth calls obtain a request token
 * and then an access token, which is stored in SmugMugOAuthInfo. A SmugMug instance built with
 * that info signs every later API request. Every read goes through GetResponse, which splits a
 * relative API path into path and query, signs and sends it, and returns the JSON text. Each
 * caller then deserializes that text, passes it to CheckResponse and walks the "Response" object,
 * and listing calls follow "Pages.NextPage" until it is absent. Album photo lists are read from
 * and stored in SmugMugPhotoCache.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;

namespace BackgroundSwitcher
{
	/// <summary>
	/// Holds the access token pair a SmugMug instance signs with, plus the account's name and
	/// nickname; GetAlbums falls back to Nickname when no nickname is passed.
	/// </summary>
	public class SmugMugOAuthInfo : XmlBase
	{
		public string Token;
		public string TokenSecret;
		public string Name;
		public string Nickname;

		public SmugMugOAuthInfo() { }

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public SmugMugOAuthInfo(SmugMugOAuthInfo rhs)
		{
			Token = rhs.Token;
			TokenSecret = rhs.TokenSecret;
			Name = rhs.Name;
			Nickname = rhs.Nickname;
		}

		/// <summary>
		/// Verifies that either token or tokenSecret are blank or null.  Both can not be empty to
		/// successfully make a call.
		/// </summary>
		/// <returns></returns>
		public bool IsEmpty()
		{
			// Returns true when either value counts as empty to Utilities.IsStringEmpty, so
			// requests are signed only when both are present; GetResponse and
			// DownloadPictureToStream send no Authorization header otherwise.
			return (Utilities.IsStringEmpty(Token) ||
				Utilities.IsStringEmpty(TokenSecret));
		}
	}

	/// <summary>
	/// The OAuth methods need no stored token. All other public calls sign with _oauth_info when it
	/// is non-empty and send unsigned requests otherwise, always through the proxy given at
	/// construction.
	/// </summary>
	public class SmugMug : OauthBase, IDisposable
    {
        private const string _source = "SmugMug";
        private const int _connection_timeout = 15000; //15 seconds

        /// <summary>
        /// Null when built with the parameterless constructor, in which case API requests go
        /// unsigned.
        /// </summary>
        private SmugMugOAuthInfo _oauth_info = null;
        private IWebProxy _proxy = null;

        public SmugMug() { }

        public SmugMug(SmugMugOAuthInfo auth, IWebProxy proxy = null)
        {
            _oauth_info = auth;
            _proxy = proxy;
        }

        public static string Source
        {
            get { return _source; }
        }

        protected override string ConsumerSecret
        {
            get { return URLsAndKeys.SmugMugSecret; }
        }

        protected override string ConsumerKey
        {
            get { return URLsAndKeys.SmugMugAPIKey; }
        }

        /// <summary>
        /// Nothing to release, so this does nothing.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// First OAuth step: requests a temporary token, signed with the consumer credentials only
        /// and carrying the callback URL. It returns the token as First and its secret as Second,
        /// and OAuthGetAccess needs both later.
        /// </summary>
        public Pair<string, string> OAuthGetLoginTokens()
        {
            string url = URLsAndKeys.SmugMugOAuthRequestTokenURL;
            var parameters = OAuthGetBasicParameters();
            parameters.Add("oauth_callback", URLsAndKeys.SmugMugCallbackURL);
            string signature = OAuthCalculateSignature("GET", url, parameters, null); //there are no accesors, so no access token.
            // The signature is computed before it is added, so it does not cover itself; the whole
            // set is then sent in the Authorization header rather than in the query.
            parameters.Add("oauth_signature", signature);

            try
            {
                HttpWebResponse response = WebConnection
                    .MakeRequest(url, _proxy, (req) =>
                    {
                        req.Headers.Add("Authorization", OAuthCalculateAuthHeader(parameters));
                    });
                {
                    var query = WebConnection.ResponseToString(response);

                    string token = string.Empty;
                    string tokenSecret = string.Empty;

                    //request token is returned as params in a query.
                    Dictionary<string, string> values = Utilities.GetParametersFromQuery(query, true);
                    if (values.ContainsKey("oauth_token"))
                        token = values["oauth_token"];
                    if (values.ContainsKey("oauth_token_secret"))
                        tokenSecret = values["oauth_token_secret"];

                    // A missing secret is allowed and returned as an empty string, but a missing
                    // token is treated as a failed request.
                    if (string.IsNullOrEmpty(token))
                        throw new SmugMugException(string.Format(CultureInfo.CurrentCulture, 
							Resources.FlickrError, "Missing oauth_token"));  //should never happen, but just in case.

                    return new Pair<string, string>(token, tokenSecret);
                }
            }
            catch (WebConnectionException e)
            {
                // Connection failures are rethrown as SmugMugException carrying the underlying
                // message.
                throw new SmugMugException(string.Format(CultureInfo.CurrentCulture,
					Resources.FlickrError, e.Message));
            }
        }

        /// <summary>
        /// Second OAuth step: exchanges the request token and the user's verifier for an access
        /// token, signing with the request token's secret. Name and Nickname are left unset in the
        /// returned info.
        /// </summary>
        public SmugMugOAuthInfo OAuthGetAccess(string oauth_token, string secret, string verifier)
        {
            string url = URLsAndKeys.SmugMugOAuthAccessTokenURL;
            var parameters = OAuthGetBasicParameters();
            parameters.Add("oauth_verifier", verifier);
            parameters.Add("oauth_token", oauth_token);
            string signature = OAuthCalculateSignature("GET", url, parameters, secret);
            parameters.Add("oauth_signature", signature);

            try
            {
                HttpWebResponse response = WebConnection
                    .MakeRequest(url, _proxy, (req) =>
                        {
                            req.Headers.Add("Authorization", OAuthCalculateAuthHeader(parameters));
                        });
                {
                    var query = WebConnection.ResponseToString(response);
                    // NameValueCollection yields null for missing keys, so the returned info can
                    // be empty; IsEmpty detects that.
                    var nvc = HttpUtility.ParseQueryString(query);

                    return new SmugMugOAuthInfo
                    {
                        Token = nvc["oauth_token"],
                        TokenSecret = nvc["oauth_token_secret"]
                    };
                }
            }
            catch (WebConnectionException e)
            {
                throw new SmugMugException(string.Format(CultureInfo.CurrentCulture, 
					Resources.FlickrError, e.Message));
            }
        }

		/// <summary>
		/// Gets the current users root node.
		/// </summary>
		public Triple<string, string, string> GetUserInfo(string nickname = "")
        {
            try
            {
				Object serialized;
				// Example: nickname "" gives "/api/v2!authuser?..." for the token's own account,
				// while nickname "abc" gives "/api/v2/user/abc?...". The filter keeps only Name,
				// NickName and the Node URI.
				string uri = string.Format(CultureInfo.InvariantCulture, "/api/v2{0}?_filter=Name,NickName&_verbosity=1&_filteruri=Node", 
					string.IsNullOrEmpty(nickname) ? "!authuser" : "/user/" + nickname);
				string response = GetResponse(uri);
				if (!SimpleJson.TryDeserializeObject(response, out serialized))
				{
					throw new SmugMugException(string.Format(CultureInfo.CurrentCulture, 
						Resources.InvalidResponse, _source));
				}
				var results = (serialized as JsonObject);
				CheckResponse(results);

				//check the response
				if (results.ContainsKey("Response") && results["Response"] != null)
				{
					var response_data = results["Response"] as JsonObject;
					if (response_data.ContainsKey("User") && response_data["User"] != null)
					{
						// First holds the name, Second the nickname and Third the root node ID;
						// any field the response lacks stays unset.
						Triple<string, string, string> info = new Triple<string, string, string>();
						var user = response_data["User"] as JsonObject;

						if (user.ContainsKey("Name") && user["Name"] != null)
							info.First = user["Name"].ToString();

                        if (user.ContainsKey("NickName") && user["NickName"] != null)
                            info.Second = user["NickName"].ToString();

						if (user.ContainsKey("Uris") && user["Uris"] != null)
						{
							var uris = user["Uris"] as JsonObject;
							if (uris.ContainsKey("Node") && uris["Node"] != null)
								info.Third = uris["Node"].ToString().Replace("/api/v2/node/", "");
						}

						return info;
					}
				}

				// A response without a User object yields an empty Triple instead of an error.
				return new Triple<string, string, string>();
            }
            catch (Exception exp)
			{
                // Every failure, including those from GetResponse and CheckResponse, is rewrapped
                // and keeps only its message.
                throw new SmugMugException(exp.Message);
            }
        }

        /// <summary>
        /// Checks to see if oauth token is valid.
        /// </summary>
        public void CheckAccess()
        {
			// Relies on GetUserInfo throwing when the token is refused; the returned info is
			// discarded.
			GetUserInfo();
        }

        /// <summary>
        /// Gets the nodes, folders and albums, directly under the root node.
        /// </summary>
        public List<SmugMugNode> GetNodeTree(string nickname = "")
        {
			try
			{
				// Makes two requests: one to find the root node ID and one to list that node's
				// children.
				var info = GetUserInfo(nickname);
				string rootNodeId = info.Third;
				return GetChildren(rootNodeId);
			}
			catch (Exception exp)
			{
				throw new SmugMugException(exp.Message);
			}
        }

        /// <summary>
        /// Gets an albums ancestors from first to parent.
        /// </summary>
        public List<SmugMugNode> GetParents(string nodeId)
        {
			// Uses the same filter and node mapping as GetChildren; only the !parents endpoint
			// differs.
			string uri = string.Format(CultureInfo.InvariantCulture, 
				"/api/v2/node/{0}!parents?_filter=Name,HasChildren,Type,Uri&_verbosity=1&_filteruri=Album", nodeId);
			return GetNodes(uri);
        }

        /// <summary>
        /// Returns either the root's children or a folders children.
        /// </summary>
        public List<SmugMugNode> GetChildren(string nodeId)
        {
			string uri = string.Format(CultureInfo.InvariantCulture, 
				"/api/v2/node/{0}!children?_filter=Name,HasChildren,Type,Uri&_verbosity=1&_filteruri=Album", nodeId);
			return GetNodes(uri);
        }

        /// <summary>
        /// Verifies whether a user can access the node's children.
        /// Nodes owned by the pro user and accessible to the account sharing the OAuth token can be accessed.
        /// </summary>
        public void CheckNodeChildrenAccessible(string nodeId)
        {
			// The filter keeps only the Uri field, because only the response status matters here,
			// not the children themselves.
			string uri = string.Format(CultureInfo.InvariantCulture, 
				"/api/v2/node/{0}!children?_filter=Uri&_verbosity=1&_filteruri=", nodeId);
			try
			{
				Object serialized;
				string response = GetResponse(uri);
				if (!SimpleJson.TryDeserializeObject(response, out serialized))
				{
					throw new SmugMugException(string.Format(CultureInfo.CurrentCulture, 
						Resources.InvalidResponse, _source));
				}
				CheckResponse(serialized as JsonObject);
			}
            catch (Exception exp)
            {
				// Only the response status is checked. A refused or unreadable request surfaces as an
				// exception.
				throw new SmugMugException(exp.Message, exp);
            }
        }

		/// <summary>
		/// Gets a node and expands it.
		/// </summary>
		public List<SmugMugNode> GetNodes(string uri)
        {
			// Accumulates nodes across pages. Each pass fetches uri, appends the usable nodes,
			// then replaces uri with NextPage and loops. The loop ends once Pages or NextPage is
			// missing.
			List<SmugMugNode> nodes = new List<SmugMugNode>();

			while (true)
			{
				Object serialized;
				string response = GetResponse(uri);
				if (!SimpleJson.TryDeserializeObject(response, out serialized))
				{
					throw new SmugMugException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
				}

				var results = (serialized as JsonObject);
				CheckResponse(results);

				//check the response
				if (results.ContainsKey("Response"))
				{
					if (results["Response"] != null)
					{
						JsonObject response_data = results["Response"] as JsonObject;
						if (response_data.ContainsKey("Node") && response_data["Node"] != null)
						{
							JsonArray node = response_data["Node"] as JsonArray;
							foreach (JsonObject o in node)
							{
								// Entries missing any of Name, HasChildren, Type or Uri are
								// skipped rather than failing the whole listing.
								if (o.ContainsKey("Name") && o["Name"] != null && o.ContainsKey("HasChildren") && o["HasChildren"] != null &&
									o.ContainsKey("Type") && o["Type"] != null && o.ContainsKey("Uri") && o["Uri"] != null)
								{
									// HasChildren is cast directly to bool, so the field must
									// deserialize as a JSON boolean.
									SmugMugNode info = new SmugMugNode
									{
										Title = o["Name"].ToString(),
										NodeID = o["Uri"].ToString().Replace("/api/v2/node/", ""),
										HasChildren = (bool)o["HasChildren"]
									};

									//resolve the album key
									if (o.ContainsKey("Uris") && o["Uris"] != null)
									{
										var uris = o["Uris"] as JsonObject;
										if (uris.ContainsKey("Album") && uris["Album"] != null)
											info.AlbumKey = uris["Album"].ToString().Replace("/api/v2/album/", "");
									}

									switch (o["Type"].ToString())
									{
										case "Folder":
											info.NodeType = SmugMugNodeType.Folder;
											break;
										case "Album":
											info.NodeType = SmugMugNodeType.Album;
											break;
										default:
											// Inside the switch, continue moves on to the next
											// foreach item, so node types other than Folder and
											// Album never reach nodes.Add.
											continue;
									}

									nodes.Add(info);
								}
							}
						}

						if (response_data.ContainsKey("Pages") && response_data["Pages"] != null)
						{
							var pages = response_data["Pages"] as JsonObject;
							if (pages.ContainsKey("NextPage") && pages["NextPage"] != null)
							{
								// The next page URI is passed to GetResponse as given, query
								// included.
								uri = pages["NextPage"].ToString();
							}
							else
								break;
						}
						else
							break;
					}
				}
			}

			return nodes;
		}

		/// <summary>
		/// Gets an album from its album key.
		/// </summary>
		public SmugMugAlbum GetAlbum(string albumKey)
		{
			string uri = string.Format(CultureInfo.InvariantCulture, 
				"/api/v2/album/{0}?_filter=AlbumKey,Title,NodeID&_verbosity=1&_filteruri=", albumKey);
			Object serialized;
			string response = GetResponse(uri);
			if (!SimpleJson.TryDeserializeObject(response, out serialized))
			{
				throw new SmugMugException(string.Format(CultureInfo.CurrentCulture, 
					Resources.InvalidResponse, _source));
			}

			var results = serialized as JsonObject;
			CheckResponse(results);

			if (results.ContainsKey("Response") && results["Response"] != null)
			{
				var response_data = results["Response"] as JsonObject;
				if (response_data.ContainsKey("Album") && response_data["Album"] != null)
				{
					var album = response_data["Album"] as JsonObject;
					if (album.ContainsKey("Title") && album["Title"] != null && album.ContainsKey("AlbumKey") && album["AlbumKey"] != null &&
						album.ContainsKey("NodeID") && album["NodeID"] != null)
					{
						var obj = new SmugMugAlbum();
						obj.Title = album["Title"].ToString();
						obj.AlbumKey = album["AlbumKey"].ToString();
						obj.NodeID = album["NodeID"].ToString();

						return obj;
					}
				}
			}

			// Returns null when the Album object or any of Title, AlbumKey or NodeID is missing. A
			// non-200 code throws from CheckResponse instead.
			return null;
		}

        /// <summary>
        /// Returns a user's albums.
        /// </summary>
        public List<SmugMugAlbum> GetAlbums(string nickname = "")
        {
            List<SmugMugAlbum> albums = new List<SmugMugAlbum>();

			// With no nickname passed, _oauth_info.Nickname is used, so it must be set. count=200
			// asks for up to 200 albums per page, and further pages are fetched through NextPage.
			string uri = string.Format(CultureInfo.InvariantCulture, 
				"/api/v2/user/{0}!albums?count=200&_filter=AlbumKey,Title,NodeID&_verbosity=1&_filteruri=", 
				string.IsNullOrEmpty(nickname) ? _oauth_info.Nickname : nickname);

			while (true)
			{
				Object serialized;
				string response = GetResponse(uri);
				if (!SimpleJson.TryDeserializeObject(response, out serialized))
				{
					throw new SmugMugException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
				}

				var results = (serialized as JsonObject);
				CheckResponse(results);

				//check the response
				if (results.ContainsKey("Response"))
				{
					if (results["Response"] != null)
					{
						JsonObject response_data = results["Response"] as JsonObject;
						if (response_data.ContainsKey("Album") && response_data["Album"] != null)
						{
							JsonArray wrap = response_data["Album"] as JsonArray;
							foreach (JsonObject o in wrap)
							{
								// Albums missing any of the three fields are dropped without an
								// error.
								if (o.ContainsKey("Title") && o["Title"] != null && o.ContainsKey("AlbumKey") && o["AlbumKey"] != null
									&& o.ContainsKey("NodeID") && o["NodeID"] != null)
								{
									SmugMugAlbum info = new SmugMugAlbum();
									info.Title = o["Title"].ToString();
									info.AlbumKey = o["AlbumKey"].ToString();
									info.NodeID = o["NodeID"].ToString();

									albums.Add(info);
								}
							}
						}

						if (response_data.ContainsKey("Pages") && response_data["Pages"] != null)
						{
							var pages = response_data["Pages"] as JsonObject;
							if (pages.ContainsKey("NextPage") && pages["NextPage"] != null)
							{
								uri = pages["NextPage"].ToString();
							}
							else
								break;
						}
						else
							break;
					}
				}
			}

            return albums;
        }

		/// <summary>
		/// Gets the photos from an album.
		/// </summary>
		public List<SmugMugPhoto> GetPhotosFromAlbum(string album_key)
		{
			// These keys serve only to look up and store the cached list; the request itself uses
			// the v2 URI below.
			NameValueCollection keys = new NameValueCollection();
			keys.Add("method", "smugmug.images.get");
			keys.Add("AlbumKey", album_key);

			NameValueCollection findKeys = new NameValueCollection(keys); //store a copy for adding later

			// A non-null list from the cache is returned as is, with no network call.
			List<SmugMugPhoto> photos = new SmugMugPhotoCache().Find(findKeys);
			if (photos != null)
				return photos;

			photos = new List<SmugMugPhoto>();

			// _expand=ImageSizes makes each page carry the image-size objects under "Expansions",
			// so no separate request per photo is needed.
			string uri = string.Format(CultureInfo.InvariantCulture, 
				"/api/v2/album/{0}!images?count=200&_expand=ImageSizes&_filter=WebUri,Caption,Uri,IsVideo,OriginalHeight,OriginalWidth,ImageKey,ThumbnailUrl&_verbosity=1&_filteruri=ImageSizes", album_key);

			while (true)
			{
				Object serialized;
				string response = GetResponse(uri);
				if (!SimpleJson.TryDeserializeObject(response, out serialized))
				{
					throw new SmugMugException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
				}

				var results = (serialized as JsonObject);
				CheckResponse(results);

				//there should be sufficient expansions otherwise it is a waste
				Dictionary<string, JsonObject> expansions = new Dictionary<String, JsonObject>();
				if (results.ContainsKey("Expansions") && results["Expansions"] != null)
				{
					var e = results["Expansions"] as JsonObject;
					// Each expansion is indexed by its own Uri so that an image's Uris.ImageSizes
					// value can find it. Dictionary.Add throws if one page repeats a Uri.
					foreach (string key in e.Keys)
					{
						var val = e[key] as JsonObject;
						if (val.ContainsKey("ImageSizes") && val["ImageSizes"] != null)
						{
							var imageSize = val["ImageSizes"] as JsonObject;
							expansions.Add((val["Uri"].ToString()), imageSize);
						}
					}
				}

				//check the response
				if (results.ContainsKey("Response"))
				{
					if (results["Response"] != null)
					{
						JsonObject response_data = results["Response"] as JsonObject;
						if (response_data.ContainsKey("AlbumImage") && response_data["AlbumImage"] != null)
						{
							JsonArray wrap = response_data["AlbumImage"] as JsonArray;
							foreach (JsonObject o in wrap)
							{
								if (o.ContainsKey("Uris") && o["Uris"] != null)
								{
									var uris = o["Uris"] as JsonObject;
									if (uris.ContainsKey("ImageSizes") && uris["ImageSizes"] != null)
									{
										string uri_key = uris["ImageSizes"].ToString();
										// Images whose size expansion is absent are skipped, so
										// the list can be shorter than the album.
										if (expansions.ContainsKey(uri_key))
										{
											var imageSizes = expansions[uri_key];
											SmugMugPhoto info = new SmugMugPhoto();
											info.Id = o["ImageKey"].ToString(); //need to API to get a photo
											info.Caption = o["Caption"].ToString();
											// The original dimensions deserialize as long and are
											// narrowed to int.
											info.Width = Convert.ToInt32((long)o["OriginalWidth"]);
											info.Height = Convert.ToInt32((long)o["OriginalHeight"]);
											info.ThumbURL = o["ThumbnailUrl"].ToString(); //NOTE 32x32
											info.AlbumURL = o["WebUri"].ToString();
											// MediumURL starts as the largest URL and is replaced
											// by the X2Large URL when one is present. ThumbURL is
											// likewise replaced by ThumbImageUrl when present.
											if (imageSizes.ContainsKey("LargestImageUrl") && imageSizes["LargestImageUrl"] != null)
											{
												info.LargeURL = imageSizes["LargestImageUrl"].ToString();
												info.MediumURL = info.LargeURL;
											}

											if (imageSizes.ContainsKey("X2LargeImageUrl") && imageSizes["X2LargeImageUrl"] != null)
											{
												info.MediumURL = imageSizes["X2LargeImageUrl"].ToString(); //for users watermarking their pictures, the LargestImageUrl doesn't have watermark
											}

											if (imageSizes.ContainsKey("ThumbImageUrl") && imageSizes["ThumbImageUrl"] != null)
											{
												info.ThumbURL = imageSizes["ThumbImageUrl"].ToString();
											}
											
											photos.Add(info);
										}
									}
								}
							}
						}

						//resolve extra pages
						if (response_data.ContainsKey("Pages") && response_data["Pages"] != null)
						{
							var pages = response_data["Pages"] as JsonObject;
							if (pages.ContainsKey("NextPage") && pages["NextPage"] != null)
							{
								uri = pages["NextPage"].ToString();

								//for some reason next page url don't have key for expansions. Very strange.
								//so add expansions and verbosity
								if (uri.EndsWith("&", StringComparison.InvariantCultureIgnoreCase))
									uri = uri.Substring(0, uri.Length - 1);

								if (!uri.Contains("_expand"))
									uri += "&_expand=ImageSizes";

								if (!uri.Contains("_verbosity"))
									uri += "&_verbosity=1";
							}
							else
								break;
						}
						else
							break;
					}
				}
			}

			// Only a complete list covering every page is cached, keyed by the copy made before
			// any request. An exception on any page leaves the cache untouched.
			new SmugMugPhotoCache().Add(findKeys, photos);

			return photos;
		}

		#region image downloading

		/// <summary>
		/// Makes an authorized (using our oauth token info) request for an url and return it.
        /// Is used to get a file stream from a photo (image) url
		/// </summary>
		public Stream DownloadPictureToStream(string url)
		{
			NameValueCollection oauth_params = null;
			// The image URL is signed exactly as passed, with no query parameters split out.
			// Without stored tokens the download is anonymous.
			if (_oauth_info != null && !_oauth_info.IsEmpty()) //optional
			{
				oauth_params = OAuthGetBasicParameters();
				oauth_params.Add("oauth_token", _oauth_info.Token);

				string signature = OAuthCalculateSignature("GET", url, oauth_params, _oauth_info.TokenSecret);
				oauth_params.Add("oauth_signature", signature);
			}

			try
			{
				var response = WebConnection.MakeRequest(url, _proxy, (req) =>
				{
					if (oauth_params != null)
						req.Headers.Add("Authorization", OAuthCalculateAuthHeader(oauth_params));
				});
                {
					return WebConnection.ResponseToStream(response);
				}
			}
			catch (WebConnectionException e)
			{
				throw new SmugMugException(e.Message);
			}
		}

		#endregion


		#region internal methods

		/// <summary>
		/// Checks the response for status of ok and throws on error.
		/// </summary>
		private void CheckResponse(JsonObject results)
		{
			string invalidResponse = string.Format(CultureInfo.CurrentUICulture, Resources.InvalidResponse, _source);
			// Checks the JSON body's own Code, not the HTTP status, so error bodies returned by
			// GetResponse are still reported here.
			if (!results.ContainsKey("Code") || !results.ContainsKey("Message"))
				throw new SmugMugException(invalidResponse);

			// Code must deserialize as a long. Any value other than 200 throws, using the
			// URL-decoded Message as the exception text.
			long code = (long)results["Code"];
			if (code != 200)
				throw new SmugMugException(HttpUtility.UrlDecode(results["Message"].ToString()));
		}

		/// <summary>
		/// Makes a web connection to the SmugMug api service.
		/// </summary>
		private string GetResponse(string method)
		{
			NameValueCollection parameters = new NameValueCollection();
			// Example: "/api/v2/node/Ab3!children?_filter=Uri&_verbosity=1&_filteruri=" splits
			// into the path "/api/v2/node/Ab3!children" and three query parameters, the last with
			// an empty value.
			if (method.Contains("?"))
			{
				parameters.Add(HttpUtility.ParseQueryString(method.Substring(method.IndexOf("?", StringComparison.InvariantCulture))));
				method = method.Substring(0, method.IndexOf("?", StringComparison.CurrentCultureIgnoreCase));
			}

			//build url with params
			string url = URLsAndKeys.SmugMugRESTRoot + method;

			NameValueCollection oauth_params = null;
			if (_oauth_info != null && !_oauth_info.IsEmpty()) //optional
			{
				oauth_params = OAuthGetBasicParameters();
				oauth_params.Add("oauth_token", _oauth_info.Token);

				// The signature covers the query parameters plus the OAuth ones, as OAuth 1.0
				// requires. The OAuth values themselves travel only in the Authorization header.
				var baseStringParams = new NameValueCollection(parameters);
				baseStringParams.Add(oauth_params);
				string signature = OAuthCalculateSignature("GET", url, baseStringParams, _oauth_info.TokenSecret);
				oauth_params.Add("oauth_signature", signature);
			}

			url += "?";
			// Keys are sorted, each value is URL-encoded and a trailing "&" is left on the URL.
			// Continuing the example, the query becomes "?_filter=Uri&_filteruri=&_verbosity=1&".
			string[] sortedKeys = parameters.AllKeys;
			Array.Sort(sortedKeys);
			foreach (string key in sortedKeys)
			{
                url += key + "=" + HttpUtility.UrlEncode(parameters[key]) + "&";
			}

			HttpWebResponse response = null;
			try
			{
				response = WebConnection.MakeRequest(url, _proxy, (req) =>
				{
					if (oauth_params != null)
					{
						req.Headers.Add("Authorization", OAuthCalculateAuthHeader(oauth_params));
						// The JSON Accept header is added only on signed requests.
						req.Accept = "application/json";
					}
				});
				
				return WebConnection.ResponseToString(response);
			}
			catch (WebConnectionException e)
			{
				if (e.InnerException is WebException)
				{
					WebException innerError = e.InnerException as WebException;
					// An HTTP error status still carries a body. Returning it lets the caller's
					// CheckResponse report the API's Code and Message instead of a generic
					// connection error.
					if (innerError.Status == WebExceptionStatus.ProtocolError)
					{
						if (innerError.Response is HttpWebResponse)
							response = innerError.Response as HttpWebResponse;

						return WebConnection.ResponseToString(response);
					}
				}
				// Any failure other than an HTTP protocol error is rethrown with only its message.
				throw new SmugMugException(e.Message);
			}
		}

		#endregion
	}
}
