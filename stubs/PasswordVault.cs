// Stand-in for the Windows credential vault (WinRT Windows.Security.Credentials.PasswordVault and
// PasswordCredential), which does not exist outside Windows 8+. Only the members KeychainHelper
// calls are here. Credentials are kept per user in a file under ApplicationData
// (PasswordVault/credentials.xml), the password protected with ProtectedData (CurrentUser scope).
// As in WinRT, Retrieve throws when nothing is stored, returns the credential without its password
// (RetrievePassword reads it), and Add replaces a credential with the same resource and user name.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Windows.Security.Credentials
{
    public sealed class PasswordCredential
    {
        internal readonly string Resource;
        internal readonly string UserName;

        public PasswordCredential(string resource, string userName, string password)
        {
            Resource = resource;
            UserName = userName;
            Password = password;
        }

        public string Password { get; private set; }

        /// <summary>
        /// Reads the stored password into Password; throws when the vault no longer holds it.
        /// </summary>
        public void RetrievePassword()
        {
            Password = PasswordVault.ReadPassword(Resource, UserName);
        }
    }

    public sealed class PasswordVault
    {
        private static readonly object _lock = new object();

        private static string VaultFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PasswordVault", "credentials.xml");
            }
        }

        public PasswordCredential Retrieve(string resource, string userName)
        {
            lock (_lock)
            {
                Find(Load(), resource, userName, true);
                return new PasswordCredential(resource, userName, string.Empty);
            }
        }

        public void Add(PasswordCredential credential)
        {
            lock (_lock)
            {
                XmlDocument doc = Load();
                XmlElement node = Find(doc, credential.Resource, credential.UserName, false);
                if (node == null)
                {
                    node = doc.CreateElement("credential");
                    node.SetAttribute("resource", credential.Resource);
                    node.SetAttribute("user", credential.UserName);
                    doc.DocumentElement.AppendChild(node);
                }

                byte[] secret = ProtectedData.Protect(Encoding.UTF8.GetBytes(credential.Password ?? string.Empty), null, DataProtectionScope.CurrentUser);
                node.SetAttribute("password", Convert.ToBase64String(secret));
                Save(doc);
            }
        }

        public void Remove(PasswordCredential credential)
        {
            lock (_lock)
            {
                XmlDocument doc = Load();
                XmlElement node = Find(doc, credential.Resource, credential.UserName, true);
                node.ParentNode.RemoveChild(node);
                Save(doc);
            }
        }

        internal static string ReadPassword(string resource, string userName)
        {
            lock (_lock)
            {
                XmlElement node = Find(Load(), resource, userName, true);
                byte[] secret = Convert.FromBase64String(node.GetAttribute("password"));
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(secret, null, DataProtectionScope.CurrentUser));
            }
        }

        /// <summary>
        /// The element of the credential, or null when absent and not required. A required
        /// credential that is absent throws what WinRT throws: "Element not found" (0x80070490).
        /// </summary>
        private static XmlElement Find(XmlDocument doc, string resource, string userName, bool required)
        {
            foreach (XmlElement node in doc.DocumentElement.SelectNodes("credential"))
            {
                if (string.Equals(node.GetAttribute("resource"), resource, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(node.GetAttribute("user"), userName, StringComparison.OrdinalIgnoreCase))
                {
                    return node;
                }
            }

            if (required)
            {
                throw new COMException("Element not found.", unchecked((int)0x80070490));
            }

            return null;
        }

        private static XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(VaultFile))
            {
                doc.Load(VaultFile);
            }
            else
            {
                doc.LoadXml("<vault/>");
            }

            return doc;
        }

        private static void Save(XmlDocument doc)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(VaultFile));
            doc.Save(VaultFile);
        }
    }
}
