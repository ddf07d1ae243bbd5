/*
 * Shared helpers for reading REST XML replies: GetError and GetErrorCode read the msg and code
 * attributes of the first rsp/err element, and GetAttributeValue converts any attribute to a typed
 * value with a fallback. RESTException is a serializable exception with the standard four
 * constructors.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

namespace BackgroundSwitcher {
  [Serializable]
  public class RESTException : Exception {
    public RESTException() {
    }

    public RESTException(string message) : base(message) {
    }

    public RESTException(string message, Exception inner) : base(message, inner) {
    }

    protected RESTException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
  }

  public abstract class RESTBase {
    /// <summary>
    /// Static and built lazily on the first GetError call, so every subclass shares one map.
    /// </summary>
    private static NameValueCollection _error_map;

    protected static string GetError(XmlDocument doc) {
      try {
        if (_error_map == null) {
          _error_map = new NameValueCollection();
          _error_map.Add("Invalid auth token", Resources.AuthenticationRevokedError);
        }
        // A missing err node or msg attribute throws NullReferenceException, which the catch turns
        // into the generic invalid-response message.
        string message = doc.DocumentElement.SelectSingleNode("//rsp/err").Attributes["msg"].InnerText;
        // The indexer returns null for unknown keys, so unmapped server texts pass through
        // unchanged.
        return _error_map[message] == null ? message : _error_map[message];
      } catch {
        return Resources.WebResponseIsNotValid;
      }
    }

    protected static int? GetErrorCode(XmlDocument doc) {
      int? code = null;
      try {
        // A missing node, an empty attribute or non-numeric text all leave code null.
        string text = doc.DocumentElement.SelectSingleNode("//rsp/err").Attributes["code"].InnerText;
        if (!string.IsNullOrEmpty(text)) {
          code = Convert.ToInt32(text, CultureInfo.InvariantCulture);
        }
      } catch {
      }
      return code;
    }

    protected static T GetAttributeValue<T>(XmlNode node, string attribute, T default_value) {
      T value = default_value;
      XmlAttribute attr = node.Attributes[attribute];
      if (attr == null) {
        return value;
      }
      string text = attr.InnerText;
      try {
        // The invariant culture makes "1.5" parse as 1.5 in every locale; text that cannot
        // convert, such as "abc" for int, falls back to default_value.
        value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
      } catch {
        value = default_value;
      }
      return value;
    }

    protected RESTBase() {
    }
  }
}
