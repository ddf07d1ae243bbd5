namespace BackgroundSwitcher
{
    /// <summary>
    /// The OneDrive sign-in: the access token for the API and the refresh token that renews it.
    /// Kept by OneDriveAuthStorer.
    /// </summary>
    public class OneDriveAccessToken : XmlBase
    {
        public string AccessToken;
        public string RefreshToken;

        public OneDriveAccessToken() { }

        public OneDriveAccessToken(OneDriveAccessToken rhs)
        {
            AccessToken = rhs.AccessToken;
            RefreshToken = rhs.RefreshToken;
        }

        /// <summary>
        /// Only the access token decides this, so a stored refresh token alone still counts as
        /// empty.
        /// </summary>
        public bool IsEmpty()
        {
            return Utilities.IsStringEmpty(AccessToken);
        }
    }
}
