/*
 * Keeps state the application records for itself and moves it to and from XML. This covers the
 * pause flag, switch and update-check times, dialog sizes and the current and previous pictures.
 * The base load and save run first; the two picture arrays and the settings dialog size are then
 * handled by hand.
 */
using System;
using System.Linq;
using System.Xml;
using System.Drawing;

namespace BackgroundSwitcher
{
    // BackgroundSwitcherStatus - things which are set by the app and shouldn't be changed by the user via
    // settings.xml are kept in here
    public class BackgroundSwitcherStatus : XmlBase
    {
        public bool paused;
        public DateTime last_switch = Globals.DefaultDate;
        public bool new_version_available;
        public DateTime last_checked_for_update = Globals.DefaultDate;
        public int BackgroundSelectorDialog_W;
        public int BackgroundSelectorDialog_H;
        public int ThumbnailSelectorDialog_W;
        public int ThumbnailSelectorDialog_H;
        public int PictureBrowserDialog_W;
        public int PictureBrowserDialog_H;
        /// <summary>
        /// Marked ExcludeFromXml, and handled by hand in LoadFromXml and SaveToXml as separate
        /// Width and Height values.
        /// </summary>
        [ExcludeFromXml]
        public Size SettingsDialogSize;
        public BackgroundSwitcherMode mode;
        public ImageFilter filter;
        /// <summary>
        /// Both arrays start empty rather than null, so SaveToXml can write them before any load.
        /// Loading replaces them with new arrays.
        /// </summary>
        public BackgroundSwitcherSettingsPicture[] current_pictures = new BackgroundSwitcherSettingsPicture[0];
        public BackgroundSwitcherSettingsPicture[] previous_pictures = new BackgroundSwitcherSettingsPicture[0];
        public DateTime calendar_last_drawn = DateTime.MinValue;
        public DateTime flickr_user_cache_last_cleared = DateTime.MinValue;
        public DateTime last_cleaned_download_folder = Globals.DefaultDate;
        public string ip_address;
        public DateTime ip_last_checked = DateTime.MinValue;

        public override void LoadFromXml(XmlNode node)
        {
            base.LoadFromXml(node);

            this.current_pictures = LoadListFromXML<BackgroundSwitcherSettingsPicture>(node, "current_pictures", "BackgroundSwitcherSettingsPicture").ToArray();
            this.previous_pictures = LoadListFromXML<BackgroundSwitcherSettingsPicture>(node, "previous_pictures", "BackgroundSwitcherSettingsPicture").ToArray();
            // A missing Width or Height reads as 0, so a file without this element yields a 0 by 0
            // size.
            this.SettingsDialogSize = new Size(GetInnerValue<int>(node, "SettingsDialogSize/Width", 0), GetInnerValue<int>(node, "SettingsDialogSize/Height", 0));
        }

        public override void SaveToXml(XmlDocument doc, XmlNode root_node)
        {
            base.SaveToXml(doc, root_node);

            XmlBase.Append(doc, root_node, "current_pictures", this.current_pictures);
            XmlBase.Append(doc, root_node, "previous_pictures", this.previous_pictures);
            // Both numbers are formatted with the invariant culture, so the text is the same on
            // any locale and parses back as an int.
            XmlBase.Append(doc, root_node, "SettingsDialogSize", new Pair<string, string>("Width", this.SettingsDialogSize.Width.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                                                               new Pair<string, string>("Height", this.SettingsDialogSize.Height.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
