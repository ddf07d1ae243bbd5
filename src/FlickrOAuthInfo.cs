namespace BackgroundSwitcher
{
    /// <summary>
    /// The OAuth token pair of the signed-in Flickr account, with that account's user id (NSID).
    /// </summary>
    public class FlickrOAuthInfo : XmlBase
    {
        public string Token;
        public string TokenSecret;
        public string UserId;

        public FlickrOAuthInfo() { }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public FlickrOAuthInfo(FlickrOAuthInfo rhs)
        {
            Token = rhs.Token;
            TokenSecret = rhs.TokenSecret;
            UserId = rhs.UserId;
        }

        /// <summary>
        /// True when either half of the token pair is missing. Requests are then sent unsigned,
        /// with the api_key only.
        /// </summary>
        public bool IsEmpty()
        {
            return (Utilities.IsStringEmpty(Token) || Utilities.IsStringEmpty(TokenSecret));
        }
    }
}
