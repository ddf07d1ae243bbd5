using System;
using System.Windows.Forms;
using BackgroundSwitcher.ImageProcessing;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Members here count from 0 in declaration order, so inserting or moving a member renumbers
    /// every later one and changes any value stored or cast as an integer.
    /// </summary>
    public enum AlreadyRunningBehaviour
    {
        DoNothing,
        AskToShowSettings,
        AlwaysShowSettings
    }

    public enum CalendarDisplayMode
    {
        ThisMonthPreviousAndNextSmall,
        ThisMonthBigNextTwoSmall,
        ThisMonthBig,
        ThisMonthSmall
    }

    /// <summary>
    /// Enumeration for photo sizes
    /// </summary>
    public enum DropboxPhotoSize
    {
        /// <summary>
        /// 1024x768 photo (fixed size)
        /// </summary>
        Large,

        /// <summary>
        /// 640x480 photo (fixed size)
        /// </summary>
        Medium,

        /// <summary>
        /// 128x128 photo (fixed size)
        /// </summary>
        Thumbnail
    }

    /// <summary>
    /// Authentication level
    /// </summary>
    public enum FlickrAuthPerms
    {
        /// <summary>
        /// None is 0, and each later level grants more. A numeric comparison therefore ranks
        /// permissions, so a new level must go in rank order.
        /// </summary>
        None,

        /// <summary>
        /// Read only permission
        /// </summary>
        Read,

        /// <summary>
        /// Write-only permission, can also perform all the actions in the read permission.
        /// </summary>
        Write,

        /// <summary>
        /// Delete permission, can also pefrom all the actions in the write and read permissions.
        /// </summary>
        Delete
    }


    public enum FlickrDay
    {
        Today, Yesterday, Custom, LastSevenDays
    }

    public enum FlickrEveryoneMode
    {
        All, Tag, Text
    }


    public enum FlickrMeSearchMode
    {
        All,
        Tag,
        Set,
        Favourites,
        Text,
        Contacts,
        ContactsPublicPhotos,
        Collection,
        Gallery
    }

    public enum FlickrMode
    {
        Everyone, User, Group, ASpecificDay, Mine
    }

    public enum FlickrPictureSize
    {
        /// <summary>
        /// Sizes run from smallest to largest, so comparing values compares sizes.
        /// </summary>
        Square,
        Thumbnail,
        Small,
        Medium,
        Large,
        Original
    }

    /// <summary>
    /// How to sort an array of pictures
    /// </summary>
    public enum FlickrSort
    {
        /// <summary>
        /// Most recent first
        /// </summary>
        Recent,

        /// <summary>
        /// Most interesting first
        /// </summary>
        Interestingness,

        /// <summary>
        /// By relevance, based on tags (sometimes gives wrong results...)
        /// </summary>
        Relevance
    }



    public enum FlickrTagMode
    {
        Any,
        All
    }


    public enum FlickrUserSearchMode
    {
        All,
        Tag,
        Set,
        Favourites,
        Text,
        Collection,
        Gallery
    }

    public enum FolderTitle
    {
        FileName, FolderName, FullPath, FolderAndFileName, None
    }

    public enum GoogleCategory
    {
        Landscapes,
        Cityscapes,
        Landmarks,
        Selfies,
        People,
        Pets,
        Weddings,
        Birthdays,
        Travel,
        Animals,
        Food,
        Sport,
        Performances,
        Night,
        Screenshots,
        Arts,
        Crafts,
        Fashion,
        Houses,
        Gardens,
        Flowers,
        Holidays
    }

    public enum GooglePhotoSize
    {
        /// <summary>
        /// Max 1024x768? photo (Est.... google doesn't say, but seems to be)
        /// </summary>
        Large,

        /// <summary>
        /// 640x480? photo (fixed size)
        /// </summary>
        Medium,

        /// <summary>
        /// 100x100 photo (fixed size)
        /// </summary>
        Thumbnail
    }

    /// <summary>
    /// Enumeration for photo sizes
    /// </summary>
    public enum OneDrivePhotoSize
    {
        /// <summary>
        /// 1024x768 photo (fixed size)
        /// </summary>
        Large,

        /// <summary>
        /// 640x480 photo (fixed size)
        /// </summary>
        Medium,

        /// <summary>
        /// 128x128 photo (fixed size)
        /// </summary>
        Thumbnail
    }

    public enum ImageFilter
    {
        None,
        Grayscale,
        Sepia,
        Desaturate,
        SoftenColours,
        Invert,
        Random
    }

    public enum SwitchAction
    {
        Next, Previous
    }

    public enum LastFmSearchType
    {
        TopAlbums, RecentTracks
    }

    public enum MultiMonitorMode
    {
        /// <summary>
        /// The same image will be displayed, in the same size, on all monitors
        /// that are connected and Windows recognises. All images will be resized
        /// to fit within the bounds of the primary monitor. If around the monitors
        /// to ensure that they are all the same size.
        /// </summary>
        SameImageForAll,

        /// <summary>
        /// The same image will be displayed, stretched across the virtual screen
        /// (all monitors combined). All images will be resized to fit within the
        /// bounds of the virtual screen. The bounds of the virtual screen are:
        /// top-left = minimum x and y; bottom-right = maximum x and y. Depending
        /// on alignments of monitors there may be no image directly above the primary
        /// monitor. Again, application will try to fit monitors into same sized monitors
        /// to improve the appearance.
        /// </summary>
        OnePictureAcrossAll,
        /// <summary>
        /// A different image will be displayed, in the same size, on all monitors.
        /// Obviously when a bitmap is created for the bounds of the screen there 
        /// will be no images in the 'background' of any monitors that aren't the
        /// primary monitor. With the same reason as above, this isn't visible on
        /// the primary monitor (and web images are almost always landscape, this is
        /// to be expected).
        /// </summary>
        DifferentPictureForEachScreen,
        /// <summary>
        /// One monitor is elected as 'primary'. The image can then be displayed
        /// full screen on that monitor only, any unselected monitors will be black.
        /// </summary>
        SpecificMonitorOnly,
        /// <summary>
        /// The first picture is drawn whole on every monitor, each copy sized for its own monitor.
        /// </summary>
        SpectrumAcrossAll
    }

    public enum PexelsSearchType
    {
        Curated, SearchTerms, FeaturedCollection
    }

    /// <summary>
    /// Enumeration for sizes to get for the photos
    /// </summary>
    public enum PhotoSize
    {
        /// <summary>
        /// Runs from smallest to largest, the reverse of the service size enums above, which start
        /// at Large. Casting numerically between them swaps the extremes: Thumbnail here is 0, but
        /// Large is 0 there.
        /// </summary>
        Thumbnail, Medium, Full
    }

    public enum PictureOrientation
    {
        LandscapeAndPortrait, LandscapeOnly, PortraitOnly, ChoosePerMonitor
    }

    public enum PixabayAdultMode
    {
        Off, Strict
    }
    public enum PixabaySearchType
    {
        Editors, SearchTerms
    }

    public enum Position
    {
        /// <summary>
        /// Member names are lowercase, and Enum.ToString and case-sensitive Enum.Parse use these
        /// exact spellings. Renaming one changes its text form.
        /// </summary>
        stretch,
        center,
        tile,
        scale,
        overscale,
        fit,
        span,
        thumbnailmosaic,
        fourpicmontage,
        polaroidpile,
        postcardpile,
        collage,
        random
    }

    public enum RSSPhotoSize
    {
        Large,
        Medium,
        Thumbnail
    }

    public enum ScreenPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center
    }

    public enum SmugMugMode
    {
        Random,
        SpecificAlbum
    }

    public enum SmugMugNodeType
    {
        Folder,
        Album
    }

    public enum SnapshotScrapbookBackgroundMode
    {
        Blank,
        Specific,
        Random,
        OneOfTheOthers,
        Wood,
        Cork
    }

    public enum SwitchingInterval
    {
        /// <summary>
        /// Intervals run from shortest to longest, so a larger value always means a longer wait. A
        /// new interval inserted in its place renumbers all longer ones.
        /// </summary>
        Seconds10,
        Seconds15,
        Seconds30,
        Minutes1,
        Minutes2,
        Minutes3,
        Minutes5,
        Minutes10,
        Minutes15,
        Minutes20,
        Minutes30,
        Hours1,
        Hours2,
        Hours3,
        Hours4,
        Hours8,
        Hours12,
        Days1,
        Days2,
        Days7
    }

    public enum TrayControlState
    {
        Enabled,
        BusyAndCancellable,
        Cancelling,
        Busy
    }

    public enum UnsplashSource
    {
        Newest, Popular, SearchTerms, UserNewest, UserPopular, UserLikes, UserCollection, FeaturedCollection
    }

    public enum UnsplashColour
    {
        Any, BlackAndWhite, Black, White, Yellow, Orange, Red, Purple, Magenta, Green, Teal, Blue
    }

    public enum WallhavenSort
    {
        DateAdded, Relevance, Random, Views, Favourites, Toplist, Hot
    }

    /// <summary>
    /// Inside this namespace this type hides System.Windows.Forms.ToolTipIcon, even with that using
    /// directive. Its members follow the same order as the Windows Forms enum, so a numeric cast
    /// maps each member to its match.
    /// </summary>
    public enum ToolTipIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public enum IconName
    {
        PausedUpdateIcon, PausedIcon, UpdateIcon, RunningIcon, BusyCancellableIcon, BusyIcon
    }
}
