/*
 * Holds one Pexels collection's id, title and photo count as parsed by Pexels.GetCollections.
 * Equality rests on the id alone, compared ignoring case, so a re-fetched entry matches a stored
 * selection.
 */
using System.Globalization;

namespace BackgroundSwitcher
{
    public class PexelsCollection : XmlBase
    {
        public string Id;

        public string Title;
        public int PhotoCount;

        public PexelsCollection()
        {

        }

        public PexelsCollection(PexelsCollection rhs)
        {
            Id = rhs.Id;
            Title = rhs.Title;
            PhotoCount = rhs.PhotoCount;
        }

        /// <summary>
        /// True once an Id has been assigned; a default-constructed instance has none.
        /// </summary>
        public bool IsSet
        {
            get
            {
                return !string.IsNullOrEmpty(this.Id);
            }
        }

        #region Equality operators and methods

        public static bool operator ==(PexelsCollection lhs, PexelsCollection rhs)
        {
            // Exactly one side null means unequal; both null means equal.
            if ((object)lhs == null && (object)rhs != null ||
                (object)lhs != null && (object)rhs == null)
            {
                return false;
            }

            if ((object)lhs == null && (object)rhs == null)
            {
                return true;
            }

            // Title and PhotoCount are ignored, so "ABC" and "abc" with different titles compare
            // equal.
            return (string.Compare(lhs.Id, rhs.Id, true, CultureInfo.InvariantCulture) == 0);
        }

        public static bool operator !=(PexelsCollection lhs, PexelsCollection rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            PexelsCollection value = obj as PexelsCollection;
            return this == value;
        }

        public override int GetHashCode()
        {
            return this.GetHashCodeFromFields(this.Id);
        }
        #endregion

        /// <summary>
        /// The title is what PexelsPhotoSet.ToString inserts for a featured collection.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }
}
