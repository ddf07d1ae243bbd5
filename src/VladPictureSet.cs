using System.Globalization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// One Vladstudio source: the wallpapers with a keyword, or with an empty keyword all the
    /// wallpapers the account may have (a free account: the free wallpapers).
    /// </summary>
    public class VladPictureSet : XmlBase
    {
        public bool Enabled = true;
        public VladKeyword Keyword = new VladKeyword();

        public VladPictureSet()
        {
        }

        public VladPictureSet(VladPictureSet rhs)
        {
            Enabled = rhs.Enabled;
            Keyword = (rhs.Keyword == null) ? new VladKeyword() : new VladKeyword(rhs.Keyword);
        }

        public override string ToString()
        {
            if (Keyword == null || string.IsNullOrEmpty(Keyword.KeyWord))
            {
                return Resources.AllRecentWallpapers;
            }

            return string.Format(CultureInfo.CurrentCulture, Resources.WallpapersWithKeywordX, Keyword.KeyWord);
        }

        #region Equality operators and methods

        /// <summary>
        /// Sets are the same set when their keywords match (ignoring case); Enabled is not
        /// compared. A missing keyword counts as the empty one.
        /// </summary>
        public static bool operator ==(VladPictureSet lhs, VladPictureSet rhs)
        {
            if ((object)lhs == null && (object)rhs == null)
            {
                return true;
            }

            if ((object)lhs == null || (object)rhs == null)
            {
                return false;
            }

            return (lhs.Keyword ?? new VladKeyword()) == (rhs.Keyword ?? new VladKeyword());
        }

        public static bool operator !=(VladPictureSet lhs, VladPictureSet rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as VladPictureSet);
        }

        public override int GetHashCode()
        {
            return this.GetHashCodeFromFields(Keyword ?? new VladKeyword());
        }
        #endregion
    }
}
