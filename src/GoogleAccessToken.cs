/*
 * Holds a Google access and refresh token pair that XmlBase can serialise; IsSet checks only that
 * the access token is non-empty.
 */
namespace BackgroundSwitcher
{
    public class GoogleAccessToken : XmlBase
    {
        public string AccessToken;
        public string RefreshToken;

        public GoogleAccessToken()
        {
        }

        public GoogleAccessToken(GoogleAccessToken rhs)
        {
            AccessToken = rhs.AccessToken;
            RefreshToken = rhs.RefreshToken;
        }

        public bool IsSet => string.IsNullOrEmpty(AccessToken) == false;
    }
}
