/*
 * Talks to a remote photo service's signed HTTP API on behalf of one account or guest. It logs in
 * when constructed, then fetches relations, album lists, image lists and image files. Each call
 * builds a parameter set, which GetResponse sorts, signs with an MD5 hash and sends, with
 * SetRequestCookie attaching the session cookie. GetResponseAsXml parses the reply and, if the
 * session has expired, logs in once more and resends. Callers check the stat attribute, then map
 * XML nodes to objects or throw PhanfareException with GetError's text. Login sets the cookie,
 * user id and site id, which every later call reads.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Web;

namespace BackgroundSwitcher
{
	/// <summary>
	/// One instance holds one session. The credentials and proxy are kept so that Login can run
	/// again when the service reports an expired session.
	/// </summary>
	public class Phanfare2 : IDisposable
	{
		private const string _source = "Phanfare";

		string _email;

		string _password;

		/// <summary>
		/// Empty while not logged in, otherwise the value sent as a cookie with every request;
		/// IsLoggedIn and SetRequestCookie both test it for non-empty.
		/// </summary>
		string _session_cookie;

		/// <summary>
		/// Stays an empty string after a guest login, because the guest reply carries no uid
		/// attribute.
		/// </summary>
		string _user_id;

		/// <summary>
		/// Null unless a stored key or the login reply supplied a primary site id; the GetImages
		/// calls only send site_id when this is non-empty.
		/// </summary>
		string _site_id = null;

		IWebProxy _proxy = null;

		/// <summary>
		/// When true, Login asks for guest authentication and sends neither email nor password.
		/// </summary>
		bool _anonymous;

		public Phanfare2(bool anonymous, string email, string password) : this(anonymous, email, password, null) {}

		/// <summary>
		/// Logs in right away, so construction may make a network request and may throw
		/// PhanfareException.
		/// </summary>
		public Phanfare2(bool anonymous, string email, string password, IWebProxy proxy)
		{
			_email = email;
			_password = password;
			_proxy = proxy;
			_anonymous = anonymous;

			Login();
		}

		public void Dispose() {}

		public static string Source { get { return _source; } }

		public bool IsLoggedIn { get { return(_session_cookie != null && _session_cookie.Length > 0); } }

		public string UserId { get { return _user_id; } }

		public string SiteId { get { return _site_id; } }

		public string SessionCookie { get { return _session_cookie; } }

		void Login()
		{
			// Cleared first so that a failed login leaves IsLoggedIn false instead of keeping an
			// older cookie.
			_session_cookie = "";
			_user_id = "";

			// A session stored by an earlier login with the same email and password is reused and
			// no request is made.
			var id_and_cookie = PhanfareSessionKeys.FindSessionKey(_email, _password);
			if(id_and_cookie != null)
			{
				_user_id = id_and_cookie.First;
				_session_cookie = id_and_cookie.Second;
				_site_id = id_and_cookie.Third;
				return;
			}

			NameValueCollection parameters = new NameValueCollection();

			if(_anonymous)
			{
				parameters.Add("method", "AuthenticateGuest");
			}
			else
			{
				parameters.Add("method", "Authenticate");
				parameters.Add("email_address", _email);
				parameters.Add("password", _password);
			}
			XmlDocument doc = GetResponseAsXml(parameters, true); // we only need secure for the first transaction. After that we have the session cookie
			// The service reports success as stat="ok", compared here without regard to case; any
			// other value makes the constructor throw.
			string stat = doc.DocumentElement.GetAttribute("stat");
			if(string.Compare(stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
			{
				_session_cookie = doc.DocumentElement.SelectSingleNode("//rsp/session").Attributes["cookie"].InnerText;

				// if guest they will not get a user id back
				if(doc.DocumentElement.SelectSingleNode("//rsp/session").Attributes["uid"] != null)
				{
					_user_id = doc.DocumentElement.SelectSingleNode("//rsp/session").Attributes["uid"].InnerText;
				}

				// The primary site id is optional; when absent, _site_id keeps whatever value it
				// had.
				XmlAttribute site_id = doc.DocumentElement.SelectSingleNode("//rsp/session").Attributes["primary_site_id"];
				if(site_id != null)
				{
					_site_id = site_id.InnerText;
				}

				// Saved so that a later instance created with the same credentials can skip
				// authentication.
				PhanfareSessionKeys.StoreSessionKey(_email, _password, _user_id, _site_id, _session_cookie);
			}
			else
			{
				throw new PhanfareException(GetError(doc));
			}
		}

		public List<PhanfareRelation> GetMyRelations()
		{
			NameValueCollection parameters = new NameValueCollection();
			parameters.Add("method", "GetMyRelations");
			XmlDocument doc = GetResponseAsXml(parameters);
			string stat = doc.DocumentElement.GetAttribute("stat");
			if(string.Compare(stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
			{
				var relations = new List<PhanfareRelation>();

				XmlNodeList nodes = doc.DocumentElement.SelectNodes("//rsp/profiles/profile");
				foreach(XmlNode node in nodes)
				{
					var relation = new PhanfareRelation();
					// The display name joins the two attributes with a space, for example
					// first_name "Ann" and last_name "Lee" give "Ann Lee".
					relation.Name = string.Format(CultureInfo.InvariantCulture, "{0} {1}", node.Attributes["first_name"].InnerText, node.Attributes["last_name"].InnerText);
					relation.Relationship = node.Attributes["relation"].InnerText;
					relation.ImageURL = node.Attributes["image_url"].InnerText;
					relation.UserId = node.Attributes["uid"].InnerText;
					relations.Add(relation);
				}

				return relations;
			}
			else
			{
				throw new PhanfareException(GetError(doc));
			}
		}

		public List<PhanfareAlbum> GetAlbumList(string user_id) 
		{
			NameValueCollection parameters = new NameValueCollection();
			parameters.Add("method", "GetAlbumList");
			parameters.Add("target_uid", user_id);
			XmlDocument doc = GetResponseAsXml(parameters);
			string stat = doc.DocumentElement.GetAttribute("stat");
			if(string.Compare(stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
			{
				List<PhanfareAlbum> albums = new List<PhanfareAlbum>();
				GetAlbumsFromXml(doc, albums);

				// Sorted newest first by album start date, see PhanfareAlbumSorter.
				albums.Sort(PhanfareAlbumSorter);
				albums.ForEach(
					delegate(PhanfareAlbum album)
					{
						// GetAlbumsFromXml never sets UserId, so each album is tagged here with
						// the user it was requested for.
						album.UserId = user_id;
					}
				);

				return albums;
			}
			else
			{
				throw new PhanfareException(GetError(doc));
			}
		}

		static void GetAlbumsFromXml(XmlDocument doc, List<PhanfareAlbum> albums)
		{
			XmlNodeList nodes = doc.DocumentElement.SelectNodes("//rsp/albums/album");
			foreach(XmlNode node in nodes)
			{
				PhanfareAlbum album = new PhanfareAlbum();
				album.AlbumId = node.Attributes["album_id"].InnerText;
				album.AlbumName = node.Attributes["album_name"].InnerText;

				// Albums count as private unless a groups child reports at least one group.
				album.Private = true;
				XmlNode groups = node.SelectSingleNode("groups");
				if(groups != null && groups.Attributes["num_groups"] != null)
				{
					int num_groups = 0;
					// num_groups "3" makes the album public, while "0", a missing attribute or
					// unparseable text such as "abc" leaves it private.
					if(int.TryParse(groups.Attributes["num_groups"].InnerText, out num_groups) && num_groups > 0)
					{
						album.Private = false;
					}
				}

				// An unparseable start date falls back to the current time, which sorts that album
				// among the newest.
				if(! DateTime.TryParse(node.Attributes["album_start_date"].InnerText, DateTimeFormatInfo.InvariantInfo,
					DateTimeStyles.None, out album.AlbumDate))
				{
					album.AlbumDate = DateTime.Now;
				}

				albums.Add(album);
			}
		}

		static int PhanfareAlbumSorter(PhanfareAlbum lhs, PhanfareAlbum rhs)
		{
			// Arguments are compared in reverse order, so an album with a later date returns a
			// negative result and sorts before an earlier one.
			return DateTime.Compare(rhs.AlbumDate, lhs.AlbumDate);
		}
		
		public List<PhanfareImage> GetAlbumImages(string user_id, string album_id) 
		{
			NameValueCollection parameters = new NameValueCollection();
			parameters.Add("method", "GetImages");
			parameters.Add("target_uid", user_id);
			parameters.Add("image_mode", "SpecificAlbum");
			parameters.Add("album_id", album_id);

			// site_id is only added when login supplied one.
			if(!string.IsNullOrEmpty(SiteId))
			{
				parameters.Add("site_id", SiteId);
			}

			return GetPhotos(parameters);
		}

		public List<PhanfareImage> GetAlbumNewest(string user_id) 
		{
			NameValueCollection parameters = new NameValueCollection();
			parameters.Add("method", "GetImages");
			parameters.Add("target_uid", user_id);
			parameters.Add("image_mode", "NewestAlbumCreationDate");

			if(!string.IsNullOrEmpty(SiteId))
			{
				parameters.Add("site_id", SiteId);
			}
				
			return GetPhotos(parameters);        
		}

		public List<PhanfareImage> GetNewestImages(string user_id, int count) 
		{
			NameValueCollection parameters = new NameValueCollection();
			parameters.Add("method", "GetImages");
			parameters.Add("target_uid", user_id);
			parameters.Add("image_mode", "NewestImages");
			// Formatted with the invariant culture so the count is always plain digits.
			parameters.Add("num_images", count.ToString(CultureInfo.InvariantCulture));

			if(!string.IsNullOrEmpty(SiteId))
			{
				parameters.Add("site_id", SiteId);
			}

			return GetPhotos(parameters);
		}

		public Pair<string, string> GetSiteIdAndUserId(string site_name, string site_password)
		{
			NameValueCollection parameters = new NameValueCollection();
			parameters.Add("method", "AuthenticateToSite");
			parameters.Add("custom_name", site_name);

			if(!string.IsNullOrEmpty(site_password))
			{
				parameters.Add("password", site_password);
			}

			XmlDocument doc = GetResponseAsXml(parameters);
			string stat = doc.DocumentElement.GetAttribute("stat");
			if(string.Compare(stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
			{
				var id_and_userid = new Pair<string, string>();

				XmlNode node = doc.DocumentElement.SelectSingleNode("//rsp/site");
				if(node.Attributes["site_id"] != null)
				{
					id_and_userid.First = node.Attributes["site_id"].InnerText;
				}
				if(node.Attributes["uid"] != null)
				{
					id_and_userid.Second = node.Attributes["uid"].InnerText;
				}

				return id_and_userid;
			}
			else
			{
				throw new PhanfareException(GetError(doc));
			}
		}

		public List<PhanfareImage> GetImagesFromSite(string site_name, string password, PhanfareMode mode, string album_id, int? count)
		{
			// Each call first makes an extra request to authenticate to the named site, which
			// returns the site id and owner uid used below.
			Pair<string, string> site_and_user = GetSiteIdAndUserId(site_name, password);

			// API wants this in a different format
			string image_mode;
			// Random and any unlisted mode are both sent as NewestImages.
			switch(mode)
			{
				case PhanfareMode.Random:
				case PhanfareMode.NewestImages:
				default:
				{
					image_mode = "NewestImages";
					break;
				}
				case PhanfareMode.NewestAlbum:
				{
					image_mode = "NewestAlbumCreationDate";
					break;
				}
				case PhanfareMode.SpecificAlbum:
				{
					image_mode = "SpecificAlbum";
					break;
				}
			}

			NameValueCollection parameters = new NameValueCollection();
			parameters.Add("method", "GetImages");
			parameters.Add("site_id", site_and_user.First);
			parameters.Add("target_uid", site_and_user.Second);
			parameters.Add("image_mode", image_mode);

			// num_images is sent only when a count is given, leaving the service's default
			// otherwise.
			if(count != null)
			{
				parameters.Add("num_images", count.Value.ToString(CultureInfo.InvariantCulture));
			}

			if(! string.IsNullOrEmpty(album_id))
			{
				parameters.Add("album_id", album_id);
			}

			return GetPhotos(parameters);
		}

		public List<PhanfareAlbum> GetMyAlbums()
		{
			// Uses the site and user ids set by Login, then marks every album public, overriding
			// the groups-based flag set by GetAlbumsFromXml.
			List<PhanfareAlbum> albums = GetAlbumListFromSite(new Pair<string, string>(_site_id, _user_id));
			albums.ForEach(
				delegate(PhanfareAlbum album)
				{
					album.Private = false;
				}
			);

			return albums;
		}

		public List<PhanfareAlbum> GetAlbumListFromSite(string site_name, string site_password) 
		{
			Pair<string, string> site_and_user = GetSiteIdAndUserId(site_name, site_password);
			return GetAlbumListFromSite(site_and_user);
		}

		public Stream DownloadPicture(string user_id, PhanfareImage image, PhanfareImageSize size)
		{
			NameValueCollection parameters = new NameValueCollection();
			parameters.Add("method", "GetImageInfo");
			parameters.Add("target_uid", user_id);
			parameters.Add("album_id", image.AlbumId);
			parameters.Add("section_id", image.SectionId);
			parameters.Add("image_id", image.ImageId);
			XmlDocument doc = GetResponseAsXml(parameters);
			string stat = doc.DocumentElement.GetAttribute("stat");
			if(string.Compare(stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
			{
				string rendition;
				// FullScreen and any unlisted size ask for "Full", QuarterScreen for "Web" and
				// ThumbnailTile for "Thumbnail".
				switch(size)
				{
					case PhanfareImageSize.FullScreen:
					default:
					{
						rendition = "Full";
						break;
					}
					case PhanfareImageSize.QuarterScreen:
					{
						rendition = "Web";
						break;
					}
					case PhanfareImageSize.ThumbnailTile:
					{
						rendition = "Thumbnail";
						break;
					}
				};
					
				string xpath_prototype = "//rsp/imageinfo/renditions/rendition[@rendition_type='{0}']";
				// If the wanted rendition is missing, the next smaller one is tried; null means
				// nothing was found down to Thumbnail.
				XmlNode rendition_node = GetRenditionNode(doc.DocumentElement, rendition, xpath_prototype);
                if (rendition_node == null)
					throw new PhanfareException(Resources.FailedToGetRendition);

				string url = rendition_node.Attributes["url"].InnerText;
				try
				{
					// The image file is fetched through the same cookie callback as API calls, so
					// it goes out with the session cookie.
					HttpWebResponse response = WebConnection.MakeRequest(url, _proxy, SetRequestCookie);
					return WebConnection.ResponseToStream(response);
				}
				catch(WebConnectionException ex)
				{
					throw new PhanfareException(ex.Message);
				}
			}
			else
			{
				throw new PhanfareException(GetError(doc));
			}		
		}

		List<PhanfareAlbum> GetAlbumListFromSite(Pair<string, string> siteIdAndOwnerId) 
		{
			NameValueCollection parameters = new NameValueCollection();
			parameters.Add("method", "GetSiteAlbums");
			parameters.Add("site_id", siteIdAndOwnerId.First);
			parameters.Add("site_owner", siteIdAndOwnerId.Second);
			XmlDocument doc = GetResponseAsXml(parameters);
			string stat = doc.DocumentElement.GetAttribute("stat");
			if(string.Compare(stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
			{
				List<PhanfareAlbum> albums = new List<PhanfareAlbum>();
				GetAlbumsFromXml(doc, albums);

				albums.Sort(PhanfareAlbumSorter);
				albums.ForEach(
					delegate(PhanfareAlbum album)
					{
						// Albums are tagged with the site owner's uid that was sent as site_owner.
						album.UserId = siteIdAndOwnerId.Second;
					}
				);

				return albums;
			}
			else
			{
				throw new PhanfareException(GetError(doc));
			}
		}

		static XmlNode GetRenditionNode(XmlNode root_node, string rendition, string xpath_prototype)
		{
			// For example, starting at "Full" with only WebLarge and Thumbnail present, "Full"
			// misses, NextSmallest gives "WebLarge", and that node is returned.
			while(true)
			{
				// get the rendition using the specified xpath, and repeat with the next smallest if we fail
				try
				{
					XmlNode node = root_node.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, xpath_prototype, rendition));
					if(node != null)
					{
						return node;
					}
					else
					{
						// After "Thumbnail" fails, NextSmallest throws, and the catch below ends
						// the loop with null.
						rendition = NextSmallest(rendition);
					}
				}
				catch(PhanfareException)
				{
					// no smaller rendition left
					break;
				}
			}

			return null;
		}

		static string NextSmallest(string size)
		{
			// Fixed chain compared without regard to case: Full, WebLarge, Web, WebSmall,
			// Thumbnail.
			if(string.Compare(size, "Full", true, CultureInfo.InvariantCulture) == 0)
			{
				return "WebLarge";
			}
			else if(string.Compare(size, "WebLarge", true, CultureInfo.InvariantCulture) == 0)
			{
				return "Web";
			}
			else if(string.Compare(size, "Web", true, CultureInfo.InvariantCulture) == 0)
			{
				return "WebSmall";
			}
			else if(string.Compare(size, "WebSmall", true, CultureInfo.InvariantCulture) == 0)
			{
				return "Thumbnail";
			}
			else if(string.Compare(size, "Thumbnail", true, CultureInfo.InvariantCulture) == 0)
			{
				throw new PhanfareException();
			}
			else
			{
				// Any name outside the chain maps to an empty string.
				return "";
			}
		}

		List<PhanfareImage> GetPhotos(NameValueCollection parameters)
		{
			// check cache
			var cache = new PhanfarePhotoCache();
            // A cache hit for an equal parameter set returns the stored list without a request.
            List<PhanfareImage> cache_data = cache.Find(parameters);
			if(cache_data != null)
				return cache_data;

			// The cache key is a separate copy of the parameters, taken before the request is
			// made.
			NameValueCollection saved_parameters = new NameValueCollection(parameters);

			XmlDocument doc = GetResponseAsXml(parameters);
			string stat = doc.DocumentElement.GetAttribute("stat");
			if(string.Compare(stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
			{
				List<PhanfareImage> photos = new List<PhanfareImage>();

				// Collects every imageinfo element anywhere in the reply, whatever its nesting.
				XmlNodeList nodes = doc.DocumentElement.GetElementsByTagName("imageinfo");
				foreach(XmlNode node in nodes)
				{
					// skip videos for now
					if(string.Compare(node.Attributes["is_video"].InnerText, "1", StringComparison.Ordinal) != 0)
					{
						var photo = new PhanfareImage();
						photo.Version = 2;
						photo.UserName = string.Empty;
						// The owner id comes from the request's target_uid parameter, not from the
						// reply.
						photo.UserId = parameters["target_uid"];
						photo.ImageId = node.Attributes["image_id"].InnerText;
						photo.SectionId = node.Attributes["section_id"].InnerText;
						photo.AlbumId = node.Attributes["album_id"].InnerText;
						photo.Caption = Utilities.StripHtmlTags(node.Attributes["caption"].InnerText);

						XmlAttribute image_date = node.Attributes["image_date"];
						if(image_date != null)
						{
							// A failed parse leaves DateTaken at DateTime.MinValue, the same as
							// when the attribute is absent.
							DateTime.TryParse(image_date.InnerText, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out photo.DateTaken);
						}

						// With the global setting on, an empty caption is replaced by the file
						// name without extension, so "beach.jpg" becomes "beach".
						if(string.IsNullOrEmpty(photo.Caption) && Globals.Settings.phanfare_use_filename_as_title_if_caption_blank)
						{
							photo.Caption = Utilities.StripHtmlTags(Path.GetFileNameWithoutExtension(node.Attributes["filename"].InnerText));
						}

						// get the size
						string xpath_prototype = "renditions/rendition[@rendition_type='{0}']";
						// Width and height come from the largest rendition present, starting at
						// Full; both stay 0 if no rendition is found.
						XmlNode rendition_node = GetRenditionNode(node, "Full", xpath_prototype);
						if(rendition_node != null)
						{
							photo.Width = Convert.ToInt32(rendition_node.Attributes["width"].Value, CultureInfo.InvariantCulture);
							photo.Height = Convert.ToInt32(rendition_node.Attributes["height"].Value, CultureInfo.InvariantCulture);
						}

						photos.Add(photo);
					}
				}

				// set cache
				cache.Add(saved_parameters, photos);

				return photos;
			}
			else
			{
				throw new PhanfareException(GetError(doc));
			}
		}

		XmlDocument GetResponseAsXml(NameValueCollection parameters)
		{
			// Non-secure by default; only Login asks for the secure form.
			return GetResponseAsXml(parameters, false);
		}

		XmlDocument GetResponseAsXml(NameValueCollection parameters, bool secure)
		{
			try
			{
				string result = WebConnection.ResponseToString(GetResponse(parameters, secure));

				XmlDocument doc = new XmlDocument();
				LoadXmlDoc(doc, result);

				// if the session has expired, log in again and retry once
				string stat = doc.DocumentElement.GetAttribute("stat");
				// Only a failure whose code_value is SessionExpired triggers a retry; other
				// failures are returned for the caller's own stat check.
				if(string.Compare(stat, "ok", false, CultureInfo.InvariantCulture) != 0)
				{
					XmlNode errorCodeNode = doc.DocumentElement.SelectSingleNode("//rsp").Attributes["code_value"];
					bool sessionExpired = (errorCodeNode != null && string.Compare(errorCodeNode.InnerText, "SessionExpired", true, CultureInfo.InvariantCulture) == 0);
					if(sessionExpired)
					{
						// The stored key is overwritten with nulls before logging in again. The
						// retried reply is not checked, so a second failure reaches the caller as
						// a normal error.
						PhanfareSessionKeys.StoreSessionKey(_email, _password, null, null, null);
						Login();
						// The resent request carries the new cookie, because SetRequestCookie
						// reads _session_cookie when each request is built.
						result = WebConnection.ResponseToString(GetResponse(parameters, secure));
						LoadXmlDoc(doc, result);
					}
				}
					
				return doc;
			}
			catch(WebConnectionException ex)
			{
				throw new PhanfareException(ex.Message);
			}
		}

		/// <summary>
		/// Get and parse API error.
		/// </summary>
		static string GetError(XmlDocument doc)
		{
			try
			{
				string error_message = "";

				// With code_value "SessionExpired" and msg "Please log in" the result is
				// "SessionExpired - Please log in"; either part alone is returned by itself.
				XmlNode error_code_node = doc.DocumentElement.SelectSingleNode("//rsp").Attributes["code_value"];
				XmlNode error_desc_node = doc.DocumentElement.SelectSingleNode("//rsp").Attributes["msg"];

				if(error_code_node != null && error_code_node.InnerText.Length > 0)
				{
					error_message += error_code_node.InnerText;

					// has both
					if(error_desc_node != null && error_desc_node.InnerText.Length > 0)
					{
						error_message += " - ";
					}
				}
				if(error_desc_node != null && error_desc_node.InnerText.Length > 0)
				{
					error_message += error_desc_node.InnerText;
				}

                // If both attributes are missing or empty, or anything above throws, the generic
                // invalid-response text is used.
                return string.IsNullOrEmpty(error_message) ? Resources.WebResponseIsNotValid : error_message;
			}
			catch
			{
				return Resources.WebResponseIsNotValid;
			}
		}

		private static void LoadXmlDoc(XmlDocument doc, string response)
		{
			try
			{
				// With no resolver, the parser does not fetch external resources named in the
				// response.
				doc.XmlResolver = null;
				doc.LoadXml(response);
			}
			catch (XmlException)
			{
				// Malformed XML gets an invalid-response message naming the source; any other
				// exception keeps its message in the formatted text.
				throw new PhanfareException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, Source));
			}
			catch (Exception ex)
			{
				throw new PhanfareException(string.Format(CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter, Environment.NewLine, ex.Message, Source));
			}
		}

		HttpWebResponse GetResponse(NameValueCollection parameters, bool secure)
		{
			// parameters must be in alpha order
			string[] keys = parameters.AllKeys;
			// The signature covers the parameters in this sorted key order, so both the signing
			// string and the URL must follow it.
			Array.Sort(keys);

			// signature stuff
			string api_key = URLsAndKeys.Phanfare2APIKey;
			string private_key = URLsAndKeys.Phanfare2PrivateKey;

			string baseURL = URLsAndKeys.Phanfare2BaseURL;
			// For parameters method=GetMyRelations, the signing string becomes
			// "api_key=K&method=GetMyRelations" followed by the private key, and its MD5 hash is
			// sent as sig.
			string signing_string = string.Format(CultureInfo.InvariantCulture, "api_key={0}", api_key);
			// The base URL's placeholder receives "s" for a secure request and nothing otherwise.
			string url = string.Format(CultureInfo.InvariantCulture, baseURL, secure ? "s" : "");
			url += signing_string;

			// NOTE: DO NOT urlEncode or urlDecode the values. The api apparently does the signature checking incorrectly.
			foreach(string key in keys)
			{
				signing_string += string.Format(CultureInfo.InvariantCulture, "&{0}={1}", key, parameters[key]);
				// Each value is signed in its raw form but URL-encoded in the query string, so one
				// value such as "a b" appears differently in the two.
				url += string.Format(CultureInfo.InvariantCulture, "&{0}={1}", key, HttpUtility.UrlEncode(parameters[key]));
			}

			signing_string += private_key;
			url += string.Format(CultureInfo.InvariantCulture, "&sig={0}", Utilities.Md5Hash(signing_string));

			try
			{
				return WebConnection.MakeRequest(url, _proxy, SetRequestCookie);
			}
			catch(WebConnectionException ex)
			{
				throw new PhanfareException(ex.Message);
			}
		}

		/// <summary>
		/// Callback that WebConnection.MakeRequest runs on each request before sending it. Without
		/// a cookie the request is left unchanged.
		/// </summary>
		void SetRequestCookie(HttpWebRequest request)
		{
			// we only set the cookie if we have it. (for access to private albums)
			if(_session_cookie != null && _session_cookie.Length > 0)
			{
				request.ContentType = "multipart/form-data";
				request.Method = "GET";
				request.SendChunked = false;
				// The container holds this one session cookie, given a client-side expiry one day
				// from now.
				request.CookieContainer = new CookieContainer(1);
				Cookie cookie = new Cookie();
				cookie.Domain = ".phanfare.com";
				cookie.Name = "phanfare2";
				cookie.Value = _session_cookie;
				cookie.Expires = DateTime.Now.AddDays(1);
				request.CookieContainer.Add(cookie);
			}
		}
	}

	/// <summary>
	/// Raised for service error replies, bad XML and wrapped connection failures. It has the
	/// standard constructors, including the serialization one.
	/// </summary>
	[Serializable]
	public class PhanfareException : System.Exception
	{
		public PhanfareException() {}

		public PhanfareException(string message) : base(message) {}

		public PhanfareException(string message, Exception inner) : base(message, inner) {}

		protected PhanfareException(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
	}
}
