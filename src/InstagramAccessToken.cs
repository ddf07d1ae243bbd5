/*
 * Holds the Instagram OAuth access token; IsSet is true only for a non-empty token string.
 */
#region


#endregion

namespace BackgroundSwitcher
{
    public class InstagramAccessToken : XmlBase
    {
        public InstagramAccessToken() {}

        public InstagramAccessToken(InstagramAccessToken rhs) { AccessToken = rhs.AccessToken; }
        public string AccessToken;

        public bool IsSet => !string.IsNullOrEmpty(AccessToken);
    }
}
