using System.Globalization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// An Unsplash collection: a featured one or one of a user's. UserName is the owner's account
    /// name, CreatedBy the owner's display name.
    /// </summary>
    public class UnsplashCollection : XmlBase
    {
        public string Id;
        public string Title;
        public int PhotoCount;
        public string UserName;
        public string CreatedBy;

        public UnsplashCollection()
        {
        }

        public UnsplashCollection(UnsplashCollection rhs)
        {
            Id = rhs.Id;
            Title = rhs.Title;
            PhotoCount = rhs.PhotoCount;
            UserName = rhs.UserName;
            CreatedBy = rhs.CreatedBy;
        }

        /// <summary>
        /// A collection counts as chosen once it has a non-empty Id.
        /// </summary>
        public bool IsSet
        {
            get { return !string.IsNullOrEmpty(Id); }
        }

        #region Equality operators and methods

        /// <summary>
        /// Collections match by Id, ignoring case.
        /// </summary>
        public static bool operator ==(UnsplashCollection lhs, UnsplashCollection rhs)
        {
            if ((object)lhs == null && (object)rhs == null)
            {
                return true;
            }

            if ((object)lhs == null || (object)rhs == null)
            {
                return false;
            }

            return (string.Compare(lhs.Id, rhs.Id, true, CultureInfo.InvariantCulture) == 0);
        }

        public static bool operator !=(UnsplashCollection lhs, UnsplashCollection rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as UnsplashCollection);
        }

        public override int GetHashCode()
        {
            return this.GetHashCodeFromFields(Id);
        }
        #endregion

        /// <summary>
        /// Display text: the title, null while none is set.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }
}
