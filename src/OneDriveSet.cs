using System;

namespace BackgroundSwitcher
{
    /// <summary>
    /// One OneDrive source: the pictures of a folder, with or without its sub-folders.
    /// </summary>
    public class OneDriveSet : XmlBase
    {
        public bool Recurse = false;
        public string FolderName;
        public bool Enabled = true;

        public OneDriveSet() { }

        public OneDriveSet(OneDriveSet rhs)
        {
            Enabled = rhs.Enabled;
            Recurse = rhs.Recurse;
            FolderName = rhs.FolderName;
        }

        /// <summary>
        /// Folder names match regardless of case and Recurse must match too; Enabled is ignored.
        /// </summary>
        public static bool operator ==(OneDriveSet lhs, OneDriveSet rhs)
        {
            if ((object)lhs == null && (object)rhs == null) { return true; }
            if ((object)lhs == null || (object)rhs == null) { return false; }
            return string.Compare(lhs.FolderName, rhs.FolderName, StringComparison.OrdinalIgnoreCase) == 0 && lhs.Recurse == rhs.Recurse;
        }

        public static bool operator !=(OneDriveSet lhs, OneDriveSet rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as OneDriveSet);
        }

        public override int GetHashCode()
        {
            return Extensions.GetHashCodeFromFields(this, (FolderName ?? string.Empty).ToLowerInvariant(), Recurse);
        }

        public override string ToString()
        {
            string output = Resources.SavePhotosFolderButtonText.Replace(".", "");
            if (this.Recurse)
            {
                return output + ": " + FolderName + " (" + Resources.IncludeSubFolders + ")";
            }

            return output + ": " + FolderName;
        }
    }
}
