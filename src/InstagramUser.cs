/*
 * Holds the profile fields that CheckAccess reads for the signed-in user.
 */
namespace BackgroundSwitcher
{
    public class InstagramUser
    {
        public string UserName;
        public string UserFullName;
        public string ProfilePictureUrl;
    }
}
