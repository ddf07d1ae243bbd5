using System;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Process-wide holder of the stored OneDrive tokens. Changes stay in memory until Save is
    /// called.
    /// </summary>
    public static class OneDriveAuthStorer
    {
        static ObjectStorer<OneDriveAccessToken> _storer = new ObjectStorer<OneDriveAccessToken>(Globals.OneDriveAuthFile);
        static bool _needs_saving = false;

        /// <summary>
        /// Setting copies the tokens into the stored object, and marks it for saving only when
        /// either token changed.
        /// </summary>
        public static OneDriveAccessToken Token
        {
            get { return _storer.Map; }
            set
            {
                if ((string.Compare(_storer.Map.AccessToken, value.AccessToken, StringComparison.Ordinal) != 0) ||
                    (string.Compare(_storer.Map.RefreshToken, value.RefreshToken, StringComparison.Ordinal) != 0))
                {
                    _storer.Map.AccessToken = value.AccessToken;
                    _storer.Map.RefreshToken = value.RefreshToken;
                    _needs_saving = true;
                }
            }
        }

        public static void Save()
        {
            if (_needs_saving)
            {
                _needs_saving = false;
                _storer.Save();
            }
        }
    }
}
