using System;

namespace BackgroundSwitcher
{
    /// <summary>
    /// A Vladstudio wallpaper keyword. An empty KeyWord stands for "no keyword": all the
    /// wallpapers the account may have. Keywords are equal when their text matches, ignoring
    /// case, so a saved keyword finds its entry in a freshly loaded list.
    /// </summary>
    public class VladKeyword : XmlBase
    {
        public string KeyWord = string.Empty;

        public VladKeyword()
        {
        }

        public VladKeyword(VladKeyword rhs)
        {
            KeyWord = rhs.KeyWord;
        }

        /// <summary>
        /// The text shown in the keyword list.
        /// </summary>
        public override string ToString()
        {
            return KeyWord;
        }

        #region Equality operators and methods

        public static bool operator ==(VladKeyword lhs, VladKeyword rhs)
        {
            if ((object)lhs == null && (object)rhs == null)
            {
                return true;
            }

            if ((object)lhs == null || (object)rhs == null)
            {
                return false;
            }

            return string.Compare(lhs.KeyWord ?? string.Empty, rhs.KeyWord ?? string.Empty, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool operator !=(VladKeyword lhs, VladKeyword rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as VladKeyword);
        }

        public override int GetHashCode()
        {
            return this.GetHashCodeFromFields((KeyWord ?? string.Empty).ToLowerInvariant());
        }
        #endregion
    }
}
