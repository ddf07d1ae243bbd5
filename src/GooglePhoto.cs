/*
 * Represents one Google photo for the switcher through IPhoto. Sized image URLs are built by
 * appending "=w{width}-h{height}" to BaseURL at a quarter, a half and the full stored size.
 * Equality and hashing use Id alone, compared ignoring case. The IPhoto identity, however, comes
 * from PhotoURL.
 */
using System;
using System.Globalization;

namespace BackgroundSwitcher
{
    #region Google Photo
    public class GooglePhoto : XmlBase, IPhoto
    {
        public string Id;
        public string Title;
        public string PhotoURL;
        public int Width;
        public int Height;
        public string BaseURL;
        public DateTime TimeStamp = DateTime.MinValue;

        /// <summary>
        /// Integer division truncates: 4001 by 3001 gives "=w1000-h750".
        /// </summary>
        public string ThumbURL => string.Format(CultureInfo.InvariantCulture, "{0}=w{1}-h{2}", BaseURL, Width / 4, Height / 4);

        public string MediumURL => string.Format(CultureInfo.InvariantCulture, "{0}=w{1}-h{2}", BaseURL, Width / 2, Height / 2);

        public string LargeURL => string.Format(CultureInfo.InvariantCulture, "{0}=w{1}-h{2}", BaseURL, Width, Height);

        public static bool operator ==(GooglePhoto lhs, GooglePhoto rhs)
        {
            if (((object)lhs == null) && (((object)rhs == null)))
            {
                return true;
            }

            // Only Id is compared, so two records with different URLs or sizes but the same Id are
            // equal.
            return ((object)lhs != null) && ((object)rhs != null) &&
                string.Compare(lhs.Id, rhs.Id, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool operator !=(GooglePhoto lhs, GooglePhoto rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return (this == (obj as GooglePhoto));
        }

        public override int GetHashCode()
        {
            return this.GetHashCodeFromFields(Id);
        }

        #region IPhoto Interface
        public string OriginalLocation => PhotoURL;

        public string PictureTitle => Title;

        public DateTime PhotoDate => TimeStamp;

        /// <summary>
        /// UniqueIdentifier is PhotoURL, not Id, so it can differ from what equality compares.
        /// </summary>
        public string UniqueIdentifier => OriginalLocation;

        #endregion
    }
    #endregion
}
