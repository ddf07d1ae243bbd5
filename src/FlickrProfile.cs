/*
 * Holds one Flickr source's settings as public fields, grouped by which branch of flickr_mode
 * reads them. The copy constructor duplicates every field. ToString turns the active branch into a
 * line of text for a profile list. It first switches on flickr_mode, then on that branch's own
 * search mode, and fills localized resource formats through Format with the current culture. A
 * fresh profile shows the yesterday text, because flickr_mode starts at ASpecificDay and
 * flickr_day at Yesterday.
 */
using System;
using System.Globalization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// One Flickr source the user set up. flickr_mode picks whose photos are used, and the search
    /// mode of that branch picks which of the other fields matter. A new profile asks for
    /// yesterday's interesting photos, which needs no sign-in.
    /// </summary>
    public class FlickrProfile : XmlBase
    {
        public bool Enabled = true;
        public FlickrMode flickr_mode = FlickrMode.ASpecificDay;
        /// <summary>
        /// ToString puts this count into the count-taking texts only. The set, gallery, collection,
        /// contacts, group and day branches leave it out.
        /// </summary>
        public int flickr_pictures_to_grab = 100;
        /// <summary>
        /// Only the tag branches of ToString read this. All picks the all-of-the-tags text, and any
        /// other value picks the any-of-the-tags text.
        /// </summary>
        public FlickrTagMode flickr_tag_mode = FlickrTagMode.Any;
        public bool flickr_landscape_only;

        // Everyone's photos
        public FlickrEveryoneMode flickr_everyone_mode = FlickrEveryoneMode.All;
        public string flickr_everyone_tag = string.Empty;
        public string flickr_everyone_text = string.Empty;

        // Another user's photos
        public FlickrUserSearchMode flickr_user_search_mode = FlickrUserSearchMode.All;
        public string flickr_user_name = string.Empty;
        public string flickr_user_tag = string.Empty;
        public string flickr_user_text = string.Empty;
        public string flickr_user_set_id = string.Empty;
        public string flickr_user_set_title = string.Empty;
        public string flickr_user_gallery_id = string.Empty;
        public string flickr_user_collection_id = string.Empty;

        // The signed-in user's own photos
        public FlickrMeSearchMode flickr_me_search_mode = FlickrMeSearchMode.All;
        public string flickr_me_tag = string.Empty;
        public string flickr_me_text = string.Empty;
        public string flickr_me_set_id = string.Empty;
        public string flickr_me_set_title = string.Empty;
        public string flickr_me_gallery_id = string.Empty;
        public string flickr_me_collection_id = string.Empty;

        // A group's pool, and interesting photos of a day
        public string flickr_group_url = string.Empty;
        public FlickrDay flickr_day = FlickrDay.Yesterday;
        /// <summary>
        /// Computed separately for each new instance as midnight of the day before, by the local
        /// clock. ToString shows it only when flickr_day is Custom.
        /// </summary>
        public DateTime flickr_custom_interesting_day = DateTime.Today.AddDays(-1);

        /// <summary>
        /// Must be declared because the copy constructor exists; without it C# would supply no
        /// parameterless constructor. It keeps every field initializer's default.
        /// </summary>
        public FlickrProfile()
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public FlickrProfile(FlickrProfile rhs)
        {
            // Copies field by field. Every field is a string, enum, int, bool or DateTime, so the
            // two profiles share nothing that an edit to one could change in the other. A field
            // added to the class must be copied here too, or copies get its default. A null rhs
            // throws NullReferenceException on this first line.
            Enabled = rhs.Enabled;
            flickr_mode = rhs.flickr_mode;
            flickr_pictures_to_grab = rhs.flickr_pictures_to_grab;
            flickr_tag_mode = rhs.flickr_tag_mode;
            flickr_landscape_only = rhs.flickr_landscape_only;
            flickr_everyone_mode = rhs.flickr_everyone_mode;
            flickr_everyone_tag = rhs.flickr_everyone_tag;
            flickr_everyone_text = rhs.flickr_everyone_text;
            flickr_user_search_mode = rhs.flickr_user_search_mode;
            flickr_user_name = rhs.flickr_user_name;
            flickr_user_tag = rhs.flickr_user_tag;
            flickr_user_text = rhs.flickr_user_text;
            flickr_user_set_id = rhs.flickr_user_set_id;
            flickr_user_set_title = rhs.flickr_user_set_title;
            flickr_user_gallery_id = rhs.flickr_user_gallery_id;
            flickr_user_collection_id = rhs.flickr_user_collection_id;
            flickr_me_search_mode = rhs.flickr_me_search_mode;
            flickr_me_tag = rhs.flickr_me_tag;
            flickr_me_text = rhs.flickr_me_text;
            flickr_me_set_id = rhs.flickr_me_set_id;
            flickr_me_set_title = rhs.flickr_me_set_title;
            flickr_me_gallery_id = rhs.flickr_me_gallery_id;
            flickr_me_collection_id = rhs.flickr_me_collection_id;
            flickr_group_url = rhs.flickr_group_url;
            flickr_day = rhs.flickr_day;
            flickr_custom_interesting_day = rhs.flickr_custom_interesting_day;
        }

        /// <summary>
        /// The text a profile list shows: what is searched, with the photo count where the search
        /// takes one. A set is named by its title when known, else by its id.
        /// </summary>
        public override string ToString()
        {
            // Worked out once, because the tag branches of Everyone, User and Mine all choose
            // between the all and any texts the same way.
            bool all_tags = (flickr_tag_mode == FlickrTagMode.All);
            int count = flickr_pictures_to_grab;
            switch (flickr_mode)
            {
                case FlickrMode.Everyone:
                    switch (flickr_everyone_mode)
                    {
                        case FlickrEveryoneMode.Tag:
                            // The count goes in as the first argument and the tag text as the
                            // second. For example, count 100 with all_tags true fills the
                            // all-of-the-tags format with 100 and flickr_everyone_tag.
                            return Format(all_tags ? Resources.TopXPhotosWithAllOfTheTagsY : Resources.TopXPhotosWithAnyOfTheTagsY, count, flickr_everyone_tag);
                        case FlickrEveryoneMode.Text:
                            return Format(Resources.TopXPhotosWithTheTextY, count, flickr_everyone_text);
                        // Covers All and any value not listed. These texts take no count.
                        default:
                            return Resources.FlickrModeEveryone;
                    }

                case FlickrMode.User:
                    switch (flickr_user_search_mode)
                    {
                        case FlickrUserSearchMode.Tag:
                            return Format(all_tags ? Resources.TopXPhotosFromYWithAllOfTheTagsZ : Resources.TopXPhotosFromYWithAnyOfTheTagsZ, count, flickr_user_name, flickr_user_tag);
                        case FlickrUserSearchMode.Text:
                            // Built from two formats joined by a single space, with the user text
                            // in the second.
                            return Format(Resources.TopXPhotosFromY, count, flickr_user_name) + " " + Format(Resources.WithTheTextX, flickr_user_text);
                        case FlickrUserSearchMode.Set:
                            // The title is shown when it is set. With an empty title the stored
                            // set id appears in its place.
                            return Format(Resources.PhotosFromXInTheAlbumY, flickr_user_name, Utilities.IsStringEmpty(flickr_user_set_title) ? flickr_user_set_id : flickr_user_set_title);
                        case FlickrUserSearchMode.Favourites:
                            return Format(Resources.TopXFavouritePhotosFromY, count, flickr_user_name);
                        case FlickrUserSearchMode.Gallery:
                            // Gallery and collection lines show the raw id after the user name and
                            // a dash, with no photo count.
                            return flickr_user_name + " - " + Format(Resources.InTheGalleryX, flickr_user_gallery_id);
                        case FlickrUserSearchMode.Collection:
                            return flickr_user_name + " - " + Format(Resources.InTheCollectionX, flickr_user_collection_id);
                        default:
                            // Covers All and any unlisted user search mode: the top count photos
                            // of the named user.
                            return Format(Resources.TopXPhotosFromY, count, flickr_user_name);
                    }

                case FlickrMode.Group:
                    // Shows the group URL exactly as the user entered it.
                    return Format(Resources.TheGroupX, flickr_group_url);

                case FlickrMode.ASpecificDay:
                    switch (flickr_day)
                    {
                        case FlickrDay.Today:
                            return Resources.FlickrToday;
                        case FlickrDay.LastSevenDays:
                            return Resources.FlickrLast7Days;
                        case FlickrDay.Custom:
                            // Uses the short date pattern of the current culture, so the text
                            // differs between locales.
                            return Resources.FlickrCustomDay + " " + flickr_custom_interesting_day.ToString("d", CultureInfo.CurrentCulture);
                        default:
                            // Yesterday and any unlisted day value both show the yesterday text.
                            return Resources.FlickrYesterday;
                    }

                case FlickrMode.Mine:
                    switch (flickr_me_search_mode)
                    {
                        case FlickrMeSearchMode.Tag:
                            return Format(all_tags ? Resources.TopXOfMyPhotosWithAllOfTheTagsY : Resources.TopXOfMyPhotosWithAnyOfTheTagsY, count, flickr_me_tag);
                        case FlickrMeSearchMode.Text:
                            // Same two-part build as the user Text branch, without a user name.
                            return Format(Resources.TopXOfMyPhotos, count) + " " + Format(Resources.WithTheTextX, flickr_me_text);
                        case FlickrMeSearchMode.Set:
                            return Format(Resources.PhotosInMyAlbumX, Utilities.IsStringEmpty(flickr_me_set_title) ? flickr_me_set_id : flickr_me_set_title);
                        case FlickrMeSearchMode.Favourites:
                            return Format(Resources.TopXOfMyFavouritePhotos, count);
                        // Both contacts texts are fixed strings with no count or name.
                        case FlickrMeSearchMode.Contacts:
                            return Resources.AllPhotosFromMyContacts;
                        case FlickrMeSearchMode.ContactsPublicPhotos:
                            return Resources.PublicPhotosFromMyContacts;
                        case FlickrMeSearchMode.Gallery:
                            return Format(Resources.InTheGalleryX, flickr_me_gallery_id);
                        case FlickrMeSearchMode.Collection:
                            return Format(Resources.InTheCollectionX, flickr_me_collection_id);
                        default:
                            return Format(Resources.TopXOfMyPhotos, count);
                    }
            }

            // Reached only when flickr_mode is none of the five handled modes.
            return Resources.Unknown;
        }

        /// <summary>
        /// Every formatted text goes through here, so numbers and arguments are formatted for the
        /// user's current culture.
        /// </summary>
        private static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }
}
