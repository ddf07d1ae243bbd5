using System;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Marks a public field of an XmlBase class that the reflection based SaveToXml/LoadFromXml
    /// must leave alone.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ExcludeFromXmlAttribute : Attribute
    {
    }
}
