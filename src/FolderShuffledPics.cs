/*
 * Keeps a persistent set of picture names that have already been shuffled. The set lives in a
 * nested XML-serialisable class and is saved to a file through an ObjectStorer. Adding a picture
 * saves only when it is new, and clearing saves an empty set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace BackgroundSwitcher
{
    internal static class FolderShuffledPics
    {
        private static ObjectStorer<ShuffledPics> _storer =
            new ObjectStorer<ShuffledPics>(Globals.FolderShuffledPicsFile);

        public static HashSet<string> All => _storer.Map.Pictures;

        public static void Add(string pic)
        {
            // Duplicates are skipped, so the file is rewritten only when the set changes.
            if (!_storer.Map.Pictures.Contains(pic))
            {
                _storer.Map.Pictures.Add(pic);
                _storer.Save();
            }
        }

        public static void Clear()
        {
            // A new set replaces the old one, so a set obtained earlier from All keeps its old
            // contents.
            _storer.Map.Pictures = new HashSet<string>();
            _storer.Save();
        }

        private class ShuffledPics : XmlBase
        {
            public HashSet<string> Pictures = new HashSet<string>();

            public override void LoadFromXml(XmlNode node)
            {
                this.Pictures = LoadHashSetOfStringsFromXML(node, "shuffled_pics", "picture");
            }

            public override void SaveToXml(XmlDocument doc, XmlNode root_node)
            {
                Append(doc, root_node, "shuffled_pics", "picture", this.Pictures.ToArray());
            }
        }
    }
}
