/*
 * Represents one Facebook photo and exposes it through IPhoto. Link serves as both the original
 * location and the unique identifier, Caption as the title, and Created as the date. Equality and
 * hashing use PhotoId only.
 */
using System;

namespace BackgroundSwitcher
{
  public class FacebookPhoto : XmlBase, IPhoto
  {
    public string PhotoId;
    public string AlbumId;
    public string OwnerId;
    public string OwnerName;
    public string Caption;
    public string SrcBig;
    public string SrcThumb;
    public string Link;
    /// <summary>
    /// Starts at DateTime.MinValue until a creation time is assigned.
    /// </summary>
    public DateTime Created = DateTime.MinValue;

    #region IPhoto Members

    public string OriginalLocation
    {
      get { return Link; }
    }

    public string PictureTitle
    {
      get { return Caption; }
    }

    public DateTime PhotoDate
    {
      get { return Created; }
    }

    /// <summary>
    /// Returns Link, so two photos with different PhotoIds but the same link share this identifier
    /// while still comparing unequal with ==.
    /// </summary>
    public string UniqueIdentifier
    {
      get { return OriginalLocation; }
    }
    #endregion

    public override string ToString()
    {
      return PhotoId;
    }

    /// <summary>
    /// Null-safe: both null are equal, exactly one null is unequal, and otherwise the PhotoIds are
    /// compared case-sensitively.
    /// </summary>
    public static bool operator ==(FacebookPhoto lhs, FacebookPhoto rhs)
    {
      if (object.ReferenceEquals(lhs, null) && object.ReferenceEquals(rhs, null))
      {
        return true;
      }

      if ((object.ReferenceEquals(lhs, null) == false) && (object.ReferenceEquals(rhs, null) == false))
      {
        return (lhs.PhotoId == rhs.PhotoId);
      }

      return false;
    }

    public static bool operator !=(FacebookPhoto lhs, FacebookPhoto rhs)
    {
      return !(lhs == rhs);
    }

    public override bool Equals(object obj)
    {
      FacebookPhoto casted = obj as FacebookPhoto;
      return (this == casted);
    }

    public override int GetHashCode()
    {
      return Extensions.GetHashCodeFromFields(this, PhotoId);
    }
  }
}
