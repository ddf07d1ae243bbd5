using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// A folder containing dynamic background pictures.
    /// </summary>
    public sealed class BackgroundPicturesFolder
    {
        /// <summary>
        /// Backing field for <see cref="Folder"/>.
        /// </summary>
        private string _directory;

        /// <summary>
        /// Gets or sets the picture folder.
        /// </summary>
        /// <value>
        /// The picture folder.
        /// </value>
        public string Folder
        {
            // Every read goes through Utilities.CreateDirectory, and its return value is used as
            // the folder path.
            get
            {
                return Utilities.CreateDirectory(_directory);
            }
            set
            {
                _directory = value;
            }
        }

        /// <summary>
        /// Gets all the available background pictures.
        /// </summary>
        /// <value>
        /// List of background pictures found in the <see cref="Folder"/>.
        /// </value>
        public List<string> Pictures
        {
            get
            {
                // The folder is listed again on every read, so two reads can differ if files were
                // added or removed in between.
                string[] pictures = Directory.GetFiles(Folder);
                List<string> returnValue = new System.Collections.Generic.List<string>();

                foreach (string picture in pictures)
                {
                    // Thumbs.db files are left out so that they are never shuffled, swapped or
                    // shown as pictures.
                    if (!Regex.Match(picture, "Thumbs.db$").Success)
                    {
                        returnValue.Add(picture);
                    }
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        /// <exception cref="SwitcherException">Thrown when a general error occured.
        /// </exception>
        public void Clear()
        {
            try
            {
                string[] files = Directory.GetFiles(Folder);

                foreach (string file in files)
                {
                    Utilities.DeleteFile(file);
                }
            }
            catch (SystemException e)
            {
                // Only SystemException is wrapped; any other exception from Utilities.DeleteFile
                // passes through unchanged.
                throw new SwitcherException(e.Message, e);
            }
        }

        /// <summary>
        /// Adds the specified picture to the folder.
        /// </summary>
        /// <param name="picture">The picture.</param>
        /// <param name="extension">The file extension to use when adding the image.</param>
        /// <param name="format">The format in which to save the image.</param>
        /// <exception cref="SwitcherException">Thrown when a general error occured.
        /// </exception>
        public void Add(Image picture, string extension, ImageFormat format)
        {
            try
            {
                // The lowest free number is taken. With 0.jpg and 2.jpg present, the next ".jpg"
                // picture becomes 1.jpg. Numbering is per extension, so 0.png can sit beside
                // 0.jpg.
                int counter = 0;

                while (true)
                {
                    string file = Path.Combine(Folder, string.Format(CultureInfo.InvariantCulture, "{0}{1}", counter, extension));

                    if (!File.Exists(file))
                    {
                        ImageUtilities.SaveImage(picture, file, format);
                        break;
                    }

                    ++counter;
                }
            }
            catch (SystemException e)
            {
                throw new SwitcherException(e.Message, e);
            }
        }

        /// <summary>
        /// Adds the specified picture to the folder.
        /// </summary>
        /// <param name="picture">The picture file.</param>
        /// <param name="delete_original">if set to <c>true</c> the <paramref name="picture"/> is deleted.</param>
        /// <exception cref="SwitcherException">Thrown when a general error occured.
        /// </exception>
        public void Add(string picture, bool delete_original)
        {
            try
            {
                int counter = 0;

                while (true)
                {
                    // The new name keeps the source file's extension.
                    string file = Path.Combine(Folder, string.Format(CultureInfo.InvariantCulture, "{0}{1}", counter, Path.GetExtension(picture)));

                    if (!File.Exists(file))
                    {
                        if (delete_original)
                        {
                            Utilities.MoveFile(picture, file);
                        }
                        else
                        {
                            // File.Copy does not overwrite, so a file created under the same name
                            // after the File.Exists check makes it throw. That IOException is
                            // wrapped below.
                            File.Copy(picture, file);
                        }

                        break;
                    }

                    ++counter;
                }
            }
            catch (SystemException e)
            {
                throw new SwitcherException(e.Message, e);
            }
        }

        /// <summary>
        /// Gets the next defacto usable picture file name.
        /// </summary>
        /// <param name="extension">The file extension name to use.</param>
        /// <returns>The next available file name.</returns>
        public string GetNextFileName(string extension)
        {
            // The name is only computed, not reserved. Two calls before anything is saved return
            // the same name. Errors here are not wrapped in SwitcherException.
            int counter = 0;

            while (true)
            {
                string file = Path.Combine(Folder, string.Format(CultureInfo.InvariantCulture, "{0}{1}", counter, extension));

                if (!File.Exists(file))
                {
                    return file;
                }

                ++counter;
            }
        }

        /// <summary>
        /// Shuffles the pictures.
        /// </summary>
        public void ShufflePictures()
        {
            // The list is a snapshot taken before any rename, so the ".tmp" names created below
            // never enter the loop.
            List<string> pictures = Pictures;

            // Each pass swaps neighbouring files, which moves the first picture to the end. For A,
            // B, C, the first pass gives B, A, C and the second gives B, C, A. With fewer than two
            // pictures nothing happens.
            for (int i = 0; i < pictures.Count - 1; ++i)
            {
                String current = pictures[i];
                String next = pictures[i + 1];
                String temp = current + ".tmp";

                try
                {
                    // The detour through a ".tmp" name is needed because next cannot be moved onto
                    // current while current still exists.
                    Utilities.MoveFile(current, temp);
                    Utilities.MoveFile(next, current);
                    Utilities.MoveFile(temp, next);
                }
                catch (SystemException e)
                {
                    throw new SwitcherException(e.Message, e);
                }
            }
        }
    }

    /// <summary>
    /// A (static) class for managing background pictures.
    /// </summary>
    public static class BackgroundPictures
    {
        /// <summary>
        /// The folder containing current background pictures.
        /// </summary>
        private static BackgroundPicturesFolder _current;

        /// <summary>
        /// The folder containing previous background pictures.
        /// </summary>
        private static BackgroundPicturesFolder _previous;

        /// <summary>
        /// The folder containing background pictures in the making.
        /// </summary>
        private static BackgroundPicturesFolder _temp;

        /// <summary>
        /// Initializes static members of the <see cref="BackgroundPictures"/> class.
        /// </summary>
        static BackgroundPictures()
        {
            _current = new BackgroundPicturesFolder();
            _previous = new BackgroundPicturesFolder();
            _temp = new BackgroundPicturesFolder();

            // All three folders sit side by side under the application path.
            _current.Folder = Path.Combine(Globals.ApplicationPath, "Current");
            _previous.Folder = Path.Combine(Globals.ApplicationPath, "Previous");
            _temp.Folder = Path.Combine(Globals.ApplicationPath, "Temp");
        }

        /// <summary>
        /// Gets the current background pictures.
        /// </summary>
        /// <value>
        /// The current.
        /// </value>
        public static BackgroundPicturesFolder Current
        {
            get
            {
                return _current;
            }
        }

        /// <summary>
        /// Gets the previous background pictures.
        /// </summary>
        /// <value>
        /// The previous.
        /// </value>
        public static BackgroundPicturesFolder Previous
        {
            get
            {
                return _previous;
            }
        }

        /// <summary>
        /// Gets the temporary background pictures.
        /// </summary>
        /// <value>
        /// The temporary.
        /// </value>
        public static BackgroundPicturesFolder Temp
        {
            get
            {
                return _temp;
            }
        }

        /// <summary>
        /// Swaps the pictures in <paramref name="lhs"/> and <paramref name="rhs"/>.
        /// </summary>
        /// <param name="lhs">The left hand side.</param>
        /// <param name="rhs">The right hand side.</param>
        public static void Swap(BackgroundPicturesFolder lhs, BackgroundPicturesFolder rhs)
        {
            string lhs_dir = lhs.Folder;
            string rhs_dir = rhs.Folder;

            // The staging folder is a sibling of lhs named with a "_1" suffix.
            string tmp_dir = String.Format(CultureInfo.InvariantCulture, "{0}_1", lhs.Folder);

            // A staging folder left over from an earlier run is removed first. If that fails, the
            // swap stops before any file has moved.
            if (Directory.Exists(tmp_dir) && !Utilities.TryDeleteDirectory(tmp_dir, true))
            {
                throw new SwitcherException(String.Format(CultureInfo.CurrentCulture, Resources.FailedToDeleteTempDirectory, tmp_dir));
            }

            Utilities.CreateDirectory(tmp_dir);

            // Both lists are taken before anything moves, so the moved files are not listed twice.
            List<string> lhs_pics = lhs.Pictures;
            List<string> rhs_pics = rhs.Pictures;
            List<string> move_back = new List<string>();

            // lhs is emptied first so that rhs files can move in without clashing with lhs files
            // of the same name.
            foreach (string lhs_pic in lhs_pics)
            {
                string tmp_pic = Path.Combine(tmp_dir, Path.GetFileName(lhs_pic));

                Utilities.MoveFile(lhs_pic, tmp_pic);

                move_back.Add(tmp_pic);
            }

            foreach (string rhs_pic in rhs_pics)
            {
                // If a move throws part way, the exception is not wrapped, and files stay split
                // across lhs, rhs and the staging folder.
                Utilities.MoveFile(rhs_pic, Path.Combine(lhs_dir, Path.GetFileName(rhs_pic)));
            }

            foreach (string tmp_pic in move_back)
            {
                Utilities.MoveFile(tmp_pic, Path.Combine(rhs_dir, Path.GetFileName(tmp_pic)));
            }

            // The result is ignored. A staging folder that survives is removed at the start of the
            // next swap.
            Utilities.TryDeleteDirectory(tmp_dir, true);
        }
    }
}
