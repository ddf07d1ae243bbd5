/*
 * Describes a Facebook album whose identity is its AlbumId alone. The equality operators, Equals
 * and GetHashCode all use only that id, so Title and Size never affect matching.
 */
namespace BackgroundSwitcher
{
  public class FacebookAlbum : XmlBase
  {
    public string AlbumId;
    public string Title;
    public int Size;

    public FacebookAlbum() { }
    public FacebookAlbum(FacebookAlbum rhs)
    {
      AlbumId  = rhs.AlbumId;
      Title    = rhs.Title;
      Size     = rhs.Size;
    }

    public bool IsSet
    {
      get { return (string.IsNullOrEmpty(AlbumId) == false); }
    }

    /// <summary>
    /// Two null references are equal, and one null with one non-null is not. Otherwise the ids are
    /// compared ordinally and case-sensitively, so two albums with null ids match.
    /// </summary>
    public static bool operator ==(FacebookAlbum lhs, FacebookAlbum rhs)
    {
      if (object.ReferenceEquals(lhs, null) && object.ReferenceEquals(rhs, null))
      {
        return true;
      }

      if ((object.ReferenceEquals(lhs, null) == false) && (object.ReferenceEquals(rhs, null) == false))
      {
        return (lhs.AlbumId == rhs.AlbumId);
      }

      return false;
    }

    public static bool operator !=(FacebookAlbum lhs, FacebookAlbum rhs)
    {
      return !(lhs == rhs);
    }

    public override bool Equals(object obj)
    {
      FacebookAlbum casted = obj as FacebookAlbum;
      return (this == casted);
    }

    public override int GetHashCode()
    {
      return Extensions.GetHashCodeFromFields(this, AlbumId);
    }
  }
}
