/*
 * Describes one watched folder path with an enabled flag. Equality depends on the path alone, and
 * the object serialises to a folder XML element whose text is the path and whose enabled attribute
 * is "true" or "false".
 */
using System;
using System.Globalization;
using System.Xml;

namespace BackgroundSwitcher
{
    public class WatchFolder : XmlBase
    {
        public string Folder = null;
        public bool Enabled = true;

        public WatchFolder() { }

        public WatchFolder(WatchFolder rhs)
        {
            this.Enabled = rhs.Enabled;
            this.Folder = rhs.Folder;
        }

        public WatchFolder(string folder, bool enabled)
        {
            this.Folder = folder;
            this.Enabled = enabled;
        }

        /// <summary>
        /// Compares only Folder, ordinally and ignoring case, and ignores Enabled. So "C:\Pics"
        /// equals "c:\pics" even if one is disabled, and two instances with null Folder are equal.
        /// </summary>
        public static bool operator ==(WatchFolder lhs, WatchFolder rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return (true);
            }
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return (false);
            }
            return (string.Compare(lhs.Folder, rhs.Folder, StringComparison.OrdinalIgnoreCase) == 0);
        }

        public static bool operator !=(WatchFolder lhs, WatchFolder rhs)
        {
            return (!(lhs == rhs));
        }

        public override bool Equals(object obj)
        {
            WatchFolder rhs = obj as WatchFolder;
            return (this == rhs);
        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparer as ==, so equal instances hash alike in sets
            // and dictionaries.
            return (this.Folder == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Folder));
        }

        public override void LoadFromXml(XmlNode node)
        {
            if (node != null)
            {
                // A missing enabled attribute falls back to true, matching the field's default.
                this.Enabled = GetAttributeValue<bool>(node, "enabled", true);
                this.Folder = node.InnerText;
            }
        }

        public override void SaveToXml(XmlDocument doc, XmlNode root_node)
        {
            // Writes the flag in lower case, for example "false".
            Append(doc, root_node, "folder", this.Folder,
                new Pair<string, string>("enabled", this.Enabled.ToString().ToLower(CultureInfo.InvariantCulture))
                );
        }

        public override string ToString()
        {
            return (this.Folder);
        }
    }
}
