/*
 * Holds the saved Dropbox tokens and the user's folder choices as XmlBase objects, each with a
 * copy constructor. DropboxAuthInfo counts as empty when its access token is empty, whatever the
 * refresh token holds.
 */
using System;

namespace BackgroundSwitcher
{
    public class DropboxAuthInfo : XmlBase
    {
        public string AccessToken;
        public string RefreshToken;

        public DropboxAuthInfo() { }

        public DropboxAuthInfo(DropboxAuthInfo rhs)
        {
            AccessToken = rhs.AccessToken;
            RefreshToken = rhs.RefreshToken;
        }

        public bool IsEmpty()
        {
            return Utilities.IsStringEmpty(AccessToken);
        }
    }

    public class DropboxSet : XmlBase
    {
        public bool Recurse = false;
        public string FolderName;
        public bool Enabled = true;

        public DropboxSet() { }

        public DropboxSet(DropboxSet rhs)
        {
            Enabled = rhs.Enabled;
            Recurse = rhs.Recurse;
            FolderName = rhs.FolderName;
        }

        /// <summary>
        /// Two sets are equal when their folder names match ignoring case and their Recurse flags
        /// match. Enabled is ignored, so an enabled "/Photos" equals a disabled "/photos".
        /// GetHashCode hashes the name with the same ignore-case comparer, so equal sets get equal
        /// hashes.
        /// </summary>
        public static bool operator ==(DropboxSet lhs, DropboxSet rhs)
        {
            if ((object)lhs == null && (object)rhs == null) { return true; }
            if ((object)lhs == null || (object)rhs == null) { return false; }
            return string.Compare(lhs.FolderName, rhs.FolderName, StringComparison.OrdinalIgnoreCase) == 0 && lhs.Recurse == rhs.Recurse;
        }

        public static bool operator !=(DropboxSet lhs, DropboxSet rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            var rhs = obj as DropboxSet;
            return this == rhs;
        }

        public override int GetHashCode()
        {
            return Extensions.GetHashCodeFromFields(this, FolderName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(FolderName), Recurse);
        }

        public override string ToString()
        {
            // Every period is removed from the resource text placed before the folder name. When
            // Recurse is set, the include-subfolders text is added in parentheses.
            string output = Resources.SavePhotosFolderButtonText.Replace(".", "");
            if (this.Recurse)
            {
                return output + ": " + FolderName + " " + "(" + Resources.IncludeSubFolders + ")";
            }
            else
            {
                return output + ": " + FolderName;
            }
        }
    }
}
