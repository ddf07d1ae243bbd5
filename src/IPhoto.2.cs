/*
 * Read-only photo details: source location, title, date and a unique identifier string.
 */
using System;

namespace BackgroundSwitcher
{
    public interface IPhoto
    {
        string OriginalLocation { get; }
        string PictureTitle { get; }
        DateTime PhotoDate { get; }
        string UniqueIdentifier { get; }
    }
}
