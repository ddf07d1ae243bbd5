/*
 * Two Google Photos enums: twenty-two content categories from Landscapes to Holidays, and three
 * photo sizes.
 */
namespace BackgroundSwitcher
{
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

    /// <summary>
    /// Sizes run largest to smallest, so Large is 0 and Thumbnail is 2.
    /// </summary>
    public enum GooglePhotoSize
    {
        Large,
        Medium,
        Thumbnail
    }
}
