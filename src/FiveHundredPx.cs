/*
 * Fetches photo listings from the 500px REST API and turns the JSON into FiveHundredPxPhoto
 * objects. The public GetPhotos maps a photo set onto query parameters, then the private overload
 * adds paging, size and sort options. It serves a cached list when one exists and otherwise walks
 * result pages until it has enough photos or the pages run out. GetResponse builds each request
 * URL, and CheckResponse turns an "error" field into a FiveHundredPxException.
 * GetWorkFriendlyPhotos filters the parsed list afterwards.
 */
namespace BackgroundSwitcher
{
  using System;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Globalization;
  using System.Net;
  using System.Web;

  /// <summary>
  /// Query-building client for the 500px photo endpoints; the proxy given at construction is passed
  /// to every request.
  /// </summary>
  public class FiveHundredPx : OauthBase, IDisposable
  {
    /// <summary>
    /// Name of source
    /// </summary>
    private const string _source = "500px";

    /// <summary>
    /// Max number of photos to return per search parameter
    /// </summary>
    private const int _max_photos = 200;

    /// <summary>
    /// Web proxy
    /// </summary>
    private IWebProxy _proxy;

    /// <summary>
    /// Base url for all rest calls.
    /// </summary>
    private string _base_url = URLsAndKeys.FiveHundredPxBaseURL;

    /// <summary>
    /// Initializes a new instance of the <see cref="FiveHundredPx"/> class.
    /// </summary>
    public FiveHundredPx(IWebProxy proxy)
    {
      _proxy = proxy;
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Gets the hardcoded list of 500px categories
    /// </summary>
    public static List<string> GetCategories()
    {
      // A fresh list is built on every call, so callers may change it without affecting later
      // calls.
      return new List<string>{
        "Uncategorized",
        "Abstract",
        "Animals",
        "Black and White",
        "Celebrities",
        "City and Architecture",
        "Commercial",
        "Concert",
        "Family",
        "Fashion",
        "Film",
        "Fine Art",
        "Food",
        "Journalism",
        "Landscapes",
        "Macro",
        "Nature",
        "Nude",
        "People",
        "Performing Arts",
        "Sport",
        "Still Life",
        "Street",
        "Transportation",
        "Travel",
        "Underwater",
        "Urban Exploration",
        "Wedding",
      };
    }

    public static string Source
    {
      get { return _source; }
    }

    protected override string ConsumerSecret
    {
      get { return URLsAndKeys.FiveHundredPxConsumerSecret; }
    }

    protected override string ConsumerKey
    {
      get { return URLsAndKeys.FiveHundredPxConsumerKey; }
    }

    /// <summary>
    /// Returns a list of 500px photos
    /// </summary>
    public List<FiveHundredPxPhoto> GetPhotos(FiveHundredPxPhotoSet set)
    {
      // The "method" entry names the endpoint path; GetResponse appends it to the base URL and
      // then strips it from the query.
      NameValueCollection parameters = new NameValueCollection();

      parameters.Add("method", "photos");
      switch (set.SearchType)
      {
        case FiveHundredPxSearchType.Popular:
          parameters.Add("feature", "popular");
          break;
        case FiveHundredPxSearchType.Editors:
          parameters.Add("feature", "editors");
          break;
        case FiveHundredPxSearchType.Upcoming:
          parameters.Add("feature", "upcoming");
          break;
        case FiveHundredPxSearchType.FreshToday:
          parameters.Add("feature", "fresh_today");
          break;
        case FiveHundredPxSearchType.SearchTerms:
          // Search uses a different endpoint, so the "photos" method added above is overwritten
          // rather than added a second time.
          parameters["method"] = "photos/search";
          parameters.Add("term", set.SearchTerms);
          break;
      }

      if (!string.IsNullOrEmpty(set.Category))
      {
        // A non-empty category is sent as the "only" filter; with no category, all categories are
        // searched.
        parameters.Add("only", set.Category);
      }

      return this.GetPhotos(parameters);
    }

    /// <summary>
    /// Returns only photos marked as work safe
    /// </summary>
    public List<FiveHundredPxPhoto> GetWorkFriendlyPhotos(List<FiveHundredPxPhoto> photos)
    {
      // Returns a new list holding every photo whose Adult flag is false; the input list is left
      // unchanged.
      List<FiveHundredPxPhoto> new_list = new List<FiveHundredPxPhoto>();
      foreach (FiveHundredPxPhoto photo in photos)
      {
        if (!photo.Adult)
        {
          new_list.Add(photo);
        }
      }

      return new_list;
    }

    /// <summary>
    /// Returns a list of 500px photos based on the passed in parameters
    /// </summary>
    private List<FiveHundredPxPhoto> GetPhotos(NameValueCollection parameters)
    {
      string method = parameters["method"];
      // The "[]" suffix makes GetResponse send one entry per comma-separated size, which asks for
      // the three sizes parsed below.
      parameters.Add("image_size[]", "3,4,2048");
      parameters.Add("rpp", "50");

      if (Globals.Settings.fivehundredpx_order_by_votes)
      {
        parameters.Add("sort", "votes_count");
      }

      // The copy is taken before "page" and "consumer_key" are added, so the cache is keyed only
      // on the search options.
      NameValueCollection cache_key = new NameValueCollection(parameters);

      int current_page = 0;

      List<FiveHundredPxPhoto> results = new FiveHundredPxPhotoCache().Find(cache_key);
      if (results != null)
      {
        return results;
      }
      else
      {
        results = new List<FiveHundredPxPhoto>();
      }

      long total_pages = 0;
      do
      {
        current_page++;
        // GetResponse removes "method" from the collection, so it has to be set again before each
        // page request.
        parameters["page"] = current_page.ToString();
        parameters["method"] = method;

        object parsed_json;
        // Any body that is not valid JSON fails the whole fetch with the generic invalid-response
        // message.
        if (!SimpleJson.TryDeserializeObject(this.GetResponse(parameters), out parsed_json))
        {
          throw new FiveHundredPxException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidResponse, _source));
        }

        JsonObject json = parsed_json as JsonObject;
        CheckResponse(json);

        if (json.ContainsKey("photos") && json["photos"] != null)
        {
          JsonArray jsonArray = json["photos"] as JsonArray;
          foreach (JsonObject jsonObj in jsonArray)
          {
            if (jsonObj["id"] != null)
            {
              FiveHundredPxPhoto photo = new FiveHundredPxPhoto();

              photo.PhotoId = jsonObj["id"].ToString();

              DateTime created;
              if (DateTime.TryParse(jsonObj["created_at"] as string, out created))
              {
                photo.Created = created;
              }

              JsonArray imageArray = jsonObj["images"] as JsonArray;
              // Size "3" fills the thumbnail, "4" the medium image and "2048" the full size; any
              // other sizes are ignored.
              foreach (JsonObject image in imageArray)
              {
                if (image.ContainsKey("size") && image["size"] != null
                  && image.ContainsKey("url"))
                {
                  if (string.Compare(image["size"].ToString(), "3", true, CultureInfo.InvariantCulture) == 0)
                  {
                    photo.ThumbNail = image["url"].ToString();
                  }
                  else if (string.Compare(image["size"].ToString(), "4", true, CultureInfo.InvariantCulture) == 0)
                  {
                    photo.MediumSize = image["url"].ToString();
                  }
                  else if (string.Compare(image["size"].ToString(), "2048", true, CultureInfo.InvariantCulture) == 0)
                  {
                    photo.FullSize = image["url"].ToString();
                  }
                }

                // We first need to loop through all the possible sizes to make sure we get the thumb none null.
                if (!string.IsNullOrEmpty(photo.FullSize) && string.IsNullOrEmpty(photo.ThumbNail))
                {
                  // Runs after each image, so a full-size URL stands in for a missing thumbnail,
                  // and a size "3" entry that comes later still replaces it.
                  photo.ThumbNail = photo.FullSize;
                }
              }

              // -1 marks unknown dimensions and is kept unless both width and height parse as
              // integers.
              photo.Width = -1;
              photo.Height = -1;
              int width;
              int height;
              if (jsonObj.ContainsKey("width") && jsonObj["width"] != null
                && jsonObj.ContainsKey("height") && jsonObj["height"] != null
                && int.TryParse(jsonObj["width"].ToString(), out width)
                && int.TryParse(jsonObj["height"].ToString(), out height))
              {
                photo.Width = width;
                photo.Height = height;
              }

              if (jsonObj.ContainsKey("name"))
              {
                photo.Name = jsonObj["name"].ToString();
              }

              if (jsonObj.ContainsKey("user") && jsonObj["user"] != null)
              {
                JsonObject user = jsonObj["user"] as JsonObject;

                if (user.ContainsKey("username") && user["username"] != null)
                {
                  photo.UserName = user["username"].ToString();
                }

                if (user.ContainsKey("firstname") && user["firstname"] != null
                  && user.ContainsKey("lastname"))
                {
                  // A null last name joins as an empty string and the trim drops the extra space,
                  // so "Ann" plus null gives "Ann".
                  photo.UserFullName = (user["firstname"].ToString() + " " + user["lastname"]).Trim();
                }
              }

              bool adult_content;
              // The flag is set only when "nsfw" parses as a boolean; otherwise Adult keeps its
              // default.
              if (jsonObj.ContainsKey("nsfw") && jsonObj["nsfw"] != null && bool.TryParse(jsonObj["nsfw"].ToString(), out adult_content))
              {
                photo.Adult = adult_content;
              }

              if (photo.IsValid())
              {
                results.Add(photo);
              }
            }
          }
        }

        // With 50 results per page and a cap of 200, a search whose pages are all valid stops
        // after page four. A missing "total_pages" ends the loop after the current page.
        if (results.Count >= _max_photos || !json.ContainsKey("total_pages") || json["total_pages"] == null)
        {
          break;
        }

        // For example, a total of 3 fetches pages 1, 2 and 3, after which the while condition ends
        // the loop.
        total_pages = (long)json["total_pages"];
      }
      while (current_page < total_pages);

      // Only a completed fetch is cached; an exception on any page leaves the cache unchanged.
      new FiveHundredPxPhotoCache().Add(cache_key, results);
      return results;
    }

    /// <summary>
    /// Returns quietly when there is no "error" key. A null or empty (after URL decoding) error
    /// throws the generic message; otherwise the decoded API message is thrown.
    /// </summary>
    void CheckResponse(JsonObject results)
    {
      string invalid_response_message = string.Format(CultureInfo.CurrentUICulture, Resources.InvalidResponse, _source);

      if (!results.ContainsKey("error"))
      {
        return;
      }
      else if (results["error"] == null)
      {
        throw new FiveHundredPxException(invalid_response_message);
      }

      string error = HttpUtility.UrlDecode(results["error"].ToString());
      if (string.IsNullOrEmpty(error))
      {
        throw new FiveHundredPxException(invalid_response_message);
      }

      throw new FiveHundredPxException(error);
    }

    private string GetResponse(NameValueCollection parameters)
    {
      string url = _base_url + parameters["method"];

      // Removing "method" keeps it out of the query string. The consumer key is added here, so it
      // never becomes part of the cache key.
      parameters.Remove("method");
      parameters["consumer_key"] = URLsAndKeys.FiveHundredPxConsumerKey;

      url += "?";
      string[] keys = parameters.AllKeys;
      // Keys are sorted, so the same parameters always produce the same URL; values are
      // URL-encoded, keys are not, and a trailing "&" is left on the URL.
      Array.Sort(keys);
      foreach (string key in keys)
      {
        if (key.EndsWith("[]", StringComparison.OrdinalIgnoreCase))
        {
          // Need to add these in as seperate entries
          string[] multi_values = parameters[key].Split(',');
          foreach (string value in multi_values)
          {
            url += key + "=" + HttpUtility.UrlEncode(value) + "&";
          }
        }
        else
        {
          url += key + "=" + HttpUtility.UrlEncode(parameters[key]) + "&";
        }
      }

      HttpWebResponse response = null;
      string response_string;
      try
      {
        response = WebConnection.MakeRequest(url, _proxy);
        response_string = WebConnection.ResponseToString(response);
      }
      catch (WebConnectionException ex)
      {
        if (ex.InnerException is WebException)
        {
          WebException we = ex.InnerException as WebException;
          // On an HTTP protocol error the error body is returned instead of thrown, so
          // CheckResponse can report the API's own error message.
          if (we.Status == WebExceptionStatus.ProtocolError)
          {
            if (we.Response is HttpWebResponse)
            {
              response = we.Response as HttpWebResponse;
            }

            response_string = WebConnection.ResponseToString(response);
            return response_string;
          }
        }

        // Errors of any other kind are rethrown with only their message kept.
        throw new FiveHundredPxException(ex.Message);
      }

      return response_string;
    }
  }
}
