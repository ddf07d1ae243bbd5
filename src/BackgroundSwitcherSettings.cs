/*
 * Holds every user-editable option as public fields with defaults, plus one list per photo source,
 * and moves them to and from XML. LoadFromXml and SaveToXml call the base first. They then read or
 * write each list by hand under its own container and item element names, which must match between
 * the two methods. The copy constructor copies all public instance fields by reflection, then
 * replaces each list with a new list of per-item copies, so editing the copy leaves the source's
 * lists alone. After writing, SaveToXml renames the picture elements inside picture lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.Threading;

namespace BackgroundSwitcher
{
    public class BackgroundSwitcherSettings : XmlBase
    {
        /// <summary>
        /// Being const, this is static, so the reflection copy in the copy constructor, which asks
        /// only for instance fields, never touches it.
        /// </summary>
        const string default_language = "";

        public string language_override = default_language;
        public bool check_for_updates = true;
        public Position display_mode = Position.overscale;
        public int monitor_to_draw_on = 1;
        public bool multi_monitor_respect_auto_colour = true;
        public bool refresh_background_after_display_changes = true;
        public bool refresh_background_on_application_startup = true;
        public bool stop_if_over_remote_desktop = true;
        public bool hotkeys_enabled = true;
        public Keys next_hotkey = Keys.N;
        public Keys settings_hotkey = Keys.S;
        public Keys clear_screen_hotkey = Keys.C;
        public Keys view_current_hotkey = Keys.V;
        public Keys view_previous_hotkey = Keys.P;
        public bool auto_rotate_images = true;
        public bool calendar_on_primary_only = true;
        public CalendarDisplayMode calendar_display_mode = CalendarDisplayMode.ThisMonthBigNextTwoSmall;
        public ScreenPosition calendar_position = ScreenPosition.TopRight;
        public int schema;

        /// <summary>
        /// The copy constructor copies this reference as is, so a copy and its source share one
        /// connection settings object. The same holds for the OAuth info, the access token and the
        /// font fields, which get no per-item copy.
        /// </summary>
        public BackgroundSwitcherConnectionSettings web_connection = new BackgroundSwitcherConnectionSettings();

        public int smallest_dimension_must_be_wider_than = 400;
        public int idle_time_in_seconds = 15;
        public MultiMonitorMode multi_monitor_mode;
        public int desktop_colour;
        public bool make_desktop_icon_text_transparent = true;
        public int minutes_between_icon_text_transparent_repaint = 2;
        public bool switch_at_midnight;
        public bool switch_even_if_screensaver_is_active;
        public bool disable_popup_messages;
        public bool draw_calendar;
        public bool calendar_one_letter_day_header;
        public int seconds_to_wait_before_starting_switching = 60;
        public bool use_external_web_connection_file;
        public bool only_switch_when_idle;
        public bool wait_before_starting_switching;
        public bool auto_start_switch_and_exit;
        public bool switch_on_startup;
        /// <summary>
        /// One of the lists the copy constructor rebuilds. Strings are immutable, so copying the
        /// entries into a new list is already a full copy.
        /// </summary>
        public List<string> programs_to_stop_switching_for = new List<string>();
        public int downloaded_picture_thumbnail_threads = 3;
        public PictureOrientation picture_orientation;
        public ImageFilter post_process_effect;
        public bool snapshot_scrapbook_supress_captions;
        public bool snapshot_postcard_captions;
        public string snapshot_specific_background;
        public bool run_on_startup = true;
        public bool show_picture_info = true;
        public ScreenPosition picture_info_position = ScreenPosition.TopRight;
        public int snapshot_pixels_to_add_to_min_distance_apart;
        public bool log_all_popup_messages;
        public bool recount_monitors_every_time;
        public bool force_leftmost_monitor_to_zero_zero;
        public bool auto_choose_snapshot_border_colour;
        public bool stop_switching_when_running_on_battery;
        public bool set_background_to_none_before_switching;
        public int download_thumbnail_concurrent_threads = 4;
        public bool smart_size_centre_single_screen_images;
        public bool use_no_draw_zones;
        public bool check_if_parent_folders_are_hidden;
        public bool refresh_if_time_changes;
        public SnapshotScrapbookBackgroundMode snapshot_scrapbook_background_mode = SnapshotScrapbookBackgroundMode.Random;
        public double snapshot_postcard_max_overage = 1.5;
        public bool set_logon_background;
        public bool hard_wire_security_protocols;
        public ImageFilter snapshot_background_effect = ImageFilter.Grayscale;
        public bool draw_calendar_background;
        public int snapshot_photo_size = 250;
        public bool exclude_scale_from_random_display_mode;
        public bool exclude_overscale_from_random_display_mode;
        public bool exclude_fourpicmontage_from_random_display_mode;
        public bool exclude_collage_from_random_display_mode;
        public bool exclude_polaroidpile_from_random_display_mode;
        public bool exclude_postcardpile_from_random_display_mode;
        public bool exclude_thumbnail_mosaic_from_random_display_mode;
        public bool snapshot_rotate = true;
        public Position snapshot_background_mode = Position.overscale;
        public bool run_command_after_switching;
        public bool watch_ignore_folders_active;
        public bool watch_use_regex_exclusion;
        public string watch_regex_exclusion_expression;
        public FolderTitle watch_folder_title;
        public int collage_tile_width = 600;
        public int collage_border = 8;
        public Position default_desktop_display_mode = Position.tile;
        public int thumbnail_mosaic_size = 80;
        public AlreadyRunningBehaviour already_running_behaviour = AlreadyRunningBehaviour.AskToShowSettings;
        public bool gdiplus_workaround = true;
        public bool auto_background_colour = true;
        public bool all_stop_when_paused = true;
        public bool show_tray_icon = true;
        public bool desktop_transition = true;
        public int desktop_transition_timeout_in_seconds = 20;
        public int smart_size_centre_threshold_percentage = 30;
        public bool dont_let_centred_images_overflow_the_screen = true;
        public bool show_taken_date_when_available = true;
        public SwitchingInterval switching_interval = SwitchingInterval.Hours1;
        public bool flickr_big_is_best;
        public bool flickr_ignore_certain_tags;
        public string flickr_tags_to_ignore;
        public bool flickr_ignore_untagged;
        public bool flickr_sort_sets_alphabetically;
        public bool rss_when_unsure_pick_first_image_in_feed;
        public List<NoDrawZone> no_draw_zones = new List<NoDrawZone>();
        public string vladstudio_keycode;
        public bool vladstudio_premium;
        public bool vladstudio_pass_primary_monitor_resolution_to_api;
        public bool google_fall_back_to_file_name_for_title;
        public float transition_increment = 0.03f;
        public int transition_interval = 40;
        public bool show_edit_boxes_on_folder_browsers = true;
        public bool refresh_with_transition_on_win7_and_above = true;
        /// <summary>
        /// The initializers create each font for every new instance, including one made by the copy
        /// constructor. There the font is then overwritten by the source's font object, so both
        /// instances share it.
        /// </summary>
        public Font picture_info_font = ImageUtilities.GenericFontForImage(14.0f, FontStyle.Regular);
        public Font calendar_font = ImageUtilities.GenericFontForImage(14.0f, FontStyle.Regular);
        public Font polaroid_font = ImageUtilities.GenericFontForImage(System.Drawing.FontFamily.GenericMonospace, 14.0f, FontStyle.Regular);
        public Font postcard_font = ImageUtilities.GenericFontForImage(14.0f, FontStyle.Regular);
        public int logon_background_jpg_compression = 50;
        public Position logon_background_display_mode = Position.overscale;
        public string never_show_again_alternate_folder = "";
        public Position four_pic_montage_display_mode = Position.overscale;
        public bool use_high_dpi_tray_icon = true;
        public bool sort_folders_in_the_settings = true;
        public bool exclude_invert_from_random_effects = true;
        public int dng_brightness = 20;
        public int dng_contrast = 40;
        public string application_to_run_after_switching = "";
        public string arguments_for_run_after_switching = "";
        public int photo_list_cache_timeout_in_minutes = 120;
        public int photo_cache_timeout_in_hours = 120;

        /// <summary>
        /// picture_lists and watch_folders are written with the Append overload that takes no item
        /// element name. Loading expects their items to be named PicturesList and folder
        /// respectively.
        /// </summary>
        public List<PicturesList> picture_lists = new List<PicturesList>();
        public List<WatchFolder> watch_folders = new List<WatchFolder>();
        public int watch_mosaic_generator_thumbnail_concurrent_threads = 4;
        public int watch_max_montage_photo_size = 900;
        public List<string> watch_folders_to_ignore = new List<string>();
        public bool watch_traverse_subdirectories = true;
        public int watch_cache_folder_picture_count_threshold = 1000;
        public bool include_local_webshots_pictures = true;
        public FlickrOAuthInfo flickr_oauth_info = new FlickrOAuthInfo();
        public List<FlickrProfile> flickr_profiles = new List<FlickrProfile>();
        public int flickr_days_between_download_folder_cleanups = 7;
        public int flickr_max_photos_per_call = 5000;
        public bool flickr_choose_photos_from_all_active_photo_sets = true;
        public bool flickr_cache_user_lookups = true;
        public FlickrSort flickr_sort_mode = FlickrSort.Interestingness;
        public List<SmugMugPhotoSet> smugmug_photo_sets = new List<SmugMugPhotoSet>();
        public SmugMugOAuthInfo smugmug_auth_info = new SmugMugOAuthInfo();


        public List<DropboxSet> dropbox_photo_sets = new List<DropboxSet>();
        public List<RSSFeedSet> rss_feeds = new List<RSSFeedSet>();
        public int rss_this_dimension_is_big_enough = 1200;
        public List<VladPictureSet> vladstudio_sets = new List<VladPictureSet>();
        public List<PixabayPhotoSet> pixabay_photo_sets = new List<PixabayPhotoSet>();
        public LastFmAccessToken lastfm_access_token = new LastFmAccessToken();
        public List<LastFmPhotoSet> lastfm_photo_sets = new List<LastFmPhotoSet>();
        public List<UnsplashPhotoSet> unsplash_photo_sets = new List<UnsplashPhotoSet>();
        public List<OneDriveSet> onedrive_photo_sets = new List<OneDriveSet>();
        public List<GoogleSet> google_photo_sets = new List<GoogleSet>();
        public int google_year_ago_offset_days = 7;
        public List<WallhavenSet> wallhaven_photo_sets = new List<WallhavenSet>();
        public string wallhaven_api_key;
        public List<PexelsPhotoSet> pexels_photo_sets = new List<PexelsPhotoSet>();

        /// <summary>
        /// Read only by the sources of older versions, which nothing registers (Facebook, 500px,
        /// Instagram). Properties, so they are neither written to the file nor shown as settings.
        /// </summary>
        public FacebookAccessToken facebook_access_token { get; set; } = new FacebookAccessToken();
        /// <summary>
        /// These are properties, so the reflection copy in the copy constructor, which reads only
        /// fields, skips them. A copy gets fresh values from these initializers, not the source's
        /// values.
        /// </summary>
        public List<FacebookPhotoSet> facebook_photo_sets { get; set; } = new List<FacebookPhotoSet>();
        public bool fivehundredpx_order_by_votes { get; set; }
        public List<FiveHundredPxPhotoSet> fivehundredpx_photo_sets { get; set; } = new List<FiveHundredPxPhotoSet>();
        public InstagramAccessToken instagram_access_token { get; set; } = new InstagramAccessToken();
        public List<InstagramSet> instagram_sets { get; set; } = new List<InstagramSet>();

        /// <summary>
        /// A fixed static value. The instance field schema is a separate value that this class
        /// never assigns, apart from the reflection copy.
        /// </summary>
        public static int CurrentSchemaVersion
        {
            get
            {
                return 50;
            }
        }

        /// <summary>
        /// Apart from the field initializers, this only adjusts hotkeys_enabled from the current
        /// thread's UI language. The copy constructor does not run this code; it copies
        /// hotkeys_enabled from its source instead.
        /// </summary>
        public BackgroundSwitcherSettings()
        {
            try
            {
                // Takes the two-letter ISO name of the UI culture, lower-cased with the invariant
                // culture so casing rules of the current culture do not matter. Example: pl-PL
                // gives pl, which matches below and turns hotkeys off; en-GB gives en and leaves
                // the default of true.
                string language = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower(System.Globalization.CultureInfo.InvariantCulture);

                // some languages we automatically turn off key presses for because of wanting to launch
                // internet explorer when holding down a key producing accented characters
                if (string.Compare(language, "pl", true, System.Globalization.CultureInfo.InvariantCulture) == 0 ||
                    string.Compare(language, "hu", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    this.hotkeys_enabled = false;
                }
            }
            catch
            {
                // not important if this fails
            }
        }

        /// <summary>
        /// Builds a copy of rhs in two passes: a shallow reflection copy of every public instance
        /// field, then replacement of each list below. Field initializers still run first, so every
        /// field starts at its default before being overwritten. rhs must not be null, because
        /// GetValue on a null target throws.
        /// </summary>
        public BackgroundSwitcherSettings(BackgroundSwitcherSettings rhs)
        {
            // GetFields with these flags also returns public instance fields inherited from the
            // base class, and leaves out properties and static members.
            System.Reflection.FieldInfo[] info_array = GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            foreach (System.Reflection.FieldInfo info in info_array)
            {
                // After this loop every list field points at rhs's own list object. The blocks
                // below replace those references so that adding or removing items in the copy
                // leaves rhs untouched.
                info.SetValue(this, info.GetValue(rhs));
            }

            // deep copy of picture sets
            if (rhs.picture_lists != null)
            {
                // If rhs.picture_lists is null, this block is skipped and the field keeps the null
                // from the reflection copy; the same holds for every list below. Each item goes
                // through its own copy constructor, so how deep the item copy goes depends on that
                // constructor.
                this.picture_lists = new List<PicturesList>();
                foreach (PicturesList list in rhs.picture_lists)
                {
                    PicturesList new_list = new PicturesList(list);
                    this.picture_lists.Add(new_list);
                }
            }

            // deep copy of watch folders
            if (rhs.watch_folders != null)
            {
                this.watch_folders = new List<WatchFolder>();
                foreach (WatchFolder folder in rhs.watch_folders)
                {
                    // Folders, feeds and sets follow the same pattern as the picture lists: a new
                    // list filled through each item type's copy constructor.
                    this.watch_folders.Add(new WatchFolder(folder));
                }
            }

            // deep copy of rss feeds
            if (rhs.rss_feeds != null)
            {
                this.rss_feeds = new List<RSSFeedSet>();
                foreach (RSSFeedSet feed in rhs.rss_feeds)
                {
                    this.rss_feeds.Add(new RSSFeedSet(feed));
                }
            }

            // deep copy of vladstudio sets
            if (rhs.vladstudio_sets != null)
            {
                this.vladstudio_sets = new List<VladPictureSet>();
                foreach (VladPictureSet set in rhs.vladstudio_sets)
                {
                    this.vladstudio_sets.Add(new VladPictureSet(set));
                }
            }

            // deep copy of programs_to_stop_switching_for
            if (rhs.programs_to_stop_switching_for != null)
            {
                this.programs_to_stop_switching_for = new List<string>();
                foreach (string str in rhs.programs_to_stop_switching_for)
                {
                    this.programs_to_stop_switching_for.Add(str);
                }
            }

            if (rhs.watch_folders_to_ignore != null)
            {
                this.watch_folders_to_ignore = new List<string>();
                // AddRange gives the same result as the loop above: a new list holding the same
                // immutable strings.
                this.watch_folders_to_ignore.AddRange(rhs.watch_folders_to_ignore);
            }

            if (rhs.flickr_profiles != null)
            {
                this.flickr_profiles = new List<FlickrProfile>();
                foreach (FlickrProfile profile in rhs.flickr_profiles)
                {
                    FlickrProfile new_profile = new FlickrProfile(profile);
                    this.flickr_profiles.Add(new_profile);
                }
            }

            if (rhs.smugmug_photo_sets != null)
            {
                this.smugmug_photo_sets = new List<SmugMugPhotoSet>();
                foreach (SmugMugPhotoSet set in rhs.smugmug_photo_sets)
                {
                    SmugMugPhotoSet new_set = new SmugMugPhotoSet(set);
                    this.smugmug_photo_sets.Add(new_set);
                }
            }

            if (rhs.pixabay_photo_sets != null)
            {
                this.pixabay_photo_sets = new List<PixabayPhotoSet>();
                foreach (PixabayPhotoSet set in rhs.pixabay_photo_sets)
                {
                    PixabayPhotoSet new_set = new PixabayPhotoSet(set);
                    this.pixabay_photo_sets.Add(new_set);
                }
            }

            if (rhs.lastfm_photo_sets != null)
            {
                this.lastfm_photo_sets = new List<LastFmPhotoSet>();
                foreach (LastFmPhotoSet set in rhs.lastfm_photo_sets)
                {
                    LastFmPhotoSet new_set = new LastFmPhotoSet(set);
                    this.lastfm_photo_sets.Add(new_set);
                }
            }

            if (rhs.dropbox_photo_sets != null)
            {
                this.dropbox_photo_sets = new List<DropboxSet>();
                foreach (DropboxSet set in rhs.dropbox_photo_sets)
                {
                    DropboxSet new_set = new DropboxSet(set);
                    this.dropbox_photo_sets.Add(new_set);
                }
            }

            if (rhs.unsplash_photo_sets != null)
            {
                this.unsplash_photo_sets = new List<UnsplashPhotoSet>();
                foreach (UnsplashPhotoSet set in rhs.unsplash_photo_sets)
                {
                    UnsplashPhotoSet new_set = new UnsplashPhotoSet(set);
                    this.unsplash_photo_sets.Add(new_set);
                }
            }

            if (rhs.onedrive_photo_sets != null)
            {
                this.onedrive_photo_sets = new List<OneDriveSet>();
                foreach (OneDriveSet set in rhs.onedrive_photo_sets)
                {
                    OneDriveSet new_set = new OneDriveSet(set);
                    this.onedrive_photo_sets.Add(new_set);
                }
            }

            if (rhs.google_photo_sets != null)
            {
                this.google_photo_sets = new List<GoogleSet>();
                foreach (GoogleSet set in rhs.google_photo_sets)
                {
                    GoogleSet new_set = new GoogleSet(set);
                    this.google_photo_sets.Add(new_set);
                }
            }

            if (rhs.wallhaven_photo_sets != null)
            {
                this.wallhaven_photo_sets = new List<WallhavenSet>();
                foreach (WallhavenSet set in rhs.wallhaven_photo_sets)
                {
                    WallhavenSet new_set = new WallhavenSet(set);
                    this.wallhaven_photo_sets.Add(new_set);
                }
            }

            if (rhs.pexels_photo_sets != null)
            {
                this.pexels_photo_sets = new List<PexelsPhotoSet>();
                foreach (PexelsPhotoSet set in rhs.pexels_photo_sets)
                {
                    PexelsPhotoSet new_set = new PexelsPhotoSet(set);
                    this.pexels_photo_sets.Add(new_set);
                }
            }

           // This is the last list rebuilt. With it, each of the seventeen List fields declared
           // above is copied per item, while non-list reference fields stay shared.
           if (rhs.no_draw_zones != null)
            {
                this.no_draw_zones = new List<NoDrawZone>();
                foreach (NoDrawZone zone in rhs.no_draw_zones)
                {
                    NoDrawZone new_zone = new NoDrawZone(zone);
                    this.no_draw_zones.Add(new_zone);
                }
            }
        }

        /// <summary>
        /// Calls the base load first, then reads each list from its container element and replaces
        /// whatever the field held before. Each item element name here must match what SaveToXml
        /// writes, for example no_draw_zones items named NoDrawZone. watch_folders items are read
        /// as folder and rss_feeds items as url.
        /// </summary>
        public override void LoadFromXml(XmlNode node)
        {
            base.LoadFromXml(node);

            this.programs_to_stop_switching_for = LoadListOfStringsFromXML(node, "programs_to_stop_switching_for", "string");
            this.watch_folders_to_ignore = LoadListOfStringsFromXML(node, "watch_folders_to_ignore", "string");
            this.watch_folders = LoadListFromXML<WatchFolder>(node, "watch_folders", "folder");
            this.picture_lists = LoadListFromXML<PicturesList>(node, "picture_lists", "PicturesList");
            this.flickr_profiles = LoadListFromXML<FlickrProfile>(node, "flickr_profiles", "FlickrProfile");
            this.smugmug_photo_sets = LoadListFromXML<SmugMugPhotoSet>(node, "smugmug_photo_sets", "SmugMugPhotoSet");
            this.pixabay_photo_sets = LoadListFromXML<PixabayPhotoSet>(node, "pixabay_photo_sets", "PixabayPhotoSet");
            this.lastfm_photo_sets = LoadListFromXML<LastFmPhotoSet>(node, "lastfm_photo_sets", "LastFmPhotoSet");
            this.dropbox_photo_sets = LoadListFromXML<DropboxSet>(node, "dropbox_photo_sets", "DropboxSet");
            this.rss_feeds = LoadListFromXML<RSSFeedSet>(node, "rss_feeds", "url");
            // The only list filtered through GetWithoutDuplicates after loading. Neither the copy
            // constructor nor SaveToXml applies such a step.
            this.vladstudio_sets = LoadListFromXML<VladPictureSet>(node, "vladstudio_sets", "VladPictureSet").GetWithoutDuplicates();
            this.no_draw_zones = LoadListFromXML<NoDrawZone>(node, "no_draw_zones", "NoDrawZone");
            this.unsplash_photo_sets = LoadListFromXML<UnsplashPhotoSet>(node, "unsplash_photo_sets", "UnsplashPhotoSet");
            this.onedrive_photo_sets = LoadListFromXML<OneDriveSet>(node, "onedrive_photo_sets", "OneDriveSet");
            this.google_photo_sets = LoadListFromXML<GoogleSet>(node, "google_photo_sets", "GoogleSet");
            this.wallhaven_photo_sets = LoadListFromXML<WallhavenSet>(node, "wallhaven_photo_sets", "WallhavenSet");
            this.pexels_photo_sets = LoadListFromXML<PexelsPhotoSet>(node, "pexels_photo_sets", "PexelsPhotoSet");
        }

        /// <summary>
        /// Calls the base save first, then appends each list under its own container element, and
        /// last rewrites the picture entries inside picture lists. Every list must be non-null
        /// here, since ToArray is called on each.
        /// </summary>
        public override void SaveToXml(XmlDocument doc, XmlNode root_node)
        {
            base.SaveToXml(doc, root_node);

            // Each item of the plain string lists is written as string, the same item name that
            // loading uses.
            XmlBase.Append(doc, root_node, "programs_to_stop_switching_for", "string", this.programs_to_stop_switching_for.ToArray());
            XmlBase.Append(doc, root_node, "watch_folders_to_ignore", "string", this.watch_folders_to_ignore.ToArray());
            XmlBase.Append(doc, root_node, "picture_lists", this.picture_lists.ToArray());
            XmlBase.Append(doc, root_node, "watch_folders", this.watch_folders.ToArray());
            // Most set lists use the overload with an explicit item name and a true flag.
            // picture_lists, watch_folders and rss_feeds use the shorter overload.
            XmlBase.Append(doc, root_node, "flickr_profiles", "FlickrProfile", true, this.flickr_profiles.ToArray());
            XmlBase.Append(doc, root_node, "smugmug_photo_sets", "SmugMugPhotoSet", true, this.smugmug_photo_sets.ToArray());
            XmlBase.Append(doc, root_node, "pixabay_photo_sets", "PixabayPhotoSet", true, this.pixabay_photo_sets.ToArray());
            XmlBase.Append(doc, root_node, "lastfm_photo_sets", "LastFmPhotoSet", true, this.lastfm_photo_sets.ToArray());
            XmlBase.Append(doc, root_node, "dropbox_photo_sets", "DropboxSet", true, this.dropbox_photo_sets.ToArray());
            XmlBase.Append(doc, root_node, "rss_feeds", this.rss_feeds.ToArray());
            XmlBase.Append(doc, root_node, "vladstudio_sets", "VladPictureSet", true, this.vladstudio_sets.ToArray());
            XmlBase.Append(doc, root_node, "no_draw_zones", "NoDrawZone", true, this.no_draw_zones.ToArray());
            XmlBase.Append(doc, root_node, "unsplash_photo_sets", "UnsplashPhotoSet", true, this.unsplash_photo_sets.ToArray());
            XmlBase.Append(doc, root_node, "onedrive_photo_sets", "OneDriveSet", true, this.onedrive_photo_sets.ToArray());
            XmlBase.Append(doc, root_node, "google_photo_sets", "GoogleSet", true, this.google_photo_sets.ToArray());
            XmlBase.Append(doc, root_node, "wallhaven_photo_sets", "WallhavenSet", true, this.wallhaven_photo_sets.ToArray());
            XmlBase.Append(doc, root_node, "pexels_photo_sets", "PexelsPhotoSet", true, this.pexels_photo_sets.ToArray());

            // This must run after picture_lists is written, because it edits that output. Each
            // BackgroundSwitcherSettingsPicture element under picture_lists/PicturesList/pictures
            // is swapped for a picture element with the same attributes and text. Example: such an
            // element with position=scale and text pics\a.jpg becomes a picture element with
            // position=scale and text pics\a.jpg. ToList takes all matches up front, so no node is
            // replaced while the query is still being walked. Picture elements outside this path
            // keep the long name.
            foreach (XmlNode src_node in root_node.SelectNodes("picture_lists/PicturesList/pictures/BackgroundSwitcherSettingsPicture").Cast<XmlNode>().ToList())
            {
                XmlNode new_node = doc.CreateNode(XmlNodeType.Element, "picture", string.Empty);
                foreach (XmlAttribute attribute in src_node.Attributes)
                {
                    // Each attribute is cloned so the new element gets its own attribute objects
                    // rather than those of src_node.
                    new_node.Attributes.Append(attribute.Clone() as XmlAttribute);
                }
                // The inner text carries the picture location, which
                // BackgroundSwitcherSettingsPicture writes as element text.
                new_node.InnerText = src_node.InnerText;
                // Replaces the node in place, so the new element keeps the old one's position
                // among its siblings.
                src_node.ParentNode.ReplaceChild(new_node, src_node);
            }
        }
    }
}
