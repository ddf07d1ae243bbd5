/*
 * User-defined Pixabay query kept in settings: either editors' choice or a term search, with an
 * adult-content mode and an enabled flag. ToString gives its display label. Equality and hashing
 * ignore Enabled, and compare SearchTerms only for term searches, ignoring case.
 */
namespace BackgroundSwitcher
{
    #region Using directives

    using System;
    using System.Globalization;

    #endregion

    public class PixabayPhotoSet : XmlBase
    {
        #region Fields

        public PixabaySearchType SearchType;
        public string            SearchTerms;
        public PixabayAdultMode  AdultMode;
        public bool              Enabled = true;
        #endregion

        #region Construction

        public PixabayPhotoSet()
        {
        }
        /// <summary>
        /// Copies all four fields, including Enabled.
        /// </summary>
        public PixabayPhotoSet(PixabayPhotoSet rhs)
        {
            SearchType  = rhs.SearchType;
            SearchTerms = rhs.SearchTerms;
            AdultMode   = rhs.AdultMode;
            Enabled     = rhs.Enabled;
        }
        #endregion
        #region Actions

        public override string ToString()
        {
            string name = string.Empty;
            switch (SearchType)
            {
                // Any search type not listed here is labelled as editors' choice.
                case PixabaySearchType.Editors:
                default:
                    {
                        name = Resources.EditorsChoicePhotos;
                    }
                    break;

                case PixabaySearchType.SearchTerms:
                    {
                        name = Resources.SearchTerms + " " + SearchTerms;
                    }
                    break;
            }

            // Strict filtering adds a suffix to the label in parentheses, for example the search
            // label followed by the strict filtering text.
            if (AdultMode == PixabayAdultMode.Strict)
            {
                return (string.Format(CultureInfo.CurrentCulture, "{0} ({1})", name, Resources.StrictFiltering));
            }

            return (name);
        }
        #endregion
        #region Overloaded operators

        /// <summary>
        /// Both nulls are equal and a null never equals a non-null. Otherwise the search types and
        /// adult modes must match. Search terms count only for term searches, compared ordinally
        /// and ignoring case, so "Cats" and "cats" are the same set, while two editors' choice sets
        /// with different leftover terms are also equal.
        /// </summary>
        public static bool operator == (PixabayPhotoSet lhs, PixabayPhotoSet rhs)
        {
            if (lhs is null && rhs is null)
            {
                return (true);
            }
            else
            {
                if ((!(lhs is null)) && (!(rhs is null)))
                {
                    if (lhs.SearchType == rhs.SearchType)
                    {
                        if (lhs.SearchType == PixabaySearchType.SearchTerms)
                        {
                            return (string.Compare(lhs.SearchTerms, rhs.SearchTerms, StringComparison.OrdinalIgnoreCase) == 0 &&
                                lhs.AdultMode == rhs.AdultMode);
                        }
                        else
                        {
                            return (lhs.AdultMode == rhs.AdultMode);
                        }
                    }
                }
            }
            return (false);
        }   

        public static bool operator !=(PixabayPhotoSet lhs, PixabayPhotoSet rhs)
        {
            return (!(lhs == rhs));
        }
        public override bool Equals(object obj)
        {
            return (this == (obj as PixabayPhotoSet));
        }

        public override int GetHashCode()
        {
            // Hashes the terms with OrdinalIgnoreCase, the same rule equality uses, so "Cats" and
            // "cats" get the same hash; a null term contributes 0.
            if (SearchType == PixabaySearchType.SearchTerms)
            {
                return (Extensions.GetHashCodeFromFields(this, SearchType, SearchTerms == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(SearchTerms), AdultMode));
            }
            // Terms are left out here because equality ignores them for this search type.
            return (Extensions.GetHashCodeFromFields(this, SearchType, AdultMode));
        }
        #endregion
    }
}
