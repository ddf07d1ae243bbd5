using System;

namespace BackgroundSwitcher
{
    /// <summary>
    /// One Vladstudio wallpaper: its id, title and web page, with the URLs of its thumbnail and of
    /// the full-size picture. XmlBase so that wallpaper lists can be cached.
    /// </summary>
    public class VladPhoto : XmlBase, IPhoto
    {
        public string Id;
        public string Title;
        public string Link;
        public string Thumbnail;
        public string FullSize;

        public string OriginalLocation
        {
            get { return Link; }
        }

        public string PictureTitle
        {
            get { return Title; }
        }

        /// <summary>
        /// No date is kept, so DateTime.MinValue stands for "unknown".
        /// </summary>
        public DateTime PhotoDate
        {
            get { return DateTime.MinValue; }
        }

        public string UniqueIdentifier
        {
            get { return Id; }
        }

        #region Equality operators and methods

        public static bool operator ==(VladPhoto lhs, VladPhoto rhs)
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

        public static bool operator !=(VladPhoto lhs, VladPhoto rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as VladPhoto);
        }

        public override int GetHashCode()
        {
            return this.GetHashCodeFromFields(Id);
        }
        #endregion
    }
}
