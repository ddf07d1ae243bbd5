using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Saves and loads the public instance fields of the object as child elements of the node it is
    /// given: <c>&lt;field&gt;text&lt;/field&gt;</c>. Enums are written by name, DateTime in the round
    /// trip format, numbers and types with a TypeConverter (Font, Color, Size, Point...) in the
    /// invariant culture, and a field that is itself an XmlBase as a child element holding its own
    /// fields. Collections (arrays, lists, sets) are left to the subclasses, which write them with
    /// the static Append helpers and read them back with the Load*FromXML helpers. Null values are
    /// not written, and a missing or unreadable element leaves the field at its current value.
    /// </summary>
    public abstract class XmlBase
    {
        public XmlBase()
        {
        }

        #region Reflection based coding and decoding

        public virtual void LoadFromXml(XmlNode node)
        {
            if (node == null)
            {
                return;
            }

            foreach (FieldInfo field in GetStoredFields())
            {
                XmlNode child = node[field.Name];
                if (child == null)
                {
                    continue;
                }

                try
                {
                    if (typeof(XmlBase).IsAssignableFrom(field.FieldType))
                    {
                        object current = field.GetValue(this);
                        XmlBase value = (XmlBase)Activator.CreateInstance(current != null ? current.GetType() : field.FieldType);
                        value.LoadFromXml(child);
                        field.SetValue(this, value);
                    }
                    else
                    {
                        field.SetValue(this, ValueFromString(child.InnerText, field.FieldType));
                    }
                }
                catch
                {
                    // an unreadable value keeps the field's current value
                }
            }
        }

        public virtual void SaveToXml(XmlDocument doc, XmlNode root_node)
        {
            foreach (FieldInfo field in GetStoredFields())
            {
                object value = field.GetValue(this);
                if (value == null)
                {
                    continue;
                }

                XmlNode child = doc.CreateElement(field.Name);
                XmlBase nested = value as XmlBase;
                if (nested != null)
                {
                    nested.SaveToXml(doc, child);
                }
                else
                {
                    child.InnerText = ValueToString(value);
                }
                root_node.AppendChild(child);
            }
        }

        private IEnumerable<FieldInfo> GetStoredFields()
        {
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type type = field.FieldType;
                if (field.IsInitOnly ||
                    field.IsDefined(typeof(ExcludeFromXmlAttribute), true) ||
                    (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type)))
                {
                    continue;
                }

                if (typeof(XmlBase).IsAssignableFrom(type) || IsSimpleType(type))
                {
                    yield return field;
                }
            }
        }

        private static bool IsSimpleType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime))
            {
                return true;
            }
            TypeConverter converter = TypeDescriptor.GetConverter(type);
            return converter.CanConvertFrom(typeof(string)) && converter.CanConvertTo(typeof(string));
        }

        private static string ValueToString(object value)
        {
            if (value is Enum)
            {
                return value.ToString();
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }
            if (value is bool)
            {
                return ((bool)value) ? "true" : "false";
            }
            if (value is float)
            {
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            }
            if (value is double)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            if (value is IConvertible)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
        }

        private static object ValueFromString(string text, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, text.Trim(), true);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(string))
            {
                return text;
            }
            if (typeof(IConvertible).IsAssignableFrom(type))
            {
                return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        #endregion

        #region Helpers for the subclasses

        /// <summary>
        /// A missing node or attribute, or a value that does not convert, gives default_value.
        /// </summary>
        public static T GetAttributeValue<T>(XmlNode node, string attribute, T default_value)
        {
            XmlAttribute attr = (node == null || node.Attributes == null) ? null : node.Attributes[attribute];
            return attr == null ? default_value : ConvertOrDefault(attr.Value, default_value);
        }

        /// <summary>
        /// Reads the text of the element that the XPath name selects under node, e.g.
        /// "SettingsDialogSize/Width".
        /// </summary>
        public static T GetInnerValue<T>(XmlNode node, string name, T default_value)
        {
            XmlNode child = node == null ? null : node.SelectSingleNode(name);
            return child == null ? default_value : ConvertOrDefault(child.InnerText, default_value);
        }

        private static T ConvertOrDefault<T>(string text, T default_value)
        {
            try
            {
                return (T)ValueFromString(text, typeof(T));
            }
            catch
            {
                return default_value;
            }
        }

        /// <summary>
        /// Reads every list_name/item_name element under node, each loaded by a new T. Never
        /// returns null.
        /// </summary>
        public static List<T> LoadListFromXML<T>(XmlNode node, string list_name, string item_name) where T : XmlBase, new()
        {
            List<T> list = new List<T>();
            foreach (XmlNode item_node in SelectItems(node, list_name, item_name))
            {
                T item = new T();
                item.LoadFromXml(item_node);
                list.Add(item);
            }
            return list;
        }

        public static List<string> LoadListOfStringsFromXML(XmlNode node, string list_name, string item_name)
        {
            List<string> list = new List<string>();
            foreach (XmlNode item_node in SelectItems(node, list_name, item_name))
            {
                list.Add(item_node.InnerText);
            }
            return list;
        }

        public static HashSet<string> LoadHashSetOfStringsFromXML(XmlNode node, string list_name, string item_name)
        {
            return new HashSet<string>(LoadListOfStringsFromXML(node, list_name, item_name));
        }

        private static IEnumerable SelectItems(XmlNode node, string list_name, string item_name)
        {
            if (node == null)
            {
                return new XmlNode[0];
            }
            return node.SelectNodes(list_name + "/" + item_name);
        }

        /// <summary>
        /// Writes &lt;name attributes...&gt;value&lt;/name&gt;. Null attribute values are left out.
        /// </summary>
        public static void Append(XmlDocument doc, XmlNode root_node, string name, string value, params Pair<string, string>[] attributes)
        {
            XmlElement element = AppendElement(doc, root_node, name, attributes);
            if (value != null)
            {
                element.InnerText = value;
            }
        }

        /// <summary>
        /// Writes &lt;name&gt;&lt;First&gt;Second&lt;/First&gt;...&lt;/name&gt;: each pair becomes a child
        /// element, as GetInnerValue(node, "name/First", ...) reads it back.
        /// </summary>
        public static void Append(XmlDocument doc, XmlNode root_node, string name, params Pair<string, string>[] children)
        {
            XmlElement element = AppendElement(doc, root_node, name);
            foreach (Pair<string, string> child in children)
            {
                Append(doc, element, child.First, child.Second);
            }
        }

        /// <summary>
        /// Writes &lt;list_name&gt;&lt;item_name&gt;value&lt;/item_name&gt;...&lt;/list_name&gt;.
        /// </summary>
        public static void Append(XmlDocument doc, XmlNode root_node, string list_name, string item_name, string[] values)
        {
            XmlElement list = AppendElement(doc, root_node, list_name);
            foreach (string value in values)
            {
                Append(doc, list, item_name, value ?? string.Empty);
            }
        }

        /// <summary>
        /// Writes &lt;list_name&gt; and lets each item write itself into it (items that write their own
        /// element, e.g. &lt;url&gt; or &lt;folder&gt;).
        /// </summary>
        public static void Append<T>(XmlDocument doc, XmlNode root_node, string list_name, T[] items) where T : XmlBase
        {
            XmlElement list = AppendElement(doc, root_node, list_name);
            foreach (T item in items)
            {
                item.SaveToXml(doc, list);
            }
        }

        /// <summary>
        /// Writes &lt;list_name attributes...&gt;. With element_per_item each item writes its fields into
        /// its own &lt;item_name&gt; child (read back by LoadListFromXML(node, list_name, item_name));
        /// otherwise one &lt;item_name&gt; child holds all the items, each writing its own element.
        /// </summary>
        public static void Append<T>(XmlDocument doc, XmlNode root_node, string list_name, string item_name, bool element_per_item, T[] items, params Pair<string, string>[] attributes) where T : XmlBase
        {
            XmlElement list = AppendElement(doc, root_node, list_name, attributes);
            XmlElement holder = element_per_item ? null : AppendElement(doc, list, item_name);
            foreach (T item in items ?? new T[0])
            {
                item.SaveToXml(doc, element_per_item ? AppendElement(doc, list, item_name) : holder);
            }
        }

        private static XmlElement AppendElement(XmlDocument doc, XmlNode parent, string name, params Pair<string, string>[] attributes)
        {
            XmlElement element = doc.CreateElement(name);
            foreach (Pair<string, string> attribute in attributes)
            {
                if (attribute != null && attribute.Second != null)
                {
                    element.SetAttribute(attribute.First, attribute.Second);
                }
            }
            parent.AppendChild(element);
            return element;
        }

        #endregion
    }
}
