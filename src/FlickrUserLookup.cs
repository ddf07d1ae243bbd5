using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Remembers which Flickr user id (NSID) a user name, e-mail or id resolved to, so that a
    /// profile naming a user costs no lookup request on every switch. Kept in a file beside the
    /// Flickr photo cache, saved on every change; names match regardless of case.
    /// </summary>
    public static class FlickrUserLookup
    {
        private static ObjectStorer<FlickrUserMap> _storer = new ObjectStorer<FlickrUserMap>(Path.Combine(Globals.FlickrCacheFolder, "UserLookup.xml"));
        private static object _lock = new object();

        /// <summary>
        /// The stored user id, or an empty string when the name has not been looked up yet.
        /// </summary>
        public static string Find(string user_name)
        {
            lock (_lock)
            {
                FlickrUser user = _storer.Map.Find(user_name);
                return (user == null) ? string.Empty : user.UserId;
            }
        }

        public static void Add(string user_name, string user_id)
        {
            if (Utilities.IsStringEmpty(user_name) || Utilities.IsStringEmpty(user_id))
            {
                return;
            }

            lock (_lock)
            {
                FlickrUser user = _storer.Map.Find(user_name);
                if (user != null && user.UserId == user_id)
                {
                    return;
                }

                if (user == null)
                {
                    user = new FlickrUser();
                    user.UserName = user_name;
                    _storer.Map.Users.Add(user);
                }
                user.UserId = user_id;

                // A failed write only costs a lookup request next time.
                try
                {
                    _storer.Save();
                }
                catch
                {
                }
            }
        }

        public class FlickrUser : XmlBase
        {
            public string UserName;
            public string UserId;
        }

        public class FlickrUserMap : XmlBase
        {
            public List<FlickrUser> Users = new List<FlickrUser>();

            public FlickrUser Find(string user_name)
            {
                return Users.Find(u => string.Compare(u.UserName, user_name, StringComparison.OrdinalIgnoreCase) == 0);
            }

            public override void LoadFromXml(XmlNode node)
            {
                Users = LoadListFromXML<FlickrUser>(node, "Users", "FlickrUser");
            }

            public override void SaveToXml(XmlDocument doc, XmlNode root_node)
            {
                Append(doc, root_node, "Users", "FlickrUser", true, Users.ToArray());
            }
        }
    }
}
