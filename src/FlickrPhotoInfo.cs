using System;
using System.Collections;
using System.Xml;

namespace BackgroundSwitcher
{
    /// <summary>
    /// One photo of a Flickr photo list, kept in the photo cache. The sizes are fields because the
    /// parser fills them through out arguments; -1 marks a size the response did not give. The
    /// "Ex" fields come from the extras of the request.
    /// </summary>
    public class FlickrPhotoInfo : XmlBase, IPhoto
    {
        public string Id;
        public string OwnerName;
        public string Secret;
        public string Title;
        public string Rotation;
        public bool OriginalFound;

        public int Width;
        public int Height;
        public int MWidth;
        public int MHeight;
        public int LWidth;
        public int LHeight;

        public string SquareUrl;
        public string MediumUrl;
        public string LargeUrl;
        public string OriginalUrl;

        public string ExUrlToPhoto;
        public DateTime ExDateTaken = DateTime.MinValue;

        /// <summary>
        /// The photo's tags as strings, or null when the response carried none. Stored by
        /// SaveToXml below as a list of "Tag" elements.
        /// </summary>
        [ExcludeFromXml]
        public ArrayList ExTags;

        public FlickrPhotoInfo()
        {
        }

        public override void LoadFromXml(XmlNode node)
        {
            base.LoadFromXml(node);
            if (node.SelectSingleNode("ExTags") != null)
            {
                ExTags = new ArrayList(LoadListOfStringsFromXML(node, "ExTags", "Tag"));
            }
        }

        public override void SaveToXml(XmlDocument doc, XmlNode root_node)
        {
            base.SaveToXml(doc, root_node);
            if (ExTags != null)
            {
                Append(doc, root_node, "ExTags", "Tag", (string[])ExTags.ToArray(typeof(string)));
            }
        }

        #region IPhoto Members

        public string OriginalLocation
        {
            get { return ExUrlToPhoto; }
        }

        public string PictureTitle
        {
            get { return Title; }
        }

        public DateTime PhotoDate
        {
            get { return ExDateTaken; }
        }

        public string UniqueIdentifier
        {
            get { return Id; }
        }
        #endregion

        #region Equality operators and methods

        /// <summary>
        /// Photos are the same photo when their Flickr ids match.
        /// </summary>
        public static bool operator ==(FlickrPhotoInfo lhs, FlickrPhotoInfo rhs)
        {
            if ((object)lhs == null && (object)rhs == null)
            {
                return true;
            }

            if ((object)lhs == null || (object)rhs == null)
            {
                return false;
            }

            return (lhs.Id == rhs.Id);
        }

        public static bool operator !=(FlickrPhotoInfo lhs, FlickrPhotoInfo rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as FlickrPhotoInfo);
        }

        public override int GetHashCode()
        {
            return this.GetHashCodeFromFields(Id);
        }
        #endregion
    }
}
