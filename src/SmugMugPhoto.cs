using System;

namespace BackgroundSwitcher
{
    /// <summary>
    /// One image of a SmugMug album, kept in the photo cache. AlbumURL is the image's web page.
    /// AuthorName is not from the service: the switcher fills it with the account's nickname.
    /// </summary>
    public class SmugMugPhoto : XmlBase, IPhoto
    {
        public string Id;
        public string Caption;
        public int Width;
        public int Height;
        public string ThumbURL;
        public string AlbumURL;
        public string MediumURL;
        public string LargeURL;
        public string AuthorName;

        #region IPhoto Members

        public string OriginalLocation
        {
            get { return AlbumURL; }
        }

        public string PictureTitle
        {
            get { return Caption; }
        }

        /// <summary>
        /// The album listing gives no date, so DateTime.MinValue stands for "unknown".
        /// </summary>
        public DateTime PhotoDate
        {
            get { return DateTime.MinValue; }
        }

        public string UniqueIdentifier
        {
            get { return Id; }
        }
        #endregion

        #region Equality operators and methods

        public static bool operator ==(SmugMugPhoto lhs, SmugMugPhoto rhs)
        {
            if ((object)lhs == null && (object)rhs == null)
            {
                return true;
            }

            if ((object)lhs == null || (object)rhs == null)
            {
                return false;
            }

            return (lhs.Id == rhs.Id);
        }

        public static bool operator !=(SmugMugPhoto lhs, SmugMugPhoto rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as SmugMugPhoto);
        }

        public override int GetHashCode()
        {
            return this.GetHashCodeFromFields(Id);
        }
        #endregion
    }
}
