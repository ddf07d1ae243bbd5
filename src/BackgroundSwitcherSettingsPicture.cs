/*
 * Describes one picture entry: a display position plus name, info, identifier and file location.
 * It loads and saves this entry as XML and builds the read-only IPhoto members from these fields.
 * The location is stored as element text and the other values as attributes.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace BackgroundSwitcher
{
    public class BackgroundSwitcherSettingsPicture : XmlBase, IPhoto
    {
        public Position position = Position.scale;
        public string Info;
        public string Name;
        public string Location;
        public string Identifier;

        public BackgroundSwitcherSettingsPicture() { }

        public BackgroundSwitcherSettingsPicture(BackgroundSwitcherSettingsPicture rhs)
        {
            this.position = rhs.position;
            this.Info = rhs.Info;
            this.Name = rhs.Name;
            this.Location = rhs.Location;
            this.Identifier = rhs.Identifier;
        }

        public override void LoadFromXml(XmlNode node)
        {
            // A null node leaves every field as it was.
            if (node != null)
            {
                // Position.scale is the fallback passed to TryParse, the same default as the field
                // initializer; a missing attribute is read as an empty string.
                this.position = (Position)Utilities.TryParse<Position>(GetAttributeValue<string>(node, "position", ""), Position.scale);
                this.Info = GetAttributeValue<string>(node, "Info", null);
                this.Name = GetAttributeValue<string>(node, "Name", null);
                this.Identifier = GetAttributeValue<string>(node, "Identifier", null);
                this.Location = node.InnerText;
            }
        }

        public override void SaveToXml(XmlDocument doc, XmlNode root_node)
        {
            XmlBase.Append(doc, root_node, "BackgroundSwitcherSettingsPicture", this.Location,
                     new Pair<string, string>("position", this.position.ToString()),
                     new Pair<string, string>("Info", this.Info),
                     new Pair<string, string>("Name", this.Name),
                     new Pair<string, string>("Identifier", this.Identifier));
        }

        public string OriginalLocation
        {
            get { return this.Location; }
        }

        public string PictureTitle
        {
            get
            {
                // Example: a Location of pics\sunset.jpg gives sunset.
                return Path.GetFileNameWithoutExtension(this.Location);
            }
        }

        public DateTime PhotoDate
        {
            get
            {
                // These entries store no date, so each one reports DateTime.MinValue.
                return DateTime.MinValue;
            }
        }

        public string UniqueIdentifier
        {
            get
            {
                // Identifier wins when it is non-empty. Otherwise the location is the key, so two
                // entries for the same file without identifiers return the same value.
                if (!string.IsNullOrEmpty(this.Identifier))
                {
                    return this.Identifier;
                }
                return this.Location;
            }
        }
    }
}
