/*
 * A named, enableable list of pictures kept in settings and loaded and saved as XML, together with
 * a finder that matches lists by name. Equality and hashing use only Name, compared ordinally and
 * case-sensitively. The finder, and the dialog's duplicate check, ignore case instead, so "Trips"
 * and "trips" are different under == but the same to the finder.
 */
namespace BackgroundSwitcher
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;

    #endregion

    public class PicturesList : XmlBase
    {
        #region Fields

        public string                                   Name;
        public List<BackgroundSwitcherSettingsPicture>  pictures;
        /// <summary>
        /// New lists start enabled; LoadFromXml also uses true when the attribute is missing.
        /// </summary>
        public bool                                     Enabled = true;

        #endregion

        #region Construction

        public PicturesList()
        {
            Name     = string.Empty;
            pictures = new List<BackgroundSwitcherSettingsPicture>();
        }

        public PicturesList(string name)
        {
            Name = name;
            pictures = new List<BackgroundSwitcherSettingsPicture>();
        }

        /// <summary>
        /// Builds a new pictures list, so adding or removing pictures in the copy does not change
        /// the source list.
        /// </summary>
        public PicturesList(PicturesList rhs)
        {
            Name     = rhs.Name;
            Enabled  = rhs.Enabled;
            pictures = new List<BackgroundSwitcherSettingsPicture>();
            pictures.AddRange(rhs.pictures.ToArray());
        }

        #endregion

        #region Overloaded operators

        /// <summary>
        /// A null on exactly one side is unequal and two nulls are equal. Otherwise only Name
        /// counts, case-sensitively, so lists with different pictures but the same name are equal.
        /// </summary>
        public static bool operator == (PicturesList lhs, PicturesList rhs)
        {
            if ((lhs is null && !(rhs is null)) ||
                (!(lhs is null) && rhs is null))
            {
                return false;
            }
            if (lhs is null && rhs is null)
            {
                return true;
            }

            return (string.Compare(lhs.Name, rhs.Name, StringComparison.Ordinal) == 0);
        }

        public static bool operator != (PicturesList lhs, PicturesList rhs)
        {
            return (!(lhs == rhs));
        }

        public override bool Equals(object obj)
        {
            PicturesList rhs = obj as PicturesList;
            return (this == rhs);
        }

        public override int GetHashCode()
        {
            // Uses Name only, in line with equality.
            return (Name.GetHashCode());
        }

        #endregion
        #region Coding and decoding

        /// <summary>
        /// A missing Name attribute leaves Name null. Pictures come from a "pictures" node of
        /// "picture" children, and a null node leaves the fields unchanged.
        /// </summary>
        public override void LoadFromXml(XmlNode node)
        {
            if (node != null)
            {
                Name     = GetAttributeValue<string>(node, "Name", null);
                Enabled  = GetAttributeValue<bool>(node, "Enabled", true);
                pictures = LoadListFromXML<BackgroundSwitcherSettingsPicture>(node, "pictures", "picture");
            }
        }

        /// <summary>
        /// Writes Enabled as lower-case "true" or "false", next to the Name attribute and the
        /// pictures array.
        /// </summary>
        public override void SaveToXml(XmlDocument doc, XmlNode root_node)
        {
            Append(   doc, root_node,
                  "PicturesList", "pictures", false, pictures.ToArray(),
                  new Pair<string, string>("Name", Name),
                  new Pair<string, string>("Enabled", Enabled.ToString().ToLower(CultureInfo.InvariantCulture)));
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Fits Comparison&lt;PicturesList&gt;, so List.Sort can use it directly; the ordinal
        /// compare puts upper-case names before lower-case ones.
        /// </summary>
        public static int PicturesListSorter(
            PicturesList lhs,
            PicturesList rhs)
        {
            return (string.Compare(lhs.Name, rhs.Name, StringComparison.Ordinal));
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Shows the picture count in parentheses, for example "Trips (12)", or just the name when
        /// there is no pictures list.
        /// </summary>
        public override string ToString()
        {
            if (pictures == null)
            {
                return Name;
            }

            return string.Format(CultureInfo.CurrentCulture, "{0} ({1})", Name, pictures.Count);
        }

        #endregion
    }

    public class PicturesListFinder
    {
        #region Fields

        private string _name;

        #endregion

        #region Construction

        public PicturesListFinder(string name)
        {
            _name = name;
        }
        #endregion
        #region Finding

        /// <summary>
        /// Fits Predicate&lt;PicturesList&gt;, so it can be passed to List.Find or Exists; it
        /// compares names ignoring case, with the invariant culture.
        /// </summary>
        public bool Matches(PicturesList list)
        {
            return ((string.Compare(list.Name, _name, true, CultureInfo.InvariantCulture) == 0));
        }

        #endregion
    }
}
