/*
 * Keeps one process-wide Google token, loaded lazily from KeychainHelper on first read and written
 * back only when Save runs after a change. Both stored values must be non-empty for the loaded
 * token to be filled; otherwise, or on any exception, it stays empty. The setter copies the values
 * into the existing instance, so references returned earlier see the update. The setter marks the
 * token dirty only when either value differs ignoring case.
 */
namespace BackgroundSwitcher
{
    public static class GoogleAuthStorer
    {
        public static GoogleAccessToken Token
        {
            get
            {
                // Loads once; after that the cached instance is returned even if the store
                // changes.
                if (_token == null)
                {
                    _token = new GoogleAccessToken();
                    try
                    {
                        var auth_token_from_store = KeychainHelper.GetKeysValue(AuthTokenName);
                        var refresh_token_from_store = KeychainHelper.GetKeysValue(RefreshTokenName);
                        if (!string.IsNullOrEmpty(auth_token_from_store) &&
                            !string.IsNullOrEmpty(refresh_token_from_store))
                        {
                            _token.AccessToken = auth_token_from_store;
                            _token.RefreshToken = refresh_token_from_store;
                        }
                    }
                    catch
                    {
                        _token = new GoogleAccessToken();
                    }
                }
                return _token;
            }
            set
            {
                if (_token == null)
                {
                    _token = new GoogleAccessToken();
                }
                // value must not be null, because its fields are read directly.
                if (string.Compare(_token.AccessToken, value.AccessToken, System.StringComparison.OrdinalIgnoreCase) != 0 ||
                    string.Compare(_token.RefreshToken, value.RefreshToken, System.StringComparison.OrdinalIgnoreCase) != 0)
                {
                    _token.AccessToken = value.AccessToken;
                    _token.RefreshToken = value.RefreshToken;
                    _needs_saving = true;
                }
            }
        }

        public static void Save()
        {
            // The dirty flag is cleared before writing; below Windows 8 nothing is stored and the
            // flag stays set.
            if (_needs_saving && Globals.Windows8OrAbove)
            {
                _needs_saving = false;
                KeychainHelper.StoreKeyValue(AuthTokenName, _token.AccessToken);
                KeychainHelper.StoreKeyValue(RefreshTokenName, _token.RefreshToken);
            }
        }

        static GoogleAccessToken _token;
        static bool _needs_saving = false;
        static string AuthTokenName = "GoogleAuthToken";
        static string RefreshTokenName = "GoogleRefreshToken";
    }
}
