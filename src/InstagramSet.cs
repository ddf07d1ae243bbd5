/*
 * Describes one Instagram photo source the user picked, with an optional tag and an on/off flag,
 * as kept in Globals.Settings.instagram_sets and compared for equality.
 */
#region


#endregion

namespace BackgroundSwitcher
{
    public enum InstagramSource
    {
        Mine,
        MyFeed,
        Popular,
        Liked,
        Tag,
    }

    public class InstagramSet : XmlBase
    {
        /// <summary>
        /// A new set defaults to MyFeed and enabled; the dialog sets Source only for its first
        /// combo choice.
        /// </summary>
        public InstagramSource Source = InstagramSource.MyFeed;
        public string Tag;
        public bool Enabled = true;

        public InstagramSet() {}

        /// <summary>
        /// Copies all three fields; the switcher works on copies like these, not on the sets held
        /// in settings.
        /// </summary>
        public InstagramSet(InstagramSet rhs)
        {
            Source = rhs.Source;
            Tag = rhs.Tag;
            Enabled = rhs.Enabled;
        }

        /// <summary>
        /// Gives the display text. For Tag it appends the tag, so a tag of "sunset" shows
        /// Resources.ThisTag followed by ": sunset".
        /// </summary>
        public override string ToString()
        {
            switch (Source)
            {
                case InstagramSource.Mine: return Resources.PhotosOfMine;
                case InstagramSource.MyFeed: return Resources.AllMyFriendsPhotos;
                case InstagramSource.Popular: return Resources.PopularPhotos;
                case InstagramSource.Liked: return Resources.PhotosILike;
                case InstagramSource.Tag: return Resources.ThisTag + ": " + Tag;
                default: return Resources.Unknown;
            }
        }

        #region Comparable

        /// <summary>
        /// Equality covers Source and Tag only, so an enabled set and a disabled set with the same
        /// source and tag are equal. Tag strings are compared ordinally, and GetHashCode uses the
        /// same two fields.
        /// </summary>
        public static bool operator == (InstagramSet lhs, InstagramSet rhs)
        {
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null))
            {
                return true;
            }
            if (! ReferenceEquals(lhs, null) && ! ReferenceEquals(rhs, null))
            {
                return
                (
                    lhs.Source == rhs.Source &&
                    lhs.Tag == rhs.Tag
                );
            }
            return false;
        }

        public static bool operator != (InstagramSet lhs, InstagramSet rhs) { return ! (lhs == rhs); }

        public override bool Equals(object obj)
        {
            InstagramSet other = obj as InstagramSet;
            return this == other;
        }

        public override int GetHashCode() { return this.GetHashCodeFromFields(Source, Tag); }

        #endregion
    }
}
