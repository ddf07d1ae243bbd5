using System;
using System.Globalization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// One photo of a Google (Picasa) Atom photo feed. PhotoURL is the photo's web page, LargeURL
    /// the picture itself, ThumbURL its smallest thumbnail. Photos are equal when their PhotoURL
    /// matches, ignoring case.
    /// </summary>
    public class PicasaPhoto : XmlBase, IPhoto
    {
        public string Title;
        public string PhotoURL;
        public int Width;
        public int Height;
        public string ThumbURL;
        public string LargeURL;
        public string AuthorName;

        public string OriginalLocation
        {
            get { return PhotoURL; }
        }

        public string PictureTitle
        {
            get { return Title; }
        }

        /// <summary>
        /// The feed's dates are not kept, so DateTime.MinValue stands for "unknown".
        /// </summary>
        public DateTime PhotoDate
        {
            get { return DateTime.MinValue; }
        }

        public string UniqueIdentifier
        {
            get { return OriginalLocation; }
        }

        public static bool operator ==(PicasaPhoto lhs, PicasaPhoto rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return false;
            }

            return string.Compare(lhs.UniqueIdentifier, rhs.UniqueIdentifier, true, CultureInfo.InvariantCulture) == 0;
        }

        public static bool operator !=(PicasaPhoto lhs, PicasaPhoto rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as PicasaPhoto);
        }

        /// <summary>
        /// Hashes the lower-cased identifier, to agree with the case-insensitive equality.
        /// </summary>
        public override int GetHashCode()
        {
            return this.GetHashCodeFromFields(UniqueIdentifier == null ? null : UniqueIdentifier.ToLowerInvariant());
        }
    }
}
