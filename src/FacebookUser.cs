/*
 * Holds a Facebook user's id and names; PicSquare is marked ExcludeFromXml. Users sort by last
 * name and then by first name, and they match by id alone, ignoring case.
 */
namespace BackgroundSwitcher
{
  public class FacebookUser : XmlBase
  {
    public string UserId;
    public string Name;
    public string FirstName;
    public string LastName;

    [ExcludeFromXml]
    public string PicSquare;

    public FacebookUser() { }
    public FacebookUser(FacebookUser rhs)
    {
      UserId     = rhs.UserId;
      Name       = rhs.Name;
      PicSquare  = rhs.PicSquare;
      FirstName  = rhs.FirstName;
      LastName   = rhs.LastName;
    }

    /// <summary>
    /// Comparison for List.Sort. It compares LastName without regard to case and falls back to
    /// FirstName only when the last names tie; a null name sorts before any non-null one.
    /// </summary>
    public static int FacebookUserSorter(FacebookUser lhs, FacebookUser rhs)
    {
      int compare_value = string.Compare(lhs.LastName, rhs.LastName, true, System.Globalization.CultureInfo.InvariantCulture);
      if (compare_value != 0)
      {
        return compare_value;
      }
      return string.Compare(lhs.FirstName, rhs.FirstName, true, System.Globalization.CultureInfo.InvariantCulture);
    }

    public static bool operator ==(FacebookUser lhs, FacebookUser rhs)
    {
      if (object.ReferenceEquals(lhs, null) && object.ReferenceEquals(rhs, null))
      {
        return true;
      }
      else if ((object.ReferenceEquals(lhs, null) == false) && (object.ReferenceEquals(rhs, null) == false))
      {
        // Ids that differ only in case, such as "AB" and "ab", compare equal here.
        return (string.Compare(lhs.UserId, rhs.UserId, true, System.Globalization.CultureInfo.InvariantCulture) == 0);
      }

      return false;
    }

    public static bool operator !=(FacebookUser lhs, FacebookUser rhs)
    {
      return !(lhs == rhs);
    }

    public override bool Equals(object obj)
    {
      FacebookUser casted = obj as FacebookUser;
      return (this == casted);
    }

    public override int GetHashCode()
    {
      return Extensions.GetHashCodeFromFields(this, UserId);
    }
  }
}
