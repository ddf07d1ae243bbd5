/*
 * Keeps one shared Unsplash login record (access token, refresh token, user name) in an
 * ObjectStorer bound to Globals.UnsplashAuthFile, and writes it out only after a real change.
 * Setting Token copies the fields into the stored record and marks it dirty, and Save writes only
 * when marked, so callers must call Save for new values to persist.
 */
using System;

namespace BackgroundSwitcher
{
    public class UnsplashAuthInfo : XmlBase
    {
        public string AccessToken;
        public string RefreshToken;
        public string UserName;
        public UnsplashAuthInfo() { }
        public UnsplashAuthInfo(UnsplashAuthInfo rhs)
        {
            AccessToken = rhs.AccessToken;
            RefreshToken = rhs.RefreshToken;
            UserName = rhs.UserName;
        }
        public bool IsEmpty()
        {
            // Only AccessToken is checked, so a record holding just a refresh token still counts
            // as empty.
            return Utilities.IsStringEmpty(AccessToken);
        }
    }

    public static class UnsplashAuthStorer
    {
        private static ObjectStorer<UnsplashAuthInfo> _storer = new ObjectStorer<UnsplashAuthInfo>(Globals.UnsplashAuthFile);
        private static bool _needs_saving = false;
        public static UnsplashAuthInfo Token
        {
            get { return _storer.Map; }
            set 
            {
                // Case is ignored, so a value differing only in letter case is neither copied nor
                // marked for saving.
                if (String.Compare(_storer.Map.AccessToken, value.AccessToken, StringComparison.OrdinalIgnoreCase) != 0 ||
                    String.Compare(_storer.Map.RefreshToken, value.RefreshToken, StringComparison.OrdinalIgnoreCase) != 0 ||
                    String.Compare(_storer.Map.UserName, value.UserName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    // Fields are copied into the existing Map rather than replacing it, so objects
                    // earlier returned by the getter see the new values.
                    _storer.Map.AccessToken = value.AccessToken;
                    _storer.Map.RefreshToken = value.RefreshToken;
                    _storer.Map.UserName = value.UserName;
                    _needs_saving = true;
                }            
            }
        }

        public static void Save()
        {
            if (_needs_saving)
            {
                // Clearing the flag means a second Save with no change in between writes nothing.
                _needs_saving = false;
                _storer.Save();
            }

        }
    }
}
