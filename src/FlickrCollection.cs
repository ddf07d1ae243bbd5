using System.Collections.Generic;
using System.Xml;

namespace BackgroundSwitcher
{
    /// <summary>
    /// A collection of a user's collection tree. Sets holds the sets of the collection and of every
    /// collection nested in it, depth first.
    /// </summary>
    public class FlickrCollection : XmlBase
    {
        public string Id;
        public string Title;
        public string ThumbnailUrl;

        [ExcludeFromXml]
        public List<FlickrSet> Sets = new List<FlickrSet>();

        public override void LoadFromXml(XmlNode node)
        {
            base.LoadFromXml(node);
            Sets = LoadListFromXML<FlickrSet>(node, "Sets", "FlickrSet");
        }

        public override void SaveToXml(XmlDocument doc, XmlNode root_node)
        {
            base.SaveToXml(doc, root_node);
            Append(doc, root_node, "Sets", "FlickrSet", true, Sets.ToArray());
        }
    }
}
