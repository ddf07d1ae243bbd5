/*
 * Holds one feed URL and its enabled flag, and compares feed sets by URL, ignoring case. In XML it
 * is a url element whose text is the address and whose enabled attribute holds "true" or "false".
 */
using System;
using System.Globalization;
using System.Xml;

namespace BackgroundSwitcher {
  public class RSSFeedSet : XmlBase {
    public string URL;
    public bool Enabled = true;

    public RSSFeedSet() {
    }

    public RSSFeedSet(RSSFeedSet rhs) {
      Enabled = rhs.Enabled;
      URL = rhs.URL;
    }

    public RSSFeedSet(string url, bool enabled) {
      URL = url;
      Enabled = enabled;
    }

    /// <summary>
    /// Enabled is ignored here, so two sets that differ only in their enabled flag are equal.
    /// </summary>
    public static bool operator ==(RSSFeedSet lhs, RSSFeedSet rhs) {
      if (ReferenceEquals(lhs, rhs)) {
        return true;
      }
      if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null)) {
        return false;
      }
      // Two null URLs compare as equal.
      return string.Compare(lhs.URL, rhs.URL, StringComparison.OrdinalIgnoreCase) == 0;
    }

    public static bool operator !=(RSSFeedSet lhs, RSSFeedSet rhs) {
      return !(lhs == rhs);
    }

    public override bool Equals(object obj) {
      RSSFeedSet other = obj as RSSFeedSet;
      return this == other;
    }

    public override int GetHashCode() {
      // Uses the same ordinal, case-insensitive rule as ==, so equal sets hash alike; a null URL
      // hashes as an empty string.
      return StringComparer.OrdinalIgnoreCase.GetHashCode(URL ?? string.Empty);
    }

    public override void LoadFromXml(XmlNode node) {
      if (node != null) {
        Enabled = XmlBase.GetAttributeValue<bool>(node, "enabled", true);
        URL = node.InnerText;
      }
    }

    public override void SaveToXml(XmlDocument doc, XmlNode root_node) {
      // bool.ToString gives "True" or "False", and lowering it writes "true" or "false".
      XmlBase.Append(doc, root_node, "url", URL, new Pair<string, string>[] { new Pair<string, string>("enabled", Enabled.ToString().ToLower(CultureInfo.InvariantCulture)) });
    }

    public override string ToString() {
      return URL;
    }
  }
}
