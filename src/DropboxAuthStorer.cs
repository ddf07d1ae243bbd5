/*
 * Keeps one process-wide copy of the Dropbox tokens, loaded through ObjectStorer from
 * Globals.DropboxAuthFile. Setting Token copies both fields into the stored object, and marks it
 * dirty, only when either field differs ignoring case. Save writes the file only after such a
 * change.
 */
using System;

namespace BackgroundSwitcher
{
    public static class DropboxAuthStorer
    {
        static ObjectStorer<DropboxAuthInfo> _storer = new ObjectStorer<DropboxAuthInfo>(Globals.DropboxAuthFile);
        static bool _needs_saving = false;

        public static DropboxAuthInfo Token
        {
            get { return _storer.Map; }
            set
            {
                // A null value throws NullReferenceException here.
                if ((string.Compare(_storer.Map.AccessToken, value.AccessToken, StringComparison.OrdinalIgnoreCase) != 0) ||
                    (string.Compare(_storer.Map.RefreshToken, value.RefreshToken, StringComparison.OrdinalIgnoreCase) != 0)
                   )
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
