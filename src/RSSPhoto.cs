/*
 * Describes one photo taken from a feed and exposes it through IPhoto. PhotoURL is its identity:
 * it serves as both OriginalLocation and UniqueIdentifier, which drive equality and hashing.
 */
using System;
using System.Globalization;

namespace BackgroundSwitcher {
  public class RSSPhoto : XmlBase, IPhoto {
    public string Title;
    public string PhotoURL;
    public int Width;
    public int Height;
    public string ThumbURL;
    public string LargeURL;
    public string AuthorName;

    public static bool operator ==(RSSPhoto lhs, RSSPhoto rhs) {
      if (ReferenceEquals(lhs, rhs)) {
        return true;
      }
      if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null)) {
        return false;
      }
      // The comparison ignores case under the invariant culture, so URLs that differ only in
      // letter case count as the same photo.
      return string.Compare(lhs.UniqueIdentifier, rhs.UniqueIdentifier, true, CultureInfo.InvariantCulture) == 0;
    }

    public static bool operator !=(RSSPhoto lhs, RSSPhoto rhs) {
      return !(lhs == rhs);
    }

    public override bool Equals(object obj) {
      return this == (obj as RSSPhoto);
    }

    public override int GetHashCode() {
      return Extensions.GetHashCodeFromFields(this, UniqueIdentifier);
    }

    public string OriginalLocation {
      get { return PhotoURL; }
    }

    public string PictureTitle {
      get { return Title; }
    }

    public DateTime PhotoDate {
      get { return PubDate; }
    }

    public string UniqueIdentifier {
      get { return OriginalLocation; }
    }

    /// <summary>
    /// Stays at DateTime.MinValue unless something assigns a date, and PhotoDate then reports that
    /// value.
    /// </summary>
    public DateTime PubDate = DateTime.MinValue;

    public RSSPhoto() {
    }
  }
}
