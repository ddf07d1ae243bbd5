using System;

namespace BackgroundSwitcher.Providers.OneDrive
{
    /// <summary>
    /// One picture file of a OneDrive folder: the drive item's id (for downloads), its file name,
    /// web page, pixel size, the name of the user who added it and when it was taken. XmlBase so
    /// that folder listings can be cached.
    /// </summary>
    public class OneDrivePhoto : XmlBase, IPhoto
    {
        public string Id;
        public string Name;
        public string Link;
        public int Width;
        public int Height;
        public string UserName;
        public DateTime Taken = DateTime.MinValue;

        public string OriginalLocation
        {
            get { return Link; }
        }

        public string PictureTitle
        {
            get { return Name; }
        }

        public DateTime PhotoDate
        {
            get { return Taken; }
        }

        public string UniqueIdentifier
        {
            get { return Id; }
        }

        public override string ToString()
        {
            return Name;
        }

        public static bool operator ==(OneDrivePhoto lhs, OneDrivePhoto rhs)
        {
            if ((object)lhs == null && (object)rhs == null) { return true; }
            if ((object)lhs == null || (object)rhs == null) { return false; }
            return (lhs.Id == rhs.Id);
        }

        public static bool operator !=(OneDrivePhoto lhs, OneDrivePhoto rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as OneDrivePhoto);
        }

        public override int GetHashCode()
        {
            return Extensions.GetHashCodeFromFields(this, Id);
        }
    }
}
