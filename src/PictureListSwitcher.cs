/*
 * Turns every picture of each enabled picture list in the global settings into a FolderPhoto built
 * from its location; CanSwitch rebuilds that whole collection just to test that it is non-empty.
 */
namespace BackgroundSwitcher
{
    #region Using directives

    using System.Collections;

    #endregion

    public class PictureListSwitcher : FolderSwitcher
    {
        public PictureListSwitcher()
        {
        }

        public override ArrayList GetPhotos()
        {
            ArrayList files_and_folders = new ArrayList();
            // Lists whose Enabled flag is off are skipped, so their pictures never appear even if
            // they exist.
            foreach (PicturesList list in Globals.Settings.picture_lists)
            {
                if (list.Enabled)
                {
                    foreach (var pic in list.pictures)
                    {
                        files_and_folders.Add(new FolderPhoto(pic.Location));
                    }
                }
            }

            return (files_and_folders);
        }

        public override bool CanSwitch
        {
            get
            {
                return (GetPhotos().Count > 0);
            }
        }
    }
}
