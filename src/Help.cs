namespace BackgroundSwitcher
{
    /// <summary>
    /// Help topics: each is a page name that Globals.ShowHelpTopic puts after URLsAndKeys.HelpFile.
    /// This class hides System.Windows.Forms.Help inside the namespace.
    /// </summary>
    public static class Help
    {
        public const string BackgroundSelectorDialog = "selectbackground";
        public const string DropboxDialog = "dropbox";
        public const string FacebookAuthDialog = "facebookauthorisation";
        public const string FacebookDialog = "facebook";
        public const string FailedToGotoDialog = "failedtogoto";
        public const string FeedsDialog = "feeds";
        public const string FiveHundredPxDialog = "500px";
        public const string FlickrTagsToIgnoreDialog = "flickrtagstoignore";
        public const string GooglePhotosDialog = "googlephotos";
        public const string InstagramDialog = "instagram";
        public const string LastFmDialog = "lastfm";
        public const string PexelsDialog = "pexels";
        public const string PictureSetsDialog = "picturesets";
        public const string SelectPictureDialog = "selectpicture";
        public const string SmugMugDialog = "smugmug";
        public const string UnsplashDialog = "unsplash";
        public const string VladstudioDialog = "vladstudio";
    }
}
