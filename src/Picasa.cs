using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Reader of Google's Atom photo feeds, the format of Picasa Web Albums feeds: an Atom feed
    /// whose entries carry a media:group with the picture (media:content) and its thumbnails.
    /// </summary>
    public class Picasa
    {
        /// <summary>
        /// The photos of the feed, in feed order. Entries without a picture URL are skipped. The
        /// author is the entry's, else the feed's, else user. Sizes missing from media:content are
        /// read from gphoto:width/height, and stay 0 when absent there too.
        /// </summary>
        public static List<PicasaPhoto> GetPhotos(XmlDocument doc, string user)
        {
            List<PicasaPhoto> photos = new List<PicasaPhoto>();
            XmlElement root = doc.DocumentElement;
            if (root == null)
            {
                return photos;
            }

            // Prefixes are bound to the URIs the feed itself declares, so feeds that declare the
            // media namespace with or without its trailing slash both resolve.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("atom", OrDefault(root.NamespaceURI, URLsAndKeys.AtomNamespace));
            nsmgr.AddNamespace("media", OrDefault(root.GetNamespaceOfPrefix("media"), URLsAndKeys.MediaRSSNamespace + "/"));
            nsmgr.AddNamespace("gphoto", OrDefault(root.GetNamespaceOfPrefix("gphoto"), URLsAndKeys.GooglePhotoNamespace));

            string feed_author = GetText(root, "atom:author/atom:name", nsmgr);
            foreach (XmlNode entry in root.SelectNodes("atom:entry", nsmgr))
            {
                XmlNode content = entry.SelectSingleNode("media:group/media:content[@url]", nsmgr);
                if (content == null)
                {
                    continue;
                }

                PicasaPhoto photo = new PicasaPhoto();
                photo.LargeURL = content.Attributes["url"].Value;
                photo.Width = GetSize(content, "width", entry, nsmgr);
                photo.Height = GetSize(content, "height", entry, nsmgr);

                XmlNode thumbnail = entry.SelectSingleNode("media:group/media:thumbnail/@url", nsmgr);
                photo.ThumbURL = (thumbnail == null) ? photo.LargeURL : thumbnail.Value;

                XmlNode link = entry.SelectSingleNode("atom:link[@rel='alternate']/@href", nsmgr);
                photo.PhotoURL = (link == null) ? photo.LargeURL : link.Value;

                photo.Title = GetText(entry, "atom:title", nsmgr);
                photo.AuthorName = GetText(entry, "atom:author/atom:name", nsmgr);
                if (string.IsNullOrEmpty(photo.AuthorName))
                {
                    photo.AuthorName = string.IsNullOrEmpty(feed_author) ? user : feed_author;
                }

                photos.Add(photo);
            }

            return photos;
        }

        private static string OrDefault(string value, string default_value)
        {
            return string.IsNullOrEmpty(value) ? default_value : value;
        }

        private static string GetText(XmlNode node, string xpath, XmlNamespaceManager nsmgr)
        {
            XmlNode found = node.SelectSingleNode(xpath, nsmgr);
            return (found == null) ? string.Empty : found.InnerText.Trim();
        }

        private static int GetSize(XmlNode content, string name, XmlNode entry, XmlNamespaceManager nsmgr)
        {
            XmlAttribute attribute = content.Attributes[name];
            string text = (attribute != null) ? attribute.Value : GetText(entry, "gphoto:" + name, nsmgr);
            int size;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out size) ? size : 0;
        }
    }
}
