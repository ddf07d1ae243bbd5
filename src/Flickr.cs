using System;
using System.Net;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web;
using System.Globalization;

namespace BackgroundSwitcher
{
  /// <summary>
  /// A class encapsulating the Flickr REST API
  /// </summary>
  public class Flickr : OauthBase, IDisposable
  {
    private IWebProxy _proxy;
    private FlickrOAuthInfo _oauth_info;
    private const string _source = "Flickr";
    private const string _extras = "rotation,date_taken,date_taken,date_taken,path_alias,owner_name,url_l,url_m,url_z,url_o,url_sq,o_dims,tags";
    private string _auth_token = "";

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="proxy"></param>
    public Flickr(IWebProxy proxy)
    {
      // Without OAuth info, every request is sent with only the api_key.
      this._proxy = proxy;
    }

    public Flickr(FlickrOAuthInfo oauth_info, IWebProxy proxy)
    {
      this._oauth_info = oauth_info;
      this._proxy = proxy;
    }

    /// <summary>
    /// A method to let the object clean
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Get the name of the source, in this case, Flickr
    /// </summary>
    public static string Source
    {
      get
      {
        return _source;
      }
    }

    /// <summary>
    /// The maximum number of photos per page
    /// </summary>
    public static int MaximumPhotosPerPage
    {
      get
      {
        // the limit set by Flickr
        return 300;
      }
    }

    /// <summary>
    /// The maximum number of photos allowed per call, as configured in the settings.
    /// </summary>
    public static int MaximumAllowedPhotosPerCall
    {
      get
      {
        return Globals.Settings.flickr_max_photos_per_call;
      }
    }

    /// <summary>
    /// The maximum number of photos Flickr allow from the Interestingness call.
    /// </summary>
    public static int MaximumPhotosFromInterestingnessCall
    {
      get
      {
        // the limit set by Flickr
        return 500;
      }
    }

    /// <summary>
    /// The base URL for the group
    /// </summary>
    public static string GroupBaseURL
    {
      get
      {
        return URLsAndKeys.FlickrGroupURL;
      }
    }

    /// <summary>
    /// Gets the URL for the login we need
    /// </summary>
    /// <param name="frob">The frob we request from Flickr</param>
    /// <param name="perms">The permissions we require</param>
    /// <returns>A string representing the URL we need</returns>
    public static string AuthGetLoginURL(string frob, FlickrAuthPerms perms)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("api_key", URLsAndKeys.FlickrKey);
      // The permission name is lowercased with the invariant culture, so culture-specific casing
      // rules cannot change it.
      parameters.Add("perms", perms.ToString().ToLower(
        System.Globalization.CultureInfo.InvariantCulture));
      parameters.Add("frob", frob);
      var url = URLsAndKeys.FlickrAuthBaseURL + "?";
      var signature = URLsAndKeys.FlickrSharedSecret;
      String[] keys = parameters.AllKeys;
      // The legacy signature needs the keys in sorted order. The hashed string is the secret
      // followed by each key and raw value, as in OAuthTokenFromOldToken.
      Array.Sort(keys);

      foreach (String key in keys)
      {
        url += key + "=" + HttpUtility.UrlEncode(parameters[key]) + "&";
        signature += key + parameters[key];
      }
      url += "api_sig=" + Utilities.Md5Hash(signature);
      return url;
    }

    /// <summary>
    /// Converts a string of tags into a string array
    /// </summary>
    /// <param name="tags">the string of tags to convert</param>
    /// <returns>An array of string</returns>
    public static string[] TagsToArray(string tags)
    {
      // Null or empty input gives a one-element array holding an empty string, not an empty array.
      // Repeated spaces or commas give empty elements too.
      return TagsToCSV(tags).Split(',');
    }

    /// <summary>
    /// Determines whether the specified photo as at least one of the tags in the specified set.
    /// </summary>
    /// <param name="photo">The photo to check.</param>
    /// <param name="tags">The tags we have to match agains.</param>
    /// <returns>True if the photo has at least one of the indicated tags.</returns>
    public static bool PhotoHasAtLeastOneOfTheseTags(
      FlickrPhotoInfo photo, string[] tags)
    {
      // A photo without tags never matches, whatever tags are asked for.
      if (photo.ExTags == null || photo.ExTags.Count == 0)
        return false;

      // Matching ignores case under the invariant culture. Empty search tags are skipped, so they
      // never match on their own.
      foreach (string t in tags)
        if (!Utilities.IsStringEmpty(t))
          foreach (string pt in photo.ExTags)
            if (String.Compare(pt, t, true, CultureInfo.InvariantCulture) == 0)
              return true;

      return false;
    }

    /// <summary>
    /// Converts a string of tags into a string array
    /// </summary>
    /// <param name="pools">the string of pools to convert</param>
    /// <returns>An array of string</returns>
    public static string[] GroupPoolsToArray(string pools)
    {
      // Commas and semicolons both separate pools, and blank entries are dropped. Example: "a;
      // b,,c" gives {"a", "b", "c"}.
      string[] source_array = pools.Split(',', ';');

      ArrayList target_array = new ArrayList();
      foreach (string s in source_array)
      {
        string trimmed = s.Trim();
        if (!Utilities.IsStringEmpty(trimmed))
          target_array.Add(trimmed);
      }
      return (string[])target_array.ToArray(typeof(string));
    }

    /// <summary>
    /// Get a list of the user's favourite photos
    /// </summary>
    /// <param name="user_id">The user to get the favourites from</param>
    /// <param name="count">The max number of photos to get</param>
    /// <returns>A list of photos</returns>
    public ArrayList GetFavouritePhotos(string user_id, int count)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.favorites.getList");
      parameters.Add("user_id", user_id);
      parameters.Add("page", "1");
      // Above the per-page limit, the first page asks for 300 and GetPhotos fetches the rest over
      // further pages, up to count.
      parameters.Add("per_page", count <= MaximumPhotosPerPage ?
        count.ToString(CultureInfo.InvariantCulture) :
        MaximumPhotosPerPage.ToString(CultureInfo.InvariantCulture));
      parameters.Add("extras", _extras);
      return GetPhotos(parameters, false, count);
    }

    /// <summary>
    /// Get the list of images from all contacts
    /// </summary>
    /// <param name="user_id">The user to get the contact list from</param>
    /// <returns>A list of photos</returns>
    public ArrayList GetContactsPhotos(string user_id)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.photos.getContactsPhotos");
      parameters.Add("user_id", user_id);
      // count 0 makes GetPhotos issue a single request and return whatever that page holds,
      // untruncated.
      parameters.Add("count", "50");
      parameters.Add("extras", _extras);
      return GetPhotos(parameters, false, 0);
    }

    /// <summary>
    /// Get the list of images from public photos of all contacts
    /// </summary>
    /// <param name="user_id">The user to get the contact list from</param>
    /// <returns>A list of photos</returns>
    public ArrayList GetContactsPublicPhotos(string user_id)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.photos.getContactsPublicPhotos");
      parameters.Add("user_id", user_id);
      parameters.Add("count", "50");
      parameters.Add("extras", _extras);
      return GetPhotos(parameters, false, 0);
    }

    /// <summary>
    /// Gets a Flickr group ID from its URL.
    /// </summary>
    /// <param name="url">The URL to the group</param>
    /// <returns></returns>
    public string GetGroupIdFromURL(string url)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.urls.lookupGroup");
      parameters.Add("url", url);
      string response = GetResponse(parameters);
      XmlDocument doc = new XmlDocument();
      LoadXmlDoc(doc, response);
      // Every reply carries stat. Anything but "ok" becomes a FlickrException built from the error
      // in the document, here and in the other calls.
      string stat = doc.DocumentElement.GetAttribute("stat");

      if (string.Compare(
        stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return doc.DocumentElement.SelectSingleNode(
          "//rsp/group").Attributes["id"].InnerText;
      }
      else
      {
        throw new FlickrException(RESTBase.GetError(doc));
      }
    }

    /// <summary>
    /// Get the id for the user specified.
    /// </summary>
    /// <param name="name">The user name, email or user id</param>
    /// <returns>The user id</returns>
    public string GetUserIdFromName(string name)
    {
      string user_id = string.Empty;
      // Only reading the lookup cache depends on the setting. The result is stored below either
      // way.
      if (Globals.Settings.flickr_cache_user_lookups)
      {
        user_id = FlickrUserLookup.Find(name);
      }
      if (!string.IsNullOrEmpty(user_id))
      {
        return user_id;
      }

      try
      {
        // The name is tried in order: as a user name, then as an email, and finally as a user id.
        user_id = FindUserIdByUserName(name);
      }
      catch (FlickrException)
      {
        try
        {
          user_id = FindUserIdByEmail(name);
        }
        catch (FlickrException)
        {
          // This call only confirms that the id exists, and its return value is unused. An unknown
          // id raises FlickrException, which leaves this method, so nothing is cached for it.
          GetUserNameForUserId(name);
          user_id = name;
        }
      }
      // Only resolved ids reach this point, since every failed lookup throws first.
      FlickrUserLookup.Add(name, user_id);
      return user_id;
    }

    private string FindUserIdByUserName(string name)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.people.findByUsername");
      parameters.Add("username", name);
      string response = GetResponse(parameters);
      XmlDocument doc = new XmlDocument();
      LoadXmlDoc(doc, response);
      string stat = doc.DocumentElement.GetAttribute("stat");

      if (string.Compare(
        stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return doc.DocumentElement.SelectSingleNode(
          "//rsp/user").Attributes["nsid"].InnerText;
      }
      else
      {
        throw new FlickrException(RESTBase.GetError(doc));
      }
    }

    private string FindUserIdByEmail(string email)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.people.findByEmail");
      parameters.Add("find_email", email);
      string response = GetResponse(parameters);
      XmlDocument doc = new XmlDocument();
      LoadXmlDoc(doc, response);
      string stat = doc.DocumentElement.GetAttribute("stat");

      if (string.Compare(
        stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return doc.DocumentElement.SelectSingleNode(
          "//rsp/user").Attributes["nsid"].InnerText;
      }
      else
      {
        throw new FlickrException(RESTBase.GetError(doc));
      }
    }

    private string GetUserNameForUserId(string user_id)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.people.getInfo");
      parameters.Add("user_id", user_id);
      string response = GetResponse(parameters);
      XmlDocument doc = new XmlDocument();
      LoadXmlDoc(doc, response);
      string stat = doc.DocumentElement.GetAttribute("stat");
      if (string.Compare(
        stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return doc.DocumentElement.SelectSingleNode(
          "//rsp/person/username").InnerText;
      }
      else
      {
        throw new FlickrException(RESTBase.GetError(doc));
      }
    }

    /// <summary>
    /// Gets the URL for a given photo in a certain size.
    /// </summary>
    /// <param name="photo_id">The Flickr photo ID</param>
    /// <param name="picture_size">The size desired</param>
    /// <returns>Information about the photo</returns>
    /// <remarks>Helpfully, all sizes are always returned...</remarks>
    public FlickrPhotoSize GetPhotoSize(
      string photo_id, FlickrPictureSize picture_size)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.photos.getSizes");
      parameters.Add("photo_id", photo_id);
      string response = GetResponse(parameters);
      XmlDocument doc = new XmlDocument();
      LoadXmlDoc(doc, response);
      string stat = doc.DocumentElement.GetAttribute("stat");

      if (string.Compare(
        stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
      {
        ArrayList sizes = new ArrayList();
        XmlNodeList nodes = doc.DocumentElement.SelectNodes("//rsp/sizes/size");

        if (nodes == null)
          throw new FlickrException(string.Format(
            CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));

        foreach (XmlNode n in nodes)
        {
          FlickrPhotoSize ps = new FlickrPhotoSize();
          ps.Label = n.Attributes["label"].InnerText;
          ps.Width = Convert.ToInt32(n.Attributes["width"].InnerText,
                                     CultureInfo.InvariantCulture);
          ps.Height = Convert.ToInt32(n.Attributes["height"].InnerText,
                                      CultureInfo.InvariantCulture);
          ps.Source = n.Attributes["source"].InnerText;
          sizes.Add(ps);
        }

        if (sizes.Count == 0)
          throw new FlickrException(Resources.FlickrErrorFailedToFindSizes);

        //设置默认的大小为最大的, 这样当没有对应的 label 时, 可以返回最大 size 的图片
        FlickrPhotoSize result_photo = sizes[sizes.Count-1] as FlickrPhotoSize;
        // The first label that matches the enum name, ignoring case, wins. If none matches, the
        // last listed size set above is returned.
        for (int i = 0; i < sizes.Count; i++)
        {
          string label_upper;
          label_upper = (sizes[i] as FlickrPhotoSize).Label.ToUpper(CultureInfo.InvariantCulture);
          if (string.Compare(label_upper,
                             picture_size.ToString().ToUpper(CultureInfo.InvariantCulture),
                             StringComparison.Ordinal) == 0)
          {
            result_photo = sizes[i] as FlickrPhotoSize;
            break;
          }
        }
        return result_photo;
      }
      else
      {
        throw new FlickrException(RESTBase.GetError(doc));
      }
    }

    /// <summary>
    /// Gets recent photos from Flickr
    /// </summary>
    /// <param name="count">The number of photo results</param>
    /// <returns>A list of photos</returns>
    public ArrayList GetRecentPhotos(int count)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.photos.getRecent");
      parameters.Add("page", "1");
      parameters.Add("per_page", count <= MaximumPhotosPerPage ?
        count.ToString(CultureInfo.InvariantCulture) :
        MaximumPhotosPerPage.ToString(CultureInfo.InvariantCulture));
      parameters.Add("extras", _extras);
      return GetPhotos(parameters, false, count); //Llama a la funcion GetPhotos
    }

    /// <summary>
    /// Search for photos in the Flickr database.
    /// </summary>
    /// <param name="count">The number of results</param>
    /// <param name="user_id">The user to get the photos from (can be null)</param>
    /// <param name="tags">Additional tags to search for (can be null)</param>
    /// <param name="text">Additional arbitrary text to search for (can be null)</param>
    /// <param name="tag_mode">Whether we are searching for ANY or ALL the tags</param>
    /// <param name="sort_mode">Sort order for resulting photos</param>
    /// <returns>A list of photos</returns>
    public ArrayList SearchPhotos(
      int count, string user_id, string tags, string text,
      FlickrTagMode tag_mode, FlickrSort sort_mode)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.photos.search");
      parameters.Add("media", "photos");
      parameters.Add("page", "1");
      parameters.Add("per_page", count <= MaximumPhotosPerPage ?
        count.ToString(CultureInfo.InvariantCulture) :
        MaximumPhotosPerPage.ToString(CultureInfo.InvariantCulture));
      parameters.Add("extras", _extras);

      if (user_id != null)
        parameters.Add("user_id", user_id);
      if (tags != null)
      {
        parameters.Add("tags", TagsToCSV(tags));
        parameters.Add("tag_mode",
          tag_mode.ToString().ToLower(CultureInfo.InvariantCulture));
      }
      if (text != null)
        parameters.Add("text", text);
      if (sort_mode == FlickrSort.Interestingness)
        parameters.Add("sort", "interestingness-desc");
      else if (sort_mode == FlickrSort.Relevance)
        parameters.Add("sort", "relevance");
      return GetPhotos(parameters, false, count);
    }

    /// <summary>
    /// Gets the most interesting photos on a specified day
    /// </summary>
    /// <param name="date">The day we wish to get interesting photos from</param>
    /// <param name="count">The number of results</param>
    /// <returns>An arraylist of FlickrPhotoInfo objects</returns>
    public ArrayList GetInterestingPhotosForDay(DateTime date, int count)
    {
      // We don't truncate the number of photos here even if the
      // number asked for is larger than MaximumPhotosFromInterestingnessCall,
      // since the last calls can always fail anyway.
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.interestingness.getList");
      parameters.Add("page", "1");
      parameters.Add("per_page", count <= MaximumPhotosPerPage ?
        count.ToString(CultureInfo.InvariantCulture) :
        MaximumPhotosPerPage.ToString(CultureInfo.InvariantCulture));
      parameters.Add("extras", _extras);

      // only add the date parameter if not today
      if (date != DateTime.Today)
      {
        // The comparison includes the time of day, so only a value exactly at midnight today omits
        // the date. The year is padded to four digits, and the month and day to two.
        parameters.Add("date", string.Format(CultureInfo.InvariantCulture,
          "{0:0000}-{1:00}-{2:00}", date.Year, date.Month, date.Day));
      }

      return GetPhotos(parameters, false, count);
    }

    /// <summary>
    /// Gets the list of galleries for a user
    /// </summary>
    /// <param name="user_id">The user to list the galleries for</param>
    /// <returns></returns>
    public ArrayList GetGalleries(string user_id)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.galleries.getList");
      parameters.Add("user_id", user_id);
      parameters.Add("page", "1");
      // Galleries are read from one page of up to 500, with no further paging.
      parameters.Add("per_page", "500");
      string response = GetResponse(parameters);
      XmlDocument doc = new XmlDocument();
      LoadXmlDoc(doc, response);
      string stat = doc.DocumentElement.GetAttribute("stat");
      if (string.Compare(
        stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
      {
        ArrayList galleries = new ArrayList();
        XmlNodeList nodes = doc.DocumentElement.SelectNodes("//rsp/galleries/gallery");

        if (nodes == null)
          throw new FlickrException(string.Format(
            CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));

        foreach (XmlNode n in nodes)
        {
          FlickrGallery gallery = new FlickrGallery();
          gallery.Id = n.Attributes["id"].InnerText;
          gallery.OwnerName = n.Attributes["username"].InnerXml;
          gallery.Count = Convert.ToInt32(n.Attributes["count_photos"].InnerText,
                                          CultureInfo.InvariantCulture);
          gallery.Title = n.SelectSingleNode("title").InnerText;
          galleries.Add(gallery);
        }
        return galleries;
      }
      else
      {
        throw new FlickrException(RESTBase.GetError(doc));
      }
    }

    /// <summary>
    /// Gets photos from the specified gallery.
    /// </summary>
    /// <param name="gallery_id">The gallery to get the photos from.</param>
    /// <param name="count">The number of photos to fetch.</param>
    /// <returns></returns>
    public ArrayList GetPhotosFromGallery(string gallery_id, int count)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.galleries.getPhotos");
      parameters.Add("extras", _extras);
      parameters.Add("gallery_id", gallery_id);
      parameters.Add("page", "1");
      parameters.Add("per_page", count <= MaximumPhotosPerPage ?
        count.ToString(CultureInfo.InvariantCulture) :
        MaximumPhotosPerPage.ToString(CultureInfo.InvariantCulture));

      return GetPhotos(parameters, false, count);
    }

    /// <summary>
    /// Gets the photo sets from a specified user.
    /// </summary>
    /// <param name="user_id">The user to get the photo sets from.</param>
    /// <returns></returns>
    public ArrayList GetPhotoSets(string user_id)
    {
      //<?xml version="1.0" encoding="utf-8" standalone="yes"?>
      //<rsp stat="ok">
      //<photosets cancreate="1">
      //    <photoset id="38603060025" 
      //        primary="3195250433" 
      //        secret="40635d6c94" 
      //        server="3116" 
      //        farm="4"
      //        photos="3" 
      //        videos="0">
      //        <title>Bento</title>
      //        <description></description>
      //    </photoset>
      //</photosets>
      //</rsp> 

      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.photosets.getList");
      parameters.Add("user_id", user_id);
      string response = GetResponse(parameters);
      XmlDocument doc = new XmlDocument();
      LoadXmlDoc(doc, response);
      string stat = doc.DocumentElement.GetAttribute("stat");
      if (string.Compare(
        stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
      {
        ArrayList sets = new ArrayList();
        XmlNodeList nodes = doc.DocumentElement.SelectNodes(
          "//rsp/photosets/photoset");

        if (nodes == null)
          throw new FlickrException(string.Format(
            CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));

        foreach (XmlNode n in nodes)
        {
          FlickrSet set = new FlickrSet();
          set.Id = n.Attributes["id"].InnerText;
          set.Count = Convert.ToInt32(n.Attributes["photos"].InnerText,
                                      CultureInfo.InvariantCulture);
          set.Title = n.SelectSingleNode("title").InnerText;
          sets.Add(set);
        }
        return sets;
      }
      else
      {
        throw new FlickrException(RESTBase.GetError(doc));
      }
    }

    /// <summary>
    /// Gets photos from the specified set.
    /// </summary>
    /// <param name="photoset_id">The set to get the photos from.</param>
    /// <returns></returns>
    public ArrayList GetPhotosFromSet(string photoset_id)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.photosets.getPhotos");
      parameters.Add("extras", _extras);
      parameters.Add("photoset_id", photoset_id);
      parameters.Add("media", "photos");

      // check cache for stale data
      NameValueCollection key_parameters = new NameValueCollection(parameters);
      // The key is copied before GetResponse adds api_key. The set is read in a single request
      // without paging, so the key carries no total_to_get.
      FlickrPhotoCache cache = new FlickrPhotoCache();
      ArrayList photos = cache.Find(key_parameters);
      if(photos != null) return photos;

      string response = GetResponse(parameters);
      XmlDocument doc = new XmlDocument();
      LoadXmlDoc(doc, response);
      string stat = doc.DocumentElement.GetAttribute("stat");
      if (string.Compare(
        stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
      {
        photos = GetPhotosFromXml(doc, true);
        cache.Add(key_parameters, photos);
        return photos;
      }
      else
      {
        throw new FlickrException(RESTBase.GetError(doc));
      }
    }

    /// <summary>
    /// Gets photos from the specified group.
    /// </summary>
    /// <param name="group_id">The group id to get the photos from.</param>
    /// <param name="count">The number of photos to get.</param>
    /// <returns></returns>
    public ArrayList GetPhotosFromGroup(string group_id, int count,
      string user_id)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.groups.pools.getPhotos");
      parameters.Add("group_id", group_id);
      parameters.Add("page", "1");
      parameters.Add("per_page", count <= MaximumPhotosPerPage ?
                     count.ToString(CultureInfo.InvariantCulture) :
                     MaximumPhotosPerPage.ToString(CultureInfo.InvariantCulture));

      parameters.Add("extras", _extras);
      if (user_id != null)
        parameters.Add("user_id", user_id);

      return GetPhotos(parameters, false, count);
    }

    /// <summary>
    /// Gets photos from the specified public favourites of a user
    /// </summary>
    /// <param name="user_id">The user to get the public favourites from.</param>
    /// <param name="count">The number of photos to get.</param>
    /// <returns></returns>
    public ArrayList GetPublicFavouritePhotos(string user_id, int count)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.favorites.getPublicList");
      parameters.Add("user_id", user_id);
      parameters.Add("page", "1");
      parameters.Add("per_page", count <= MaximumPhotosPerPage ?
                     count.ToString(CultureInfo.InvariantCulture) :
                     MaximumPhotosPerPage.ToString(CultureInfo.InvariantCulture));

      parameters.Add("extras", _extras);

      return GetPhotos(parameters, false, count);
    }

    /// <summary>
    /// Gets the photos from the specified user with the specified
    /// collection ID.  Returns all the photos from all the photosets
    /// inside this collection.
    /// </summary>
    /// <param name="collection_id">The collection to get the photos from.</param>
    /// <returns></returns>
    public ArrayList GetPhotosFromCollection(
      string user_id, string collection_id)
    {
      ArrayList results = new ArrayList();
      List<FlickrCollection> collections =
        GetCollectionsForUser(user_id, collection_id);
      // The first entry is the requested collection, or the first collection in the tree when no
      // id is given. Its Sets already include the sets of nested collections.
      if (collections.Count > 0)
      {
        // we can only expect one result
        FlickrCollection collection = collections[0];
        foreach (FlickrSet set in collection.Sets)
        {
          // Each set is fetched through GetPhotosFromSet, so sets already cached cost no request.
          results.AddRange(GetPhotosFromSet(set.Id));
        }
      }
      return results;
    }

    /// <summary>
    /// Gets the photo collection(s) inside the specified user's
    /// collection tree (or the specific collection if one is specified)
    /// </summary>
    /// <param name="user_id">The user we need the collection tree for.</param>
    /// <param name="collection_id">
    /// Optional. The collection we need.  If this is null or empty,
    /// the whole collection tree of the user will be returned.
    /// </param>
    public List<FlickrCollection> GetCollectionsForUser(
      string user_id, string collection_id)
    {
      // build Flickr URL
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.collections.getTree");
      if (!String.IsNullOrEmpty(user_id))
      {
        parameters.Add("user_id", user_id);
      }
      if (!String.IsNullOrEmpty(collection_id))
      {
        parameters.Add("collection_id", collection_id);
      }
      // auth_token is added before the cache lookup, so trees fetched under different tokens are
      // cached apart.
      if (!String.IsNullOrEmpty(_auth_token))
      {
        parameters.Add("auth_token", _auth_token);
      }

      // check cache for stale data
      NameValueCollection key_parameters = new NameValueCollection(parameters);
      FlickrCollectionCache cache = new FlickrCollectionCache();
      // Looking up by parameters finds what is stored below under key_parameters. The two hold the
      // same entries only because GetResponse, which adds api_key, has not run yet.
      List<FlickrCollection> collections = cache.Find(parameters);
      if (collections != null) return collections;

      // request and check Flickr response
      string response = GetResponse(parameters);
      XmlDocument doc = new XmlDocument();
      LoadXmlDoc(doc, response);
      string stat = doc.DocumentElement.GetAttribute("stat");
      if (String.Compare(
        stat, "ok", StringComparison.OrdinalIgnoreCase) != 0)
      {
        throw new FlickrException(RESTBase.GetError(doc));
      }

      //<rsp stat="ok">
      //<collections>
      //    <collection 
      //        id="72157594562219006"
      //        title="Europe" 
      //        description="" 
      //        iconsmall="http://www.flickr.com/images/buddyicon.jpg?v=0" 
      //        iconlarge="http://www.flickr.com/images/buddyicon.jpg?v=0"
      //        server="1203"
      //        secret="2c0298909a">
      //        <set 
      //            id="72157594500118410"    
      //            title="Germany"
      //            description="A photo of Germany" />
      //    </collection>
      //</collections>
      //</rsp>

      // build collection structure
      collections = new List<FlickrCollection>();
      // GetElementsByTagName finds collections at every depth. Nested collections therefore appear
      // as their own entries and also through their parent's Sets, in document order with each
      // parent before its children.
      XmlNodeList collection_nodes = doc.DocumentElement.GetElementsByTagName("collection");
      foreach (XmlNode collection_node in collection_nodes)
      {
        FlickrCollection collection = new FlickrCollection();
        collection.Id = collection_node.Attributes["id"].InnerText;
        collection.Title = collection_node.Attributes["title"].InnerText;
        collection.ThumbnailUrl = collection_node.Attributes["iconsmall"].InnerText;
        collection.Sets = GetSetsForCollection(collection_node);
        collections.Add(collection);
      }

      cache.Add(key_parameters, collections);
      return collections;
    }
    /// <summary>
    /// This walks depth first: a collection's own sets come before those of its nested collections.
    /// </summary>
    List<FlickrSet> GetSetsForCollection(XmlNode collection_node)
    {
      List<FlickrSet> sets = new List<FlickrSet>();

      // first all sets in this node
      XmlNodeList set_nodes = collection_node.SelectNodes("set");
      foreach (XmlNode set_node in set_nodes)
      {
        FlickrSet set = new FlickrSet();
        set.Id = set_node.Attributes["id"].InnerText;
        set.Title = set_node.Attributes["title"].InnerText;
        sets.Add(set);
      }

      // then within all sub collections
      XmlNodeList nested_collection_nodes = collection_node.SelectNodes("collection");
      foreach (XmlNode nested_collection_node in nested_collection_nodes)
      {
        sets.AddRange(GetSetsForCollection(nested_collection_node));
      }

      return sets;
    }

    /// <summary>
    /// A no-op method to test whether we can login at all, and whether
    /// the authorization tokens we have are still valid.
    /// </summary>
    public void TestConnection()
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.test.echo");
      GetResponse(parameters);
    }

    /// <summary>
    /// Gets a response from Flickr
    /// </summary>
    /// <param name="parameters">The name-value collection of parameters to pass to Flickr</param>
    /// <returns>The response text</returns>
    private string GetResponse(NameValueCollection parameters)
    {
      string url = URLsAndKeys.FlickrBaseURL;
      // api_key is added only when absent. OAuth requests remove it again below.
      if (parameters["api_key"] == null)
        parameters.Add("api_key", URLsAndKeys.FlickrKey);

      // Calculate the OAuth signature.
      NameValueCollection oauth_params = null;

      // With OAuth credentials, the request is signed and authorised by header instead of an
      // api_key query parameter. A null or empty FlickrOAuthInfo falls back to plain api_key
      // requests. Either way the caller's collection is modified, and GetPhotos reuses it across
      // pages.
      if (_oauth_info != null && !_oauth_info.IsEmpty())
      {
        // We HAVE to remove the api_key parameter from the signing,
        // as it's against the Flickr rules for OAuth apps to sign this.

        parameters.Remove("api_key");
        oauth_params = OAuthGetBasicParameters();
        oauth_params.Add("oauth_token", _oauth_info.Token);

        // The signature covers the method parameters, the basic OAuth parameters and the token. It
        // cannot cover oauth_signature itself, which is added only after it is computed.
        var parameters_to_sign =
          new NameValueCollection(parameters);
        parameters_to_sign.Add(oauth_params);

        // The signature is taken over the base URL without a query string, with the query
        // parameters inside parameters_to_sign. Any parameter added to the URL after this point
        // would no longer match the signature.
        var oauth_signature = OAuthCalculateSignature(
          "GET", URLsAndKeys.FlickrBaseURL,
          parameters_to_sign, _oauth_info.TokenSecret);

        // We will also need to pass this as part of the oauth_params
        // to the subsequent web request, so now we add it...
        oauth_params.Add("oauth_signature", oauth_signature);
      }

      // Sorting gives the same URL for the same parameters. It plays no part in the OAuth
      // signature computed above.
      url += "?";
      String[] keys = parameters.AllKeys;
      Array.Sort(keys);
      foreach (String key in keys)
      {
        url += key + "=" + HttpUtility.UrlEncode(
                  parameters[key]) + "&";
      }
      HttpWebResponse response = null;
      try
      {
        response = WebConnection.MakeRequest(
          url, _proxy, delegate(HttpWebRequest req)
          {
            // oauth_params is captured by the delegate. It is null for unsigned requests, and then
            // no header is added.
            if (oauth_params != null)
            {
              req.Headers.Add(
                "Authorization",
                OAuthCalculateAuthHeader(
                  oauth_params));
            }
          });
        return WebConnection.ResponseToString(response);
      }
      catch (WebConnectionException e)
      {
        // Transport failures surface as FlickrException carrying the connection message. Other
        // exception types pass through unchanged.
        throw new FlickrException(e.Message);
      }
    }

    /// <summary>
    /// The OAuth consumer secret from Flickr
    /// </summary>
    protected override string ConsumerSecret
    {
      get
      {
        return URLsAndKeys.FlickrSharedSecret;
      }
    }

    /// <summary>
    /// The consumer key for OAuth from Flickr
    /// </summary>
    protected override string ConsumerKey
    {
      get
      {
        return URLsAndKeys.FlickrKey;
      }
    }

    /// <summary>
    /// Request to log in using OAuth.  Returns a login url to which the software needs to send the user.
    /// </summary>
    /// <returns>
    /// A login url and a secret, if we managed to contact Flickr OK.
    /// </returns>
    public Pair<string, string> OAuthGetLoginURL()
    {
      string url = URLsAndKeys.FlickrOAuthRequestTokenURL;
      NameValueCollection parameters = OAuthGetBasicParameters();
      parameters.Add("oauth_callback", URLsAndKeys.FlickrCallbackURL);
      // No token secret exists yet at the request-token stage, so only the consumer secret signs
      // this call. The callback is part of the signed parameters.
      string signature = OAuthCalculateSignature("GET", url, parameters, null);
      parameters.Add("oauth_signature", signature);
      HttpWebResponse response = null;
      try
      {
        response = WebConnection.MakeRequest(
          url, _proxy, delegate(HttpWebRequest req)
          {
            req.Headers.Add(
              "Authorization",
              OAuthCalculateAuthHeader(parameters));
          });
        string content = WebConnection.ResponseToString(response);

        // Parse returned information
        string token = string.Empty;
        string token_secret = string.Empty;
        Dictionary<string, string> param =
          Utilities.GetParametersFromQuery(content, true);
        if (param.ContainsKey("oauth_token"))
        {
          token = param["oauth_token"];
        }
        if (param.ContainsKey("oauth_token_secret"))
        {
          token_secret = param["oauth_token_secret"];
        }

        // A missing token secret is tolerated and returned as an empty string. Only a missing
        // token throws.
        if (string.IsNullOrEmpty(token))
        {
          throw new FlickrException(string.Format(
            CultureInfo.CurrentCulture, Resources.FlickrError,
            "Missing oauth_token"));
        }
        // The caller must keep the token secret and pass it to OAuthGetAccess. It is not stored on
        // this object.
        return new Pair<string, string>(
          String.Format(
            CultureInfo.InvariantCulture,
            URLsAndKeys.FlickrOAuthAuthoriseURL, token),
          token_secret);
      }
      catch (WebConnectionException e)
      {
        throw new FlickrException(string.Format(
          CultureInfo.CurrentCulture, Resources.FlickrError,
          e.Message));
      }
    }

    /// <summary>
    /// Tries to convert the passed in authorization parameters into OAuth access parameters
    /// once the user has been to our Flickr login web page.
    /// </summary>
    /// <param name="auth_params">These are returned by Flickr when the user logs in.  They're
    /// the same as the URL parameters the browser ends up at...</param>
    /// <param name="secret">This is returned by our OAuthGetLogin request above.</param>
    /// <returns>The full FlickrOAuthInfo chunk required by all subsequent OAuth requests.</returns>
    public FlickrOAuthInfo OAuthGetAccess(string auth_params, string secret)
    {
      string url = URLsAndKeys.FlickrOAuthAccessTokenUrl;

      // Split the parameters and add them to our list.
      Dictionary<string, string> param =
        Utilities.GetParametersFromQuery(auth_params, true);
      // Both keys must be present. Any other parameters in the query string are also copied into
      // the signed request.
      if (!param.ContainsKey("oauth_token") || !param.ContainsKey("oauth_verifier"))
      {
        throw new FlickrException(string.Format(
          CultureInfo.CurrentCulture, Resources.FlickrError,
          "OAuth error"));
      }

      NameValueCollection parameters = OAuthGetBasicParameters();
      parameters.Add("oauth_token_secret", secret);
      foreach (string key in param.Keys)
      {
        parameters.Add(key, param[key]);
      }

      // The request is signed with the request-token secret obtained from OAuthGetLoginURL.
      string signature = OAuthCalculateSignature(
        "GET", url, parameters, secret);
      parameters.Add("oauth_signature", signature);
      HttpWebResponse response = null;
      try
      {
        response = WebConnection.MakeRequest(
          url, _proxy, delegate(HttpWebRequest req)
          {
            req.Headers.Add(
              "Authorization",
              OAuthCalculateAuthHeader(parameters));
          });
        string content = WebConnection.ResponseToString(response);

        // Parse + use returned information
        Dictionary<string, string> dict =
          Utilities.GetParametersFromQuery(content, true);
        // All three values are required. The new info is returned, not stored on this object.
        if (dict.ContainsKey("oauth_token") &&
            dict.ContainsKey("oauth_token_secret") &&
            dict.ContainsKey("user_nsid"))
        {
          FlickrOAuthInfo info = new FlickrOAuthInfo();
          info.Token = dict["oauth_token"];
          info.TokenSecret = dict["oauth_token_secret"];
          info.UserId = dict["user_nsid"];
          return info;
        }
        else
        {
          throw new FlickrException(string.Format(
            CultureInfo.CurrentCulture, Resources.FlickrError, "oauth"));
        }

      }
      catch (WebConnectionException e)
      {
        throw new FlickrException(string.Format(
          CultureInfo.CurrentCulture, Resources.FlickrError,
          e.Message));
      }
    }

    /// <summary>
    /// Check the token passed in corresponds to the token we're using and that everything's OK in the world
    /// </summary>
    /// <returns></returns>
    public bool OAuthCheckToken(string token)
    {
      // The check is made for the credentials this object signs with. The token argument is only
      // compared against the server's answer.
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.auth.oauth.checkToken");
      string response = GetResponse(parameters);
      XmlDocument doc = new XmlDocument();
      LoadXmlDoc(doc, response);
      string stat = doc.DocumentElement.GetAttribute("stat");

      if (string.Compare(
        stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
      {
        string oauth_token = doc.DocumentElement.SelectSingleNode(
          "//rsp/oauth/token").InnerText;
        // The comparison ignores case. A mismatch returns false, while a failed call throws, so
        // callers must handle both outcomes.
        if (string.Compare(token, oauth_token,
            StringComparison.InvariantCultureIgnoreCase) == 0)
        {
          // Don't support perms at all right now...
          return true;
        }
        return false;
      }
      else
      {
        throw new FlickrException(RESTBase.GetError(doc));
      }
    }

    /// <summary>
    /// This attempts to create a new OAuth token from the old flickr token.
    /// This can be used to quickly fetch a new OAuth token for someone once
    /// we've upgraded, in case the user doesn't want to authorize us again on the web...
    /// </summary>
    /// <param name="auth_token">The existing token from the existing data</param>
    /// <param name="user_id">The user id to associate with the new token</param>
    /// <returns>The new token</returns>
    public FlickrOAuthInfo OAuthTokenFromOldToken(string auth_token, string user_id)
    {
      NameValueCollection parameters = new NameValueCollection();
      parameters.Add("method", "flickr.auth.oauth.getAccessToken");
      parameters.Add("api_key", URLsAndKeys.FlickrKey);
      parameters.Add("auth_token", auth_token);
      // This uses the older api_sig signing, not OAuth. The string hashed with MD5 is the shared
      // secret followed by each sorted key and its raw value. For parameters a=1 and b=2 that is
      // the secret, then "a1b2". The URL carries the encoded values, while the signature uses the
      // unencoded ones.
      string url = URLsAndKeys.FlickrBaseURL + "?";
      var signature = URLsAndKeys.FlickrSharedSecret;
      String[] keys = parameters.AllKeys;
      Array.Sort(keys);

      foreach (String key in keys)
      {
        url += key + "=" + HttpUtility.UrlEncode(parameters[key]) + "&";
        signature += key + parameters[key];
      }
      url += "api_sig=" + Utilities.Md5Hash(signature);

      HttpWebResponse response = null;
      try
      {
        // No Authorization header is sent, because api_sig in the URL authenticates this request.
        response = WebConnection.MakeRequest(url, _proxy);
        string content = WebConnection.ResponseToString(response);
        XmlDocument doc = new XmlDocument();
        LoadXmlDoc(doc, content);
        string stat = doc.DocumentElement.GetAttribute("stat");

        if (string.Compare(
          stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
        {
          string new_token = doc.DocumentElement.SelectSingleNode(
            "//rsp/auth/access_token").Attributes["oauth_token"].InnerText;
          string new_token_secret = doc.DocumentElement.SelectSingleNode(
            "//rsp/auth/access_token").Attributes["oauth_token_secret"].InnerText;
          // _oauth_info has to be replaced before OAuthCheckToken runs. That call goes through
          // GetResponse, which signs with whatever credentials this object holds, so this order
          // makes it check the new token.
          _oauth_info = new FlickrOAuthInfo();
          _oauth_info.Token = new_token;
          _oauth_info.TokenSecret = new_token_secret;
          _oauth_info.UserId = user_id;
          // Now check OK...
          bool ok = OAuthCheckToken(new_token);
          if (ok)
          {
            return _oauth_info;
          }
          else
          {
            throw new FlickrException();
          }
        }
        else
        {
          throw new FlickrException(RESTBase.GetError(doc));
        }
      }
      catch (WebConnectionException e)
      {
        throw new FlickrException(e.Message);
      }
    }

    /// <summary>
    /// Executes a request for photos
    /// </summary>
    /// <param name="parameters">The parameters to pass above basic ones</param>
    /// <param name="from_set">Whether the XPATH needs to start from photoset
    /// (this is two-stage because the same info is returned by photoset calls,
    /// but the Xpath doesn't work with rsp/photos...)</param>
    /// <param name="count">Gives up to this many photos in the return list</param>
    /// <returns></returns>
    private ArrayList GetPhotos(
      NameValueCollection parameters, bool from_set, int count)
    {
      // auth_token is added before the cache key is built, so results fetched under different
      // tokens are cached apart.
      if (!String.IsNullOrEmpty(_auth_token))
      {
        parameters.Add("auth_token", _auth_token);
      }

      int current_page = 0;
      int total_pages = 0;
      int total_photos = 0;

      // Make sure our key includes the total count wanted
      // in addition to the parameters
      NameValueCollection key_parameters = new NameValueCollection(parameters);
      // The copy is taken before the loop and before GetResponse. Both change parameters (page,
      // per_page, api_key), so the key always describes the first-page request. total_to_get stops
      // a request for 50 photos from reusing a cached list of 10 whose parameters are otherwise
      // equal.
      key_parameters.Add(
        "total_to_get", count.ToString(CultureInfo.InvariantCulture));
      FlickrPhotoCache cache = new FlickrPhotoCache();
      ArrayList photos = cache.Find(key_parameters);
      if (photos != null) return photos;
      photos = new ArrayList();

      // ok, go for it
      string key = from_set ? "//rsp/photoset" : "//rsp/photos";

      do
      {
        current_page++;
        parameters["page"] = current_page.ToString(CultureInfo.InvariantCulture);
        // Only the first page is trimmed to count. Later pages keep the full page size so their
        // offsets line up, and any excess is dropped below. When count is 0, as in the contacts
        // calls, per_page becomes 0 and the totals below are never read, so exactly one request is
        // made.
        if (current_page == 1 && count < (photos.Count + MaximumPhotosPerPage))
        {
          // Only grab what we need, but only if we're near the end of the count here...
          parameters["per_page"] =
            Convert.ToString(count - photos.Count, CultureInfo.InvariantCulture);
        }
        string response = GetResponse(parameters);
        XmlDocument doc = new XmlDocument();
        LoadXmlDoc(doc, response);
        string stat = doc.DocumentElement.GetAttribute("stat");

        if (string.Compare(
          stat, "ok", StringComparison.OrdinalIgnoreCase) == 0)
        {
          // pages and total are read only when a count is wanted. Otherwise both stay 0 and the
          // loop ends after the first page.
          if (count > 0)
          {
            if (!Int32.TryParse(doc.SelectSingleNode(key).Attributes[
              "pages"].InnerText, out total_pages))
            {
              total_pages = 0;
            }
            if (!Int32.TryParse(doc.SelectSingleNode(key).Attributes[
              "total"].InnerText, out total_photos))
            {
              total_photos = 0;
            }
          }

          // add the extra page of results to the list of photos
          photos.AddRange(GetPhotosFromXml(doc, from_set));
          if (count > 0 && photos.Count > count)
            photos.RemoveRange(count, photos.Count - count);
        }
        else
        {
          throw new FlickrException(RESTBase.GetError(doc));
        }
      }
      // The loop stops when enough photos are collected, when the server's total is reached, or
      // when no pages are left. A total or page count that failed to parse is 0, which also ends
      // the loop after the current page.
      while (photos.Count < count &&
             total_photos > photos.Count && current_page < total_pages);

      cache.Add(key_parameters, photos);
      return photos;
    }

    /// <summary>
    /// Gets the photos from a specified root node
    /// </summary>
    /// <param name="doc">The document to get the photos from</param>
    /// <param name="from_set">Whether from a set or not</param>
    /// <returns>An array list of data on the photos</returns>
    private static ArrayList GetPhotosFromXml(XmlDocument doc, bool from_set)
    {
      string from_set_key = from_set ?
        "//rsp/photoset/photo" : "//rsp/photos/photo";

      ArrayList photos = new ArrayList();

      XmlNodeList nodes =
        doc.DocumentElement.SelectNodes(from_set_key);

      if (nodes == null)
        throw new FlickrException(string.Format(
          CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));

      foreach (XmlNode n in nodes)
      {
        FlickrPhotoInfo photo_info = new FlickrPhotoInfo();
        photo_info.Id = n.Attributes["id"].InnerText;
        photo_info.OwnerName = n.Attributes["ownername"].InnerText;
        photo_info.Secret = n.Attributes["secret"].InnerText;
        photo_info.Title = n.Attributes["title"].InnerText;
        photo_info.OriginalFound = false;

        if (n.Attributes["rotation"] != null)
        {
          photo_info.Rotation = n.Attributes["rotation"].InnerText;
        }

        // -1 marks a size absent from the response. Int32.TryParse sets its output to 0 on
        // failure, so an unparsable attribute leaves 0, not -1.
        photo_info.Width = -1;
        photo_info.Height = -1;
        photo_info.MWidth = photo_info.MHeight =
          photo_info.LWidth = photo_info.LHeight = -1;

        // Fill only the parameters that are currently available. They may overwrite each other
        if (n.Attributes["width_m"] != null && n.Attributes["height_m"] != null)
        {
          Int32.TryParse(n.Attributes["width_m"].InnerText, out photo_info.MWidth);
          Int32.TryParse(n.Attributes["height_m"].InnerText, out photo_info.MHeight);
          photo_info.Width = photo_info.LWidth = photo_info.MWidth;
          photo_info.Height = photo_info.LHeight = photo_info.MHeight;
        }

        if (n.Attributes["width_z"] != null && n.Attributes["height_z"] != null)
        {
          Int32.TryParse(n.Attributes["width_z"].InnerText, out photo_info.MWidth);
          Int32.TryParse(n.Attributes["height_z"].InnerText, out photo_info.MHeight);
          photo_info.Width = photo_info.LWidth = photo_info.MWidth;
          photo_info.Height = photo_info.LHeight = photo_info.MHeight;
        }

        if (n.Attributes["width_l"] != null && n.Attributes["height_l"] != null)
        {
          Int32.TryParse(n.Attributes["width_l"].InnerText, out photo_info.LWidth);
          Int32.TryParse(n.Attributes["height_l"].InnerText, out photo_info.LHeight);
          photo_info.Width = photo_info.LWidth;
          photo_info.Height = photo_info.LHeight;
        }

        // Original dimensions replace only Width and Height. LWidth and LHeight keep the l size or
        // the best smaller one.
        if (n.Attributes["width_o"] != null && n.Attributes["height_o"] != null)
        {
          Int32.TryParse(n.Attributes["width_o"].InnerText, out photo_info.Width);
          Int32.TryParse(n.Attributes["height_o"].InnerText, out photo_info.Height);
        }

        if (n.Attributes["url_sq"] != null)
        {
          photo_info.SquareUrl = n.Attributes["url_sq"].InnerText;
        }
        // URLs follow the same order. MediumUrl, LargeUrl and OriginalUrl each end as the largest
        // URL present at or below their size, so with only url_m all three are equal.
        // OriginalFound is true only when url_o itself was present.
        if (n.Attributes["url_m"] != null)
        {
          photo_info.MediumUrl = n.Attributes["url_m"].InnerText;
          photo_info.LargeUrl = photo_info.MediumUrl;
          photo_info.OriginalUrl = photo_info.LargeUrl;
        }
        if (n.Attributes["url_z"] != null)
        {
          photo_info.MediumUrl = n.Attributes["url_z"].InnerText;
          photo_info.LargeUrl = photo_info.MediumUrl;
          photo_info.OriginalUrl = photo_info.LargeUrl;
        }

        if (n.Attributes["url_l"] != null)
        {
          photo_info.LargeUrl = n.Attributes["url_l"].InnerText;
          photo_info.OriginalUrl = photo_info.LargeUrl;
        }

        if (n.Attributes["url_o"] != null)
        {
          photo_info.OriginalUrl = n.Attributes["url_o"].InnerText;
          photo_info.OriginalFound = true;
        }

        // The photo page URL prefers the path alias, then the owner id, and skips either one when
        // it is empty.
        if (n.Attributes["pathalias"] != null &&
            !String.IsNullOrEmpty(n.Attributes["pathalias"].InnerText))
        {
          photo_info.ExUrlToPhoto = URLsAndKeys.FlickrPhotoBaseURL +
                                    n.Attributes["pathalias"].InnerText +
                                    "/" + photo_info.Id + "/";
        }
        else if (n.Attributes["owner"] != null &&
          !String.IsNullOrEmpty(n.Attributes["owner"].InnerText))
        {
          photo_info.ExUrlToPhoto = URLsAndKeys.FlickrPhotoBaseURL +
                                    n.Attributes["owner"].InnerText +
                                    "/" + photo_info.Id + "/";
        }

        // This covers responses that put owner only on the enclosing element rather than on each
        // photo. If no source applies, ExUrlToPhoto stays unset.
        if (String.IsNullOrEmpty(photo_info.ExUrlToPhoto) &&
            n.ParentNode.Attributes["owner"] != null)
        {
          photo_info.ExUrlToPhoto = URLsAndKeys.FlickrPhotoBaseURL +
                                    n.ParentNode.Attributes["owner"].InnerText +
                                    "/" + photo_info.Id + "/";
        }

        if (n.Attributes["datetaken"] != null)
        {
          // If parsing fails, TryParse leaves ExDateTaken as DateTime.MinValue.
          DateTime.TryParse(n.Attributes["datetaken"].InnerText,
            CultureInfo.InvariantCulture, DateTimeStyles.None,
            out photo_info.ExDateTaken);
        }
        if (n.Attributes["tags"] != null)
        {
          photo_info.ExTags = new ArrayList();
          // Tags are split on single spaces. An empty tags attribute yields one empty tag, and
          // consecutive spaces yield empty entries. Empty entries can never match in
          // PhotoHasAtLeastOneOfTheseTags.
          string[] tags = n.Attributes["tags"].InnerText.Split(' ');
          foreach (string tag in tags)
          {
            string trimed = tag.Trim();
            photo_info.ExTags.Add(trimed);
          }
        }

        photos.Add(photo_info);
      }
      return photos;
    }

    /// <summary>
    /// Converts a string with multiple tags separated by either space or comma
    /// into a string with multiple tags separated by a single comma.
    /// </summary>
    /// <param name="tags">The tags string to convert.</param>
    /// <returns>A string containing the comma separated tags.</returns>
    private static string TagsToCSV(string tags)
    {
      if (string.IsNullOrEmpty(tags))
        return string.Empty;
      
      //replace all spaces with commas
      tags = Regex.Replace(tags," ",",");

      //restore the spaces inside the quotes
      string sp_pattern = @"""[\w\s,'\\/]*""";

      // Example: sunset "new york" beach becomes sunset,"new,york",beach, then sunset,"new
      // york",beach, and finally sunset,new york,beach. Matches come from the string before any
      // restore, and they still line up because each restore swaps one character for one.
      Match m = Regex.Match(tags, sp_pattern);
      while(m != null && m.Value.Length != 0)
      {
        string restored_phrase = Regex.Replace (m.Value, @",", " ");
        tags = Regex.Replace (tags, m.Value, restored_phrase);
        m = m.NextMatch();
      }

      // Quotes are removed only after they have marked the phrases. Consecutive spaces leave empty
      // entries, so "a  b" becomes "a,,b".
      return tags.Replace("\"","");
    }

    /// <summary>
    /// Loads the specified response into an xml document; throws a FlickrException if not valid.
    /// </summary>
    /// <param name="doc">The doc to load.</param>
    /// <param name="response">The response to load into the document.</param>
    private static void LoadXmlDoc(XmlDocument doc, string response)
    {
      try
      {
        // With no resolver, external DTDs or entities named in the response are not fetched.
        doc.XmlResolver = null;
        // The response is trimmed because LoadXml rejects text before the XML declaration.
        doc.LoadXml(response.Trim());
      }
      catch (System.Xml.XmlException)
      {
        throw new FlickrException(string.Format(
            CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
      }
      catch (Exception e)
      {
        // Any other failure, including a null response, is wrapped with its message and the source
        // name.
        throw new FlickrException(string.Format(
          CultureInfo.CurrentCulture, Resources.SourceErrorMessageFormatter,
          Environment.NewLine, e.Message, _source));
      }
    }
  }
}
