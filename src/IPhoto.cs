/*
 * Read-only view of a photo: source location, title, date and identifier.
 */
using System;

namespace BackgroundSwitcher
{
    public interface IPhoto
    {
        string OriginalLocation { get; }

        string PictureTitle { get; }

        DateTime PhotoDate { get; }

        string UniqueIdentifier { get;}
    }
}
