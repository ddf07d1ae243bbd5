/*
 * Holds proxy and HTTP compression settings that are loaded and saved through the XmlBase methods.
 * The proxy password is decrypted right after loading and encrypted only while saving, so between
 * calls the field holds plain text.
 */
using System.Xml;

namespace BackgroundSwitcher
{
    public class BackgroundSwitcherConnectionSettings : XmlBase
    {
        public string proxy_address = string.Empty;
        public string proxy_port = string.Empty;
        public string proxy_username = string.Empty;
        public string proxy_password = string.Empty;
        public string proxy_domain = string.Empty;
        public bool use_custom_proxy = false;
        public bool http_compression = true;

        public override void LoadFromXml(XmlNode node)
        {
            base.LoadFromXml(node);
            if (!string.IsNullOrEmpty(proxy_password))
            {
                proxy_password = EncryptionProvider.DecryptString(proxy_password);
            }
        }

        public override void SaveToXml(XmlDocument doc, XmlNode root_node)
        {
            // The plain password is kept so it can be put back after base.SaveToXml writes the
            // encrypted form; otherwise the field would stay encrypted in memory.
            string old = proxy_password;

            if (!string.IsNullOrEmpty(proxy_password))
            {
                proxy_password = EncryptionProvider.EncryptString(proxy_password);
            }
            base.SaveToXml(doc, root_node);

            proxy_password = old;
        }
    }
}
