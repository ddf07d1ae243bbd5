using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Every web request of the program goes through here, with the program's user agent and the
    /// proxy of the connection settings. Failures come out as WebConnectionException.
    /// </summary>
    public static class WebConnection
    {
        /// <summary>
        /// The framework's own request timeout, used when the caller gives none.
        /// </summary>
        private const int DefaultTimeoutInMilliseconds = 100000;

        private static string _user_agent;

        /// <summary>
        /// With use_custom_proxy (and an address) the proxy of the settings, with its credentials;
        /// otherwise the system's proxy.
        /// </summary>
        public static IWebProxy GetCustomProxy(BackgroundSwitcherConnectionSettings settings)
        {
            if (settings == null || !settings.use_custom_proxy || string.IsNullOrEmpty(settings.proxy_address))
            {
                return WebRequest.GetSystemWebProxy();
            }

            string address = settings.proxy_address.Trim();
            UriBuilder uri = new UriBuilder(address.Contains("://") ? address : "http://" + address);
            int port;
            if (int.TryParse(settings.proxy_port, NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
            {
                uri.Port = port;
            }

            WebProxy proxy = new WebProxy(uri.Uri);
            if (!string.IsNullOrEmpty(settings.proxy_username))
            {
                proxy.Credentials = new NetworkCredential(settings.proxy_username, settings.proxy_password, settings.proxy_domain);
            }
            else
            {
                proxy.UseDefaultCredentials = true;
            }
            return proxy;
        }

        public static HttpWebResponse MakeRequest(string url, IWebProxy proxy)
        {
            return MakeRequest(url, proxy, DefaultTimeoutInMilliseconds, false, null);
        }

        public static HttpWebResponse MakeRequest(string url, IWebProxy proxy, RequestModificationDelegate request_modifier)
        {
            return MakeRequest(url, proxy, DefaultTimeoutInMilliseconds, false, request_modifier);
        }

        public static HttpWebResponse MakeRequest(string url, IWebProxy proxy, int timeout)
        {
            return MakeRequest(url, proxy, timeout, false, null);
        }

        /// <summary>
        /// Sends the request and returns the reply. A null proxy means the proxy of the saved
        /// connection settings. timeout (ms) limits the wait for the reply, and with
        /// timeout_reading also each read of its body. request_modifier may set headers, the method
        /// and write a body before the request goes out.
        /// </summary>
        public static HttpWebResponse MakeRequest(string url, IWebProxy proxy, int timeout, bool timeout_reading, RequestModificationDelegate request_modifier)
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                if (request == null)
                {
                    throw new NotSupportedException(url);
                }

                request.Proxy = proxy ?? GetCustomProxy(Globals.ConnectionSettings);
                request.UserAgent = UserAgent;
                request.Timeout = timeout;
                if (timeout_reading)
                {
                    request.ReadWriteTimeout = timeout;
                }
                request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Default);
                if (Globals.ConnectionSettings == null || Globals.ConnectionSettings.http_compression)
                {
                    request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                }

                if (request_modifier != null)
                {
                    request_modifier(request);
                }
                return (HttpWebResponse)request.GetResponse();
            }
            catch (Exception e) when (e is WebException || e is IOException || e is UriFormatException ||
                                      e is NotSupportedException || e is ProtocolViolationException)
            {
                throw new WebConnectionException(e.Message, e);
            }
        }

        /// <summary>
        /// Reads the whole body as text (the charset of the reply, else UTF-8) and closes the
        /// response. A null response gives an empty string.
        /// </summary>
        public static string ResponseToString(HttpWebResponse response)
        {
            if (response == null)
            {
                return string.Empty;
            }

            try
            {
                using (response)
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), GetEncoding(response), true))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception e) when (e is WebException || e is IOException || e is ProtocolViolationException)
            {
                throw new WebConnectionException(Resources.FailedToReadWebResponse, e);
            }
        }

        /// <summary>
        /// The whole body in a seekable stream owned by the caller; the response is closed.
        /// </summary>
        public static Stream ResponseToStream(HttpWebResponse response)
        {
            try
            {
                using (response)
                using (Stream body = response.GetResponseStream())
                {
                    MemoryStream copy = new MemoryStream();
                    body.CopyTo(copy);
                    copy.Position = 0;
                    return copy;
                }
            }
            catch (Exception e) when (e is WebException || e is IOException || e is ProtocolViolationException)
            {
                throw new WebConnectionException(Resources.FailedToReadWebResponse, e);
            }
        }

        private static Encoding GetEncoding(HttpWebResponse response)
        {
            string content_type = response.ContentType ?? string.Empty;
            int index = content_type.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                try
                {
                    return Encoding.GetEncoding(content_type.Substring(index + 8).Split(';')[0].Trim(' ', '"'));
                }
                catch (ArgumentException)
                {
                }
            }
            return Encoding.UTF8;
        }

        /// <summary>
        /// URLsAndKeys.WebUserAgent filled with the Windows version, the .NET version and the
        /// program's name and version.
        /// </summary>
        private static string UserAgent
        {
            get
            {
                if (_user_agent == null)
                {
                    _user_agent = string.Format(CultureInfo.InvariantCulture, URLsAndKeys.WebUserAgent,
                        Environment.OSVersion.Version, ".NET", Environment.Version,
                        Application.ProductName, Application.ProductVersion);
                }
                return _user_agent;
            }
        }
    }
}
