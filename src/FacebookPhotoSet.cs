/*
 * Describes which Facebook photos to show: a source, a mode, an optional album and a list of
 * chosen users, which are saved to and loaded from XML. ToString turns the combination into a
 * localized label and condenses the users through GetSummaryOfUsers. Equality compares the source,
 * the mode, the album id and the set of user ids, regardless of order or letter case. Enabled
 * plays no part in equality or hashing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

using BackgroundSwitcher;

namespace BackgroundSwitcher
{
  public class FacebookPhotoSet : XmlBase
  {
    public FacebookSource Source;
    public FacebookMode Mode;
    public List<FacebookUser> Users = new List<FacebookUser>();
    public FacebookAlbum Album = new FacebookAlbum();
    public bool Enabled = true;

    public FacebookPhotoSet() { }
    /// <summary>
    /// Deep-copies the album and each user, so edits to the copy leave the original untouched. A
    /// null user list on rhs leaves this copy's list empty.
    /// </summary>
    public FacebookPhotoSet(FacebookPhotoSet rhs)
    {
      Source = rhs.Source;
      Mode = rhs.Mode;
      Album = new FacebookAlbum(rhs.Album);
      Enabled = rhs.Enabled;
      if (rhs.Users != null)
      {
        foreach (FacebookUser user in rhs.Users)
        {
          FacebookUser copy = new FacebookUser(user);
          Users.Add(copy);
        }
      }
    }

    public override string ToString()
    {
      // Mode matters only for Mine and SpecificFriend. Such a set with a mode other than Random or
      // SpecificAlbum breaks out and falls through to Resources.Unknown, as does any source not
      // listed here.
      switch (Source)
      {
        case FacebookSource.Mine:
          switch (Mode)
          {
            case FacebookMode.Random:
              return Resources.PhotosOfMine;

            case FacebookMode.SpecificAlbum:
              return string.Format(CultureInfo.CurrentCulture, Resources.PhotosInMyAlbumX, Album.Title);
          }
          break;

        case FacebookSource.AllFriends:
          return Resources.AllMyFriendsPhotos;

        case FacebookSource.SpecificFriends:
          return string.Format(CultureInfo.CurrentCulture, Resources.RandomPhotosFromX, GetSummaryOfUsers());

        case FacebookSource.SpecificFriend:
          switch (Mode)
          {
            case FacebookMode.Random:
              return string.Format(CultureInfo.CurrentCulture, Resources.RandomPhotosFromX, GetSummaryOfUsers());

            case FacebookMode.SpecificAlbum:
              return string.Format(CultureInfo.InvariantCulture, Resources.PhotosFromXInTheAlbumY, GetSummaryOfUsers(), Album.Title);
          }
          break;

        case FacebookSource.TaggedWithMe:
          return Resources.PhotosOfMe;

        case FacebookSource.TaggedWithAFriend:
          return string.Format(CultureInfo.CurrentCulture, Resources.PhotosOfX, GetSummaryOfUsers());

        case FacebookSource.PhotosOfAllFriends:
          return Resources.PhotosOfMyFriends;
      }

      return Resources.Unknown;
    }

    /// <summary>
    /// With exactly one user, returns the full Name. Otherwise it lists up to five users as a first
    /// name plus a last initial, separated by commas. With more than five users it appends a count
    /// of the rest, so seven users give five names followed by "... (+ 2" and the More text.
    /// </summary>
    private string GetSummaryOfUsers()
    {
      if (Users.Count == 1)
      {
        return Users[0].Name;
      }

      int counter = 0;
      string last_part = "";
      StringBuilder sb = new StringBuilder();
      foreach (FacebookUser user in Users)
      {
        string temp = user.FirstName;
        if (string.IsNullOrEmpty(user.LastName) == false)
        {
          // Only the first letter of the last name is kept, so "Ann" and "Lee" become "Ann L".
          temp += " " + user.LastName.Substring(0,1);
        }
        sb.AppendFormat("{0}, ", temp);
        if (++counter == 5)
        {
          if (Users.Count > 5)
          {
            last_part = string.Format(CultureInfo.CurrentCulture, "... (+ {0} {1})", Users.Count - 5, Resources.More);
          }
          break;
        }
      }
      string users = sb.ToString();
      // Removes the trailing ", " left by the last append. An empty user list yields an empty
      // string with no suffix.
      if (string.IsNullOrEmpty(users) == false && users.Length > 2)
      {
        users = users.Substring(0, users.Length - 2);
      }
      return users + last_part;
    }

    public override void LoadFromXml(XmlNode node)
    {
      base.LoadFromXml(node);
      // The user list is read separately from the nested Users/FacebookUser elements.
      Users = LoadListFromXML<FacebookUser>(node, "Users", "FacebookUser");
    }

    public override void SaveToXml(XmlDocument doc, XmlNode root_node)
    {
      base.SaveToXml(doc, root_node);
      Append(doc, root_node, "Users", "FacebookUser", true, Users.ToArray());
    }

    public static bool operator ==(FacebookPhotoSet lhs, FacebookPhotoSet rhs)
    {
      if (object.ReferenceEquals(lhs, null) && object.ReferenceEquals(rhs, null))
      {
        return true;
      }

      if ((object.ReferenceEquals(lhs, null) == false) && (object.ReferenceEquals(rhs, null) == false))
      {
        return (
                 (lhs.Source == rhs.Source) &&
                 (lhs.Mode == rhs.Mode) && 
                 UsersAreEqual(lhs.Users, rhs.Users) && 
                 (lhs.Album == rhs.Album)
               );
      }

      return false;
    }

    /// <summary>
    /// Different counts return false at once. Otherwise both id lists are sorted, so order does not
    /// matter, and then compared pairwise without regard to case. Duplicates count: {a, a, b} and
    /// {a, b, b} have the same length but differ after sorting.
    /// </summary>
    private static bool UsersAreEqual(List<FacebookUser> list1, List<FacebookUser> list2)
    {
      if (list1.Count == list2.Count)
      {
        List<string> ids1 = new List<string>();
        List<string> ids2 = new List<string>();
        foreach (FacebookUser user in list1)
        {
          ids1.Add(user.UserId);
        }
        foreach (FacebookUser user in list2)
        {
          ids2.Add(user.UserId);
        }
        ids1.Sort();
        ids2.Sort();
        for (int i = 0; i < ids1.Count; ++i)
        {
          if (string.Compare(ids1[i], ids2[i], true, CultureInfo.InvariantCulture) != 0)
          {
            return false;
          }
        }
        return true;
      }
      return false;
    }

    public static bool operator !=(FacebookPhotoSet lhs, FacebookPhotoSet rhs)
    {
      return !(lhs == rhs);
    }

    public override bool Equals(object obj)
    {
      FacebookPhotoSet casted = obj as FacebookPhotoSet;
      return (this == casted);
    }

    public override int GetHashCode()
    {
      StringBuilder sb = new StringBuilder();
      foreach (FacebookUser user in Users)
      {
        sb.Append(user.UserId);
      }
      return Extensions.GetHashCodeFromFields(this, Source, Mode, Album, sb.ToString());
    }
  }
}
