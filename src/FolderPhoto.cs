/*
 * Represents one picture found in a watched folder, keyed by its path, with an optional title,
 * author and date. When no title is set, the displayed title is derived from the path according to
 * the watch_folder_title setting.
 */
using System;
using System.IO;

namespace BackgroundSwitcher
{
    public class FolderPhoto : XmlBase, IPhoto
    {
        public string Photo = null;
        public string Title = null;
        public string Author = null;
        public DateTime PictureDate = DateTime.MinValue;

        public FolderPhoto() { }

        public FolderPhoto(string file)
        {
            Photo = file;
        }

        public string OriginalLocation
        {
            get
            {
                return (FileWithContents.TrueFileName(Photo));
            }
        }

        public string PictureTitle
        {
            get
            {
                if (!String.IsNullOrEmpty(Title))
                {
                    return (Title);
                }

                // Fallback example for "C:\Pics\Trip\beach.jpg": FileName gives "beach",
                // FolderName gives "Trip", FolderAndFileName gives "Trip\beach.jpg", FullPath
                // gives the whole path, and None gives an empty string. Unrecognised settings
                // behave like FileName.
                switch (Globals.Settings.watch_folder_title)
                {
                    case FolderTitle.FileName:
                    default:
                        return (Path.GetFileNameWithoutExtension(Photo));
                    case FolderTitle.FolderName:
                        return (Path.GetFileName(Path.GetDirectoryName(Photo)));
                    case FolderTitle.FullPath:
                        return (Photo);
                    case FolderTitle.FolderAndFileName:
                        return (Path.Combine(Path.GetFileName(Path.GetDirectoryName(Photo)), Path.GetFileName(Photo)));
                    case FolderTitle.None:
                        return (String.Empty);
                }
            }
        }

        public DateTime PhotoDate { get { return (PictureDate); } }

        /// <summary>
        /// The path doubles as the identity, so two instances with the same path count as the same
        /// picture.
        /// </summary>
        public string UniqueIdentifier { get { return (Photo); } }
    }
}
