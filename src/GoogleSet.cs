/*
 * Describes one configured Google photo source: its mode, the category or album it uses, and
 * whether it is enabled. The copy constructor gives the copy its own GoogleAlbum, so editing one
 * set's album does not change the other. ToString builds a display label from resources for each
 * mode. Equality compares only the fields that the set's mode uses, and Enabled is never compared.
 */
using System;
using System.Globalization;

namespace BackgroundSwitcher
{
    public class GoogleSet : XmlBase
    {
        public GoogleMode Source;
        public GoogleCategory Category;
        public GoogleAlbum Album = new GoogleAlbum();
        public bool Enabled = true;

        public GoogleSet()
        {
        }

        public GoogleSet(GoogleSet rhs)
        {
            Source = rhs.Source;
            Album = new GoogleAlbum(rhs.Album);
            Category = rhs.Category;
            Enabled = rhs.Enabled;
        }

        public override string ToString()
        {
            switch (Source)
            {
                case GoogleMode.Category:
                    return Resources.FromACategory + ": " + Category.ToString();

                case GoogleMode.RecentPhotos:
                    // The count placeholder is filled with nothing, and the double space this
                    // leaves is collapsed. If the text were "Newest {0} photos", it would become
                    // "Newest photos".
                    return string.Format(CultureInfo.CurrentCulture, Resources.NewestXPhotos, "").Replace("  ", " ");

                case GoogleMode.SpecificAlbum:
                case GoogleMode.SharedAlbum:
                    return string.Format(CultureInfo.CurrentCulture, Resources.PhotosInMyAlbumX, Album.Title);

                case GoogleMode.AYearAgo:
                    return Resources.OneYearAgo;

                case GoogleMode.TwoYearsAgo:
                    return Resources.TwoYearsAgo;

                case GoogleMode.FiveYearsAgo:
                    return Resources.FiveYearsAgo;

                case GoogleMode.TenYearsAgo:
                    return Resources.TenYearsAgo;

                case GoogleMode.Favourites:
                    return Resources.FlickrMeModeFavourites;

                default:
                    return Resources.Unknown;
            }
        }

        public static bool operator ==(GoogleSet lhs, GoogleSet rhs)
        {
            if (((object)lhs == null) &&
                (((object)rhs == null)))
            {
                return true;
            }

            // Source must match. Category sets then compare Category, and SpecificAlbum and
            // SharedAlbum sets compare Album through GoogleAlbum equality. Every other mode is
            // equal on Source alone, so two RecentPhotos sets with different albums are equal.
            return ((object)lhs != null) &&
                ((object)rhs != null) &&
                (lhs.Source == rhs.Source) &&
                (
                 (lhs.Source == GoogleMode.Category) ? (lhs.Category == rhs.Category) :
                 (((lhs.Source != GoogleMode.SpecificAlbum) && (lhs.Source != GoogleMode.SharedAlbum)) || (lhs.Album == rhs.Album))
                );
        }

        public static bool operator !=(GoogleSet lhs, GoogleSet rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            var set = obj as GoogleSet;
            return (this == set);
        }

        public override int GetHashCode()
        {
            return this.GetHashCodeFromFields(Source, Album, Category);
        }
    }
}
