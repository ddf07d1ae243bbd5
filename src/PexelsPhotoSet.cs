/*
 * Describes one user-chosen Pexels source: curated photos, a term search or a featured collection,
 * selected by SearchType, plus an enabled flag. ToString gives its display label. The equality
 * members compare only the field that matters for the chosen type, so two sets that would run the
 * same query count as equal whatever their Enabled values.
 */
using System;
using System.Xml.Serialization;
using System.Globalization;

namespace BackgroundSwitcher
{
    public class PexelsPhotoSet : XmlBase
    {
        public PexelsSearchType SearchType;
        public string SearchTerms;
        /// <summary>
        /// Starts as an empty collection, so ToString and equality need no null check. Two
        /// untouched sets compare equal here because both Ids are null.
        /// </summary>
        public PexelsCollection FeaturedCollection = new PexelsCollection();

        public bool Enabled = true;

        public PexelsPhotoSet()
        {
        }

        /// <summary>
        /// The copy shares the same FeaturedCollection object as the source rather than cloning it.
        /// </summary>
        public PexelsPhotoSet(PexelsPhotoSet rhs)
        {
            SearchType = rhs.SearchType;
            SearchTerms = rhs.SearchTerms;
            FeaturedCollection = rhs.FeaturedCollection;

            Enabled = rhs.Enabled;
        }

        public override string ToString()
        {

            TextInfo tInfo = CultureInfo.CurrentUICulture.TextInfo;

            switch (SearchType)
            {
                case PexelsSearchType.Curated:
                    {
                        return Resources.CuratedPhotos;
                    }

                case PexelsSearchType.SearchTerms:
                    {
                        return Resources.SearchTerms + " " + SearchTerms;
                    }

                case PexelsSearchType.FeaturedCollection:
                    {
                        // Title-cases the resource format string first, then fills its placeholder
                        // with the collection's Title.
                        return string.Format(CultureInfo.CurrentUICulture, tInfo.ToTitleCase(Resources.InTheCollectionX), FeaturedCollection.ToString());
                    }
            }

            // Any SearchType not handled above is labelled as curated photos.
            return Resources.CuratedPhotos;
        }

        #region Equality operators and methods

        public static bool operator ==(PexelsPhotoSet lhs, PexelsPhotoSet rhs)
        {
            if ((object)lhs == null && (object)rhs == null)
            {
                return true;
            }

            if ((object)lhs != null && (object)rhs != null)
            {
                // Sets of different types are never equal. Within a type, curated sets always
                // match, term searches compare terms ignoring case, and featured sets compare
                // collection ids ignoring case.
                if (lhs.SearchType == rhs.SearchType)
                {
                    if (lhs.SearchType == PexelsSearchType.SearchTerms)
                    {
                        return (string.Compare(lhs.SearchTerms, rhs.SearchTerms, StringComparison.OrdinalIgnoreCase) == 0);
                    }
                    else if (lhs.SearchType == PexelsSearchType.FeaturedCollection)
                    {
                        return (lhs.FeaturedCollection == rhs.FeaturedCollection);
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool operator !=(PexelsPhotoSet lhs, PexelsPhotoSet rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            PexelsPhotoSet value = obj as PexelsPhotoSet;
            return this == value;
        }

        public override int GetHashCode()
        {
            if (this.SearchType == PexelsSearchType.SearchTerms)
            {
                // Uses the same case-insensitive hash as the comparison, so "Cats" and "cats" hash
                // alike, as they compare equal. Null terms hash as 0.
                return this.GetHashCodeFromFields(this.SearchType, this.SearchTerms == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.SearchTerms));
            }
            if (this.SearchType == PexelsSearchType.FeaturedCollection)
            {
                return this.GetHashCodeFromFields(this.SearchType, this.FeaturedCollection);
            }
            return this.GetHashCodeFromFields(this.SearchType);
        }
        #endregion
    }
}
