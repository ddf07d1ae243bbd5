/*
 * Migrates an older settings file and its on-disk data to the layout the current code expects. The
 * parameterless RunUpgradeTasks reads a few Globals paths, backs up files at schema 11 or lower,
 * and passes the settings objects from Globals to the overload. The overload reloads the raw
 * settings XML and chooses steps by the stored schema number. A switch covers schemas 0 to 11, and
 * a chain of less-than tests covers later schemas. Each step either copies old XML elements into
 * typed settings fields, deletes cache folders and files, or moves stored tokens into their auth
 * storers. When the overload returns true, the caller writes the mutated objects back through the
 * Globals setters.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing;
using System.Linq;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Static and stateless: every step works on the Globals paths, the loaded XmlDocument and the
    /// settings objects passed in, so steps share state only through those arguments and the file
    /// system.
    /// </summary>
    public static class Upgrade
    {
        /// <summary>
        /// Startup entry point. It makes sure the app folders exist and backs up old files. It then
        /// calls the overload, and assigns the settings back to Globals only when the overload
        /// reports that it ran the upgrade.
        /// </summary>
        public static void RunUpgradeTasks()
        {
            // Ensure Roaming path is created before use.
            try
            {
                // Access to this variable will ensure that the directory is created.
                string ForceCreateSettingsFile = Globals.SettingsFile;
                // The three locals are never read afterwards. Only the property reads matter, so
                // deleting these lines as unused would also drop the folder creation they trigger.
                string ForceCreateApplicationPath = Globals.ApplicationPath;
                string ForceCreateRoaming = Globals.RoamingAppPath;
            }
            catch (Exception ex)
            {
                // The {1} placeholder is used twice, so the message reads as the resource text, a
                // blank line, then the exception message.
                string msg = string.Format(CultureInfo.CurrentCulture, @"{0}{1}{1}{2}", Resources.ALLARIAMustExit, Environment.NewLine, ex.Message);
                MessageBox.Show(msg, Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Application.Exit asks the message loops to close and then returns, so this
                // method continues into the format upgrade section below.
                Application.Exit();
            }

            // Do format upgrade
            if (File.Exists(Globals.SettingsFile))
            {
                try
                {
                    // These two objects are what the steps mutate in place. They are stored back
                    // through the Globals setters only after the overload returns true.
                    BackgroundSwitcherSettings settings = Globals.Settings;
                    BackgroundSwitcherConnectionSettings connection_settings = Globals.ConnectionSettings;
                    // Only files at schema 11 or lower get the backup and the active background
                    // cleanup. Newer files go straight to the overload, which handles its own
                    // schema test.
                    if (settings.schema <= 11)
                    {
                        // Back up the settings file.
                        try
                        {
                            // The backup sits beside the settings file with a suffix, so
                            // Settings.xml produces Settings.xml.backup in the same folder.
                            string backup = string.Format(CultureInfo.InvariantCulture, @"{0}.backup", Globals.SettingsFile);
                            if (File.Exists(backup))
                            {
                                // File.Copy with two arguments throws when the destination exists,
                                // so any earlier backup has to be removed first.
                                Utilities.TryDeleteFile(backup);
                            }

                            // Any failure in making the backup is swallowed by the empty catch, so
                            // a missing backup does not stop the upgrade steps below.
                            File.Copy(Globals.SettingsFile, backup);
                        }
                        catch
                        {
                        }

                        // Delete the ActiveBackground.bmp to save the user hard drive space, but only if
                        // the active background format is JPG.  If it's still bmp and the user was
                        // not using jpg as a background format, then we can just use this file as the seed
                        // for the new background selection.  This is why all the jpg artifacts and black 
                        // bars appear in the first bg after upgrading.  The background is already jpg and then
                        // we shrink it and re-save a smaller jpg squashing the smaller image down some more.
                        if (Globals.ActiveBackgroundFormat == ImageFormat.Jpeg)
                        {
                            // This looks in RoamingAppPath, the same folder
                            // UpgradeRoamingDataToLocalData moves ActiveBackground.bmp back into.
                            Utilities.TryDeleteFile(Path.Combine(Globals.RoamingAppPath, @"ActiveBackground.bmp"));
                        }
                    }

                    // The overload returns false when the stored schema is already current or
                    // newer. In that case neither Globals setter is called.
                    if (RunUpgradeTasks(Globals.SettingsFile, settings, connection_settings))
                    {
                        Globals.Settings = settings;
                        Globals.ConnectionSettings = connection_settings;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the XML load or from a step without its own catch ends
                    // here. The format arguments are NewLine first and the exception message
                    // second, and the Globals setters are not called.
                    MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.FailedToUpgradeSettings, Environment.NewLine, ex.Message),
                                    Resources.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Steps are cumulative. The switch gives schemas 0 to 11 their own tail of old steps, and
        /// the if chain uses strict less-than tests, so a file at schema N runs every block whose
        /// bound is above N. For example, schema 20 matches no case, skips the blocks for 15, 16
        /// and 18, and runs every block from 21 through 50. Each new schema block must keep that
        /// less-than form so older files still pass through it.
        /// </summary>
        public static bool RunUpgradeTasks(string settings_file, BackgroundSwitcherSettings settings, BackgroundSwitcherConnectionSettings connection_settings)
        {
            // Checking the schema first avoids loading the XML file when no step would run. A file
            // written by newer code also stops here.
            if (settings.schema >= BackgroundSwitcherSettings.CurrentSchemaVersion)
            {
                return false;
            }

            // The raw document lets steps read elements by their old XPath names, such as mode,
            // interval or landscape_only, alongside the typed settings object.
            XmlDocument doc = new XmlDocument();
            doc.Load(settings_file);

            switch (settings.schema)
            {
                // Only schema 0 runs the proxy and connection steps. UpgradeProxySettings2 runs
                // after UpgradeProxySettings, so values loaded from the separate connection
                // settings file replace those copied from the settings XML.
                case 0:
                    UpgradeProxySettings(doc, connection_settings);
                    UpgradeProxySettings2(settings, connection_settings);
                    UpgradeFlickrEveryoneModeWatchFolderAndDesktopMode(doc, settings);
                    UpgradeOldSwitchedBackgrounds();
                    // UpgradePictureList runs before UpgradeForUnifiedInterface at the end of this
                    // case, so the default list it creates is one of those enabled or disabled
                    // there.
                    UpgradePictureList(doc, settings);
                    UpgradeFlickrSettings(doc, settings);
                    // The roaming-to-local move comes before the cache deletions that follow,
                    // which build their paths from ApplicationPath.
                    UpgradeRoamingDataToLocalData();
                    UpgradeLandscapeOnly(doc, settings);
                    UpgradeClearSmugmugCache();
                    UpgradeDisableRecountMonitorsEveryTime(settings);
                    UpgradeDeleteTempNewBackgroundFile();
                    UpgradeForUnifiedInterface(doc, settings);
                    break;

                // Each later case repeats the tail of the schema 0 list from the first step that
                // schema still needs. Cases 2 to 5 run the same five steps, and cases 9 to 11 run
                // only UpgradeForUnifiedInterface.
                case 1:
                    UpgradeRoamingDataToLocalData();
                    UpgradeLandscapeOnly(doc, settings);
                    UpgradeClearSmugmugCache();
                    UpgradeDisableRecountMonitorsEveryTime(settings);
                    UpgradeDeleteTempNewBackgroundFile();
                    UpgradeForUnifiedInterface(doc, settings);
                    break;

                case 2:
                    UpgradeLandscapeOnly(doc, settings);
                    UpgradeClearSmugmugCache();
                    UpgradeDisableRecountMonitorsEveryTime(settings);
                    UpgradeDeleteTempNewBackgroundFile();
                    UpgradeForUnifiedInterface(doc, settings);
                    break;

                case 3:
                    UpgradeLandscapeOnly(doc, settings);
                    UpgradeClearSmugmugCache();
                    UpgradeDisableRecountMonitorsEveryTime(settings);
                    UpgradeDeleteTempNewBackgroundFile();
                    UpgradeForUnifiedInterface(doc, settings);
                    break;

                case 4:
                    UpgradeLandscapeOnly(doc, settings);
                    UpgradeClearSmugmugCache();
                    UpgradeDisableRecountMonitorsEveryTime(settings);
                    UpgradeDeleteTempNewBackgroundFile();
                    UpgradeForUnifiedInterface(doc, settings);
                    break;

                case 5:
                    UpgradeLandscapeOnly(doc, settings);
                    UpgradeClearSmugmugCache();
                    UpgradeDisableRecountMonitorsEveryTime(settings);
                    UpgradeDeleteTempNewBackgroundFile();
                    UpgradeForUnifiedInterface(doc, settings);
                    break;

                case 6:
                    UpgradeClearSmugmugCache();
                    UpgradeDisableRecountMonitorsEveryTime(settings);
                    UpgradeDeleteTempNewBackgroundFile();
                    UpgradeForUnifiedInterface(doc, settings);
                    break;

                case 7:
                    UpgradeDisableRecountMonitorsEveryTime(settings);
                    UpgradeDeleteTempNewBackgroundFile();
                    UpgradeForUnifiedInterface(doc, settings);
                    break;

                case 8:
                    UpgradeDeleteTempNewBackgroundFile();
                    UpgradeForUnifiedInterface(doc, settings);
                    break;

                case 9:
                    UpgradeForUnifiedInterface(doc, settings);
                    break;

                case 10:
                    UpgradeForUnifiedInterface(doc, settings);
                    break;

                case 11:
                    UpgradeForUnifiedInterface(doc, settings);
                    break;
            }

            // Schemas 12 and above match no case in the switch, so only the conditional blocks
            // from here on apply to them.
            if (settings.schema < 15)
            {
                // Files below schema 15, including every file the switch handled, also run this
                // and each later block.
                UpgradeWatchMontagePhotosSize(doc, settings);
            }

            if (settings.schema < 16)
            {
                UpgradeRevertHiddenParentFolderSetting(settings);
            }

            if (settings.schema < 18)
            {
                // Files below schema 18 have their old Flickr token converted. If the conversion
                // fails, the step swallows the error and the remaining blocks still run.
                UpgradeFlickrAuthenticationToOAuth(doc, settings);
            }

            if (settings.schema < 21)
            {
                // Both deletions target cache folders through Globals paths. They do not touch the
                // settings objects.
                UpgradeCleanOutLastFmCaches();
                UpgradeClearRSSFeedCache();
            }

            if (settings.schema < 22)
            {
                // This step reads the raw force_leftmost_monitor_to_zero_zero element and not the
                // typed value, so it sees what the file actually held.
                UpgradeFlipMultipleMonitorWorkaroundForWin8(doc, settings);
            }

            if (settings.schema < 24)
            {
                // The same cache removal appears again under the schema 25 test. A schema 23 file
                // runs it twice, and a schema 24 file runs only the second call.
                UpgradeRemoveFlickrListCaches();

                // There was a bug where the Dropbox sets were being restored under the wrong XML node, so we need
                // to fix up any Dropbox collection that may be under that node.
                UpgradeFixDropboxSets(doc, settings);
            }

            if (settings.schema < 25)
            {
                UpgradeRemoveFlickrListCaches();
            }

            if (settings.schema < 31)
            {
                // Removes cache folders and a sessions file for a photo source the settings no
                // longer model.
                UpgradeRemovePhanfare();
            }

            if (settings.schema < 32)
            {
                // Adjusts recount_monitors_every_time according to the running operating system
                // version.
                UpgradeForNet45(settings);
            }

            if (settings.schema < 33)
            {
                UpgradeClearPixabayCache(settings);
            }

            if (settings.schema < 34)
            {
                UpgradeDelete500pxFolders();
            }

            if (settings.schema < 35)
            {
                // Both calls delete cache folders under ApplicationPath.
                DeleteFacebook();
                DeleteSmugMugCache();
            }

            if (settings.schema < 36)
            {
                DeleteUnsplashCache();
            }

            if (settings.schema < 37)
            {
                // Removes the old per-source thumbnail and quarter-screen folders, then the
                // roaming shuffle list file.
                DeleteOldPhotoCaches();
                DeleteShuffleList();
            }

            if (settings.schema < 38)
            {
                // Rebuilds unsplash_photo_sets from the XML, replacing the object the serializer
                // produced.
                RemoveCuratedUnsplashSets(doc, settings);
            }

            if (settings.schema < 39)
            {
                ClearGooglePhotosCaches();
            }

            if (settings.schema < 40)
            {
                // Both steps read raw XML. The first replaces lastfm_photo_sets and the second may
                // change flickr_sort_mode.
                RemoveLastFmTopArtists(doc, settings);
                RemoveFlickrSortByInterestingness(doc, settings);
            }

            if (settings.schema < 41)
            {
                DeleteInstagramCacheFolders();
            }

            if (settings.schema < 42)
            {
                UpgradeClearFlickrCache(settings);
            }

            if (settings.schema < 43)
            {
                // The three auth steps for schemas 43 to 45 copy tokens from the settings XML into
                // separate storers. The loaded document is not edited or saved.
                UpgradeMoveGoogleAuth(doc);
            }

            if (settings.schema < 44)
            {
                UpgradeMoveOneDriveAuth(doc);
            }

            if (settings.schema < 45)
            {
                UpgradeMoveDropboxAuth(doc);
            }

            if (settings.schema < 46)
            {
                // Deletes two shared cache folders so they can be rebuilt.
                UpgradeClearCachedPhotos();
            }

            if (settings.schema < 47)
            {
                // This step reads a separate auth file, not the settings XML, and deletes that
                // file afterwards.
                UpgradeMoveGoogleAuthToLocker();
            }

            if (settings.schema < 48)
            {
                // The font rewrite comes first. The album lookup after it does anything only when
                // SmugMug auth info is stored.
                UpgradeFixFontGraphicsUnit(settings);
                GetSmugMugAlbumNodeIds(settings);
            }

            if (settings.schema < 49)
            {
                // Replaces smugmug_photo_sets with sets rebuilt from the XML, keeping only those
                // whose UserNickName element is missing or empty.
                UpgradeRemoveOtherSmugMugUsersPhotos(doc, settings);
            }

            if (settings.schema < 50)
            {
                // Exchanges stored credentials for a token and then trims the related sets.
                UpdateVladstudioToken(doc, settings);
            }

            // True is returned even when every step failed silently inside its own catch. It only
            // signals that the caller should write the objects back.
            return true;
        }
        
        #region Upgrade Steps
               
        /// <summary>
        /// Turns an email and encrypted KeyCode from the XML into a user token stored in
        /// vladstudio_keycode. It then keeps, resets or clears vladstudio_sets depending on that
        /// token and the account information fetched with it.
        /// </summary>
        private static void UpdateVladstudioToken(XmlDocument doc, BackgroundSwitcherSettings settings)
        {
            try
            {
                // If the element or either child is missing, vladstudio_keycode keeps whatever
                // value the settings already held, and the pruning below works from that value.
                XmlNode node = doc.DocumentElement.SelectSingleNode("//backgroundswitchersettings/vladstudio_credentials");
                if (node != null)
                {
                    XmlNode email_node = node.SelectSingleNode("Email");
                    XmlNode keycode_node = node.SelectSingleNode("KeyCode");
                    if (email_node != null && keycode_node != null)
                    {
                        string email = email_node.InnerText;
                        // KeyCode holds the password in encrypted form, so it is decrypted before
                        // the lookup. Any failure in decryption or lookup ends in the empty catch.
                        string password = EncryptionProvider.DecryptString(keycode_node.InnerText);
                        string user_token = VladUserTokens.FindUserToken(email, password);
                        // An empty or null token from the lookup does not overwrite an existing
                        // keycode.
                        if (!string.IsNullOrEmpty(user_token))
                        {
                            settings.vladstudio_keycode = user_token;
                        }
                    }
                }
            }
            catch
            {
            }

            // With no token from either source, every set is removed.
            if (string.IsNullOrEmpty(settings.vladstudio_keycode))
            {
                settings.vladstudio_sets.Clear();
            }
            else
            {
                // An empty set list needs no account check, so no client object is created and
                // vladstudio_premium is left alone.
                if (settings.vladstudio_sets.Count > 0)
                {
                    try
                    {
                        using (Vladstudio vlad = new Vladstudio(settings.vladstudio_keycode))
                        {
                            VladUser user = vlad.GetUserInfo();
                            // The premium flag is stored before the test below, so it reflects the
                            // account even when the sets are kept.
                            settings.vladstudio_premium = user.IsPremium;
                            
                            // A non-premium account ends with exactly one default-constructed set,
                            // whatever it had before.
                            if (!user.IsPremium)
                            {
                                settings.vladstudio_sets.Clear();

                                // setup a blank collections since non-premium users can't add pictures
                                settings.vladstudio_sets.Add(new VladPictureSet());
                            }
                        }
                    }
                    catch
                    {
                        // If creating the client or fetching the account throws, the sets are
                        // cleared and vladstudio_premium keeps its earlier value, because the
                        // assignment above was never reached.
                        settings.vladstudio_sets.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh list from the XML instead of filtering the existing one. The assignment
        /// is the last statement, so an exception leaves smugmug_photo_sets as it was.
        /// </summary>
        private static void UpgradeRemoveOtherSmugMugUsersPhotos(XmlDocument doc, BackgroundSwitcherSettings settings)
        {
            try
            {
                List<SmugMugPhotoSet> new_smug_vals = new List<SmugMugPhotoSet>();

                XmlNodeList photosets_node_list = doc.DocumentElement.SelectNodes("//backgroundswitchersettings/smugmug_photo_sets/SmugMugPhotoSet");
                if (photosets_node_list != null && photosets_node_list.Count > 0)
                {
                    foreach (XmlNode ps_node in photosets_node_list)
                    {
                        XmlNode nick_name = ps_node.SelectSingleNode("UserNickName");
                        if (nick_name != null)
                        {
                            string val = nick_name.InnerXml;
                            if (!string.IsNullOrEmpty(val))
                            {
                                // A set with any non-empty nickname is skipped. Sets with no
                                // UserNickName element, or an empty one, are loaded and kept.
                                continue;
                            }
                        }

                        SmugMugPhotoSet photoset = new SmugMugPhotoSet();
                        photoset.LoadFromXml(ps_node);
                        new_smug_vals.Add(photoset);
                    }
                }

                // With no matching elements in the XML the result is an empty list, which replaces
                // whatever the settings held.
                settings.smugmug_photo_sets = new_smug_vals;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Fills in Album.NodeID for each SpecificAlbum set by looking its AlbumKey up through the
        /// SmugMug client. An exception ends the whole loop, so sets after the failing one keep
        /// their old NodeID.
        /// </summary>
        private static void GetSmugMugAlbumNodeIds(BackgroundSwitcherSettings settings)
        {
            try
            {
                if (!settings.smugmug_auth_info.IsEmpty())
                {
                    using (SmugMug smug = new SmugMug(settings.smugmug_auth_info, null))
                    {
                        foreach (SmugMugPhotoSet photoset in settings.smugmug_photo_sets)
                        {
                            if (photoset.Mode == SmugMugMode.SpecificAlbum)
                            {
                                SmugMugAlbum album = smug.GetAlbum(photoset.Album.AlbumKey);

                                // Only NodeID is copied from the fetched album. The rest of the
                                // stored album data stays as loaded.
                                photoset.Album.NodeID = album.NodeID;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Recreates the four fonts with the same family and numeric size but GraphicsUnit.Pixel.
        /// For example, a 12 point picture info font becomes a 12 pixel font. The fonts are rebuilt
        /// in the order shown, so an exception on one leaves it and the later ones unchanged.
        /// </summary>
        private static void UpgradeFixFontGraphicsUnit(BackgroundSwitcherSettings settings)
        {
            try
            {
                settings.picture_info_font = new Font(settings.picture_info_font.FontFamily, settings.picture_info_font.Size, GraphicsUnit.Pixel);
                settings.calendar_font = new Font(settings.calendar_font.FontFamily, settings.calendar_font.Size, GraphicsUnit.Pixel);
                settings.polaroid_font = new Font(settings.polaroid_font.FontFamily, settings.polaroid_font.Size, GraphicsUnit.Pixel);
                settings.postcard_font = new Font(settings.postcard_font.FontFamily, settings.postcard_font.Size, GraphicsUnit.Pixel);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Moves the access and refresh tokens from the standalone Google auth file into
        /// GoogleAuthStorer. The file is deleted afterwards, whether the copy succeeded, found
        /// nothing, or threw.
        /// </summary>
        private static void UpgradeMoveGoogleAuthToLocker()
        {
            try
            {
                if (File.Exists(Globals.GoogleAuthFile))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Globals.GoogleAuthFile);
                    // The XPath starts with // so it matches an AccessToken under an element of
                    // that root name anywhere in the document.
                    XmlNode access_token_node = doc.DocumentElement.SelectSingleNode("//ALLARIAData/AccessToken");
                    if (access_token_node != null)
                    {
                        string access_token = access_token_node.InnerText;

                        string refresh_token = string.Empty;
                        XmlNode refresh_node = doc.DocumentElement.SelectSingleNode("//ALLARIAData/RefreshToken");
                        if (refresh_node != null)
                        {
                            refresh_token = refresh_node.InnerText;
                        }

                        // The refresh token is optional and defaults to empty. Only a non-empty
                        // access token leads to a Save, so an empty file just gets deleted.
                        if (!string.IsNullOrEmpty(access_token))
                        {
                            GoogleAccessToken token = new GoogleAccessToken { AccessToken = access_token, RefreshToken = refresh_token };
                            GoogleAuthStorer.Token = token;
                            GoogleAuthStorer.Save();
                        }
                    }
                }
            }
            catch
            {
            }

            // now get rid of the file
            Utilities.TryDeleteFile(Globals.GoogleAuthFile);
        }

        /// <summary>
        /// Deletes two shared image caches under ApplicationPath so they are rebuilt on demand.
        /// </summary>
        private static void UpgradeClearCachedPhotos()
        {
            Utilities.TryDeleteDirectory(Path.Combine(Globals.ApplicationPath, @"QuarterScreenCache"));
            Utilities.TryDeleteDirectory(Path.Combine(Globals.ApplicationPath, @"ThumbnailCache"));
        }

        /// <summary>
        /// Reads dropbox_access_token from the settings XML and, when the access token is
        /// non-empty, saves both tokens through DropboxAuthStorer. A missing RefreshToken is stored
        /// as an empty string.
        /// </summary>
        private static void UpgradeMoveDropboxAuth(XmlDocument doc)
        {
            try
            {
                XmlNode access_token_node = doc.DocumentElement.SelectSingleNode("//backgroundswitchersettings/dropbox_access_token/AccessToken");
                if (access_token_node != null)
                {
                    string access_token = access_token_node.InnerText;

                    string refresh_token = string.Empty;
                    XmlNode refresh_node = doc.DocumentElement.SelectSingleNode("//backgroundswitchersettings/dropbox_access_token/RefreshToken");
                    if (refresh_node != null)
                    {
                        refresh_token = refresh_node.InnerText;
                    }

                    if (!string.IsNullOrEmpty(access_token))
                    {
                        DropboxAuthInfo authinfo = new DropboxAuthInfo { AccessToken = access_token, RefreshToken = refresh_token };
                        DropboxAuthStorer.Token = authinfo;
                        DropboxAuthStorer.Save();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern as the Dropbox step, reading google_access_token and saving through
        /// GoogleAuthStorer. An empty or missing access token leaves the storer untouched.
        /// </summary>
        private static void UpgradeMoveGoogleAuth(XmlDocument doc)
        {
            try
            {
                XmlNode access_token_node = doc.DocumentElement.SelectSingleNode("//backgroundswitchersettings/google_access_token/AccessToken");
                if (access_token_node != null)
                {
                    string access_token = access_token_node.InnerText;

                    string refresh_token = string.Empty;
                    XmlNode refresh_node = doc.DocumentElement.SelectSingleNode("//backgroundswitchersettings/google_access_token/RefreshToken");
                    if (refresh_node != null)
                    {
                        refresh_token = refresh_node.InnerText;
                    }

                    if (!string.IsNullOrEmpty(access_token))
                    {
                        GoogleAccessToken token = new GoogleAccessToken { AccessToken = access_token, RefreshToken = refresh_token };
                        GoogleAuthStorer.Token = token;
                        GoogleAuthStorer.Save();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern again for onedrive_access_token and OneDriveAuthStorer. Any exception,
        /// including one from Save, is swallowed.
        /// </summary>
        private static void UpgradeMoveOneDriveAuth(XmlDocument doc)
        {
            try
            {
                XmlNode access_token_node = doc.DocumentElement.SelectSingleNode("//backgroundswitchersettings/onedrive_access_token/AccessToken");
                if (access_token_node != null)
                {
                    string access_token = access_token_node.InnerText;

                    string refresh_token = string.Empty;
                    XmlNode refresh_node = doc.DocumentElement.SelectSingleNode("//backgroundswitchersettings/onedrive_access_token/RefreshToken");
                    if (refresh_node != null)
                    {
                        refresh_token = refresh_node.InnerText;
                    }

                    if (!string.IsNullOrEmpty(access_token))
                    {
                        OneDriveAccessToken token = new OneDriveAccessToken { AccessToken = access_token, RefreshToken = refresh_token };
                        OneDriveAuthStorer.Token = token;
                        OneDriveAuthStorer.Save();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the FlickrCache folder under ApplicationPath. The settings object is not
        /// changed.
        /// </summary>
        private static void UpgradeClearFlickrCache(BackgroundSwitcherSettings settings)
        {
            try
            {
                Utilities.TryDeleteDirectory(Path.Combine(Globals.ApplicationPath, @"FlickrCache"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes one cache folder under ApplicationPath.
        /// </summary>
        private static void DeleteInstagramCacheFolders()
        {
            Utilities.TryDeleteDirectory(Path.Combine(Globals.ApplicationPath, @"InstagramCache"));
        }

        /// <summary>
        /// Only an explicit false, compared case-insensitively, sets flickr_sort_mode to Recent. A
        /// true value or a missing element leaves the sort mode as deserialized.
        /// </summary>
        private static void RemoveFlickrSortByInterestingness(XmlDocument doc, BackgroundSwitcherSettings settings)
        {
            try
            {
                XmlNode node = doc.DocumentElement.SelectSingleNode("//backgroundswitchersettings/flickr_order_by_interestingness");
                if (node != null && String.Compare(node.InnerText, "false", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    settings.flickr_sort_mode = FlickrSort.Recent;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds lastfm_photo_sets from the XML without TopArtists searches. A set whose
        /// SearchType element is missing is not added either, since loading happens only inside
        /// that branch.
        /// </summary>
        private static void RemoveLastFmTopArtists(XmlDocument doc, BackgroundSwitcherSettings settings)
        {
            try
            {
                List<LastFmPhotoSet> new_photoset_vals = new List<LastFmPhotoSet>();

                XmlNodeList photosets_node_list = doc.DocumentElement.SelectNodes("//backgroundswitchersettings/lastfm_photo_sets/LastFmPhotoSet");
                if (photosets_node_list != null && photosets_node_list.Count > 0)
                {
                    foreach (XmlNode ps_node in photosets_node_list)
                    {
                        XmlNode search_type = ps_node.SelectSingleNode("SearchType");
                        if (search_type != null)
                        {
                            string val = search_type.InnerText;
                            if (String.Compare(val, "TopArtists", StringComparison.InvariantCultureIgnoreCase) != 0)
                            {
                                LastFmPhotoSet photoset = new LastFmPhotoSet();
                                photoset.LoadFromXml(ps_node);
                                new_photoset_vals.Add(photoset);
                            }
                        }
                    }
                }

                // This assignment comes after the loop, so an exception while loading a set leaves
                // the original list in place.
                settings.lastfm_photo_sets = new_photoset_vals;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears both the Google cache folder and the media items cache file named in Globals.
        /// </summary>
        private static void ClearGooglePhotosCaches()
        {
            Utilities.TryDeleteDirectory(Globals.GoogleCacheFolder);
            Utilities.TryDeleteFile(Globals.GoogleMediaItemsCacheFile);
        }

        /// <summary>
        /// Removes CuratedNewest and CuratedPopular sets. For each curated type found, it adds a
        /// plain Newest or Popular set when the file had none.
        /// </summary>
        private static void RemoveCuratedUnsplashSets(XmlDocument doc, BackgroundSwitcherSettings settings)
        {
            try
            {
                List<UnsplashPhotoSet> new_photoset_vals = new List<UnsplashPhotoSet>();

                bool newest_enabled = false;
                bool popular_enabled = false;
                bool newest_exists = false;
                bool popular_exists = false;

                bool curated_newest = false;
                bool curated_popular = false;

                XmlNodeList photosets_node_list = doc.DocumentElement.SelectNodes("//backgroundswitchersettings/unsplash_photo_sets/UnsplashPhotoSet");
                if (photosets_node_list != null && photosets_node_list.Count > 0)
                {
                    foreach (XmlNode ps_node in photosets_node_list)
                    {
                        UnsplashPhotoSet photoset = new UnsplashPhotoSet();
                        // Each set is loaded before the checks, so kept sets enter the new list
                        // fully populated. A set missing SearchType or Enabled is always kept.
                        photoset.LoadFromXml(ps_node);

                        bool keep_me = true;
                        XmlNode search_type = ps_node.SelectSingleNode("SearchType");
                        if (search_type != null)
                        {
                            XmlNode enabled_node = ps_node.SelectSingleNode("Enabled");
                            if (enabled_node != null)
                            {
                                string val = search_type.InnerXml;
                                string enabled = enabled_node.InnerXml;

                                // The four tests are independent and use case-insensitive
                                // comparison, so a value such as curatednewest also counts as
                                // CuratedNewest.
                                if (String.Compare(val, "CuratedNewest", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    keep_me = false;
                                    curated_newest = true;
                                }

                                if (String.Compare(val, "CuratedPopular", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    keep_me = false;
                                    curated_popular = true;
                                }

                                if (String.Compare(val, "Newest", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    // Enabled is compared ordinal-ignore-case against True, so
                                    // True or true enables and any other text disables.
                                    newest_enabled = String.Compare(enabled, "True", StringComparison.OrdinalIgnoreCase) == 0;
                                    newest_exists = true;
                                }

                                if (String.Compare(val, "Popular", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    popular_enabled = String.Compare(enabled, "True", StringComparison.OrdinalIgnoreCase) == 0;
                                    popular_exists = true;
                                }
                            }
                        }

                        if (keep_me)
                        {
                            new_photoset_vals.Add(photoset);
                        }
                    }
                }

                // For example, a file with one CuratedNewest set and no Newest set ends with the
                // curated set removed and one Newest set appended at the end of the list.
                if (curated_newest && !newest_exists)
                {
                    new_photoset_vals.Add(new UnsplashPhotoSet { SearchType = UnsplashSource.Newest, Enabled = newest_enabled });
                }

                if (curated_popular && !popular_exists)
                {
                    new_photoset_vals.Add(new UnsplashPhotoSet { SearchType = UnsplashSource.Popular, Enabled = popular_enabled });
                }

                // The list is replaced only after every node is processed. An exception keeps the
                // deserialized unsplash_photo_sets.
                settings.unsplash_photo_sets = new_photoset_vals;
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Removes the shuffle list file kept in the roaming folder.
        /// </summary>
        private static void DeleteShuffleList()
        {
            string file = Path.Combine(Globals.RoamingAppPath, @"FolderShuffledPics.xml");
            Utilities.TryDeleteFile(file);
        }

        /// <summary>
        /// Removes the per-source thumbnail and quarter-screen folders, plus a few whole-source
        /// caches. All paths are built under ApplicationPath and deleted one after another in the
        /// order shown.
        /// </summary>
        private static void DeleteOldPhotoCaches()
        {
            // flickr
            string root = Path.Combine(Globals.ApplicationPath, @"FlickrThumbnailCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"FlickrQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            // folder
            root = Path.Combine(Globals.ApplicationPath, @"FolderThumbnailCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"FolderQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            // smugmug
            root = Path.Combine(Globals.ApplicationPath, @"SmugMugQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"SmugMugThumbnailCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"PicasaQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            // instagram
            root = Path.Combine(Globals.ApplicationPath, @"InstagramQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"InstagramThumbnailCache");
            Utilities.TryDeleteDirectory(root);

            // unsplash
            root = Path.Combine(Globals.ApplicationPath, @"UnsplashQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"UnsplashThumbnailCache");
            Utilities.TryDeleteDirectory(root);

            // dropbox
            root = Path.Combine(Globals.ApplicationPath, @"DropboxQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"DropboxThumbnailCache");
            Utilities.TryDeleteDirectory(root);

            // onedrive
            root = Path.Combine(Globals.ApplicationPath, @"OneDriveQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"OneDriveThumbnailCache");
            Utilities.TryDeleteDirectory(root);

            // pixabay
            root = Path.Combine(Globals.ApplicationPath, @"PixabayQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"PixabayThumbnailCache");
            Utilities.TryDeleteDirectory(root);

            // lastfm
            root = Path.Combine(Globals.ApplicationPath, @"LastFmThumbnailCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"LastFmQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            // RSS 
            root = Path.Combine(Globals.ApplicationPath, @"RSSQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"RSSThumbnailCache");
            Utilities.TryDeleteDirectory(root);

            // google
            root = Path.Combine(Globals.ApplicationPath, @"GoogleQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"GoogleThumbnailCache");
            Utilities.TryDeleteDirectory(root);

            // vlad studio
            root = Path.Combine(Globals.ApplicationPath, @"VladQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"VladThumbnailCache");
            Utilities.TryDeleteDirectory(root);

            // yahoo
            root = Path.Combine(Globals.ApplicationPath, @"YahooQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            // Bing
            root = Path.Combine(Globals.ApplicationPath, @"BingQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"BingThumbnailCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"BingCache");
            Utilities.TryDeleteDirectory(root);            
        }

        /// <summary>
        /// Deletes a single source cache folder under ApplicationPath.
        /// </summary>
        private static void DeleteUnsplashCache()
        {
            string root = Path.Combine(Globals.ApplicationPath, @"UnsplashCache");
            Utilities.TryDeleteDirectory(root);
        }

        /// <summary>
        /// Deletes a single source cache folder under ApplicationPath.
        /// </summary>
        private static void DeleteSmugMugCache()
        {
            string root = Path.Combine(Globals.ApplicationPath, @"SmugMugCache");
            Utilities.TryDeleteDirectory(root);
        }

        /// <summary>
        /// Deletes the root cache for this source along with its quarter-screen and thumbnail
        /// folders.
        /// </summary>
        private static void DeleteFacebook()
        {
            string root = Path.Combine(Globals.ApplicationPath, @"FacebookCache");
            Utilities.TryDeleteDirectory(root);

            // thumbs and quarter's too
            root = Path.Combine(Globals.ApplicationPath, @"FacebookQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"FacebookThumbnailCache");
            Utilities.TryDeleteDirectory(root);
        }

        /// <summary>
        /// Deletes the root cache for this source along with its quarter-screen and thumbnail
        /// folders.
        /// </summary>
        private static void UpgradeDelete500pxFolders()
        {
            string root = Path.Combine(Globals.ApplicationPath, @"FiveHundredPxCache");
            Utilities.TryDeleteDirectory(root);

            // thumbs and quarter's too
            root = Path.Combine(Globals.ApplicationPath, @"FiveHundredPxQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"FiveHundredPxThumbnailCache");
            Utilities.TryDeleteDirectory(root);
        }

        /// <summary>
        /// Deletes this source's root cache and its derived image folders. The settings argument is
        /// not read.
        /// </summary>
        private static void UpgradeClearPixabayCache(BackgroundSwitcherSettings settings)
        {
            // the root folder
            string root = Path.Combine(Globals.ApplicationPath, @"PixabayCache");
            Utilities.TryDeleteDirectory(root);

            // thumbs and quarter's too
            root = Path.Combine(Globals.ApplicationPath, @"PixabayQuarterScreenCache");
            Utilities.TryDeleteDirectory(root);

            root = Path.Combine(Globals.ApplicationPath, @"PixabayThumbnailCache");
            Utilities.TryDeleteDirectory(root);
        }

        private static void UpgradeForNet45(BackgroundSwitcherSettings settings)
        {
            try
            {
                // if they had been running on windows 8 or up, we automatically upgraded their settings to true
                // because we could detect that they were on Win 8..... however they could have been on win 7, got
                // us to upgrade their settings, and then now we allow them to upgrade to win 10
                if (settings.recount_monitors_every_time == true && Globals.Windows10OrAbove)
                {
                    // Only a stored true is reset, and only when running on Windows 10 or later.
                    // False values, and true values on older systems, are left unchanged.
                    settings.recount_monitors_every_time = false;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Deletes three cache folders under ApplicationPath and one sessions file under
        /// RoamingAppPath for a source no longer in the settings.
        /// </summary>
        private static void UpgradeRemovePhanfare()
        {
            try
            {
                // delete cache folders
                Utilities.TryDeleteDirectory(Path.Combine(Globals.ApplicationPath, @"PhanfareQuarterScreenCache"));
                Utilities.TryDeleteDirectory(Path.Combine(Globals.ApplicationPath, @"PhanfareThumbnailCache"));
                Utilities.TryDeleteDirectory(Path.Combine(Globals.ApplicationPath, @"PhanfareCache"));

                // delete phanfare sessions file
                Utilities.TryDeleteFile(Path.Combine(Globals.RoamingAppPath, @"PhanfareSessions.xml"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds dropbox_photo_sets from DropboxSet elements. The folder name comes from each
        /// url element and Enabled from its enabled attribute.
        /// </summary>
        private static void UpgradeFixDropboxSets(XmlDocument doc, BackgroundSwitcherSettings settings)
        {
            try
            {
                // The list is cleared before parsing. An exception partway, such as a missing url
                // element or attribute, leaves only the sets added before it.
                settings.dropbox_photo_sets.Clear();
                XmlNodeList nodes = doc.SelectNodes(@"//backgroundswitchersettings/dropbox_photo_sets/DropboxSet");
                foreach (XmlNode node in nodes)
                {
                    var set = new DropboxSet();
                    XmlNode url = node.SelectSingleNode("url");
                    // An enabled attribute that is not a boolean makes TryParse write false into
                    // Enabled.
                    bool.TryParse(url.Attributes["enabled"].InnerText, out set.Enabled);
                    set.FolderName = url.InnerText;
                    settings.dropbox_photo_sets.Add(set);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Deletes the two Flickr list caches whose paths come from Globals.
        /// </summary>
        private static void UpgradeRemoveFlickrListCaches()
        {
            try
            {
                Utilities.TryDeleteDirectory(Globals.FlickrCacheFolder, true);
                Utilities.TryDeleteDirectory(Globals.FlickrExInfoCacheFolder, true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// On Windows 8 or later, a stored true for force_leftmost_monitor_to_zero_zero becomes
        /// false. Older systems and stored false values are left as they were.
        /// </summary>
        private static void UpgradeFlipMultipleMonitorWorkaroundForWin8(XmlDocument doc, BackgroundSwitcherSettings settings)
        {
            if (Globals.Windows8OrAbove)
            {
                XmlNode value = doc.SelectSingleNode("//backgroundswitchersettings/force_leftmost_monitor_to_zero_zero");
                if (value != null)
                {
                    if (string.Compare(value.InnerText, "true", true, CultureInfo.InvariantCulture) == 0)
                    {
                        settings.force_leftmost_monitor_to_zero_zero = false;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the Last.fm cache folder named in Globals.
        /// </summary>
        private static void UpgradeCleanOutLastFmCaches()
        {
            try
            {
                Utilities.TryDeleteDirectory(Globals.LastFmCacheFolder, true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Converts the old Flickr token and user id into flickr_oauth_info through the Flickr
        /// client. A missing element, an empty value or any exception leaves flickr_oauth_info
        /// unchanged.
        /// </summary>
        private static void UpgradeFlickrAuthenticationToOAuth(XmlDocument doc, BackgroundSwitcherSettings settings)
        {

            // old XML file
            // <flickr_auth_info>
            // 	<Token>...</Token>
            // 	<UserId>...</UserId>
            // 	<Perms>...</Perms>
            // </flickr_auth_info>
            try
            {
                XmlNode node = doc.SelectSingleNode("//backgroundswitchersettings/flickr_auth_info");
                XmlNode userid_node = node.SelectSingleNode("UserId");
                XmlNode token_node = node.SelectSingleNode("Token");
                if (node != null && userid_node != null && token_node != null)
                {
                    string userid = userid_node.InnerText;
                    string token = token_node.InnerText;
                    if (!string.IsNullOrEmpty(userid) && !string.IsNullOrEmpty(token))
                    {
                        using (Flickr flickr = new Flickr(null))
                        {
                            // The client is disposed at the end of the using block, right after
                            // the conversion returns.
                            settings.flickr_oauth_info = flickr.OAuthTokenFromOldToken(token, userid);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Sets the flag to false whatever the file held.
        /// </summary>
        private static void UpgradeRevertHiddenParentFolderSetting(BackgroundSwitcherSettings settings)
        {
            settings.check_if_parent_folders_are_hidden = false;
        }

        /// <summary>
        /// Only the old default of 700 is raised to 900. Any other number, such as 800, or text
        /// that does not parse, keeps the deserialized value.
        /// </summary>
        private static void UpgradeWatchMontagePhotosSize(XmlDocument doc, BackgroundSwitcherSettings settings)
        {
            XmlNode node = doc.SelectSingleNode("//backgroundswitchersettings/watch_max_montage_photo_size");
            if (node != null)
            {
                int old_val = 0;
                if (int.TryParse(node.InnerText, out old_val))
                {
                    // if the old val is the default value, update to use the new default value
                    if (old_val == 700)
                    {
                        settings.watch_max_montage_photo_size = 900;
                    }
                }
            }
        }
        
        /// <summary>
        /// Maps the old single-source model onto per-list Enabled flags. It also copies several old
        /// elements onto their newer settings fields, such as display mode, post-processing,
        /// snapshot background, size limit and interval. Unlike most steps it has no catch, so an
        /// exception reaches the message box in RunUpgradeTasks.
        /// </summary>
        private static void UpgradeForUnifiedInterface(XmlDocument doc, BackgroundSwitcherSettings settings)
        {
            string current_picture_list_name = "";
            XmlNode node = doc.SelectSingleNode("//backgroundswitchersettings/current_picture_list");
            if (node != null)
            {
                current_picture_list_name = node.InnerText;
            }

            // The name match ignores case. For example, current_picture_list Work enables a list
            // named work and disables every other list. A missing or empty element leaves the
            // flags as loaded.
            if (!string.IsNullOrEmpty(current_picture_list_name))
            {
                foreach (PicturesList pic_list in settings.picture_lists)
                {
                    if (string.Compare(pic_list.Name, current_picture_list_name, true, CultureInfo.InvariantCulture) == 0)
                    {
                        pic_list.Enabled = true;
                    }
                    else
                    {
                        pic_list.Enabled = false;
                    }
                }
            }

            // Check to see if we're using random mode. Random modes require us to pool the pictures from
            // multiple sources and we need to avoid disabling either of those sources.
            bool random_mode = false;
            XmlNode random_mode_node = doc.SelectSingleNode("//backgroundswitchersettings/random_mode");
            if (random_mode_node != null)
            {
                bool.TryParse(random_mode_node.InnerText, out random_mode);
            }

            if (!random_mode)
            {
                // now we get the picture source
                BackgroundSwitcherMode old_pic_source = BackgroundSwitcherMode.None;
                XmlNode node2 = doc.SelectSingleNode("//backgroundswitchersettings/mode");
                if (node2 != null)
                {
                    // A mode string that does not parse falls back to None, which skips both the
                    // disabling and the display mode selection below.
                    old_pic_source = (BackgroundSwitcherMode)Utilities.TryParse<BackgroundSwitcherMode>(node2.InnerText, BackgroundSwitcherMode.None);
                }

                if (old_pic_source != BackgroundSwitcherMode.None)
                {
                    // Each source type other than the old mode has all its sets disabled. For
                    // example, mode UseFlickr leaves flickr_profiles untouched and disables
                    // picture lists, RSS feeds, SmugMug sets and watch folders.
                    if (old_pic_source != BackgroundSwitcherMode.MyPictures)
                    {
                        // DisablePhotoSet iterates the list directly, so a null collection throws
                        // here and the error propagates out of this step.
                        DisablePhotoSet(settings.picture_lists);
                    }

                    if (old_pic_source != BackgroundSwitcherMode.RSSFeeds)
                    {
                        DisablePhotoSet(settings.rss_feeds);
                    }

                    if (old_pic_source != BackgroundSwitcherMode.SmugMug)
                    {
                        DisablePhotoSet(settings.smugmug_photo_sets);
                    }

                    if (old_pic_source != BackgroundSwitcherMode.UseFlickr)
                    {
                        DisablePhotoSet(settings.flickr_profiles);
                    }

                    if (old_pic_source != BackgroundSwitcherMode.WatchAFolder)
                    {
                        DisablePhotoSet(settings.watch_folders);
                    }

                    // MyPictures has no case here, so display_mode keeps its deserialized value
                    // when that was the old mode.
                    switch (old_pic_source)
                    {
                        case BackgroundSwitcherMode.WatchAFolder:
                            settings.display_mode = GetDisplayMode(doc, "watch_stretch_mode");
                            break;

                        case BackgroundSwitcherMode.UseFlickr:
                            settings.display_mode = GetDisplayMode(doc, "flickr_stretch_mode");
                            break;

                        case BackgroundSwitcherMode.SmugMug:
                            settings.display_mode = GetDisplayMode(doc, "smugmug_stretch_mode");
                            break;

                        case BackgroundSwitcherMode.RSSFeeds:
                            settings.display_mode = GetDisplayMode(doc, "rss_stretch_mode");
                            break;
                    }
                }
            }

            // A post_process value that is false or does not parse resets the effect to None. Only
            // a parseable true keeps the loaded effect, and a missing element changes nothing.
            XmlNode node3 = doc.SelectSingleNode("//backgroundswitchersettings/post_process");
            if (node3 != null)
            {
                bool post_proc = false;
                bool.TryParse(node3.InnerText, out post_proc);
                if (!post_proc)
                {
                    settings.post_process_effect = ImageFilter.None;
                }
            }

            // The three snapshot elements are applied in order and each true one overwrites the
            // previous mode. When several are true, the image-for-background flag applied last
            // wins.
            XmlNode node4 = doc.SelectSingleNode("//backgroundswitchersettings/snapshot_snapshot_blank_background");
            if (node4 != null)
            {
                bool blank = false;
                if (bool.TryParse(node4.InnerText, out blank))
                {
                    if (blank)
                    {
                        settings.snapshot_scrapbook_background_mode = SnapshotScrapbookBackgroundMode.Blank;
                    }
                }
            }

            XmlNode node5 = doc.SelectSingleNode("//backgroundswitchersettings/snapshot_use_specific_background");
            if (node5 != null)
            {
                bool use_spec = false;
                if (bool.TryParse(node5.InnerText, out use_spec))
                {
                    if (use_spec)
                    {
                        settings.snapshot_scrapbook_background_mode = SnapshotScrapbookBackgroundMode.Specific;
                    }
                }
            }

            XmlNode node6 = doc.SelectSingleNode("//backgroundswitchersettings/snapshot_scrapbook_use_snapshot_image_for_background");
            if (node6 != null)
            {
                // this one takes precedence over the others
                bool ss_for_background = false;
                if (bool.TryParse(node6.InnerText, out ss_for_background))
                {
                    if (ss_for_background)
                    {
                        settings.snapshot_scrapbook_background_mode = SnapshotScrapbookBackgroundMode.OneOfTheOthers;
                    }
                }
            }

            XmlNode node7 = doc.SelectSingleNode("//backgroundswitchersettings/largest_dimension_must_be_wider_than");
            if (node7 != null)
            {
                int val = 0;
                if (int.TryParse(node7.InnerText, out val))
                {
                    // The number from largest_dimension_must_be_wider_than is written into
                    // smallest_dimension_must_be_wider_than. Text that does not parse leaves the
                    // field as loaded.
                    settings.smallest_dimension_must_be_wider_than = val;
                }
            }

            XmlNode node8 = doc.SelectSingleNode("//backgroundswitchersettings/interval");
            if (node8 != null)
            {
                string interval = node8.InnerText;
                if (!string.IsNullOrEmpty(interval))
                {
                    // For example, an interval of Every half hour becomes 30 minute(s) and then
                    // Minutes30 through OldIntervalToNew.
                    settings.switching_interval = OldIntervalToNew(interval);
                }                
            }                       
        }

        /// <summary>
        /// Rewrites the four fixed-time phrases into amount-and-unit text. Any other string,
        /// including one already in that form, is returned unchanged.
        /// </summary>
        private static string GetNewDurationFromOld(string duration)
        {
            string new_duration = duration;
            switch (duration)
            {
                case "9am, 12pm, 3pm":
                    new_duration = "3 hour(s)";
                    break;

                case "9am every morning":
                    new_duration = "24 hour(s)";
                    break;

                case "Every hour":
                    new_duration = "1 hour(s)";
                    break;

                case "Every half hour":
                    new_duration = "30 minute(s)";
                    break;
            }

            return new_duration;
        }
        
        /// <summary>
        /// Parses text such as 3 hour(s) into a TimeSpan with a one-minute floor. It returns false
        /// for empty input, for anything other than exactly two space-separated parts, or for an
        /// unknown unit. span and is_days are always assigned before any return.
        /// </summary>
        private static bool OldGetSwitchTimeSpan(string old_interval, out TimeSpan span, out bool is_days)
        {            
            span = new TimeSpan(0, 0, 0, 0);
            is_days = false;

            string new_interval = GetNewDurationFromOld(old_interval);
            if (Utilities.IsStringEmpty(new_interval))
            {
                return false;
            }

            // The 256 caps the number of parts. Input such as 30 minute(s) extra splits into three
            // parts and fails the length test.
            string[] interval_parts = new_interval.Split(new char[] { ' ' }, 256);
            if (interval_parts.Length == 2)
            {
                int seconds = 0;
                int minutes = 0;
                int hours = 0;
                int days = 0;
                
                int amt = 1;
                // If the amount does not parse, TryParse overwrites amt with 0, so the span is
                // zero and the floor below lifts it to one minute.
                int.TryParse(interval_parts[0], out amt);

                bool valid_time_type = false;
                string unit = interval_parts[1];
                // Units are compared case-insensitively, so the lowercase minute(s) produced by
                // GetNewDurationFromOld matches MINUTE(S).
                if (string.Compare(unit, @"SECOND(S)", true, CultureInfo.InvariantCulture) == 0)
                {
                    seconds = amt;
                    valid_time_type = true;
                }
                else if (string.Compare(unit, @"MINUTE(S)", true, CultureInfo.InvariantCulture) == 0)
                {
                    minutes = amt;
                    valid_time_type = true;
                }
                else if (string.Compare(unit, @"HOUR(S)", true, CultureInfo.InvariantCulture) == 0)
                {
                    hours = amt;
                    valid_time_type = true;
                }
                else if (string.Compare(unit, @"DAY(S)", true, CultureInfo.InvariantCulture) == 0)
                {
                    days = amt;
                    valid_time_type = true;
                    is_days = true;
                }

                if (valid_time_type)
                {
                    // For example, 3 hour(s) gives three hours, while 45 second(s) gives 45
                    // seconds, which is below the floor and becomes one minute.
                    span = new TimeSpan(days, hours, minutes, seconds);

                    // minimum resolution
                    if (span < new TimeSpan(0, 1, 0))
                    {
                        span = new TimeSpan(0, 1, 0);
                    }

                    return true;
                }
            }
                        
            return false;
        }

        /// <summary>
        /// Maps an old interval string to the largest SwitchingInterval that does not exceed it.
        /// Text that cannot be parsed gives Hours1.
        /// </summary>
        public static SwitchingInterval OldIntervalToNew(string interval)
        {
            // GetNewDurationFromOld runs here and again inside OldGetSwitchTimeSpan. The second
            // pass returns an already-converted string unchanged, so the result is the same.
            interval = GetNewDurationFromOld(interval);

            TimeSpan switch_frequency;
            bool is_days;
            if (OldGetSwitchTimeSpan(interval, out switch_frequency, out is_days))
            {
                // The table must stay in ascending order, because the loop returns at the first
                // bracket containing the value. Since the parsed span is at least one minute, the
                // 30-second entry is passed over.
                List<Pair<TimeSpan, SwitchingInterval>> vals = new List<Pair<TimeSpan, SwitchingInterval>>();
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(0, 0, 30), SwitchingInterval.Seconds30));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(0, 1, 0), SwitchingInterval.Minutes1));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(0, 3, 0), SwitchingInterval.Minutes3));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(0, 5, 0), SwitchingInterval.Minutes5));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(0, 10, 0), SwitchingInterval.Minutes10));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(0, 15, 0), SwitchingInterval.Minutes15));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(0, 20, 0), SwitchingInterval.Minutes20));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(0, 30, 0), SwitchingInterval.Minutes30));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(1, 0, 0), SwitchingInterval.Hours1));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(2, 0, 0), SwitchingInterval.Hours2));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(3, 0, 0), SwitchingInterval.Hours3));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(4, 0, 0), SwitchingInterval.Hours4));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(8, 0, 0), SwitchingInterval.Hours8));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(12, 0, 0), SwitchingInterval.Hours12));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(1, 0, 0, 0), SwitchingInterval.Days1));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(2, 0, 0, 0), SwitchingInterval.Days2));
                vals.Add(new Pair<TimeSpan, SwitchingInterval>(new TimeSpan(7, 0, 0, 0), SwitchingInterval.Days7));

                // find the two time spans that the original value falls between
                for (int i = 0; i < vals.Count; i++)
                {
                    int next = i + 1;

                    // get last one
                    if (next >= vals.Count)
                    {
                        // Spans at or beyond the last entry, for example ten days, map to Days7.
                        return vals[i].Second;
                    }

                    // if the switch frequency falls between two, return the smaller one
                    if (vals[i].First == switch_frequency || switch_frequency < vals[next].First)
                    {
                        return vals[i].Second;
                    }
                }
            }
                                    
            // Reached only when parsing fails, for example for empty text or an unknown unit such
            // as week(s).
            return SwitchingInterval.Hours1;
        }

        /// <summary>
        /// Reads one stretch mode element and returns overscale when it is missing or does not
        /// parse. A polaroidpile value becomes postcardpile when polaroid_mode is exactly
        /// PostcardPhoto, compared case-sensitively.
        /// </summary>
        private static Position GetDisplayMode(XmlDocument doc, string node_name)
        {
            Position position = Position.overscale;

            node_name = string.Format(CultureInfo.InvariantCulture, @"//backgroundswitchersettings/{0}", node_name);
            XmlNode node = doc.SelectSingleNode(node_name);
            if (node != null)
            {
                position = (Position)Utilities.TryParse<Position>(node.InnerText, Position.overscale);
                if (position == Position.polaroidpile)
                {
                    XmlNode node2 = doc.SelectSingleNode("//backgroundswitchersettings/polaroid_mode");
                    if (node2 != null)
                    {
                        if (string.Compare(node2.InnerText, "PostcardPhoto", StringComparison.Ordinal) == 0)
                        {
                            position = Position.postcardpile;
                        }
                    }
                }
            }

            return position;
        }

        /// <summary>
        /// Accepts any collection by taking the non-generic IEnumerable and passing the property
        /// name Enabled with false to Utilities.SetProp for each element. The element types must
        /// expose Enabled for this to have effect.
        /// </summary>
        private static void DisablePhotoSet(System.Collections.IEnumerable list)
        {
            foreach (object o in list)
            {
                Utilities.SetProp(o, "Enabled", false);
            }
        }

        /// <summary>
        /// Deletes the RSS cache folder named in Globals, passing true as the second argument.
        /// </summary>
        private static void UpgradeClearRSSFeedCache()
        {
            Utilities.TryDeleteDirectory(Globals.RSSCacheFolder, true);
        }

        /// <summary>
        /// Deletes the leftover temporary bitmap under ApplicationPath.
        /// </summary>
        private static void UpgradeDeleteTempNewBackgroundFile()
        {
            Utilities.TryDeleteFile(Path.Combine(Globals.ApplicationPath, @"TempNewBackground.bmp"));
        }

        /// <summary>
        /// Sets the flag to false whatever the file held. UpgradeForNet45 may also change this
        /// field later for schemas below 32.
        /// </summary>
        private static void UpgradeDisableRecountMonitorsEveryTime(BackgroundSwitcherSettings settings)
        {
            settings.recount_monitors_every_time = false;
        }

        /// <summary>
        /// Deletes the SmugMug cache folder named in Globals.
        /// </summary>
        private static void UpgradeClearSmugmugCache()
        {
            Utilities.TryDeleteDirectory(Globals.SmugMugCacheFolder);
        }

        /// <summary>
        /// Only an existing element changes picture_orientation. The value true, in any case, gives
        /// LandscapeOnly, and any other text, including empty, gives LandscapeAndPortrait.
        /// </summary>
        private static void UpgradeLandscapeOnly(XmlDocument doc, BackgroundSwitcherSettings settings)
        {
            XmlNode node = doc.SelectSingleNode("//backgroundswitchersettings/landscape_only");
            if (node != null)
            {
                // upgrade setting
                if (string.Compare(node.InnerText, "true", true, CultureInfo.InvariantCulture) == 0)
                {
                    settings.picture_orientation = PictureOrientation.LandscapeOnly;
                }
                else
                {
                    settings.picture_orientation = PictureOrientation.LandscapeAndPortrait;
                }
            }
        }

        /// <summary>
        /// Moves every file and subfolder from the roaming root into the local root and recreates
        /// an empty roaming root. It then moves four known files back to the roaming side. There is
        /// no catch, so an IO failure propagates to RunUpgradeTasks.
        /// </summary>
        private static void UpgradeRoamingDataToLocalData()
        {
            string local_root = Globals.ApplicationPath;
            string roaming_root = Globals.RoamingAppPath;

            // move roaming to local with the same file names. roaming roots will still be
            // the same so we don't have to update settings file paths.
            MoveFolderAndFiles(roaming_root, local_root);

            // now delete roaming folder and re-create it so the file dialogs don't get confused.
            Directory.Delete(roaming_root, true);
            // Recreating the folder right after the recursive delete keeps RoamingAppPath present
            // for the four moves below and for code that uses it later.
            Directory.CreateDirectory(roaming_root);

            // move settings and status up one directory
            if (File.Exists(Path.Combine(local_root, @"Settings.xml")))
            {
                // The settings, status, connection settings and active background files went to
                // local_root in the bulk move, and these moves return each one to the roaming
                // root.
                Utilities.MoveFile(Path.Combine(local_root, @"Settings.xml"), Path.Combine(roaming_root, @"Settings.xml"));
            }

            if (File.Exists(Path.Combine(local_root, @"Status.xml")))
            {
                Utilities.MoveFile(Path.Combine(local_root, @"Status.xml"), Path.Combine(roaming_root, @"Status.xml"));
            }

            if (File.Exists(Path.Combine(local_root, @"WebConnectionSettings.xml")))
            {
                Utilities.MoveFile(Path.Combine(local_root, @"WebConnectionSettings.xml"), Path.Combine(roaming_root, @"WebConnectionSettings.xml"));
            }

            if (File.Exists(Path.Combine(local_root, @"ActiveBackground.bmp")))
            {
                Utilities.MoveFile(Path.Combine(local_root, @"ActiveBackground.bmp"), Path.Combine(roaming_root, @"ActiveBackground.bmp"));
            }
        }

        /// <summary>
        /// Recursive move that handles files first, replacing same-named targets, then each
        /// subfolder into a matching subfolder of the target. Source folders are not removed here,
        /// which is why the caller deletes the roaming root afterwards.
        /// </summary>
        private static void MoveFolderAndFiles(string folder, string target_folder)
        {
            // move all files
            Utilities.CreateDirectory(target_folder);
            string[] files = Directory.GetFiles(folder);
            foreach (string file in files)
            {
                // move source to target
                string target = Path.Combine(target_folder, Path.GetFileName(file));
                if (File.Exists(target))
                {
                    // The existing target is deleted first so the move does not collide with a
                    // file of the same name.
                    Utilities.DeleteFile(target);
                }

                Utilities.MoveFile(file, target);
            }

            // recursively move all folders
            string[] dirs = Directory.GetDirectories(folder);
            foreach (string directory in dirs)
            {
                // Recursion builds the target path from the folder name, so roaming\Cache\Thumbs
                // ends up as local\Cache\Thumbs.
                MoveFolderAndFiles(directory, Path.Combine(target_folder, Path.GetFileName(directory)));
            }
        }

        /// <summary>
        /// Copies proxy settings from old elements in the settings XML into connection_settings. It
        /// returns false without changes when use_custom_proxy is absent, and decrypts a non-empty
        /// password after copying.
        /// </summary>
        private static bool UpgradeProxySettings(XmlDocument doc, BackgroundSwitcherConnectionSettings connection_settings)
        {
            try
            {
                // Ensure that the data looks like a save from schema 0
                if (doc.DocumentElement.SelectSingleNode("//backgroundswitchersettings/use_custom_proxy") == null)
                {
                    return false;
                }

                // ParseBool falls back to false for any text bool.Parse rejects, such as yes. The
                // other fields use GetInnerText, which gives empty strings for missing elements.
                connection_settings.use_custom_proxy = ParseBool(doc.DocumentElement.SelectSingleNode("//backgroundswitchersettings/use_custom_proxy").InnerText, false);
                connection_settings.proxy_address = GetInnerText(doc.DocumentElement, "//backgroundswitchersettings/proxy_address");
                connection_settings.proxy_port = GetInnerText(doc.DocumentElement, "//backgroundswitchersettings/proxy_port");
                connection_settings.proxy_username = GetInnerText(doc.DocumentElement, "//backgroundswitchersettings/proxy_username");
                connection_settings.proxy_password = GetInnerText(doc.DocumentElement, "//backgroundswitchersettings/proxy_password");
                connection_settings.proxy_domain = GetInnerText(doc.DocumentElement, "//backgroundswitchersettings/proxy_domain");
                if (!Utilities.IsStringEmpty(connection_settings.proxy_password))
                {
                    // The stored password is encrypted. An exception from decryption is caught
                    // below, leaving the encrypted text in proxy_password.
                    connection_settings.proxy_password = EncryptionProvider.DecryptString(connection_settings.proxy_password);
                }

                return true;
            }
            catch
            {
                // Fail silent since this is just an upgrade. On another load it will suceed or continue to fail without affecting the user.
                return false;
            }
        }

        /// <summary>
        /// Loads the separate connection settings file into connection_settings unless
        /// use_external_web_connection_file is set. An exception makes it return false, with
        /// whatever LoadFromXml had already applied left in place.
        /// </summary>
        private static bool UpgradeProxySettings2(BackgroundSwitcherSettings settings, BackgroundSwitcherConnectionSettings connection_settings)
        {
            try
            {
                if (File.Exists(Globals.ConnectionSettingsFile))
                {
                    // This must be a winforms version, let's load the proxy settings v2.0.1.9

                    // are we using an external file?
                    if (!settings.use_external_web_connection_file)
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(Globals.ConnectionSettingsFile);

                        connection_settings.LoadFromXml(doc.DocumentElement);
                        if (!Utilities.IsStringEmpty(connection_settings.proxy_password))
                        {
                            connection_settings.proxy_password = EncryptionProvider.DecryptString(connection_settings.proxy_password);
                        }

                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Adds a watch folder from the old watch_folder element and reports whether any of three
        /// old elements mark the file as the newer layout. Only the watch folder branch changes
        /// settings.
        /// </summary>
        private static bool UpgradeFlickrEveryoneModeWatchFolderAndDesktopMode(XmlDocument doc, BackgroundSwitcherSettings settings)
        {
            // Lets check to see if this is at least a 2.0.1.9 Beta 2 file or verify that it is a schema 0 file.

            // Flickr
            #region Old XML File Dump
            // Old XML File

            // <flickr_everyone_mode>TagSearch</flickr_everyone_mode>
            // <flickr_everyone_tag>everyonetag</flickr_everyone_tag>

            // <flickr_day>SomeDaysAgo</flickr_day>
            // <flickr_everyone_text>everyone_text</flickr_everyone_text>

            // <flickr_mode>PhotosOf</flickr_mode>
            // <flickr_user_search_mode>TagSearch</flickr_user_search_mode>

            // <flickr_user_tag>user_tag</flickr_user_tag>
            // <flickr_user_text>user_text</flickr_user_text>
            // <flickr_user_name>...</flickr_user_name>

            // <flickr_landscape_only>true</flickr_landscape_only>
            // <flickr_auth_info>
            // <Token>...</Token>
            // <UserId>...</UserId>
            // <Perms>read</Perms>
            // </flickr_auth_info>

            // <flickr_pictures_to_grab>100</flickr_pictures_to_grab>
            // <flickr_user_set_id></flickr_user_set_id>
            // <flickr_user_set_title></flickr_user_set_title>

            // <flickr_group_url>...</flickr_group_url>
            // <flickr_custom_interesting_day>2009-01-13T09:07:40</flickr_custom_interesting_day>

            // <flickr_me_search_mode>FriendsWhoDroppedIn</flickr_me_search_mode>
            // <flickr_me_tag></flickr_me_tag>

            // <flickr_me_set_id></flickr_me_set_id>
            // <flickr_me_set_title></flickr_me_set_title>

            // <flickr_me_text></flickr_me_text>
            #endregion
                       

            // Some 2.0.1.9 Alpha1 users complained to us because their watch folder settings were 
            // lost.  Lets check to see if this is a 2.0.1.9 Alpha1, or verify it is a schema 0.
            // IF this is a schema 0 (2.0.1.9 Final) then we don't need to do any of this.
            // We made sure that nothing has been broken.
            #region Old XML Dump
            // Old XML File

            // <watch_folder>T:\Pictures</watch_folder>
            // <flickr_desktop_mode>Mosaic</flickr_desktop_mode>

            // We can get this from the status file
            // <watch_desktop_mode>Mosaic</watch_desktop_mode>
            #endregion

            bool new_style = false;

            XmlNode node = doc.DocumentElement.SelectSingleNode(@"//backgroundswitchersettings/watch_folder");
            if (node != null)
            {
                string folder = node.InnerText;
                // A non-null watch_folders list, even an empty one, blocks the conversion, so
                // existing folders are never merged with the old single path.
                if (!Utilities.IsStringEmpty(folder) && settings.watch_folders == null)
                {
                    settings.watch_folders = new List<WatchFolder>();
                    settings.watch_folders.Add(new WatchFolder(folder, true));
                    new_style = true;
                }
            }

            node = doc.DocumentElement.SelectSingleNode(@"//backgroundswitchersettings/flickr_desktop_mode");
            if (node != null)
            {
                string mode = node.InnerText;
                // A Mosaic value, matched case-insensitively, only sets the flag and changes no
                // settings.
                if (!string.IsNullOrEmpty(mode) && (string.Compare(mode, "Mosaic", true, CultureInfo.InvariantCulture)) == 0)
                {
                    // no update required - just a flag here
                    new_style = true;
                }
            }

            node = doc.DocumentElement.SelectSingleNode(@"//backgroundswitchersettings/watch_desktop_mode");
            if (node != null)
            {
                string mode = node.InnerText;
                if (!string.IsNullOrEmpty(mode) && (string.Compare(mode, "Mosaic", true, CultureInfo.InvariantCulture)) == 0)
                {
                    // no update required - just a flag here
                    new_style = true;
                }
            }

            return new_style;
        }

        /// <summary>
        /// If an old switched background bitmap and a status file both exist, the bitmap is handed
        /// to BackgroundPictures.Current and Globals.CurrentPictures is rebuilt from the status
        /// file. Both old bitmaps are then deleted, unless an exception earlier in the block
        /// skipped the deletes.
        /// </summary>
        private static void UpgradeOldSwitchedBackgrounds()
        {
            // Got rid of the old SwitchedBackgrounds so that we can move to Multiple Monitors.
            // Users using a 2.0.1.9 Beta version had their last switched backgrounds remembered
            // because those betas still had the Switchedbackground.bmp files.

            try
            {
                string switchedbg = Path.Combine(Globals.ApplicationPath, @"SwitchedBackground.bmp");
                if (File.Exists(switchedbg))
                {
                    // There was a bug in ALLARIA where PolaroidMode was not save to xml in single monitor mode
                    // so the user had to set it every time they restarted as a workaround.
                    // In reality, they weren't restarting, and it was just switching from polaroid to off the next
                    // time it switched.
                    // We need to upgrade them to the correct PolaroidMode

                    // First lets verify that we HAVE a  previously switched bg
                    if (File.Exists(Globals.StatusFile))
                    {
                        // load the status xml file
                        XmlDocument doc = new XmlDocument();
                        doc.Load(Globals.StatusFile);

                        // get previous switched background
                        XmlNode node_prevbg = doc.DocumentElement.SelectSingleNode(@"//backgroundswitchersettings/last_picture");
                        // Each status element is optional. Missing ones give empty strings, and a
                        // missing or unparseable position gives scale.
                        XmlNode node_prevbg_pos = doc.DocumentElement.SelectSingleNode(@"//backgroundswitchersettings/last_picture_pos");
                        XmlNode node_prevbg_info = doc.DocumentElement.SelectSingleNode(@"//backgroundswitchersettings/current_info");
                        XmlNode node_filename = doc.DocumentElement.SelectSingleNode(@"//backgroundswitchersettings/current_picture_name");

                        string prevbg = "";
                        if (node_prevbg != null)
                        {
                            prevbg = node_prevbg.InnerText;
                        }

                        Position pos = Position.scale;
                        if (node_prevbg_pos != null)
                        {
                            pos = (Position)Utilities.TryParse(typeof(Position), node_prevbg_pos.InnerText, Position.scale);
                        }

                        string info = "";
                        if (node_prevbg_info != null)
                        {
                            info = node_prevbg_info.InnerText;
                        }

                        string filename = "";
                        if (node_filename != null)
                        {
                            filename = node_filename.InnerText;
                        }

                        // this will move the switchedbg file to TempShuffled to prepare for a switch, we only need
                        // to set the Globals.CurrentPictures array
                        BackgroundPictures.Current.Add(switchedbg, true);

                        // CurrentPictures is replaced with a one-element array that describes the
                        // previous background by location, position, info and name.
                        List<BackgroundSwitcherSettingsPicture> pics = new List<BackgroundSwitcherSettingsPicture>();
                        BackgroundSwitcherSettingsPicture pic = new BackgroundSwitcherSettingsPicture();
                        pic.Location = prevbg;
                        pic.position = pos;
                        pic.Info = info;
                        pic.Name = filename;
                        pics.Add(pic);
                        Globals.CurrentPictures = pics.ToArray();
                    }
                }

                // delete SwitchedBG and PreviousBG file either way
                Utilities.DeleteFile(Path.Combine(Globals.ApplicationPath, @"SwitchedBackground.bmp"));
                Utilities.DeleteFile(Path.Combine(Globals.ApplicationPath, @"PreviousBackground.bmp"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates one default-named picture list from the old pictures/picture elements when the
        /// settings have none. It returns true only when it did so.
        /// </summary>
        private static bool UpgradePictureList(XmlDocument doc, BackgroundSwitcherSettings settings)
        {
            try
            {
                // If the settings object already has users new picture lists, then they don't
                // need this, they upgraded properly.
                if (settings.picture_lists == null || settings.picture_lists.Count == 0)
                {
                    XmlNodeList nodeList = doc.DocumentElement.SelectNodes(@"//backgroundswitchersettings/pictures/picture");
                    if (nodeList != null && nodeList.Count > 0)
                    {
                        List<BackgroundSwitcherSettingsPicture> pictures = new List<BackgroundSwitcherSettingsPicture>();

                        foreach (XmlNode node in nodeList)
                        {
                            // Every picture element needs a position attribute. If one lacks it,
                            // the indexer yields null, the Value read throws, and the catch drops
                            // all pictures gathered so far.
                            Position pos = (Position)Utilities.TryParse(typeof(Position), node.Attributes["position"].Value, Position.scale);
                            string location = node.InnerText;

                            BackgroundSwitcherSettingsPicture pic = new BackgroundSwitcherSettingsPicture();
                            pic.position = pos;
                            pic.Location = location;
                            pictures.Add(pic);
                        }

                        // By default, the list of pictures is reset. Assign the old pictures to
                        // the first picture list.
                        PicturesList pictures_list = new PicturesList();
                        // The list name comes from resources, so it follows the display language
                        // rather than a fixed string.
                        pictures_list.Name = Resources.PictureListDefaultName;
                        pictures_list.pictures = pictures;
                        settings.picture_lists = new List<PicturesList>();
                        settings.picture_lists.Add(pictures_list);

                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Builds one FlickrProfile from the flat flickr_* elements, but only when no profiles
        /// exist and flickr_mode is present. Each element is copied only when its text is
        /// non-empty, so missing ones keep the profile's constructor defaults.
        /// </summary>
        private static bool UpgradeFlickrSettings(XmlDocument doc, BackgroundSwitcherSettings settings)
        {
            // Some 2.0.1.9 Alpha1 users complained to us because their flickr settings were 
            // lost.  Lets check to see if this is a 2.0.1.9 Alpha1, or verify it is a schema 0.
            // IF this is a schema 0 (2.0.1.9 Final) then we don't need to do any of this.
            // We made sure that nothing has been broken.

            try
            {
                // If the settings object already has users new flickr profiles, then they don't
                // need this, they upgraded properly.
                if (settings.flickr_profiles == null || settings.flickr_profiles.Count == 0)
                {
                    XmlNode node = doc.DocumentElement.SelectSingleNode(@"//backgroundswitchersettings/flickr_mode");
                    if (node != null)
                    {
                        // Exists, so we need to upgrade this 
                        string val = "";
                        FlickrProfile profile = new FlickrProfile();

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_mode");
                        if (!string.IsNullOrEmpty(val))
                        {
                            // Enum text that does not parse falls back to the third argument.
                            // Here, for example, an unknown mode becomes ASpecificDay.
                            profile.flickr_mode = (FlickrMode)Utilities.TryParse(typeof(FlickrMode), val, FlickrMode.ASpecificDay);
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_everyone_mode");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_everyone_mode = (FlickrEveryoneMode)Utilities.TryParse(typeof(FlickrEveryoneMode), val, FlickrEveryoneMode.All);
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_user_search_mode");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_user_search_mode = (FlickrUserSearchMode)Utilities.TryParse(typeof(FlickrUserSearchMode), val, FlickrUserSearchMode.All);
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_day");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_day = (FlickrDay)Utilities.TryParse(typeof(FlickrDay), val, FlickrDay.Yesterday);
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_me_search_mode");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_me_search_mode = (FlickrMeSearchMode)Utilities.TryParse(typeof(FlickrMeSearchMode), val, FlickrMeSearchMode.All);
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_everyone_tag");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_everyone_tag = val;
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_everyone_text");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_everyone_text = val;
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_user_tag");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_user_tag = val;
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_user_text");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_user_text = val;
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_user_name");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_user_name = val;
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_landscape_only");
                        if (!string.IsNullOrEmpty(val))
                        {
                            // Convert.ToBoolean and Convert.ToInt32 throw on bad text such as abc,
                            // which sends control to the catch and abandons the whole profile.
                            profile.flickr_landscape_only = Convert.ToBoolean(val, CultureInfo.InvariantCulture);
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_pictures_to_grab");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_pictures_to_grab = Convert.ToInt32(val, CultureInfo.InvariantCulture);
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_user_set_id");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_user_set_id = val;
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_user_set_title");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_user_set_title = val;
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_group_url");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_group_url = val;
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_custom_interesting_day");
                        DateTime day;
                        // The date is parsed with the invariant culture. Text that does not parse
                        // is skipped without affecting the rest of the profile.
                        if (!string.IsNullOrEmpty(val) && DateTime.TryParse(val, CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
                        {
                            profile.flickr_custom_interesting_day = day;
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_me_tag");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_me_tag = val;
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_me_set_id");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_me_set_id = val;
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_me_set_title");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_me_set_title = val;
                        }

                        val = GetInnerText(doc.DocumentElement, @"//backgroundswitchersettings/flickr_me_text");
                        if (!string.IsNullOrEmpty(val))
                        {
                            profile.flickr_me_text = val;
                        }

                        // The new list holds exactly this one profile and replaces the null or
                        // empty list tested above.
                        settings.flickr_profiles = new List<FlickrProfile>();
                        settings.flickr_profiles.Add(profile);

                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }
        
        /// <summary>
        /// Returns the empty string, not null, when the XPath matches nothing, so callers can test
        /// the result with IsNullOrEmpty.
        /// </summary>
        private static string GetInnerText(XmlNode node, string xpath)
        {
            XmlNode xpath_node = node.SelectSingleNode(xpath);
            if (xpath_node != null)
            {
                return xpath_node.InnerText;
            }

            return "";
        }

        /// <summary>
        /// bool.Parse accepts only true or false in any case. Null or other text throws, and the
        /// catch turns that into default_value.
        /// </summary>
        private static bool ParseBool(string source, bool default_value)
        {
            try
            {
                return bool.Parse(source);
            }
            catch
            {
            }

            return default_value;
        }
        #endregion
    }
}
