using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace BackgroundSwitcher
{
    /// <summary>
    /// OAuth 1.0a request signing (RFC 5849) with HMAC-SHA1, for the REST clients that sign their
    /// requests with a consumer key and secret.
    /// </summary>
    public abstract class OauthBase : RESTBase
    {
        protected abstract string ConsumerKey { get; }

        protected abstract string ConsumerSecret { get; }

        /// <summary>
        /// oauth_consumer_key, oauth_nonce, oauth_timestamp, oauth_signature_method and
        /// oauth_version for a new request.
        /// </summary>
        protected NameValueCollection OAuthGetBasicParameters()
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("oauth_consumer_key", ConsumerKey);
            parameters.Add("oauth_nonce", Guid.NewGuid().ToString("N"));
            parameters.Add("oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString(CultureInfo.InvariantCulture));
            parameters.Add("oauth_signature_method", "HMAC-SHA1");
            parameters.Add("oauth_version", "1.0");
            return parameters;
        }

        /// <summary>
        /// The HMAC-SHA1 signature (base64) of the request, keyed by the consumer secret and the
        /// token secret (null before there is a token). The parameters of a query in url are signed
        /// along with the given ones.
        /// </summary>
        protected string OAuthCalculateSignature(string method, string url, NameValueCollection parameters, string token_secret)
        {
            string key = PercentEncode(ConsumerSecret) + "&" + PercentEncode(token_secret);
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                byte[] hash = hmac.ComputeHash(Encoding.ASCII.GetBytes(SignatureBaseString(method, url, parameters)));
                return Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// The value of the Authorization header: OAuth name="value", ... with every parameter given.
        /// </summary>
        protected string OAuthCalculateAuthHeader(NameValueCollection parameters)
        {
            List<string> pairs = new List<string>();
            foreach (string name in parameters.AllKeys)
            {
                pairs.Add(PercentEncode(name) + "=\"" + PercentEncode(parameters[name]) + "\"");
            }
            return "OAuth " + string.Join(", ", pairs);
        }

        /// <summary>
        /// RFC 5849 3.4.1: METHOD&amp;encoded base URI&amp;encoded sorted parameters.
        /// </summary>
        private static string SignatureBaseString(string method, string url, NameValueCollection parameters)
        {
            Uri uri = new Uri(url);
            string base_uri = uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant() +
                              (uri.IsDefaultPort ? string.Empty : ":" + uri.Port.ToString(CultureInfo.InvariantCulture)) +
                              uri.AbsolutePath;

            // sorted by encoded name, then by encoded value
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            AddEncodedPairs(pairs, parameters);
            AddEncodedPairs(pairs, HttpUtility.ParseQueryString(uri.Query));
            pairs.Sort((lhs, rhs) => lhs.Key == rhs.Key ? string.CompareOrdinal(lhs.Value, rhs.Value) : string.CompareOrdinal(lhs.Key, rhs.Key));

            List<string> joined = pairs.ConvertAll(pair => pair.Key + "=" + pair.Value);
            return method.ToUpperInvariant() + "&" + PercentEncode(base_uri) + "&" + PercentEncode(string.Join("&", joined));
        }

        private static void AddEncodedPairs(List<KeyValuePair<string, string>> pairs, NameValueCollection parameters)
        {
            foreach (string name in parameters.AllKeys)
            {
                foreach (string value in parameters.GetValues(name) ?? new string[] { string.Empty })
                {
                    // a query item without "=" comes back with a null name and the item as value
                    pairs.Add(name == null ? new KeyValuePair<string, string>(PercentEncode(value), string.Empty)
                                           : new KeyValuePair<string, string>(PercentEncode(name), PercentEncode(value)));
                }
            }
        }

        /// <summary>
        /// RFC 3986 percent-encoding of the UTF-8 bytes: only A-Z a-z 0-9 - . _ ~ stay as they are.
        /// </summary>
        private static string PercentEncode(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? string.Empty))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
                }
            }
            return sb.ToString();
        }
    }
}
