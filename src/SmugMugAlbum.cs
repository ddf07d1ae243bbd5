using System;

namespace BackgroundSwitcher
{
    /// <summary>
    /// The album a SmugMug set reads from: its key (for the API), the id of its node in the folder
    /// tree (to reopen the tree there) and its title (for display).
    /// </summary>
    public class SmugMugAlbum : XmlBase
    {
        public string AlbumKey;
        public string NodeID;
        public string Title;

        public SmugMugAlbum()
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public SmugMugAlbum(SmugMugAlbum rhs)
        {
            AlbumKey = rhs.AlbumKey;
            NodeID = rhs.NodeID;
            Title = rhs.Title;
        }

        public override string ToString()
        {
            return Title;
        }

        #region Equality operators and methods

        /// <summary>
        /// Albums are the same album when their keys match; the title and node id are not compared.
        /// </summary>
        public static bool operator ==(SmugMugAlbum lhs, SmugMugAlbum rhs)
        {
            if ((object)lhs == null && (object)rhs == null)
            {
                return true;
            }

            if ((object)lhs == null || (object)rhs == null)
            {
                return false;
            }

            return (string.Compare(lhs.AlbumKey, rhs.AlbumKey, StringComparison.Ordinal) == 0);
        }

        public static bool operator !=(SmugMugAlbum lhs, SmugMugAlbum rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as SmugMugAlbum);
        }

        public override int GetHashCode()
        {
            return this.GetHashCodeFromFields(AlbumKey);
        }
        #endregion
    }
}
