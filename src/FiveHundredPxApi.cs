/*
 * Models one photo source: an exception for its failures, a photo record, a description of a photo
 * search, and a cache for its photos. A photo's identity is its PhotoId alone, so equality,
 * hashing, ToString and the photo's location all derive from that field. A photo set's equality
 * and hash change with the search type: term searches compare their terms, and all other searches
 * compare category, so sets behave consistently as dictionary or hash-set keys. The cache only
 * names its folder and XML element for the shared cache core.
 */
using System;
using System.Globalization;

namespace BackgroundSwitcher
{
    [Serializable()]
    public class FiveHundredPxException : Exception
    {
        public FiveHundredPxException() { }
        public FiveHundredPxException(string message) : base(message) { }
        public FiveHundredPxException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// A [Serializable] exception needs this serialization constructor so it can be rebuilt
        /// when deserialized.
        /// </summary>
        protected FiveHundredPxException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    
    public class FiveHundredPxPhoto : XmlBase, IPhoto
    {
        public string PhotoId;
        public string UserFullName;
        public string UserName;
        public string Name;
        public string FullSize;
        public string MediumSize;
        public string ThumbNail;
        public int Width = 0;
        public int Height = 0;
        public bool Adult = false;
        public DateTime Created = DateTime.MinValue;

        public FiveHundredPxPhoto() { }

        /// <summary>
        /// Only the full-size URL and the id are required, because those are what a photo needs to
        /// be shown and located; size, dates and the other URLs may be empty.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(FullSize) || string.IsNullOrEmpty(PhotoId)) return false;
            return true;
        }

        #region IPhoto implementation
        /// <summary>
        /// The base URL is followed directly by PhotoId. UniqueIdentifier reuses this value, so two
        /// photos with the same id share one identifier.
        /// </summary>
        public string OriginalLocation { get { return URLsAndKeys.FiveHundredPxPhotoBaseURL + PhotoId; } }
        public string PictureTitle { get { return Name; } }
        public DateTime PhotoDate { get { return Created; } }
        public string UniqueIdentifier { get { return OriginalLocation; } }
        #endregion

        public override string ToString()
        {
            return PhotoId;
        }

        /// <summary>
        /// Two nulls are equal, and one null is unequal to anything. Otherwise the ids are compared
        /// with case-sensitive ordinal string equality, so two photos whose PhotoId is null also
        /// compare equal.
        /// </summary>
        public static bool operator ==(FiveHundredPxPhoto lhs, FiveHundredPxPhoto rhs)
        {
            if (Object.ReferenceEquals(lhs, null) && Object.ReferenceEquals(rhs, null)) return true;
            else if ((!Object.ReferenceEquals(lhs, null)) && (!Object.ReferenceEquals(rhs, null)) && lhs.PhotoId == rhs.PhotoId) return true;
            else return false;
        }
        public static bool operator !=(FiveHundredPxPhoto lhs, FiveHundredPxPhoto rhs) { return !(lhs == rhs); }
        public override bool Equals(object obj)
        {
            // Any object that is not a photo becomes null here, so the result is false because
            // this instance is never null.
            FiveHundredPxPhoto obj2 = obj as FiveHundredPxPhoto;
            return this == obj2;
        }
        public override int GetHashCode()
        {
            // Only PhotoId is hashed, which keeps the hash consistent with the == operator.
            return this.GetHashCodeFromFields(this.PhotoId);
        }
    }
    
    public class FiveHundredPxPhotoSet : XmlBase
    {
        public FiveHundredPxSearchType SearchType;
        public string SearchTerms;
        public FiveHundredPxAdultMode AdultMode;
        public string Category;
        /// <summary>
        /// Enabled is copied by the copy constructor but is not part of equality or the hash.
        /// </summary>
        public bool Enabled = true;

        public FiveHundredPxPhotoSet() { }

        public FiveHundredPxPhotoSet(FiveHundredPxPhotoSet rhs)
        {
            this.SearchType = rhs.SearchType;
            this.SearchTerms = rhs.SearchTerms;
            this.AdultMode = rhs.AdultMode;
            this.Category = rhs.Category;
            this.Enabled = rhs.Enabled;
        }

        public override string ToString()
        {
            string info = string.Empty;
            switch (this.SearchType)
            {
                // Popular and any value not listed below share the default label.
                case FiveHundredPxSearchType.Popular:
                default: info = Resources.PopularPhotos; break;
                case FiveHundredPxSearchType.Editors: info = Resources.EditorsChoicePhotos; break;
                case FiveHundredPxSearchType.Upcoming: info = Resources.UpcomingPhotos; break;
                case FiveHundredPxSearchType.FreshToday: info = Resources.FreshPhotos; break;
                case FiveHundredPxSearchType.SearchTerms: info = Resources.SearchTerms + " " + SearchTerms; break;
            }
            // The category is shown only for non-term searches, the same split that equality uses.
            // For example, a Popular set with the category Travel shows the popular label followed
            // by ": Travel".
            if (!string.IsNullOrEmpty(this.Category) && this.SearchType != FiveHundredPxSearchType.SearchTerms)
            {
                info += ": " + this.Category;
            }

            
            if (this.AdultMode == FiveHundredPxAdultMode.Strict)
            {
                return string.Format(CultureInfo.CurrentCulture, "{0} ({1})", info, Resources.StrictFiltering);
            }
            else return info;
        }

        public static bool operator ==(FiveHundredPxPhotoSet lhs, FiveHundredPxPhotoSet rhs)
        {
            if (Object.ReferenceEquals(lhs, null) && Object.ReferenceEquals(rhs, null)) return true;
            else if ((!Object.ReferenceEquals(lhs, null)) && (!Object.ReferenceEquals(rhs, null)) && lhs.SearchType == rhs.SearchType)
            {
                // Term searches match case-insensitively, so "cats" equals "CATS". Category and
                // AdultMode are compared for other searches, AdultMode for term searches too.
                // Enabled is never compared.
                if (lhs.SearchType == FiveHundredPxSearchType.SearchTerms)
                {
                    return String.Compare(lhs.SearchTerms, rhs.SearchTerms, StringComparison.OrdinalIgnoreCase) == 0 && lhs.AdultMode == rhs.AdultMode;
                }
                return String.Compare(lhs.Category, rhs.Category, StringComparison.InvariantCultureIgnoreCase) == 0 && lhs.AdultMode == rhs.AdultMode;
            }
            else return false;
        }
        public static bool operator !=(FiveHundredPxPhotoSet lhs, FiveHundredPxPhotoSet rhs) { return !(lhs == rhs); }
        public override bool Equals(object obj) { return this == (obj as FiveHundredPxPhotoSet); }
        /// <summary>
        /// The hash uses the same comparer as equality for each branch, so equal sets always hash
        /// alike. Leaving AdultMode out only causes more collisions and keeps the rule intact.
        /// </summary>
        public override int GetHashCode()
        {
            if (SearchType == FiveHundredPxSearchType.SearchTerms)
                return this.GetHashCodeFromFields(SearchType, SearchTerms == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(SearchTerms));
            return this.GetHashCodeFromFields(SearchType, Category == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(Category));
        }
    }

    public class FiveHundredPxPhotoCache : PhotoCacheCore<FiveHundredPxPhoto>
    {
        protected override string CacheFolder { get { return Globals.FiveHundredPxCacheFolder; } }
        protected override string PhotoXmlNodeName { get { return "FiveHundredPxPhoto"; } }
    }
}
