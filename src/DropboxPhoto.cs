/*
 * Represents one Dropbox image by its display path, stored in Link, and derives a browser link, a
 * title and an identity from it. DropboxPhotoCache tells the shared cache base where these photos
 * are stored and under which XML node name. Equality, hashing and UniqueIdentifier all use Link
 * alone, and == compares it case-sensitively.
 */
using System.Web;
using System;
using System.IO;

namespace BackgroundSwitcher
{
    public class DropboxPhoto : XmlBase, IPhoto
    {
        public string Link;

        public DropboxPhoto() { }

        public bool IsValid()
        {
            return (string.IsNullOrEmpty(Link)) ? false : true;
        }

        public string OriginalLocation
        {
            get
            {
                // Splits at the last slash. "/Trips/Beach 1.jpg" gives folder "/Trips", escaped to
                // "%2FTrips", and file "Beach 1.jpg", encoded to "Beach+1.jpg" for the preview
                // query. A Link with no slash is returned unchanged.
                int slash = Link.LastIndexOf("/");
                if (slash != -1)
                {
                    var path = Link.Substring(0, slash);
                    var file = Link.Substring(slash + 1);
                    return string.Format("https://www.dropbox.com/home{0}?preview={1}", Uri.EscapeDataString(path), HttpUtility.UrlEncode(file));
                }

                return Link;
            }
        }

        public string PictureTitle
        {
            get
            { 
                // If GetFileName throws, for example on characters it rejects in a path, the title
                // is empty.
                try { return System.IO.Path.GetFileName(Link); }
                catch { return string.Empty; }
            }
        }

        public DateTime PhotoDate
        {
            // Listings here record no date, so every photo reports DateTime.MinValue.
            get { return DateTime.MinValue; }
        }

        public string UniqueIdentifier
        {
            get { return Link; }
        }

        public override string ToString()
        {
            return Link;
        }

        public static bool operator ==(DropboxPhoto lhs, DropboxPhoto rhs)
        {
            if ((object)lhs == null && (object)rhs == null) { return true; }
            if ((object)lhs == null || (object)rhs == null) { return false; }
            return (lhs.Link == rhs.Link);
        }

        public static bool operator !=(DropboxPhoto lhs, DropboxPhoto rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            var rhs = obj as DropboxPhoto;
            return this == rhs;
        }

        public override int GetHashCode()
        {
            return Extensions.GetHashCodeFromFields(this, Link);
        }
    }

    public class DropboxPhotoCache : PhotoCacheCore<DropboxPhoto>
    {
        protected override string CacheFolder
        {
            get { return Globals.DropboxCacheFolder; }
        }

        protected override string PhotoXmlNodeName
        {
            get { return "DropboxPhoto"; }
        }
    }
}
