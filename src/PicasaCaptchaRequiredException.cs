/*
 * Exception carrying the URL and token a caller needs to answer a login captcha.
 */
using System;

namespace BackgroundSwitcher {
	[Serializable]
	public class PicasaCaptchaRequiredException : PicasaException {
		public string Url;
		public string Token;

		public PicasaCaptchaRequiredException(string message, string url, string token)
			: base(message) {
			Url = url;
			Token = token;
		}
	}
}
