/*
 * One photo parsed by Pexels.GetPhotos, holding its id, chosen image URLs, credits and pixel size.
 * It exposes these through IPhoto, and both equality and hashing use PhotoId only.
 */
using System;
using System.Xml.Serialization;

namespace BackgroundSwitcher
{
    public class PexelsPhoto : XmlBase, IPhoto
    {
        public string PhotoId;
        public string FullSize;
        public string MediumSize;
        public string ThumbNail;
        public string PageURL;
        public string Title;
        public string AuthorName;
        /// <summary>
        /// Width and Height are -1 when the API reply had no usable size.
        /// </summary>
        public int Width;
        public int Height;

        /// <summary>
        /// Pexels.GetPhotos drops any photo that lacks an id or a full-size URL.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(this.FullSize) || string.IsNullOrEmpty(this.PhotoId))
            {
                return false;
            }

            return true;
        }

        #region IPhoto Members

        public string OriginalLocation
        {
            get { return PageURL; }
        }

        public string PictureTitle
        {
            get { return Title; }
        }

        public DateTime PhotoDate
        {
            // No date is parsed from the API, so every photo reports DateTime.MinValue.
            get { return DateTime.MinValue; }
        }

        public string UniqueIdentifier
        {
            get { return PhotoId; }
        }
        #endregion

        #region Equality operators and methods

        public static bool operator ==(PexelsPhoto lhs, PexelsPhoto rhs)
        {
            if ((object)lhs == null && (object)rhs == null)
            {
                return true;
            }

            if ((object)lhs != null && (object)rhs != null)
            {
                // Ordinal, case-sensitive comparison of the ids; all other fields are ignored.
                return (lhs.PhotoId == rhs.PhotoId);
            }

            return false;
        }

        public static bool operator !=(PexelsPhoto lhs, PexelsPhoto rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            PexelsPhoto value = obj as PexelsPhoto;
            return this == value;
        }

        public override int GetHashCode()
        {
            return this.GetHashCodeFromFields(this.PhotoId);
        }
        #endregion
    }
}
