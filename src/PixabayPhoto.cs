/*
 * One photo returned by a Pixabay query, carrying its id, the URLs for three sizes, a page URL and
 * pixel dimensions. It implements IPhoto for the switcher. Equality, inequality and hashing all
 * depend only on PhotoId, so two results with the same id count as the same photo whatever their
 * URLs.
 */
namespace BackgroundSwitcher
{
    #region Using directives

    using System;

    #endregion

    public class PixabayPhoto : XmlBase, IPhoto
    {
        #region Fields

        public  string      PhotoId;
        public  string      FullSize;
        public  string      MediumSize;
        public  string      ThumbNail;
        public  string      PageURL;
        /// <summary>
        /// Width and Height are -1 when the query reply gave no usable size.
        /// </summary>
        public  int         Width;
        public  int         Height;

        /// <summary>
        /// A photo is usable only with both an id and a full-size URL; the thumbnail and medium
        /// URLs may be empty.
        /// </summary>
        public  bool IsValid()
        {
            if (  (string.IsNullOrEmpty(FullSize))
                  ||
                  (string.IsNullOrEmpty(PhotoId))
                  )
            {
                return (false);
            }
            return (true);
        }
        #endregion

        #region IPhoto implementation

        public string OriginalLocation
        {
            get
            {
                // When the reply had no page URL, one is built from the Pixabay photo page base
                // plus PhotoId.
                if (string.IsNullOrEmpty(PageURL))
                {
                    return (URLsAndKeys.PixabayPhotoPageUrl + PhotoId);
                }
                return (PageURL);
            }
        }   

        public string PictureTitle
        {
            get
            {
                return (string.Empty);
            }
        }

        public DateTime PhotoDate
        {
            get
            {
                return (DateTime.MinValue);
            }
        }

        public string UniqueIdentifier
        {
            get
            {
                // Uses the page location, so photos are identified by their page.
                return (OriginalLocation);
            }
        }

        #endregion

        #region Overloaded operators

        /// <summary>
        /// Two nulls compare equal, and a null never equals a non-null; otherwise only PhotoId is
        /// compared, with ordinal string equality.
        /// </summary>
        public static bool operator ==(PixabayPhoto lhs, PixabayPhoto rhs)
        {
            if (lhs is null && rhs is null)
            {
                return (true);
            }
            else
            {
                if ((!(lhs is null)) && (!(rhs is null)))
                {
                    return (lhs.PhotoId == rhs.PhotoId);
                }
            }
            return (false);
        }   

        public static bool operator !=(PixabayPhoto lhs, PixabayPhoto rhs)
        {
            return (!(lhs == rhs));
        }   

        public override bool Equals(object obj)
        {
            PixabayPhoto comparer = obj as PixabayPhoto;
            return (this == comparer);
        }

        public override int GetHashCode()
        {
            // Passes PhotoId, the only field that equality compares, so equal photos get matching
            // hashes.
            return (Extensions.GetHashCodeFromFields(this, PhotoId));
        }
        #endregion
    }
}
