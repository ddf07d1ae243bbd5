/*
 * Login settings whose password is written to XML encrypted but held as plain text in memory; the
 * captcha fields stay in memory only.
 */
using System;
using System.Xml;

namespace BackgroundSwitcher {
	public class PicasaLoginCredentials : XmlBase {
		public string Email;
		public string Password;

		[ExcludeFromXml]
		public string CaptchaToken;
		[ExcludeFromXml]
		public string CaptchaAnswer;

		public PicasaLoginCredentials() {
		}

		public PicasaLoginCredentials(PicasaLoginCredentials rhs) {
			Email = rhs.Email;
			Password = rhs.Password;
			CaptchaToken = rhs.CaptchaToken;
			CaptchaAnswer = rhs.CaptchaAnswer;
		}

		public override void LoadFromXml(XmlNode node) {
			base.LoadFromXml(node);
			// Null or empty passwords are left as loaded, so anonymous settings skip decryption.
			if (!String.IsNullOrEmpty(Password))
				Password = EncryptionProvider.DecryptString(Password);
		}

		public override void SaveToXml(XmlDocument doc, XmlNode root_node) {
			// Encrypt only for the write, then restore the plain password so the object stays
			// usable afterwards.
			string tmp = Password;
			if (!String.IsNullOrEmpty(Password)) {
				Password = EncryptionProvider.EncryptString(Password);
			}
			base.SaveToXml(doc, root_node);
			Password = tmp;
		}

		public bool IsAnonymous {
			get {
				return String.IsNullOrEmpty(Email) && String.IsNullOrEmpty(Password);
			}
		}
	}
}
