/*
 * Holds a Facebook access token and its user id; IsSet reports whether a non-empty token is
 * present.
 */
namespace BackgroundSwitcher
{
  public class FacebookAccessToken : XmlBase
  {
    public string AccessToken;
    public string UserId;

    public FacebookAccessToken() { }
    public FacebookAccessToken(FacebookAccessToken rhs)
    {
      AccessToken = rhs.AccessToken;
      UserId      = rhs.UserId;
    }

    public bool IsSet
    {
      get { return (string.IsNullOrEmpty(AccessToken) == false); }
    }
  }
}
