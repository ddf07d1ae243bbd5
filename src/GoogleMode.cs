/*
 * Declares nine enum values, numbered from zero in listed order.
 */
namespace BackgroundSwitcher;

public enum GoogleMode
{
    RecentPhotos,
    SpecificAlbum,
    SharedAlbum,
    Category,
    AYearAgo,
    TwoYearsAgo,
    FiveYearsAgo,
    TenYearsAgo,
    /// <summary>
    /// As the last listed value, Favourites has underlying value 8.
    /// </summary>
    Favourites
}
