/*
 * Holds one Instagram image post as read from the API and offers it to the switcher through
 * IPhoto; photos compare and hash by PhotoId alone.
 */
#region

using System;

#endregion

namespace BackgroundSwitcher
{
    public class InstagramPhoto : XmlBase, IPhoto
    {
        /// <summary>
        /// Stays at MinValue when the post's creation time could not be parsed.
        /// </summary>
        public DateTime Created = DateTime.MinValue;
        public string PhotoId;
        public string UserName;
        public string UserFullName;
        public string CaptionText;
        public string Link;
        public string Thumbnail;
        public string FullSize;
        public int Width;
        public int Height;

        /// <summary>
        /// A photo counts as usable only with a full-size URL, a link and an id. Thumbnail, caption
        /// and user names may be missing.
        /// </summary>
        public bool
        IsValid()
        {
            if (string.IsNullOrEmpty(FullSize) == true || string.IsNullOrEmpty(Link) == true || string.IsNullOrEmpty(PhotoId) == true)
            {
                return false;
            }
            return true;
        }

        public string OriginalLocation => Link;

        public string PictureTitle => CaptionText;

        public DateTime PhotoDate => Created;

        /// <summary>
        /// Uses the post link and not PhotoId, so this identity differs from the one used by == and
        /// Equals.
        /// </summary>
        public string UniqueIdentifier => OriginalLocation;

        public override string ToString() { return PhotoId; }

        #region Comparable

        /// <summary>
        /// Two nulls are equal, and a null and a non-null are not; otherwise only PhotoId is
        /// compared. GetHashCode uses the same field, so hashing agrees with equality.
        /// </summary>
        public static bool operator == (InstagramPhoto lhs, InstagramPhoto rhs)
        {
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null))
            {
                return true;
            }
            if (! ReferenceEquals(lhs, null) && ! ReferenceEquals(rhs, null))
            {
                return
                (
                    lhs.PhotoId == rhs.PhotoId
                );
            }
            return false;
        }

        public static bool operator != (InstagramPhoto lhs, InstagramPhoto rhs) { return ! (lhs == rhs); }

        public override bool Equals(object obj)
        {
            InstagramPhoto other = obj as InstagramPhoto;
            return this == other;
        }

        public override int GetHashCode() { return this.GetHashCodeFromFields(PhotoId); }

        #endregion
    }
}
