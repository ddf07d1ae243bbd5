/*
 * Identifies a Google album by ID and title with value semantics: equal when the IDs match exactly
 * and the titles match ignoring case. Two nulls count as equal, and ToString shows the title.
 */
using System;

namespace BackgroundSwitcher
{
    public class GoogleAlbum : XmlBase
    {
        public string Title = string.Empty;
        public string AlbumID = string.Empty;

        public GoogleAlbum()
        {
        }

        public GoogleAlbum(GoogleAlbum rhs)
        {
            Title = rhs.Title;
            AlbumID = rhs.AlbumID;
        }

        public bool IsSet => string.IsNullOrEmpty(AlbumID) == false;

        public static bool operator ==(GoogleAlbum lhs, GoogleAlbum rhs)
        {
            // The casts to object stop these null checks from calling this operator again. For
            // example, ("Trip", "A1") equals ("TRIP", "A1") but not ("Trip", "a1").
            if (((object)lhs == null) &&
                (((object)rhs == null)))
            {
                return true;
            }

            return ((object)lhs != null) &&
                ((object)rhs != null) &&
                (lhs.AlbumID == rhs.AlbumID) &&
                (string.Compare(lhs.Title, rhs.Title, StringComparison.OrdinalIgnoreCase) == 0);
        }

        public static bool operator !=(GoogleAlbum lhs, GoogleAlbum rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return (this == (obj as GoogleAlbum));
        }

        public override int GetHashCode()
        {
            return this.GetHashCodeFromFields(AlbumID, Title);
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
