/*
 * Caches user tokens on disk, keyed by a SHA-256 hex hash of the email and password joined
 * together rather than by the credentials themselves. Every public method first calls LoadMap,
 * which reads the shared static map from the XML file only once per process, and then works on its
 * list. The two methods that change the list write the whole list back with SaveMap. A stored
 * token is handed out only while it is less than one day old.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace BackgroundSwitcher
{
    public static class VladUserTokens
    {
        public static string FindUserToken(string email, string password)
        {
            LoadMap();

            string id = HashCredentials(email, password);
            foreach (var user_token in _map.Map)
            {
                var elapsed_time = DateTime.Now - user_token.WhenStored;
                if (String.Compare(id, user_token.Id, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Expired entries are not removed here; they stay in the list and the file
                    // until StoreSessionKey replaces them or ClearAllSessionKeys empties the list.
                    if (elapsed_time >= new TimeSpan(1, 0, 0, 0))
                    {
                        return null;
                    }
                    return user_token.UserToken;
                }
            }
            return null;
        }
        public static void StoreSessionKey(string email, string password, string userToken)
        {
            LoadMap();

            string id = HashCredentials(email, password);
            foreach (var user_token in _map.Map)
            {
                // The break matters: removing from a List during foreach makes the next iteration
                // throw, so the loop exits right after the single removal.
                if (String.Compare(id, user_token.Id, StringComparison.Ordinal) == 0)
                {
                    _map.Map.Remove(user_token);
                    break;
                }
            }
            // A null or empty token still removes any existing entry but adds none, so it clears
            // just this user's token.
            if (!String.IsNullOrEmpty(userToken))
            {
                _map.Map.Add(new VladUserToken(id, userToken, DateTime.Now));
            }
            SaveMap();
        }
        public static void ClearAllSessionKeys()
        {
            LoadMap();

            _map.Map.Clear();
            SaveMap();
        }
        private static string HashCredentials(string email, string password)
        {
            string id = email + "_" + password;
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(id));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
        private static void LoadMap()
        {
            // After the first call the in-memory map is what counts, and later changes to the file
            // are not re-read. If reading or parsing fails, the map stays empty and the next save
            // writes that empty list.
            if (_map == null)
            {
                _map = new VladUserTokenMap();
                try
                {
                    if (File.Exists(Globals.VladUserTokenMapFile))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(Globals.VladUserTokenMapFile);
                        _map.LoadFromXml(doc.DocumentElement);
                    }
                }
                catch
                {
                    // Just ignore the file
                }
            }
        }
        private static void SaveMap()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // The document starts from the template string, the list is appended under its
                // root, and the file is overwritten; any error is swallowed, so callers never see
                // a save failure.
                doc.LoadXml(URLsAndKeys.VladUserTokensXML);
                _map.SaveToXml(doc, doc.DocumentElement);
                doc.Save(Globals.VladUserTokenMapFile);
            }
            catch
            {
                // Just ignore the file
            }
        }

        /// <summary>
        /// One cached entry: the credential hash, the token, and the local time it was stored,
        /// which FindUserToken measures against DateTime.Now.
        /// </summary>
        public class VladUserToken : XmlBase
        {
            public VladUserToken()
            {
            }
            public VladUserToken(string id, string userToken, DateTime rightNow)
            {
                Id = id;
                UserToken = userToken;
                WhenStored = rightNow;
            }
            public string Id;
            public string UserToken;
            public DateTime WhenStored;
        }

        private class VladUserTokenMap : XmlBase
        {
            public override void LoadFromXml(XmlNode node)
            {
                this.Map = XmlBase.LoadListFromXML<VladUserToken>(node, "UserTokens", "UserToken");
            }
            public override void SaveToXml(XmlDocument doc, XmlNode root_node)
            {
                XmlBase.Append(doc, root_node, "UserTokens", "UserToken", true, this.Map.ToArray());
            }
            public List<VladUserToken> Map = new List<VladUserToken>();
        }

        /// <summary>
        /// Null until the first LoadMap call, then shared by every public method.
        /// </summary>
        private static VladUserTokenMap _map;
    }
}
