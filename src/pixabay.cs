/*
 * Queries the Pixabay web service and turns its JSON reply into PixabayPhoto objects. The public
 * GetPhotos dispatches on the set's search type to Search or GetEditorsChoice, and each of those
 * builds its own parameters. The private GetPhotos adds the shared paging and filter parameters
 * and returns a cached list when one exists. Otherwise it requests the URL that GetResponse
 * builds, parses the hits and stores the result in the cache. Request and parse failures surface
 * as PixabayException.
 */
namespace BackgroundSwitcher
{
    #region Using directives

    using System;
    using System.Globalization;
    using System.Net;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Web;

    #endregion

    public class Pixabay : IDisposable
    {
        #region Fields

        private const string _source = "Pixabay";
        /// <summary>
        /// Sent as per_page on every query.
        /// </summary>
        private const int _max_photos = 200;

        /// <summary>
        /// Handed to every request; PixabaySwitcher passes null.
        /// </summary>
        private IWebProxy _proxy;

        private string _base_url = URLsAndKeys.PixabayRootUrl;

        #endregion
        #region Construction

        public Pixabay(IWebProxy proxy)
        {
            _proxy = proxy;
        }

        #endregion
        #region Search

        public List<PixabayPhoto> GetPhotos(PixabayPhotoSet set)
        {
            List<PixabayPhoto> photos = new List<PixabayPhoto>();

            // A search type without a case here yields an empty list.
            switch (set.SearchType)
            {
                case PixabaySearchType.Editors:
                    {
                        photos.AddRange(GetEditorsChoice(set.AdultMode));
                    }
                    break;

                case PixabaySearchType.SearchTerms:
                    {
                        photos.AddRange(Search(set.SearchTerms, set.AdultMode));
                    }
                    break;
            }

            return (photos);
        }

        List<PixabayPhoto> Search(string terms, PixabayAdultMode adultMode)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("search_term", terms);
            // Only Strict sends safesearch; any other mode sends no filter parameter at all.
            if (adultMode == PixabayAdultMode.Strict)
            {
                parameters.Add("safesearch", "true");
            }

            return (GetPhotos(parameters));
        }

        List<PixabayPhoto> GetEditorsChoice(PixabayAdultMode adultMode)
        {
            NameValueCollection parameters = new NameValueCollection();

            parameters.Add("editors_choice", "true");

            if (adultMode == PixabayAdultMode.Strict)
            {
                parameters.Add("safesearch", "true");
            }

            return (GetPhotos(parameters));
        }

        List<PixabayPhoto> GetPhotos(NameValueCollection parameters)
        {
            List<PixabayPhoto> photos;

            // Added to the caller's collection, so every query carries them and they also become
            // part of the cache key.
            parameters.Add("response_group", "high_resolution");
            parameters.Add("lang", "en");
            parameters.Add("image_type", "photo");
            parameters.Add("per_page", _max_photos.ToString(CultureInfo.InvariantCulture));

            // The copy is taken after all parameters are in place, so the same full set serves as
            // the key for both the lookup and the store.
            NameValueCollection cache_parameters = new NameValueCollection(parameters);

            photos = new PixabayPhotoCache().Find(cache_parameters);
            // Only null counts as a miss; any list that comes back is used without a request.
            if (photos != null)
            {
                return (photos);
            }

            photos = new List<PixabayPhoto>();

            object            json_object;
            string            response  = GetResponse(parameters);
            JsonObject        results;

            // A reply that is not JSON, such as an error body passed on by GetResponse, becomes a
            // PixabayException with the raw text appended.
            if (!SimpleJson.TryDeserializeObject(response,
                                                 out json_object))
            {
                string error_message = string.Format(CultureInfo.CurrentCulture,
                                                     Resources.InvalidResponse, _source);
                if (!string.IsNullOrEmpty(response))
                {
                    error_message += ": " + response;
                }
                throw (new PixabayException(error_message));
            }

            results = json_object as JsonObject;
            CheckResponse(results);

            #region Loop through results

            if (results.ContainsKey("hits") &&
                results["hits"] != null)
            {
                JsonArray photo_list = results["hits"] as JsonArray;
                if (photo_list.Count > 0)
                {
                    foreach (JsonObject photo_data in photo_list)
                    {
                        // Hits without an id_hash are skipped.
                        if (photo_data.ContainsKey("id_hash") &&
                            photo_data["id_hash"] != null)
                        {
                            PixabayPhoto photo = new PixabayPhoto();

                            photo.PhotoId = photo_data["id_hash"].ToString();
                            if (photo_data.ContainsKey("pageURL") && photo_data["pageURL"] != null)
                            {
                                photo.PageURL = photo_data["pageURL"].ToString();
                            }
                            // Each later key that is present overwrites the earlier one. FullSize
                            // ends as the last present of previewURL, webformatURL, largeImageURL,
                            // fullHDURL and imageURL. MediumSize becomes webformatURL, or
                            // previewURL without it, and ThumbNail is previewURL only. A hit with
                            // just previewURL and largeImageURL gets the preview as thumbnail and
                            // medium, and the large image as full size.
                            if (photo_data.ContainsKey("previewURL") && photo_data["previewURL"] != null)
                            {
                                photo.ThumbNail = photo_data["previewURL"].ToString();
                                photo.MediumSize = photo_data["previewURL"].ToString();
                                photo.FullSize = photo_data["previewURL"].ToString();
                            }
                            if (photo_data.ContainsKey("webformatURL") && photo_data["webformatURL"] != null)
                            {
                                photo.MediumSize = photo_data["webformatURL"].ToString();
                                photo.FullSize = photo_data["webformatURL"].ToString();
                            }
                            if (photo_data.ContainsKey("largeImageURL") && photo_data["largeImageURL"] != null)
                            {
                                photo.FullSize = photo_data["largeImageURL"].ToString();
                            }
                            if (photo_data.ContainsKey("fullHDURL") && photo_data["fullHDURL"] != null)
                            {
                                photo.FullSize = photo_data["fullHDURL"].ToString();
                            }
                            if (photo_data.ContainsKey("imageURL") && photo_data["imageURL"] != null)
                            {
                                photo.FullSize = photo_data["imageURL"].ToString();
                            }

                            // Both dimensions stay -1 unless both are present and parse as
                            // integers: imageWidth "1920" with no imageHeight leaves the photo at
                            // -1 by -1.
                            photo.Width = -1;
                            photo.Height = -1;
                            int width;
                            int height;
                            if (  (photo_data.ContainsKey("imageWidth"))
                                  && (photo_data["imageWidth"] != null)
                                  && (photo_data.ContainsKey("imageHeight"))
                                  && (photo_data["imageHeight"] != null)
                                  && (int.TryParse(photo_data["imageWidth"].ToString(), out width))
                                  && (int.TryParse(photo_data["imageHeight"].ToString(), out height)))
                            {
                                photo.Width = width;
                                photo.Height = height;
                            }
                            // Drops hits that ended with no full-size URL or an empty id.
                            if (photo.IsValid())
                            {
                                photos.Add(photo);
                            }
                        }
                    }
                }
            }
            #endregion

            // Stores the result under the full parameter set, even when no hit was usable.
            new PixabayPhotoCache().Add(cache_parameters, photos);
            return (photos);
        }
        #endregion
        #region Http request

        private string GetResponse(NameValueCollection parameters)
        {
            string         url          = _base_url;
            string[]       keys         = parameters.AllKeys;
            // Sorting the keys makes the URL the same however the parameters were added. A strict
            // editors' choice query appends
            // "&editors_choice=true&image_type=photo&lang=en&per_page=200&response_group=high_resolution&safesearch=true".
            // Only values are URL-encoded.
            Array.Sort(keys);

            foreach (string key in keys)
            {
                url += ("&" + key + "=" + HttpUtility.UrlEncode(parameters[key]));
            }

            HttpWebResponse    response = null;

            try
            {
                response = WebConnection.MakeRequest(url, _proxy);
                return (WebConnection.ResponseToString(response));
            }
            catch (WebConnectionException wce)
            {
                // When the server answered with an error status, its body is returned so the
                // caller's parsing reports it. Any other failure becomes a PixabayException
                // carrying the wrapper's message.
                if (wce.InnerException is WebException)
                {
                    WebException we = wce.InnerException as WebException;
                    if (we.Status == WebExceptionStatus.ProtocolError)
                    {
                        if (we.Response is HttpWebResponse)
                        {
                            response = we.Response as HttpWebResponse;
                        }
                        return (WebConnection.ResponseToString(response));
                    }
                }
                throw (new PixabayException(wce.Message));
            }
        }
        #endregion
        #region Error handling

        private void CheckResponse(JsonObject results)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Service name used in the switcher's error message.
        /// </summary>
        public static string Source
        {
            get { return (_source); }
        }

        #endregion

        #region Disposal

        public void Dispose()
        {
        }

        #endregion
    }
}
