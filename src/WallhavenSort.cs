/*
 * Seven Wallhaven sort orders; DateAdded, valued zero, is the default.
 */
using System;

namespace BackgroundSwitcher
{
    public enum WallhavenSort
    {
        DateAdded,
        Relevance,
        Random,
        Views,
        Favourites,
        Toplist,
        Hot
    }
}
