using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace BackgroundSwitcher
{
    /// <summary>
    /// The UniqueIdentifiers of the pictures the user never wants to see again, kept in a file in
    /// the program's folder, or in never_show_again_alternate_folder when that is set.
    /// </summary>
    internal static class NeverShowAgain
    {
        private static ObjectStorer<NeverShowAgainPics> _storer;
        private static string _file;

        private static ObjectStorer<NeverShowAgainPics> Storer
        {
            get
            {
                lock (typeof(NeverShowAgain))
                {
                    string folder = Globals.Settings.never_show_again_alternate_folder;
                    string file = Path.Combine(string.IsNullOrEmpty(folder) ? Globals.ApplicationPath : folder, "NeverShowAgain.xml");
                    if (_storer == null || file != _file)
                    {
                        _storer = new ObjectStorer<NeverShowAgainPics>(file);
                        _file = file;
                    }
                    return _storer;
                }
            }
        }

        /// <summary>
        /// The live set; changes reach the file on the next Add.
        /// </summary>
        public static HashSet<string> All => Storer.Map.Pictures;

        public static void Add(string unique_identifier)
        {
            ObjectStorer<NeverShowAgainPics> storer = Storer;
            if (storer.Map.Pictures.Add(unique_identifier))
            {
                storer.Save();
            }
        }

        private class NeverShowAgainPics : XmlBase
        {
            public HashSet<string> Pictures = new HashSet<string>();

            public override void LoadFromXml(XmlNode node)
            {
                this.Pictures = LoadHashSetOfStringsFromXML(node, "never_show_again", "picture");
            }

            public override void SaveToXml(XmlDocument doc, XmlNode root_node)
            {
                Append(doc, root_node, "never_show_again", "picture", this.Pictures.ToArray());
            }
        }
    }
}
