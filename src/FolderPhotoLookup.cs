/*
 * Keeps a set of picture paths that round-trips through XML as a folder_photo_lookup element with
 * one picture child per entry. FolderListCache binds this lookup type to the folder-list cache
 * folder and its XML node name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace BackgroundSwitcher
{
    public class FolderPhotoLookup : XmlBase
    {
        /// <summary>
        /// Being a HashSet, duplicate paths collapse to one entry, and the saved order follows set
        /// enumeration, not insertion order.
        /// </summary>
        public HashSet<string> Pictures = new HashSet<string>();

        public FolderPhotoLookup() { }

        public override void LoadFromXml(XmlNode node)
        {
            this.Pictures = LoadHashSetOfStringsFromXML(node, "folder_photo_lookup", "picture");
        }

        public override void SaveToXml(XmlDocument doc, XmlNode root_node)
        {
            Append(doc, root_node, "folder_photo_lookup", "picture", this.Pictures.ToArray());
        }
    }

    public class FolderListCache : PhotoCacheCore<FolderPhotoLookup>
    {
        protected override string CacheFolder { get { return (Globals.FolderListCacheFolder); } }
        protected override string PhotoXmlNodeName { get { return ("FolderPhotoLookup"); } }
    }
}
