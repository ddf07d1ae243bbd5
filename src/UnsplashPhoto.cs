using System;

namespace BackgroundSwitcher
{
    /// <summary>
    /// One photo of an Unsplash photo list, kept in the photo cache. DownloadPing is the URL the
    /// API asks to be called when a photo is used.
    /// </summary>
    public class UnsplashPhoto : XmlBase, IPhoto
    {
        /// <summary>
        /// Stays at MinValue when the response had no creation date.
        /// </summary>
        public DateTime Created = DateTime.MinValue;
        public string PhotoId;
        public string UserFullName;
        public string CaptionText;
        public string Link;
        public string DownloadPing;
        public string Thumbnail;
        public string MediumSize;
        public string FullSize;
        public int Width;
        public int Height;

        /// <summary>
        /// Only photos with a full-size URL, a page link and an id are kept.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(FullSize) || string.IsNullOrEmpty(Link) || string.IsNullOrEmpty(PhotoId))
            {
                return false;
            }

            return true;
        }

        public string OriginalLocation => Link;

        public string PictureTitle => CaptionText;

        public DateTime PhotoDate => Created;

        public string UniqueIdentifier => OriginalLocation;

        public override string ToString() { return PhotoId; }

        #region Equality operators and methods

        /// <summary>
        /// Two photos are equal when their PhotoId values match.
        /// </summary>
        public static bool operator ==(UnsplashPhoto lhs, UnsplashPhoto rhs)
        {
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null))
            {
                return true;
            }

            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return false;
            }

            return (lhs.PhotoId == rhs.PhotoId);
        }

        public static bool operator !=(UnsplashPhoto lhs, UnsplashPhoto rhs) { return !(lhs == rhs); }

        public override bool Equals(object obj)
        {
            return this == (obj as UnsplashPhoto);
        }

        public override int GetHashCode() { return this.GetHashCodeFromFields(PhotoId); }

        #endregion
    }
}
