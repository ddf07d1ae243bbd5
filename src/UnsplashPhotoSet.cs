/*
 * Describes one selected Unsplash source and gives it a display label and an identity. The copy
 * constructor builds its own copy of the nested collection, so editing the copy leaves the
 * original alone. ToString picks localized resource strings by SearchType. Equality compares only
 * the fields that SearchType uses, so leftover values in unused fields don't make two sets differ,
 * and GetHashCode hashes SearchType alone to stay consistent with that.
 */
using System;
using System.Globalization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// One source the user selected: the newest or popular photos, a search (with an optional
    /// colour), a user's photos, likes or collection, or a featured collection. Which of the other
    /// fields matter depends on SearchType.
    /// </summary>
    public class UnsplashPhotoSet : XmlBase
    {
        public UnsplashSource SearchType;
        public string SearchTerms;
        /// <summary>
        /// Any means no colour filter, and ToString then adds no colour suffix; equality still
        /// compares the colour for searches.
        /// </summary>
        public UnsplashColour SearchColour = UnsplashColour.Any;
        public string UserName;
        /// <summary>
        /// Starts as an empty collection with IsSet false rather than null, so ToString and
        /// equality can use it without a null check.
        /// </summary>
        public UnsplashCollection FeaturedCollection = new UnsplashCollection();

        /// <summary>
        /// Left out of equality, so switching a set on or off keeps it equal to its former self.
        /// </summary>
        public bool Enabled = true;

        public UnsplashPhotoSet()
        {
        }

        public UnsplashPhotoSet(UnsplashPhotoSet rhs)
        {
            SearchType = rhs.SearchType;
            SearchTerms = rhs.SearchTerms;
            SearchColour = rhs.SearchColour;
            UserName = rhs.UserName;
            // A null collection becomes an empty one, keeping the never-null state the field
            // initializer sets up.
            FeaturedCollection = (rhs.FeaturedCollection == null) ? new UnsplashCollection() : new UnsplashCollection(rhs.FeaturedCollection);

            Enabled = rhs.Enabled;
        }

        public override string ToString()
        {
            switch (SearchType)
            {
                case UnsplashSource.Popular:
                    return Resources.PopularPhotos;

                case UnsplashSource.SearchTerms:
                    if (SearchColour != UnsplashColour.Any)
                    {
                        return Resources.SearchTerms + " " + SearchTerms + " (" + UnsplashColourTransformer.ForDisplay(SearchColour) + ")";
                    }
                    return Resources.SearchTerms + " " + SearchTerms;

                case UnsplashSource.UserNewest:
                    return string.Format(CultureInfo.CurrentCulture, Resources.NewestXPhotosFromY, Unsplash.MaxPhotos, UserName);

                case UnsplashSource.UserPopular:
                    return UserName + " - " + Resources.PopularPhotos;

                case UnsplashSource.UserLikes:
                    return UserName + " - " + Resources.FlickrUserModeFavourites;

                case UnsplashSource.UserCollection:
                    // FeaturedCollection is formatted through its ToString, its Title; an unset
                    // collection gives null, which string.Format renders as empty text.
                    return UserName + " - " + string.Format(CultureInfo.CurrentCulture, Resources.InTheCollectionX, FeaturedCollection);

                case UnsplashSource.FeaturedCollection:
                    return string.Format(CultureInfo.CurrentCulture, Resources.InTheCollectionX, FeaturedCollection);
            }

            // Every SearchType without a case above lands on this label.
            return string.Format(CultureInfo.CurrentCulture, Resources.NewestXPhotos, Unsplash.MaxPhotos);
        }

        #region Equality operators and methods

        /// <summary>
        /// Only the fields relevant to the type are compared: search terms (ignoring case) and
        /// colour, the user name (ignoring case), the collection by id. Enabled is not compared.
        /// </summary>
        public static bool operator ==(UnsplashPhotoSet lhs, UnsplashPhotoSet rhs)
        {
            if ((object)lhs == null && (object)rhs == null)
            {
                return true;
            }

            // A differing SearchType makes the sets unequal, whatever the other fields hold.
            if ((object)lhs == null || (object)rhs == null || lhs.SearchType != rhs.SearchType)
            {
                return false;
            }

            switch (lhs.SearchType)
            {
                case UnsplashSource.SearchTerms:
                    // "Mountains" with Any equals "mountains" with Any, but not "mountains" with
                    // another colour.
                    return (string.Compare(lhs.SearchTerms, rhs.SearchTerms, StringComparison.OrdinalIgnoreCase) == 0) && lhs.SearchColour == rhs.SearchColour;
                case UnsplashSource.UserNewest:
                case UnsplashSource.UserPopular:
                case UnsplashSource.UserLikes:
                    return (string.Compare(lhs.UserName, rhs.UserName, StringComparison.OrdinalIgnoreCase) == 0);
                case UnsplashSource.UserCollection:
                case UnsplashSource.FeaturedCollection:
                    // Uses UnsplashCollection's operator, which matches Ids ignoring case, so two
                    // sets naming the same collection with different titles are equal.
                    return (lhs.FeaturedCollection == rhs.FeaturedCollection);
            }

            // Types that use no other field, such as Popular, are equal on SearchType alone.
            return true;
        }

        public static bool operator !=(UnsplashPhotoSet lhs, UnsplashPhotoSet rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as UnsplashPhotoSet);
        }

        public override int GetHashCode()
        {
            // Equal sets always share SearchType, so their hashes match; all sets of one type
            // share a hash.
            return this.GetHashCodeFromFields(SearchType);
        }
        #endregion
    }
}
