/*
 * Holds one Wallhaven picture as parsed from the API: URLs, dimensions and upload time. Equality,
 * hashing and ToString go by PhotoId alone, while the IPhoto identity and OriginalLocation use the
 * page link.
 */
using System;
using System.Web;

namespace BackgroundSwitcher
{
    public class WallhavenPhoto : XmlBase, IPhoto
    {
        public string PhotoId;
        public string Link;
        public string Thumbnail;
        public string MediumSize;
        public string FullSize;
        public int Width;
        public int Height;
        public DateTime Created = DateTime.MinValue;

        public WallhavenPhoto() { }

        /// <summary>
        /// A photo needs its full-size URL, page link and id to be usable; the thumbnail and
        /// dimensions are optional.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(FullSize) ||
                string.IsNullOrEmpty(Link) ||
                string.IsNullOrEmpty(PhotoId))
            {
                return false;
            }
            return true;
        }

        #region IPhoto Members
        public string OriginalLocation
        {
            get { return Link; }
        }
        public string PictureTitle
        {
            get { return String.Empty; }
        }
        public DateTime PhotoDate
        {
            get { return Created; }
        }
        public string UniqueIdentifier
        {
            get { return OriginalLocation; }
        }
        #endregion IPhoto Members

        #region Public Functions
        public override string ToString()
        {
            return PhotoId;
        }

        /// <summary>
        /// Two nulls are equal and one null is unequal. Calling Equals(x, null) instead of ==
        /// avoids recursing into this operator.
        /// </summary>
        public static bool operator ==(WallhavenPhoto lhs, WallhavenPhoto rhs)
        {
            if (Equals(lhs, null) && Equals(rhs, null))
            {
                return true;
            }
            if (!Equals(lhs, null) && !Equals(rhs, null))
            {
                return (lhs.PhotoId == rhs.PhotoId);
            }
            return false;
        }
        public static bool operator !=(WallhavenPhoto lhs, WallhavenPhoto rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            // An object that is not a WallhavenPhoto becomes null, so it compares unequal.
            var right = obj as WallhavenPhoto;
            return (this == right);
        }
        public override int GetHashCode()
        {
            return Extensions.GetHashCodeFromFields(this, this.PhotoId);
        }
        #endregion Public Functions
    }
}
